/*
 * A component whose only method, Start, is empty, so it does nothing.
 */
using UnityEngine;

public class ScreenResolution : MonoBehaviour {
    void Start() {
    }
}
