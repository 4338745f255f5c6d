/*
 * Watches button presses for one fixed sequence and opens the QR screen through BedroomUI when the
 * latest presses match it. Pressed keeps a sliding window the length of the sequence and checks it
 * on every press once the window is full.
 */
using System.Collections.Generic;
using UnityEngine;

public class QRSequence : MonoBehaviour
{
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    private List<int> pressed;
    private List<int> sequence;

    public QRSequence()
    {
        pressed = new List<int>();

        List<int> seq = new List<int>();
        seq.Add(1);
        seq.Add(2);
        seq.Add(1);
        seq.Add(0);
        seq.Add(1);
        seq.Add(3);
        seq.Add(0);

        sequence = seq;

    }

    public void Pressed(int i)
    {
        pressed.Add(i);

        // Drops the oldest press so the window always holds the latest presses: with seven stored,
        // an eighth press removes the first.
        if (pressed.Count > sequence.Count)
            pressed.RemoveAt(0);

        // No check runs until enough presses are in; after that a match is tested on every press,
        // so an earlier wrong press never blocks a later match.
        if(pressed.Count == sequence.Count)
        {
            bool correct = true;
            for (int j = 0; j < pressed.Count; j++)
            {
                if (pressed[j] != sequence[j])
                    correct = false;
            }

            if (correct)
                BedroomUI.Instance.ButtonOpenQR();
        }
    }
}
