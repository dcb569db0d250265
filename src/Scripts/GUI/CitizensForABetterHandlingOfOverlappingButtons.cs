using UnityEngine;
using System.Collections.Generic;

// GUI.Button for buttons that may overlap: only the front-most one (the last drawn) under the mouse takes the click.
// Unity gives a click to every button under the mouse, so the rects drawn in the last Repaint pass are remembered:
// the k-th call of another pass is the k-th rect drawn, and it yields to any rect drawn after it under the mouse.
public static class CitizensForABetterHandlingOfOverlappingButtons
{
	private static List<Rect> mlRepaintRects = new List<Rect>();
	private static int miRepaintFrame = -1;
	private static int miPassFrame = -1;
	private static EventType mPassType;
	private static int miCallIndex;

	public static bool Button(Rect rect, Texture image, GUIStyle style)
	{
		bool bPressed = GUI.Button(rect, image, style);

		if (Event.current.type == EventType.Repaint)
		{
			if (miRepaintFrame != Time.frameCount)
			{
				miRepaintFrame = Time.frameCount;
				mlRepaintRects.Clear();
			}
			mlRepaintRects.Add(rect);
			return bPressed;
		}

		if (miPassFrame != Time.frameCount || mPassType != Event.current.type)
		{
			miPassFrame = Time.frameCount;
			mPassType = Event.current.type;
			miCallIndex = 0;
		}
		int iIndex = miCallIndex++;
		if (!bPressed)
			return false;

		Vector2 vMouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		for (int i = iIndex + 1; i < mlRepaintRects.Count; i++)
		{
			if (mlRepaintRects[i].Contains(vMouse))
				return false;
		}
		return true;
	}
}
