using UnityEngine;

/// The class that controls the user interface during the ingame scene
public class IngameInterface : Singleton<IngameInterface> 
{	
#region Declarations
	/// <summary>
	/// Any value other than Default counts as dragging for IsDragging and blocks the hover raycast
	/// in Update.
	/// </summary>
	public enum InputStatus
	{
		Default,
		DraggingRail,
		DraggingRailVertically,
		DraggingSlider
	}
#endregion

#region Public stuff (that appear in the mainboard inspector)
	/// The cameras that will switch dynamically when a user changes the input mode
	public PivotCamera mPivotCameraMoveMode;
	public PivotCamera mPivotCameraDigMode;

	public Camera mDjinnCamera;		// A reference to the camera that displays the Djinn character (for intro/outro cinematic briefings, for example)

	// Mouse icon
	public Texture2D mCursorDefault;
	public Texture2D mCursorMove;
	public Texture2D mCursorMove_focus;
	public Texture2D mCursorTalk;
	public Texture2D mCursorVertical;
	public Texture2D mCursorVertical_focus;
	public Texture2D mCursorHorizontal;
	public Texture2D mCursorHorizontal_focus;
	
	public Railroad mRailroad;									// A reference to the Railroad
	private InputStatus mInputStatus = InputStatus.Default;		// The current input's status (default, dragging rail, dragging slider for zoom, etc)
	
	private InputMode mInputMode = InputMode.HideAll;	// The current mode of interaction between the user and the game environment
	public Texture2D[] maIcons;							// Textures for icons
	public Texture2D mIconTest; 						// Texture for icons
	public Texture2D mIconStopTest; 					// Texture for icons
	public Texture2D mIconCost; 						// Texture for icons
	public Texture2D mIconHideCost; 					// Texture for icons
	public Texture2D mIconQuit; 						// Texture for icons
	
	public Texture2D mShift_on;
	public Texture2D mShift_off;

	// An array of labels for the 3 buttons
	private string[] maLabels = new string[] { "#menu.game.move", "#menu.game.dig", "#menu.game.structures" }; 
	
	/// <summary>
	/// Indexed by (int)InputMode, like maLabels and maIcons. Move, Dig and Structures must map to
	/// 0, 1 and 2 in that order.
	/// </summary>
	private bool[] maModeIsVirgin = new bool[] { true, true, true }; 						// This bool will be true while the user has performed no modification (moving rails) and will be false right after any change. It switches back to true when the mode is undone

	private readonly float PIVOT_SCROLL_LIMIT = 5f;		// How much can the camera pivot horizontally to see other parts of the terrain
	private readonly float DIALOG_ZOOM = -1.5f;			// How much the camera zooms on a character when engaged in a dialog
	private readonly float MAX_ZOOM = -5f;				// How much is the camera at its farest position from the Pivot
	private readonly float MIN_ZOOM = -7f;				// How much is the camera at its closest position from the Pivot
	private readonly float ZOOM_SPEED = 4f;				// The speed at wich the zoom slides up and down the slider
	private readonly float TRANSITION_TIME = 1.0f;		// The time needed for a smooth transition such as zooming during dialog 
	private readonly float ANGLE_NEAR = 40f;			// The angle on which the camera rests when the zooms is at its highest (on easy levels with a lot of level)
	private readonly float ANGLE_FAR = 80f; 			// The angle on which the camera rests when the zooms is at its lowest (ex: on intermediate levels with a lot of landscape)
	private readonly float ANGLE_NEAR_DIGGING = 20f; 	// The angle on which the camera rests when the zooms is at its highest (on easy levels with a lot of level)
	private readonly float ANGLE_FAR_DIGGING = 60f; 	// The angle on which the camera rests when the zooms is at its lowest (ex: on intermediate levels with a lot of landscape)
	
	private readonly float CHANGE_PITCH_SPEED = 180f; 	// The speed at which the camera will change its pitch when a character talks
	private readonly float DIALOG_VERTICAL_OFFSET = -0.2f; // How much the camera is shifted vertically during a dialog

	private float mfTargetCameraPitchAngle;				// The target pitch angle when the camera is zooming up or down (as in dialogs)
	
	private Vector3 mvPivotPositionBeforeDialog; 		// Keeps the pivot's position so it can return to it when the dialog ends
	private float mfZoomBeforeDialog; 					// Same than above for the zoom

	private Vector3 mvPivotPositionDuringDialog; 		// Keeps the pivot's position so it can return to it when the dialog ends
	private float mfTransitionProgress; 				// How long since Djinn and other characters start talking
	
	private Vector3 mvLastDragPosition;					// Last know mouse position (while dragging a rail)
	public GUISkin mSkin; 								// The skin that is applied to all the GUI elements (to follow the coloring guidelines)

	private float HEAD_ELEVATION_FACTOR = 0.16f; 		// How much above the center of a character should we sit the speaking bubble
	public float SMILEY_ALTITUDE = 0.42f; 				// How much above a character should we sit the smiley icon

	public GameObject mRootLandscapeObjects;			// A reference to the game object containing the landscape objects (to switch to a cut-away or normal representation when starting to dig)

	public Texture2D[] maSmileysByMood; 				// An array of texture representing the different smileys icon for mood

	private bool mbRight;								// Is the Turn Right button Down
	private bool mbLeft;								// Is the Turn left button down	

	public Texture2D mtMoneySign; 						// The image representing a sign displaying the left cost

	private int miUnlockedButtons = 0; 					// How many of the three mode button should be available to the player (used by the tutorial)
	private bool mbUnlockedShift = false;				// Whether the Shift Touch button is unlocked
	private bool mbUnlockedTest = false; 				// Whether the Test button is unlocked
	
	private bool mbCosts = false; 		// Should we show the costs textures above the link nodes
	private bool mbTesting = false; 		// Are we testing the train in the level right now	

	private CursorMode mCursorMode = CursorMode.Auto;	// The mode of the cursor

	bool mbCheatCodeUnlockAll = false; 		

	public Texture2D mBlackVeil;						// The veil drawn over the screen while calculating
	public Texture2D[] maBusyIconFrames;				// The frames of the animated busy icon

	public Material mTrackMaterial;						// The material of the track (colored when the track has the focus)
	public Color mTrackDefaultColor;					// The color of the track without focus
	public Color mTrackFocusColor;						// The color of the track with focus
	
#endregion

#region Private stuff (accessible in the code) 
	/// <summary>
	/// Only Windows platforms recolour the track material. Elsewhere setting this does nothing.
	/// </summary>
	private bool TrackFocus 
	{
		set
		{
			switch (Application.platform)
			{
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.WindowsWebPlayer:
			case RuntimePlatform.WindowsEditor:
				if (value) mTrackMaterial.color = mTrackFocusColor;
				else mTrackMaterial.color = mTrackDefaultColor;
				break;
			}
		}
	}
#endregion
	
#region Monobehaviour implementations
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{		
		Character.ClearStaticStuff(); // Clear ALL the Character static stuff (for future loading) because the family will change (new characters, new level, etc)
	}

	// Use this for initialization
	void Start () 
	{
		TrackFocus = false;
		PivotCamera.ActiveCamera = mPivotCameraMoveMode; // Start with the pan camera
	}

    /// <summary>
    /// True while idle or dragging a rail horizontally. False during a vertical drag or a slider
    /// drag.
    /// </summary>
    public bool ShallIDisplayStats
    {
        get
        {
            switch (mInputStatus)
            {
                case InputStatus.Default:
                case InputStatus.DraggingRail:
                    return true;

                default:
                    return false;
            }
        }
    }

	public InputStatus CurrentInputStatus
	{
		get
		{
			return mInputStatus;
		}
		
		set
		{
			mInputStatus = value;
		}
	}

	/// <summary>
	/// Marks the mode as modified, which shows its undo button in OnGUI. Only modes whose integer
	/// value is 0 to 2 have an entry.
	/// </summary>
	public void Deflower(InputMode mode)
	{
		maModeIsVirgin[(int)mode] = false;
	}

	/// <summary>
	/// Called after an undo so the undo button disappears and the lock rules in OnGUI treat the
	/// mode as untouched again.
	/// </summary>
	public void MakeVirgin(InputMode mode)
	{
		maModeIsVirgin[(int)mode] = true;
	}

	public bool IsVirgin(InputMode mode)
	{
		return maModeIsVirgin[(int)mode];
	}

	public InputMode InputMode 
	{
		get
		{
			return mInputMode;
		}
		
		// The mode buttons in OnGUI write mInputMode directly and call the mesh refresh themselves
		// after the switch.
		set
		{
			mInputMode = value;
			Singleton<Railroad>.Instance.ShowOrHideMeshesAccordingToMode(); // Each time the user input the show/hide the tracks
		}
	}

	/// Returns a boolean indicating whether the train is going back and forth along the track 
	public bool IsTesting
	{
		get
		{
			return mbTesting;
		}
	}

	public bool DisplayCosts
	{
		get
		{
			return mbCosts;
		}
	}

	public bool IsDragging
	{
		get
		{
			return (mInputStatus != InputStatus.Default);
		}
	}

	/// How many buttons should be unlocked (tutorial only)
	public int UnlockedButtons
	{
		get
		{
			return miUnlockedButtons;
		}

		set
		{
			miUnlockedButtons = value;
		}
	}

	/// Should the Shift Button be unlocked
	public bool UnlockedShift
	{
		get
		{
			return mbUnlockedShift;
		}
		
		set
		{
			mbUnlockedShift = value;
		}
	}

	/// Should the Test Button be unlocked
	public bool UnlockedTest
	{
		get
		{
			return mbUnlockedTest;
		}
		
		set
		{
			mbUnlockedTest = value;
		}
	}

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update () 
	{
		// During the tutorial introduction the cursor, track focus and targeted character are left
		// as they were in the last frame.
		if (Singleton<Djinn>.Instance.IsInTutorialIntroduction) 
		{
			return;
		}

		// Once set, the cheat stays on for the life of this component.
		if (Application.isEditor && Input.GetKeyDown(KeyCode.F1)) 
		{
			mbCheatCodeUnlockAll = true;
		}
		// Cleared every frame so a character stays targeted only while it is under the cursor in
		// Move mode.
		Character.TargetedCharacter = null; // By default, no character is target by the mouse cursor, except if there is one when we raycast.
		switch (mInputStatus)
		{
			case InputStatus.Default:  // If we are not OrbitingCamera nor dragging a rail...			
				// Let's see if the player clicked somewhere (cast a ray in the scene)
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit = new RaycastHit();
				// This first raycast picks drag targets and characters. The Slider layer is only
				// tested for the cursor in the second pass.
				int iLayerMask = 1 << LayerMask.NameToLayer("Track") | 1 << LayerMask.NameToLayer("Character");
				if (Physics.Raycast(ray, out hit, 1000, iLayerMask)) 
				{
					switch(LayerMask.LayerToName(hit.collider.gameObject.layer)) // It may hit a certain object depending on which layer is mask
					{
						case "Track":
							if(Input.GetMouseButtonDown(0)) // If it is a left button
							{
								switch(mInputMode)
								{
									case InputMode.Move:
										mInputStatus = InputStatus.DraggingRail;
										mvLastDragPosition = Input.mousePosition;
										// The second argument is true only for the vertical (Dig)
										// drag, matching the flag given to OnDraggingFinished.
										mRailroad.OnDraggingStarted(hit.point, false);
										// The mode is marked modified on press, even if the rail
										// never moves, so its undo button appears after any grab.
										Deflower(InputMode.Move);
										break;
									case InputMode.Dig: // We're digging
										mInputStatus = InputStatus.DraggingRailVertically;
										mvLastDragPosition = Input.mousePosition;
										mRailroad.OnDraggingStarted(hit.point, true);
										Deflower(InputMode.Dig);
										break;
									case InputMode.Structures: // We're placing structures
										break;
								}
							}
							break;
							
						case "Character":
							if(mInputMode == InputMode.Move) 
							{
								// The collider sits on a child object, and the Character component
								// is on its parent.
								Character.TargetedCharacter = hit.collider.transform.parent.GetComponent<Character>();
							}
							break;
					}
				}
				break;
				
			case InputStatus.DraggingRail: // If we are dragging a rail...			
				if (Input.GetMouseButtonUp(0)) // And the mouse button goes up...
				{
					// Stop dragging a rail
					mInputStatus = InputStatus.Default;
					mRailroad.OnDraggingFinished(false);
				}
				else
				{
					// OnDragging runs only when the mouse moved since the last call, not every
					// frame of the drag.
					if (Input.mousePosition != mvLastDragPosition)
					{
						// Call a function to show in 3D the movement of the rail
						mRailroad.OnDragging();
						mvLastDragPosition = Input.mousePosition;
					}
				}
				break;
			
			case InputStatus.DraggingRailVertically:
				if (Input.GetMouseButtonUp(0)) // And the mouse button goes up...
				{
					// Stop dragging a rail
					mInputStatus = InputStatus.Default;
					mRailroad.OnDraggingFinished(true);
				}
				else
				{
					if (Input.mousePosition != mvLastDragPosition)
					{
						// Call a function to show in 3D the movement of the rail
						mRailroad.OnDraggingVertically();
						mvLastDragPosition = Input.mousePosition;
					}
				}
				break;
		}
		
		// Focus is reset each frame and set again below only while the cursor hovers a track, so
		// the highlight never sticks.
		TrackFocus = false;
		
		// Runs after the input switch so a drag started or ended this frame already shows its
		// cursor.
		switch (mInputStatus)
		{
			case InputStatus.Default: // If we are not OrbitingCamera nor dragging a rail...			
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit = new RaycastHit();
				int iLayerNumberTrack = LayerMask.NameToLayer("Track");
				int iLayerNumberSlider = LayerMask.NameToLayer("Slider");
				// The layers differ, so adding the two bits equals OR-ing them.
				int iLayerMask = (1 << iLayerNumberTrack) + (1 << iLayerNumberSlider);
				if (Physics.Raycast(ray, out hit, 1000, iLayerMask))
				{
					switch (mInputMode)
					{
						case InputMode.Move:
							// The hotspot is 16,16 pixels from the top-left of the texture. The
							// default cursor uses its top-left corner.
							Cursor.SetCursor(mCursorMove, new Vector2(16, 16), mCursorMode);
							TrackFocus = true;
							break;
						
						case InputMode.Dig:
							// In Dig mode only a track hit gets focus. A slider hit shows the
							// horizontal cursor without highlighting the track.
							if (hit.collider.gameObject.layer == iLayerNumberTrack)
							{
								Cursor.SetCursor(mCursorVertical, new Vector2(16, 16), mCursorMode);
								TrackFocus = true;
							}
							else
							{
								Cursor.SetCursor(mCursorHorizontal, new Vector2(16, 16), mCursorMode);
							}
							break;
						
						default:
							Cursor.SetCursor(mCursorDefault, Vector2.zero, mCursorMode);
							break;
					}
				}
				else
				{
					Cursor.SetCursor(mCursorDefault, Vector2.zero, mCursorMode);
				}
				break;
				
			case InputStatus.DraggingRail:
				Cursor.SetCursor(mCursorMove_focus, new Vector2(16, 16), mCursorMode);
				break;
				
			case InputStatus.DraggingRailVertically:
				Cursor.SetCursor(mCursorVertical_focus, new Vector2(16, 16), mCursorMode);
				break;
				
			// DraggingSlider is entered only through the CurrentInputStatus setter.
			case InputStatus.DraggingSlider:
				Cursor.SetCursor(mCursorHorizontal_focus, new Vector2(16, 16), mCursorMode);
				break;
		}
	}
	
#endregion

	private void OnGUI() 
	{
		if (mbCosts) 
		{
			foreach (Vector3 vPoint in Singleton<Railroad>.Instance.mvCostsSigns)
			{
				DisplayCostSigns(vPoint, mtMoneySign);
			}
		}
		
		// Built before the branch because both the introduction screen and the in-game bar show
		// this button.
		GUIContent gcLeaveGame = new GUIContent(Localized.Text("#menu.game.start", "blue"), mIconQuit);
		if (Singleton<Djinn>.Instance.IsInTutorialIntroduction) 
		{
			GUI.depth = Globals.GUI_DEPTH_DJINN;
			// OnGUI runs several times per frame (layout, repaint, input events). Rendering only
			// on Repaint draws the Djinn once per frame.
			if (Event.current.type == EventType.Repaint && mDjinnCamera != null) 
			{
				mDjinnCamera.Render();
			}

			GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
			GUILayout.FlexibleSpace();
			if (GUILayout.Button(gcLeaveGame, mSkin.FindStyle("BigFatToggleButton")))
			{
				LoadingInterface.Active = true;
				Character.ClearStaticStuff();
				Application.LoadLevel("StartMenu");
			}
			GUILayout.EndArea();
		}
		else
		{
			GUI.depth = Globals.GUI_DEPTH_INGAME_GUI;
			
			if (mInputMode == InputMode.Calculating)
			{
				GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), mBlackVeil);
				// Animates at 5 frames per second. At Time.time 2.3 with 4 frames: floor(11.5) =
				// 11, 11 % 4 = 3. An empty maBusyIconFrames makes the modulo throw.
				int iBusyIconFrame = Mathf.FloorToInt(Time.time * 5f) % maBusyIconFrames.Length;
				Texture tIconBusy = maBusyIconFrames[iBusyIconFrame];
				// Integer halves of the texture size centre the icon. A 64×64 icon on 1024×768
				// lands at (480, 352).
				Rect rCenteredBusyRect = new Rect(Screen.width/2 - tIconBusy.width/2, Screen.height/2 - tIconBusy.height/2, tIconBusy.width, tIconBusy.height);
				GUI.DrawTexture(rCenteredBusyRect, tIconBusy);
			}
			else
			{
				bool bShouldLockDigButton = false;
				bool bShouldLockStructureButton = false;
				
				switch(mInputMode)
				{
					case InputMode.Move:
						// From Move, Dig is locked on a blocking problem, or on any problem while
						// Dig is still untouched. Structures is locked while both Dig and
						// Structures are untouched. The tutorial locks both.
						if(Singleton<SimpleEvaluator>.Instance.IsThereAnyBlockingProblem() || (Singleton<SimpleEvaluator>.Instance.IsThereAnyProblem() && maModeIsVirgin[(int)InputMode.Dig])) 
						{
							bShouldLockDigButton = true;
						}
						if(maModeIsVirgin[(int)InputMode.Dig] && maModeIsVirgin[(int)InputMode.Structures]) 
						{
							bShouldLockStructureButton = true;
						}
						if (Singleton<Djinn>.Instance.IsInTutorial)
						{
							bShouldLockDigButton = true;
							bShouldLockStructureButton = true;
						}
						break;
				
					case InputMode.Dig:
						// From Dig, Structures is locked on a blocking problem. It is also locked
						// while Structures is untouched and there is a problem or Dig is
						// untouched.
						if (Singleton<SimpleEvaluator>.Instance.IsThereAnyBlockingProblem() || 
							((Singleton<SimpleEvaluator>.Instance.IsThereAnyProblem() || maModeIsVirgin[(int)InputMode.Dig]) &&
							maModeIsVirgin[(int)InputMode.Structures])) 
						{
							bShouldLockStructureButton = true;
						}
						break;
					
					case InputMode.Structures:
						break;
				}

				GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
				GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace(); 
				// Stops at the first mode whose index reaches miUnlockedButtons. 0 shows no
				// button, 1 shows Move, 2 shows Move and Dig, 3 or more shows all. The cheat
				// ignores the count.
				for (InputMode mode = InputMode.Move; (int)mode <= (int)InputMode.Structures && ((int)mode < miUnlockedButtons || mbCheatCodeUnlockAll); mode++)
				{
					GUILayout.BeginVertical();
					if (!mbCheatCodeUnlockAll)
					{
						if((mode == InputMode.Dig && bShouldLockDigButton) || (mode == InputMode.Structures && bShouldLockStructureButton))
						{ 
							// Greys out the toggle. GUI.enabled is restored after the toggle so
							// the lock never spills onto the undo button or the next mode.
							GUI.enabled = false;
						}
					}
					
					bool bIsCurrentMode = (mode == mInputMode);
					GUIContent gcCurrent = new GUIContent(Localized.Text(maLabels[(int)mode], "blue"), maIcons[(int)mode]);
					bool bIsPressed = GUILayout.Toggle(bIsCurrentMode, gcCurrent, mSkin.FindStyle("BigFatToggleButton"));
					// Clicking the already active mode does nothing, so a mode cannot be switched
					// off.
					if (!bIsCurrentMode)
					{
						if (bIsPressed)
						{
							switch(mode) // First we test which button has been pressed
							{
							case InputMode.Move:
								mInputMode = mode;
								PivotCamera.ActiveCamera = mPivotCameraMoveMode;
								// Reactivates every direct child of the landscape root. Deeper
								// objects keep their own active flags.
								foreach (Transform T in mRootLandscapeObjects.transform)
								{
									T.gameObject.SetActive(true);
								}
								break;

							case InputMode.Dig:
								// The button goes through Calculating, which draws the veil and
								// hides the buttons. Dig itself is set by OnCalculatingFinished.
								mInputMode = InputMode.Calculating;
								Singleton<Railroad>.Instance.BuildTrack(Railroad.DO_CUT_LANDSCAPE_IN_TWO | Railroad.DO_APPLY_STRUCTURES);
								break;

							case InputMode.Structures:
								// Structures shares the move-mode camera.
								PivotCamera.ActiveCamera = mPivotCameraMoveMode;
								mInputMode = mode;
								foreach (Transform T in mRootLandscapeObjects.transform)
								{
									T.gameObject.SetActive(true);
								}
								break;
							}
							Singleton<Railroad>.Instance.ShowOrHideMeshesAccordingToMode();
						}
					}
					GUI.enabled = true;

					if (!maModeIsVirgin[(int)mode])
					{
						if (bIsCurrentMode)
						{
							// The key is built from the mode index, e.g. "#menu.game.undo.0" for
							// Move. Undo is offered only for the active mode once it has been
							// modified.
							if (GUILayout.Button(Localized.Text("#menu.game.undo." + (int)mode, "blue"), mSkin.FindStyle("UndoButton")))
							{
								Singleton<Railroad>.Instance.ResetMode(mode);
								maModeIsVirgin[(int)mode] = true;
							}
						}
					}

					GUILayout.EndVertical();
				}

				
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				GUILayout.EndArea();
				
				GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
				GUILayout.BeginHorizontal();
				
				GUILayout.FlexibleSpace();

				// The cost toggle stays hidden until at least one mode button is unlocked.
				if (Singleton<IngameInterface>.Instance.UnlockedButtons == 0)
				{}
				else
				if (!mbCosts) 
				{
					GUIContent gcShowCost = new GUIContent("Afficher les coûts", mIconCost);
					if (GUILayout.Button(gcShowCost, mSkin.FindStyle("BigFatToggleButton")))
					{
						mbCosts = true;
					}
				}
				else 
				{
					GUIContent gcHideCost = new GUIContent("Cacher les coûts", mIconHideCost);
					if (GUILayout.Button(gcHideCost, mSkin.FindStyle("BigFatToggleButton")))
					{
						mbCosts = false;
					}
				}

				if (!mbUnlockedTest && !mbCheatCodeUnlockAll)
				{
					// Reserves the button's width so the layout does not shift when Test unlocks.
					GUILayout.Space(mSkin.FindStyle("BigFatToggleButton").fixedWidth);
				}
				else 
				if (!mbTesting) 
				{
					GUIContent gcTest = new GUIContent(Localized.Text("#menu.game.test", "blue"), mIconTest);
					if (GUILayout.Button(gcTest, mSkin.FindStyle("BigFatToggleButton")))
					{
						mbTesting = true;
					}
				}
				else 
				{
					GUIContent gcStopTest = new GUIContent(Localized.Text("#menu.game.stop", "blue"), mIconStopTest);
					if (GUILayout.Button(gcStopTest, mSkin.FindStyle("BigFatToggleButton")))
					{
						mbTesting = false;
					}
				}
				GUILayout.EndHorizontal();
				GUILayout.EndArea();

				GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
				GUILayout.FlexibleSpace();

				GUILayout.BeginHorizontal();
				if (GUILayout.Button(gcLeaveGame, mSkin.FindStyle("BigFatToggleButton"))) 
				{
					LoadingInterface.Active = true;
					Application.LoadLevel("StartMenu");
				}
				
				if (!Singleton<Djinn>.Instance.IsInTutorial)
				{
					GUILayout.Space(30);
					if (PivotCamera.ActiveCamera == mPivotCameraMoveMode)
					{
						// The assignment stores whether the button is held during this pass.
						// RepeatButton is true on every pass while held.
						if(mbRight = GUILayout.RepeatButton("", mSkin.FindStyle("RotateClockwise")))
						{
							mPivotCameraMoveMode.Yaw(PivotCamera.YawStatus.LEFT);
						}
						
						GUILayout.FlexibleSpace();
						
						if(mbLeft = GUILayout.RepeatButton("", mSkin.FindStyle("RotateCounterClockwise")))
						{
							mPivotCameraMoveMode.Yaw(PivotCamera.YawStatus.RIGHT);
						}
						
						// Yaw stops only when neither rotate button is held.
						if (!mbLeft && !mbRight)
						{
							mPivotCameraMoveMode.Yaw(PivotCamera.YawStatus.ZERO);
						}
					}
					else
					{
						GUILayout.FlexibleSpace();
					}
				}
				
				GUILayout.Space(150);
				GUILayout.EndHorizontal();
				GUILayout.EndArea();
				}
			// Rendered after the in-game GUI, on Repaint only, as in the introduction branch.
			if (Event.current.type == EventType.Repaint && mDjinnCamera != null) 
			{
				mDjinnCamera.Render();
			}
		}
	}

	/// <summary>
	/// Displays a 2D image at a position in a 3D environment (ex: the image of a money sign at the spot where the user drags the rail to lay it down above a price node).
	/// </summary>
	/// <param name="vPoint">V point.</param>
	/// <param name="tSign">T sign.</param>
	private void DisplayCostSigns(Vector3 vPoint, Texture2D tSign)
	{
		Vector3 vScreenPosition = Camera.main.WorldToScreenPoint(vPoint);
		// The screen point has its origin at the bottom-left and GUI at the top-left. With a
		// height of 768, y = 100 becomes 668.
		vScreenPosition.y = Screen.height - vScreenPosition.y;
		var rSign = new Rect(vScreenPosition.x-tSign.width/2, vScreenPosition.y-tSign.height/2, tSign.width, tSign.height);
		GUI.DrawTexture(rSign, tSign);			
	}
	#region Interface events coming from the railroad interface and forwarded to the GUI for mode switching and additional textures
	public void OnCalculatingFinished()
	{
		mInputMode = InputMode.Dig; // Switch to the other mode
		PivotCamera.ActiveCamera = mPivotCameraDigMode;
		mRootLandscapeObjects.BroadcastMessage("OnEnterCutAwayView"); // Show the rock rather than the gravel and cut away the gravel landscape (borders mostly)
	}
	#endregion

#region Speech bubble stuff
	public void DisplaySpeechBubble(Character character)
	{
		Texture2D smiley = null;
		if (character.Mood != Mood.Indifferent)
		{
			smiley = maSmileysByMood[(int)character.Mood + 1]; // +1 because passed mood begin at -1
		}
		Vector3 vCharacterHeadPosition = Camera.main.WorldToScreenPoint(character.mModel.transform.position + (Vector3.up * SMILEY_ALTITUDE));
		vCharacterHeadPosition.y = Screen.height - vCharacterHeadPosition.y;
		// The area spans from the top of the screen down to the head. FlexibleSpace pushes the
		// bubble to its bottom so it sits just above the character.
		float fBubbleWidth = 900;
		Rect rBubbleArea = new Rect(vCharacterHeadPosition.x-fBubbleWidth*0.5f, 0, fBubbleWidth, vCharacterHeadPosition.y);

		// Uses the width measured on the previous repaint to keep the bubble on screen. For a
		// 300-wide bubble centred at x = 100, the area moves right by 50. On the first frame the
		// width is 0 and nothing is clamped.
		if (character.mTooltipRect.width > 0)
		{
			float fBubbleWidthNextFrame = character.mTooltipRect.width/2;
			if (rBubbleArea.center.x < fBubbleWidthNextFrame)
			{
				rBubbleArea.x += character.mTooltipRect.width/2 - rBubbleArea.center.x;
			}
			else 
			if (rBubbleArea.center.x > Screen.width - fBubbleWidthNextFrame)
			{
				rBubbleArea.x -= rBubbleArea.center.x - (Screen.width - fBubbleWidthNextFrame);
			}
		}

		GUILayout.BeginArea(rBubbleArea);
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginVertical(mSkin.GetStyle("Box"));
		GUILayout.BeginHorizontal();
		GUILayout.Label(Localized.Text(character.mlocName, "blue"), mSkin.GetStyle("Tooltip"));

		GUILayout.Label(smiley, mSkin.GetStyle("Tooltip"));
		GUILayout.EndHorizontal();
		if (character.Opinion != null) 
		{
			GUILayout.Label("", mSkin.FindStyle("-------"));
			GUILayout.Label(character.Opinion, mSkin.GetStyle("TooltipSmall"));
		}
		GUILayout.EndVertical();
		// Recorded on Repaint only, because during the layout pass GetLastRect does not return the
		// real rect.
		if (Event.current.type == EventType.Repaint)
		{
			character.mTooltipRect = GUILayoutUtility.GetLastRect();
			// GetLastRect is relative to the area, so x is replaced with the area's screen x.
			character.mTooltipRect.x = rBubbleArea.x;
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		// Measured from the area's left edge, so the triangle stays under the head even after the
		// area is shifted.
		GUILayout.Space(vCharacterHeadPosition.x-rBubbleArea.x);
		GUILayout.Label("", mSkin.GetStyle("DialogTriangle"));
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// Displays the speech bubble near the mouse cursor.
	/// </summary>
	public void DisplayTooltip(string strText)
	{
		Vector3 vMousePosition = Input.mousePosition;
		// Flips to GUI coordinates and adds 100, so the bubble's bottom edge sits 100 pixels below
		// the cursor.
		vMousePosition.y = Screen.height - vMousePosition.y + 100;
		float fBubbleWidth = 900;
		Rect rBubbleArea = new Rect(vMousePosition.x-fBubbleWidth*0.5f, 0, fBubbleWidth, vMousePosition.y);

		GUILayout.BeginArea(rBubbleArea);
		GUILayout.FlexibleSpace();
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginVertical(mSkin.GetStyle("Box"));
		GUILayout.Label(strText, mSkin.GetStyle("Tooltip"));
		GUILayout.EndVertical();
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		GUILayout.EndArea();

	}
#endregion

	/// <summary>
	/// Returns the toggled state. The caller passes the previous value and keeps the result. The
	/// area leaves 10 pixels on the left and 110 at the bottom.
	/// </summary>
	public bool DisplayShiftTouch(bool shift)
	{
		GUILayout.BeginArea(new Rect(10, 0, Screen.width, Screen.height-110));
		GUILayout.BeginVertical();
			GUILayout.FlexibleSpace();
		shift = GUILayout.Toggle(shift, shift ? mShift_on : mShift_off, mSkin.GetStyle("Shift"));
		GUILayout.EndVertical();
		GUILayout.EndArea();
		return shift;
	}


}
