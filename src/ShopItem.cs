/*
 * Holds a gummy count for a shop entry and has no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopItem : MonoBehaviour
{
    public int numberOfGummies;

	void Start ()
    {
        
	}
	
	void Update ()
    {
		
	}
}
