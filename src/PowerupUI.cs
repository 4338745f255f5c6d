/*
 * Exposes the four power-up button objects through a shared Instance; later copies leave Instance
 * unchanged.
 */
using UnityEngine;

/// <summary>
/// The level's power-up buttons.
/// </summary>
public class PowerupUI : MonoBehaviour
{
    public static PowerupUI Instance;

    public GameObject _btnPowerupA;
    public GameObject _btnPowerupB;
    public GameObject _btnPowerupC;
    public GameObject _btnPowerupD;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }
}
