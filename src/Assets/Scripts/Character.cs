using UnityEngine;
using System.Collections.Generic;

// Values from -1 on: maSmileysByMood is indexed by (int)Mood + 1 for any mood but Indifferent.
public enum Mood { Unhappy = -1, Happy, Indifferent }

// A character of the level (e.g. a mayor), happy when the track passes near him.
public class Character : MonoBehaviour
{
    public GameObject mModel;
    public string mlocName;
    public Rect mTooltipRect;
    public float mfNearTrackDistance = 1.0f;

    private Mood mMood = Mood.Indifferent;

    private static List<Character> mlCharacters = new List<Character>();
    private static Character mTargetedCharacter;

    void Start()
    {
        mlCharacters.Add(this);
    }

    void OnGUI()
    {
        if (mTargetedCharacter == this)
        {
            GUI.depth = Globals.GUI_DEPTH_LANDSCAPE_BUBBLES;
            Singleton<IngameInterface>.Instance.DisplaySpeechBubble(this);
        }
    }

    public bool IsNearTrack
    {
        get { return Singleton<Railroad>.Instance.RailDistanceTo(transform.position) <= mfNearTrackDistance; }
    }

    public Mood Mood
    {
        get { return mMood; }
    }

    public string Opinion
    {
        get
        {
            switch (mMood)
            {
                case Mood.Happy: return Localized.Text("#opinion.happy");
                case Mood.Unhappy: return Localized.Text("#opinion.unhappy");
                default: return null;
            }
        }
    }

    public static Character TargetedCharacter
    {
        get { return mTargetedCharacter; }
        set { mTargetedCharacter = value; }
    }

    public static void Unselect()
    {
        mTargetedCharacter = null;
    }

    // Forgets the characters of the level (a new level brings its own)
    public static void ClearStaticStuff()
    {
        mlCharacters.Clear();
        mTargetedCharacter = null;
    }

    public static void UpdatePopulationHappyness()
    {
        foreach (Character character in mlCharacters)
        {
            if (character != null)
                character.mMood = character.IsNearTrack ? Mood.Happy : Mood.Unhappy;
        }
    }
}
