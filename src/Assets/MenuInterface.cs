/*
 * Draws the main menu with Unity's immediate-mode GUI on every OnGUI call, switching on a private
 * state field between a start screen, legal text, credits and a placeholder screen. Start-screen
 * buttons either change that state or leave the menu: quit exits the application, and play shows
 * the loading interface and then loads a scene. The legal and credits views each offer a back
 * button that returns to the start screen. Scroll positions for the two text views live in fields
 * so that they persist between calls, because everything is redrawn each time.
 */
using System;
using UnityEngine;

/// <summary>
/// This class creates all the GUI for the menu
/// </summary>
public class MenuInterface : Singleton<MenuInterface>
{
    #region public members
    public Texture2D mBlack;
    public Texture2D mQuitIcon;
    public GUISkin mSkin;
    public Texture mLogos;
    public TextAsset mLegalInfo;
    public TextAsset mCredits;
    #endregion

    #region private members
    /// <summary>
    /// Read and written only inside OnGUI, so a button click changes which case is drawn on the
    /// next GUI pass.
    /// </summary>
    private MenuInterfaceState mState = MenuInterfaceState.StartScreen;
    /// <summary>
    /// Gap below screen center where the start screen's button block begins; the placeholder
    /// screen's back button and label area also start at this height.
    /// </summary>
    private float CENTER_TO_GUI_AREA = 130; // pixels
    /// <summary>
    /// Holds the value returned by BeginScrollView and passes it back on the next call; without
    /// storing it, the view would snap back to the top on every pass.
    /// </summary>
    private Vector2 mvLegalInfoScroll;
    private Vector2 mvCreditsScroll;
    #endregion

    /// <summary>
    /// Unity can call this several times per frame, once per GUI event, so every Begin call in each
    /// case must be matched by its End call in the same order.
    /// </summary>
    public void OnGUI()
    {
        GUI.skin = mSkin;
        // The depth comes from a shared global so that this menu layers consistently against other
        // OnGUI scripts.
        GUI.depth = Globals.GUI_DEPTH_MENU_INTERFACE;

        switch (mState)
        {
            case MenuInterfaceState.StartScreen:
                // The logos shrink to the screen width but never scale up, and the height keeps
                // the aspect ratio. With a 2048x512 texture on a 1024-wide screen, the width is
                // 1024 and the height is round(1024/2048*512) = 256.
                int iLogosPixelWidth = Mathf.Min(mLogos.width, Screen.width);
                // The float cast matters: integer division would give 0 whenever the drawn width
                // is smaller than the texture width.
                int iLogosPixelHeight = Mathf.RoundToInt((float)iLogosPixelWidth / mLogos.width * mLogos.height);


                // Centers the logos horizontally and rests their bottom on the screen's bottom
                // edge.
                GUI.DrawTexture(new Rect(Screen.width / 2 - iLogosPixelWidth / 2,
                                         Screen.height - iLogosPixelHeight,
                                         iLogosPixelWidth, iLogosPixelHeight), mLogos);

                GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));

                // Pushes the button row to half the screen height plus the offset, and the
                // flexible spaces share out whatever room is left.
                GUILayout.Space(Screen.height / 2 + CENTER_TO_GUI_AREA);
                GUILayout.FlexibleSpace();

                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();

                if (GUILayout.Button(new GUIContent(Localized.Text("#menu.quit", "blue"), mQuitIcon), mSkin.FindStyle("MenuButton"), GUILayout.Width(200)))
                    Application.Quit();

                // "play" button
                if (GUILayout.Button(Localized.Text("#menu.play", "blue"), mSkin.FindStyle("BigMenuButton"), GUILayout.Width(465)))
                {
                    // The loading interface is turned on before LoadLevel so that it is showing
                    // while the scene changes.
                    LoadingInterface.Active = true;
                    Application.LoadLevel("Game04");
                }

                GUILayout.BeginVertical();
                
                if (GUILayout.Button(Localized.Text("#menu.legal", "blue"), mSkin.FindStyle("SmallMenuButton"), GUILayout.Width(200)))
                    mState = MenuInterfaceState.Legal;

                if (GUILayout.Button(Localized.Text("#menu.credits", "blue"), mSkin.FindStyle("SmallMenuButton"), GUILayout.Width(200)))
                    mState = MenuInterfaceState.Credits;
                
                GUILayout.EndVertical();

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                GUILayout.FlexibleSpace();

                GUILayout.Space(100);

                GUILayout.EndArea();
                break;
            case MenuInterfaceState.Legal:
            
                // The area starts one pixel off screen and is two pixels wider and taller, so the
                // scroll view's edges fall just outside the visible screen.
                GUILayout.BeginArea(new Rect(-1, -1, Screen.width + 2, Screen.height + 2));
                mvLegalInfoScroll = GUILayout.BeginScrollView(mvLegalInfoScroll);
                GUILayout.BeginHorizontal();
                GUILayout.Space(50);
                // Replaces the "#version" placeholder in the text asset with the current version
                // string, redone on every GUI pass.
                GUILayout.Label(mLegalInfo.text.Replace("#version", Version.Instance.mstrVersion), mSkin.FindStyle("LegalInfo"));
                GUILayout.EndHorizontal();
                GUILayout.EndScrollView();
                GUILayout.EndArea();

                // Drawn after the area with an absolute Rect, this is a 50x200 strip on the left
                // edge, centered vertically and laid over the scroll view.
                if (GUI.Button(new Rect(0, Screen.height / 2 - 100, 50, 200), string.Empty, mSkin.FindStyle("BackButton")))
                    mState = MenuInterfaceState.StartScreen;
               
                break;
            case MenuInterfaceState.Credits:
            
                GUILayout.BeginArea(new Rect(-1, -1, Screen.width + 2, Screen.height + 2));
                mvCreditsScroll = GUILayout.BeginScrollView(mvCreditsScroll);
                GUILayout.BeginHorizontal();
                GUILayout.Space(50);
                // Credits reuse the "LegalInfo" style, so both text screens look the same.
                GUILayout.Label(mCredits.text.Replace("#version", Version.Instance.mstrVersion), mSkin.FindStyle("LegalInfo"));
                GUILayout.EndHorizontal();
                GUILayout.EndScrollView();
                GUILayout.EndArea();


                if (GUI.Button(new Rect(0, Screen.height / 2 - 100, 50, 200), string.Empty, mSkin.FindStyle("BackButton")))
                    mState = MenuInterfaceState.StartScreen;
               
                break;
            case MenuInterfaceState.ScreenNotYetImplemented:
                // The back button's top sits at center plus the offset, and the label is centered
                // within the lower area that begins at that same height.
                if (GUI.Button(new Rect(0, Screen.height / 2 + CENTER_TO_GUI_AREA, 50, 200), string.Empty, mSkin.FindStyle("BackButton")))
                    mState = MenuInterfaceState.StartScreen;
               
                GUILayout.BeginArea(new Rect(0, Screen.height / 2 + CENTER_TO_GUI_AREA,
                                             Screen.width, Screen.height / 2 - CENTER_TO_GUI_AREA));

                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.BeginVertical();
                GUILayout.FlexibleSpace();
                GUILayout.Label(Localized.Text("#menu.notimplemented", "blue"), mSkin.FindStyle("MenuLabel"));
                GUILayout.FlexibleSpace();
                GUILayout.EndVertical();
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();

                GUILayout.EndArea();
                break;
        }
    }
}
