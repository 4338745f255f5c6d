/*
 * Shows a shadow sprite dark or light depending on whether a collider lies behind it. OnRelocate
 * runs Check, which casts a 10-unit ray along +Z from this object and hands the result to
 * SpriteState.
 */
using UnityEngine;

public class ShadowScript : MonoBehaviour
{

    SpriteRenderer sprite;
    MeshRenderer mesh;

    private void Awake()
    {

        if (sprite == null)
        {
            sprite = GetComponent<SpriteRenderer>();
        }
    }

    public void OnRelocate()
    {
        Check();
    }

    void Check()
    {
        RaycastHit hit;
        if (Physics.Raycast(transform.position, Vector3.forward, out hit, 10))
           {
               Debug.DrawLine(transform.position, hit.point, Color.green);
               SpriteState(true);
           }
           else
           {
               SpriteState(false);
           }

    }

    void SpriteState(bool _on)
    {
        // Both scales are reset on every call, and the first child must carry a SpriteRenderer. A
        // hit gives black at 0.5 alpha with the child shown; a miss gives white at 0.2 alpha with
        // the child hidden.
        transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);

        Color _dark = new Color(0, 0, 0, 0.5f);
        Color _light = new Color(1, 1, 1, 0.2f);

        SpriteRenderer graphic = transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>();
        graphic.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);

        sprite.enabled = true;
        if (_on)
        {
            sprite.color = _dark;
            graphic.color = _dark;
            graphic.enabled = true;
        }
        else
        {
            sprite.color = _light;
            graphic.color = _light;
            graphic.enabled = false;
        }
    }

}
