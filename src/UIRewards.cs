/*
 * Fills the prompt with the consumable's name from GetConsumerInfo and its quantity with a plus
 * sign, e.g. 3 shows as "+3".
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The reward prompt's content.
/// </summary>
public class UIRewards : MonoBehaviour
{
    public Text _txtName;
    public Text _txtQuantity;

    public void Display(GlobalController.Consumables _consumable, int _quantity)
    {
        _txtName.text = GlobalController.GetConsumerInfo(_consumable).name;
        _txtQuantity.text = "+" + _quantity;
    }
}
