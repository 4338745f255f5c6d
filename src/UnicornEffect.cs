/*
 * Plays the unicorn power-up over a set of grid bubbles. PlayEffect keeps only positions that
 * resolve to a bubble and starts Effect, which plays the sound, rainbow and quake. At each bubble
 * not already popping, Effect spawns a burst, spark and ring coloured from _gradient and starts
 * Anim_ScaleAndPop. After the loop it tells SpawnScript the special is finished and destroys this
 * object a second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnicornEffect : MonoBehaviour
{
    public GameObject _startingBubble;
    public AudioClip _sfx;
    public Gradient _gradient;

    public GameObject _prefabBurst;
    public GameObject _prefabSpark;
    public GameObject _prefabRing;

    private void Start()
    {
        _startingBubble.SetActive(true);
    }

    public void PlayEffect(List<Vector2> affected)
    {
        List<Transform> _bubbles = new List<Transform>();
        foreach (Vector2 _pos in affected)
        {
            // Positions with no bubble object are dropped here, so _bubbles holds only existing
            // transforms.
            if (GridHelpers.GetBubbleObj(_pos) != null)
            {
                _bubbles.Add(GridHelpers.GetBubbleObj(_pos).transform);
            }
        }

        StartCoroutine(Effect(_bubbles));
    }

    IEnumerator Effect(List<Transform> _bubbles)
    {
        float _r = Random.Range(0.9f, 1.1f);
        AudioManager.Instance.PlaySFX(_sfx, 1, _r);

        yield return new WaitForSeconds(0.2f);

        int _count = _bubbles.Count;
        int _y = -1;

        EffectsManager.Instance.CheekyRainbow();

        yield return new WaitForSeconds(0.2f);

        _startingBubble.SetActive(false);
        
        EffectsManager.Instance.QuakeHard();

        for (int i = 0; i < _bubbles.Count; i++)
        {
            if (_bubbles[i] != null && _bubbles[i].GetComponent<BubbleBaseScript>().popping == false)
            {
                // _value runs from 0 toward 1 along the list but never reaches 1; with 4 bubbles
                // it is 0, 0.25, 0.5 and 0.75, so colours sweep along the gradient in list order.
                float _value = (float)i / _count;

                GameObject _burst = Instantiate(_prefabBurst);
                _burst.transform.position = _bubbles[i].position;
                _burst.transform.localScale = Vector3.one;

                ParticleSystem _burst_fx = _burst.GetComponent<ParticleSystem>();
                var _main = _burst_fx.main;
                Color _colour_a = new Color(_gradient.Evaluate(_value).r, _gradient.Evaluate(_value).g, _gradient.Evaluate(_value).b, 0.3f);
                _main.startColor = _colour_a;

                if (_y == -1)
                {
                    _y = (int)_bubbles[i].GetComponent<BubbleBaseScript>().positionInGrid.y;
                }

                // _y holds the current batch's row, and a bubble more than one row below it waits
                // a frame and starts a new batch. With _y at 8, rows 8 and 7 share a frame and row
                // 6 waits; that bubble's burst was already spawned before the wait.
                if ((_y - 1) > (int)_bubbles[i].GetComponent<BubbleBaseScript>().positionInGrid.y)
                {
                    yield return new WaitForEndOfFrame();
                    _y = (int)_bubbles[i].GetComponent<BubbleBaseScript>().positionInGrid.y;
                }

                GameObject _spark = Instantiate(_prefabSpark);
                _spark.transform.position = _bubbles[i].position;
                _spark.transform.localScale = Vector3.one / 2;

                ParticleSystem _spark_fx = _spark.GetComponent<ParticleSystem>();
                var _life = _spark_fx.colorOverLifetime;
                Color _colour_b = new Color(_gradient.Evaluate(_value).r, _gradient.Evaluate(_value).g, _gradient.Evaluate(_value).b, 0.9f);
                _life.color = _colour_b;

                GameObject _ring = Instantiate(_prefabRing);
                _ring.transform.position = _bubbles[i].position;
                _ring.transform.localScale = new Vector3(0.16f, 0.16f, 0.16f);

                ParticleSystem _ring_fx = _ring.GetComponent<ParticleSystem>();
                var _ring_main = _ring_fx.main;
                _ring_main.startColor = _colour_b;

                StartCoroutine(Anim_ScaleAndPop(_bubbles[i]));
            }
        }

        // The half-second shrink-and-pop coroutines all finish within this 0.55 s before
        // SpawnScript is told.
        yield return new WaitForSeconds(0.55f);

        
        
        SpawnScript.Instance.OnCallback_FinishedFireSpecial();

        yield return new WaitForSeconds(1f);

        Destroy(gameObject);
    }

    IEnumerator Anim_ScaleAndPop(Transform _bubble)
    {
        if (_bubble == null)
        {
            yield break;
        }

        if (_bubble.GetComponent<BubbleBaseScript>().Special == GeneralScript.Specials.None)
        {
            // Special bubbles keep their size but are still popped after the same half-second
            // wait.
            iTween.ScaleTo(_bubble.gameObject, Vector3.zero, 0.5f);
        }

        yield return new WaitForSeconds(0.5f);

        BubbleBaseScript _b = _bubble.GetComponent<BubbleBaseScript>();
        // Skips bubbles that started popping during the wait.
        if (!_b.popping)
            _b.PopBubbleViaPowerup();
    }
}
