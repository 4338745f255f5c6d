/*
 * Plays the strawberry power-up's blast over a set of grid bubbles and then pops them. PlayEffect
 * resolves grid coordinates to bubble transforms and starts Effect. Effect grows the blast, then
 * darkens and swirls ordinary bubbles toward this object, pulls them in and shrinks them, and pops
 * those not already popping. Last, it fires the shockwave, splats and quake, tells SpawnScript the
 * special is finished, and destroys this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StrawberryblastEffect : MonoBehaviour
{
    public GameObject bubble;
    public GameObject trail;
    public GameObject bubbleHider;
    public AudioClip _sfx;

    public List<ParticleSystem> blasts = new List<ParticleSystem>();
    public List<ParticleSystem> splats = new List<ParticleSystem>();

    private void Start()
    {
        // Both particle lists are stopped at start so nothing plays until Effect calls Play.
        foreach(ParticleSystem _b in blasts) {
            _b.Stop();
        }
        foreach(ParticleSystem _s in splats) {
            _s.Stop();
        }
    }

    public void PlayEffect(List<Vector2> affected)
    {
        List<Transform> _bubbles = new List<Transform>();
        foreach(Vector2 _pos in affected)
        {
            // Each Vector2 holds x as column and y as row, so gridList is indexed by row first.
            _bubbles.Add(InGameGrid.Instance.gridList[(int)_pos.y][(int)_pos.x].obj.transform);
        }
        trail.SetActive(false);
        StartCoroutine(Effect(_bubbles));

    }

    IEnumerator Effect(List<Transform> _bubbles)
    {
        float _r = Random.Range(0.9f, 1.1f);
        AudioManager.Instance.PlaySFX(_sfx, 1, _r);

        blasts[0].transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
        blasts[0].Play();

        iTween.ScaleTo(bubble, iTween.Hash("scale", Vector3.zero, "time", 2, "easetype", iTween.EaseType.easeOutElastic));
        iTween.ScaleTo(blasts[0].gameObject, iTween.Hash("scale", new Vector3(3.5f, 3.5f, 3.5f), "time", 1f, "easetype", iTween.EaseType.easeInSine));
        // Polls each frame until the blast tween passes scale 2 on its way from 0.2 to 3.5.
        while (blasts[0].transform.localScale.x < 2)
        {
            yield return null;
        }

        Vector4 col = new Vector4(1, 1, 1, 1);
        float seconds = 0;

        while (seconds < 0.7f)
        {
            // The colour drops 0.01 per frame, not per second, until about 0.6. At 60 frames a
            // second that takes about 40 of this 0.7-second phase's roughly 42 frames.
            if (col.x > 0.6f)
            {
                col -= new Vector4(0.01f, 0.01f, 0.01f, 0);

                foreach (Transform _tr in _bubbles)
                {
                    // Bubbles carrying a special are left out of the animation but are still
                    // popped at the end.
                    if (_tr.GetComponent<BubbleBaseScript>().Special == GeneralScript.Specials.None)
                    {
                        _tr.Find("BubbleGraphic").GetComponent<SpriteRenderer>().color = col;
                    }
                }
            }

            foreach (Transform _tr in _bubbles)
            {
                if (_tr.GetComponent<BubbleBaseScript>().Special == GeneralScript.Specials.None)
                {
                    // Random.Range with int arguments excludes its maximum, so the pull speed is
                    // bubbleScale divided by 3 to 9. It is picked again each frame for each
                    // bubble.
                    _tr.position = Vector3.MoveTowards(_tr.position, transform.position, (GeneralScript.Instance.bubbleScale / Random.Range(3, 10)) * Time.deltaTime);
                }
            }

            foreach (Transform _tr in _bubbles)
            {
                if (_tr.GetComponent<BubbleBaseScript>().Special == GeneralScript.Specials.None)
                {
                    // The axis is +Z or -Z, chosen again each frame, at 10 to 19 degrees per
                    // second, so the spin direction can change from frame to frame.
                    _tr.RotateAround(transform.position, new Vector3(0, 0, RandDir()), Random.Range(10, 20) * Time.deltaTime);
                }
            }
            seconds += Time.deltaTime;
            yield return null;
        }

        seconds = 0;

        iTween.ScaleTo(blasts[0].gameObject, iTween.Hash("scale", new Vector3(0.001f, 0.001f, 0.001f), "time", 0.7f, "easetype", iTween.EaseType.easeOutCubic));
        bubbleHider.SetActive(false);

        while (seconds < 0.5f)
        {
            foreach (Transform _tr in _bubbles)
            {
                if (_tr.GetComponent<BubbleBaseScript>().Special == GeneralScript.Specials.None)
                {
                    _tr.position = Vector3.MoveTowards(_tr.position, transform.position, GeneralScript.Instance.bubbleScale * 7 * Time.deltaTime);
                    if (_tr.localScale.x > 0)
                        _tr.localScale -= new Vector3(0.02f, 0.02f, 0.02f);
                }
            }
            seconds += Time.deltaTime;
            yield return null;
        }

        foreach (Transform _tr in _bubbles)
        {
            BubbleBaseScript _bb = _tr.GetComponent<BubbleBaseScript>();
            if(!_bb.popping)
                _bb.PopBubbleViaPowerup();
        }

        yield return new WaitForSeconds(0.3f);

        EffectsManager.Instance.StrawberryShockwave(transform.position);
        SpawnScript.Instance.OnCallback_FinishedFireSpecial();
        foreach(ParticleSystem _s in splats)
        {
            _s.Play();
        }
        EffectsManager.Instance.QuakeHard();
        yield return new WaitForSeconds(0.3f);

        yield return new WaitForSeconds(0.5f);
        Destroy(gameObject);


    }

    /// <summary>
    /// Random.Range(-1, 2) gives -1, 0 or 1, and 0 becomes 1, so the result is 1 two times in three
    /// and -1 otherwise.
    /// </summary>
    int RandDir()
    {
        int dir = Random.Range(-1, 2);
        if (dir == 0)
            dir = 1;
        return dir;
    }
}
