using UnityEngine;

public static class GridHelpers
{
    /// <summary>
    /// The bubble at a grid position (x = column, y = row), null where there is none.
    /// </summary>
    public static GameObject GetBubbleObj(Vector2 _position)
    {
        int _x = (int)_position.x;
        int _y = (int)_position.y;
        if (_y < 0 || _y >= InGameGrid.Instance.gridList.Count || _x < 0 || _x >= InGameGrid.Instance.gridList[_y].Count)
            return null;
        return InGameGrid.Instance.gridList[_y][_x].obj;
    }
}
