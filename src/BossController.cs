using System;
using UnityEngine;

/// <summary>
/// The boss of a boss level; its kind and weapons come from the level data.
/// </summary>
public class BossController : MonoBehaviour
{
    public enum BossType { None, Monster }

    [Serializable]
    public class BossWeaponSystem
    {
    }
}
