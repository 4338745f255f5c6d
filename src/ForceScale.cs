using UnityEngine;

/// <summary>
/// Sets the local scale once at Start; changing _scale afterwards has no effect until the component
/// starts again.
/// </summary>
public class ForceScale : MonoBehaviour {

    public Vector3 _scale;

    // Use this for initialization
    void Start ()
    {
        ForecScale();
    }
	
	// Update is called once per frame
	void Update ()
    {

    }

    void ForecScale()
    {
        transform.localScale = _scale;
    }
}
