/*
 * Draws a parallax scene on each GUI pass: two background layers, a centered train texture, then
 * the foreground, so the draw order decides what overlaps what. Update advances each layer's
 * offset by elapsed time times that layer's speed, and OnGUI tiles each layer horizontally
 * starting from its offset.
 */
using UnityEngine;

public class ScrollingLandscape : MonoBehaviour {
    
    public Texture2D mForeground;
    public Texture2D mTrain;
    public Texture2D mBackground1;
    public Texture2D mBackground2;
    
    private float fOffsetForeground = 0.0f;
    private float fOffsetBackground1 = 0.0f;
    private float fOffsetBackground2 = 0.0f;

    private float SPEED_FOREGROUND = 1000.0f;
    private float SPEED_BACKGROUND1 = 100.0f;
    private float SPEED_BACKGROUND2 = 20.0f;
    
    void OnGUI() {
        GUI.depth = Globals.GUI_DEPTH_SCROLLING_LANDSCAPE;
        
        DisplayLayer(mBackground2, fOffsetBackground2);
        DisplayLayer(mBackground1, fOffsetBackground1);
        GUI.DrawTexture(new Rect(Screen.width / 2 - mTrain.width / 2, Screen.height / 2 - mTrain.height / 2, mTrain.width, mTrain.height), mTrain);
        DisplayLayer(mForeground, fOffsetForeground);
    }
    
    private void DisplayLayer(Texture2D textureLayer, float fOffset) {
        // Tiles start at minus the offset and step by the texture width until past the right edge;
        // e.g. width 512 and offset 100 give x = -100, 412, 924 and so on.
        for (float x = -fOffset; x < Screen.width; x += textureLayer.width) {
            GUI.DrawTexture(new Rect(x, Screen.height / 2 - textureLayer.height / 2, textureLayer.width, textureLayer.height), textureLayer);
        }
    }
    
    private void Update() {
        // The modulo keeps each offset within [0, texture width), so the first tile always starts
        // at or left of the screen edge.
        fOffsetForeground = (fOffsetForeground + Time.deltaTime * SPEED_FOREGROUND) % mForeground.width;
        fOffsetBackground1 = (fOffsetBackground1 + Time.deltaTime * SPEED_BACKGROUND1) % mBackground1.width;
        fOffsetBackground2 = (fOffsetBackground2 + Time.deltaTime * SPEED_BACKGROUND2) % mBackground2.width;
    }
}
