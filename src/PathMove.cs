/*
 * On enable, tweens this object in local space over one to two seconds to a random point from its
 * left or right list, chosen by _onLeft.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathMove : MonoBehaviour {

    public List<Vector3> _leftSide = new List<Vector3>();

    public List<Vector3> _rightSide = new List<Vector3>();

    public bool _onLeft = true;

    void OnEnable() {
        if (_onLeft)
            MoveLeft();
        else
            MoveRight();
    }

    void MoveLeft()
    {
        // The integer Random.Range excludes the count, so every result is a valid index, but the
        // list must not be empty.
        int randomIndex = Random.Range(0, _leftSide.Count);
        float time = Random.Range(1.0f, 2.0f);
        iTween.MoveTo(gameObject, iTween.Hash("position",_leftSide[randomIndex], "time", time, "islocal",true));
    }

    void MoveRight() {
        int randomIndex = Random.Range(0, _rightSide.Count);
        float time = Random.Range(1.0f, 2.0f);
        iTween.MoveTo(gameObject, iTween.Hash("position", _rightSide[randomIndex], "time", time, "islocal",true));
    }
}
