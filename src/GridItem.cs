using System;
using UnityEngine;

/// <summary>
/// One cell of the bubble grid: its bubble's group and kind, and the bubble object once built.
/// </summary>
[Serializable]
public class GridItem
{
    public Vector2 coordinates;
    public GeneralScript.Groups colour;
    public GeneralScript.Specials special;
    public GeneralScript.Positional positional;

    public GameObject obj;
    public BubbleBaseScript script;

    public GridItem(Vector2 coordinates)
    {
        this.coordinates = coordinates;
    }

    public void SetColour(GeneralScript.Groups _colour)
    {
        colour = _colour;
    }

    public void SetSpecial(GeneralScript.Specials _special)
    {
        special = _special;
    }

    public void SetPositional(GeneralScript.Positional _positional)
    {
        positional = _positional;
    }
}
