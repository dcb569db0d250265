/*
 * Holds a waypoint's index, track locations, drag weight and debug text, with no behaviour.
 */
using UnityEngine;

public class Waypoint : MonoBehaviour {

    public int miIndex;
    public float mfArcLengthLocation;
    public float mfNormedLocation;
    
    public float mfCurrentDragWeight;

    public string DEBUG_MESSAGE = string.Empty;
    public string DEBUG_MESSAGE2 = "n/a";
}
