/*
 * Singleton that draws its version string in the top-right corner: the horizontal flexible space
 * pushes the label right, and the vertical one keeps it at the top.
 */
using UnityEngine;

public class Version : Singleton<Version> {
    public string mstrVersion = "v0.01.00";

    void Start() {
        
    }
    
    void OnGUI() {
        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.Label(mstrVersion);
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.EndArea();
    }
}
