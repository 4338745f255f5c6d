using UnityEngine;

/// <summary>
/// A bubble in the grid.
/// </summary>
public class BubbleBaseScript : MonoBehaviour
{
    public GeneralScript.Specials Special;
    public bool popping;
    public Vector2 positionInGrid;
    public int _points = 10;

    /// <summary>
    /// Scores the bubble, empties its cell and removes it.
    /// </summary>
    public void PopBubbleViaPowerup()
    {
        popping = true;
        GeneralScript.Instance.score += _points;

        GridItem _cell = InGameGrid.Instance.gridList[(int)positionInGrid.y][(int)positionInGrid.x];
        _cell.SetColour(GeneralScript.Groups.Empty);
        _cell.obj = null;
        _cell.script = null;

        Destroy(gameObject);
    }
}
