/*
 * Draws a full-screen black overlay with a centered localized loading label while a flag is set;
 * callers switch it on through the static setter, and it switches itself off once a new level has
 * loaded.
 */
using UnityEngine;

public class LoadingInterface : Singleton<LoadingInterface>
{
	public bool mbActive = false;
	public GUISkin mSkin;

	public Texture2D mBlack;
	public override void AwakeSingleton()
	{
		// Survives scene changes, so the overlay keeps drawing during the load and still receives
		// the level-loaded callback.
		DontDestroyOnLoad(gameObject);
	}
	
	public static bool Active
	{
		set
		{
			Singleton<LoadingInterface>.Instance.mbActive = value;
		}
	}

	void OnGUI()
	{
		GUI.skin = mSkin;	
		GUI.depth = Globals.GUI_DEPTH_LOADING;
		
		if (mbActive)
		{
			Rect rectFullScreen = new Rect(0, 0, Screen.width, Screen.height); 
		
			GUI.DrawTexture(rectFullScreen, mBlack);

			// Draw the loading message in the middle of the screen.
			GUILayout.BeginArea(rectFullScreen);
			
			GUILayout.BeginHorizontal();
			GUILayout.FlexibleSpace();
			GUILayout.BeginVertical();
			GUILayout.FlexibleSpace();
			GUILayout.Label(Localized.Text("#interface.loading", "blue"), mSkin.FindStyle("MenuLabel"));
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();

			GUILayout.EndArea();
		}
	}

	private void OnLevelWasLoaded(int iLevel)
	{
		if (mbActive)
		{
			mbActive = false;
		}
	}
}
