using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The characters who speak in conversations, set in the scene.
/// </summary>
public class DialogueManager : MonoBehaviour
{
    public static DialogueManager Instance;

    public enum Character { Tiana, Mr_Fox }
    public enum Emotion { Happy, Sad, Surprised }

    [Serializable]
    public class Interaction
    {
        public Character Character;
        public string text;
        public Emotion emotion;
    }

    [Serializable]
    public class Conversation
    {
        public List<Interaction> Interactions = new List<Interaction>();
    }

    /// <summary>
    /// A character's font and a sprite for each emotion, in the order of Emotion.
    /// </summary>
    [Serializable]
    public class CharacterDialogue
    {
        public Character character;
        public Font font;
        public Sprite[] emotions;
    }

    public List<CharacterDialogue> _characters = new List<CharacterDialogue>();

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public CharacterDialogue GetCharacterInfo(Character _character)
    {
        return _characters.Find(c => c.character == _character);
    }

    public Sprite GetCharacterSprite(CharacterDialogue _dialogue, Emotion _emotion)
    {
        return _dialogue.emotions[(int)_emotion];
    }
}
