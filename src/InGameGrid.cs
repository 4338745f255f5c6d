/*
 * Turns LevelManager's level into scene objects, one child of this object per non-empty cell, and
 * stores each bubble's object and script back into its GridItem. BubblesLeft then counts the cells
 * that still hold a live object. SpawnScript relies on that count reaching zero to call a win.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's bubble grid, built from LevelManager's level when play starts.
/// </summary>
public class InGameGrid : MonoBehaviour
{
    public static InGameGrid Instance;
    public List<List<GridItem>> gridList = new List<List<GridItem>>();

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// A bubble object, with its "BubbleGraphic", for each non-empty cell: x = column, y = row down.
    /// </summary>
    public void BuildGrid()
    {
        // The grid list is replaced as a whole; this method does not touch bubble objects from an
        // earlier build.
        gridList = LevelManager.Instance.GetLevelClassAs2DList();
        float _scale = GeneralScript.Instance.bubbleScale;

        for (int y = 0; y < gridList.Count; y++)
        {
            for (int x = 0; x < gridList[y].Count; x++)
            {
                GridItem _item = gridList[y][x];
                // An Empty cell gets no object, so its obj stays null and BubblesLeft never counts
                // it.
                if (_item.colour == GeneralScript.Groups.Empty)
                    continue;

                GameObject _bubble = new GameObject("Bubble " + x + "," + y);
                _bubble.transform.SetParent(transform, false);
                // Rows go downward: with a scale of 1, the cell at x = 2, y = 3 sits at (2, -3, 0)
                // relative to the grid.
                _bubble.transform.localPosition = new Vector3(x * _scale, -y * _scale, 0);

                GameObject _graphic = new GameObject("BubbleGraphic");
                _graphic.transform.SetParent(_bubble.transform, false);
                _graphic.AddComponent<SpriteRenderer>();

                BubbleBaseScript _script = _bubble.AddComponent<BubbleBaseScript>();
                _script.positionInGrid = _item.coordinates;
                _script.Special = _item.special;

                _item.obj = _bubble;
                _item.script = _script;
            }
        }
        Debug.Log("[InGameGrid] Grid built; " + BubblesLeft() + " bubbles");
    }

    public int BubblesLeft()
    {
        int _count = 0;
        foreach (List<GridItem> _row in gridList)
        {
            foreach (GridItem _item in _row)
            {
                // UnityEngine.Object overloads ==, so a bubble whose object has been destroyed
                // tests as null here and is no longer counted.
                if (_item.obj != null)
                    _count++;
            }
        }
        return _count;
    }
}
