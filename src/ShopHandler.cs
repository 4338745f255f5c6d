/*
 * Holds the shop's item list and a static Instance, plus purchase effects that forward to other
 * managers: StartFreeze passes an amount to FoamScript's Freeze, and AddBubbles adds ten to the
 * gameplay bubble count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class ShopHandler : MonoBehaviour
{
    [System.Serializable]
    public class ShopItem
    {
        public string name;
        public int id;
        public Image icon;

        public int gummyPrice;
        public bool buyMultiple;

        public void Purchase()
        {
        }
    }
    public List<ShopItem> shopItems = new List<ShopItem>();

    public static ShopHandler Instance;

    // Use this for initialization
    void Start()
    {
        // Instance is assigned in Start, so scripts reading it in their own Awake still find it
        // null.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    void BuyGummyItem(int _id, int amount)
    {
    }

    void failPurchase(int reason)
    {
        //Not Enough Gummies
        if (reason == 0)
        {

            // Only reason 0 is handled here; any other code returns without a message.
            Debug.Log("Not Enough Gummies");
            return;
        }
    }

    public void StartFreeze(int _amount)
    {
        FoamScript.Instance.Freeze(_amount);
    }

    public void AddBubbles()
    {
        GameplayManager.Instance.bubblesRemaining += 10;
    }

}
