/*
 * Runs a guide character that plays tutorial and help dialogue through two state machines: a
 * visual phase in mPhase, advanced over time by UpdateTransitions, and a dialogue state in
 * meState, which UpdateTutorial processes every frame. Each Update first moves the phase on. It
 * then clears the bubble text and image and lets the current state set them again, check input or
 * flags on PivotCamera, Railroad, IngameInterface, SimpleEvaluator, Architect and Train, and
 * choose the next state. OnGUI draws the bubble only while the phase is Speaking and the text is
 * non-empty. The OK button sets mbClicked, which Clicked consumes in the next Update. Clicks on
 * the thermos collider skip the tutorial or open and close help. Outside callers report sliders
 * through the On...SliderCreated methods.
 */
using UnityEngine;

public class Djinn : Singleton<Djinn>
{
	public enum DjinnPhase
	{
		Hidden,
		Appearing,
		Speaking,
		Disappearing
	}
	
	/// <summary>
	/// Declaration order is significant: IsInTutorial treats every value before Neutral as
	/// tutorial, and IsInTutorialIntroduction treats every value before EndOfIntrocuction as
	/// introduction. Inserting or reordering values changes both answers.
	/// </summary>
	public enum DjinState
	{
		TutorialA0,
		TutorialA1,
		TutorialA2,
		EndOfIntrocuction,
		TutorialA3,
		TutorialA4,
		TutorialA5,
		TutorialA6,
		TutorialA7,
		Neutral,
		TutorialB1,
		TutorialB2,
		TutorialB3,
		TutorialB4,
		TutorialB5,
		TutorialB6,
		TutorialB7,
		TutorialC1,
		AddedButton2,
		AddedButton3,
		AddedButtonTest,
		HelpSliderTunnel,
		HelpSliderViaduct,
		WellDone,
		Move,
		Dig,
		Structures,
		Popup,
	}
	
	/// <summary>
	/// These are the images shown inside the bubble. UpdateTutorial picks at most one per state,
	/// and in the shift steps it chooses the Mac or the PC variant from Application.platform.
	/// </summary>
	public Texture2D mIllustrationMouseLeft;
	public Texture2D mIllustrationMouseLeft_iOS;
	
	public Texture2D mIllustrationMouseWheel;
	public Texture2D mIllustrationMouseWheel_iOS;
	
	public Texture2D mIllustrationMouseRight;
	public Texture2D mIllustrationMouseRight_iOS;
	
	public Texture2D mIllustrationShift_PC;
	public Texture2D mIllustrationShift_Mac;
	public Texture2D mIllustrationShift_iOS;
	
	public Texture2D mIllustrationCreateCut;
	public Texture2D mIllustrationNeedCut;
	public Texture2D mIllustrationEquilibratedCut;
	
	/// <summary>
	/// Assign through Phase rather than directly so that the animator trigger fires and mfProgress
	/// resets.
	/// </summary>
	public DjinnPhase mPhase;
	public DjinState meState;
		
	/// <summary>
	/// Fraction from 0 to 1 of TRANSITION_TIME elapsed in the current Appearing or Disappearing
	/// phase.
	/// </summary>
	float mfProgress;
	public GameObject mModel;
	public Collider mThermosCollider;
	public Camera mCamera;
	public GUISkin mSkin;
	/// <summary>
	/// Cleared at the start of every UpdateTutorial, so only the current state's text survives into
	/// OnGUI. An empty value hides the bubble.
	/// </summary>
	string mDisplayedText = string.Empty;
	public GameObject mSparkleParticles;
	Texture2D mIllustration;
	/// <summary>
	/// Set by the OK button in DisplayBubble and read exactly once by Clicked.
	/// </summary>
	bool mbClicked = false;
	bool mbOKButton = false;
	/// <summary>
	/// While false, thermos clicks neither skip tutorial steps nor close help states that check
	/// this flag. AppearForPopup clears it, and TutorialA0 and thermos-opened help set it.
	/// </summary>
	bool mbCanHideWithClickOnThermos = true;
	/// <summary>
	/// When true, DisplayBubble adds space under the bubble row, lifting it off the bottom of the
	/// screen.
	/// </summary>
	bool mbWindowCentered = false;
	/// <summary>
	/// These two flags make the digging and structures tutorials start at most once, on the first
	/// entry into their input mode.
	/// </summary>
	bool mbStartedDiggingTutorial = false;
	bool mbStartedStructuresTutorial = false;
	public PivotCamera mPivotCamera;
	public PivotCamera mPivotCameraCliff;
	public Train mTrain;
	
	/// <summary>
	/// This enum tracks a one-way flow. WhatsASlider moves to a pending "appeared" value through
	/// On...SliderCreated, OnNoSliderCreated can send it back, and the Neutral state shows the
	/// matching help and then sets KnowsWhatASliderIs, which nothing here changes again.
	/// </summary>
	public enum WhatDoIKnowAboutSliders 
	{
		WhatsASlider,
		StrangeOrangeThingAppearedAtTunnel,
		StrangeOrangeThingAppearedAtViaduct,
		KnowsWhatASliderIs
	}
	
	public WhatDoIKnowAboutSliders mWhatDoIKnowAboutSliders;
	
	/// <summary>
	/// Length of the appear and disappear transitions in seconds. At 60 fps, each frame adds about
	/// 0.0167, so the phase ends after roughly 60 frames.
	/// </summary>
	float TRANSITION_TIME = 1f;
	
	void Start()
	{
		Phase = DjinnPhase.Hidden;
	}
	
	/// <summary>
	/// The setter acts on every assignment, even of the same value, so calling Appear while already
	/// Appearing fires ComeOut again and restarts the timer.
	/// </summary>
	DjinnPhase Phase
	{
		get { return mPhase; }
		set 
		{ 
			mPhase = value; 
			switch (mPhase)
			{
			case DjinnPhase.Hidden:
				break;
				
			case DjinnPhase.Appearing:
				mModel.GetComponent<Animator>().SetTrigger("ComeOut");
				mfProgress = 0;
				break;
				
			case DjinnPhase.Speaking:
				break;
				
			case DjinnPhase.Disappearing:
				mModel.GetComponent<Animator>().SetTrigger("GoBack");
				mfProgress = 0;
				break;
			}
		}
	}
	
	public void Appear()
	{
		Phase = DjinnPhase.Appearing;
	}
	
	/// <summary>
	/// The appear animation is triggered only from Neutral, so a tutorial or help state is taken
	/// over without restarting the animation. The Popup case in UpdateTutorial sets no text, so no
	/// bubble is drawn, and the thermos cannot hide it.
	/// </summary>
	public void AppearForPopup()
	{
		if (meState == DjinState.Neutral) 
		{
			Phase = DjinnPhase.Appearing;
		}
		mDisplayedText = string.Empty;
		mIllustration = null;
		mbCanHideWithClickOnThermos = false;
		meState = DjinState.Popup;
	}
	
	/// <summary>
	/// Only Popup is returned to Neutral here. Other callers set meState to Neutral themselves
	/// before calling this.
	/// </summary>
	public void Disappear()
	{
		Phase = DjinnPhase.Disappearing;
		if (meState == DjinState.Popup)
		{
			meState = DjinState.Neutral;
		}
	}
	
	public bool IsInTutorial
	{
		get 
		{
			return (meState < DjinState.Neutral);
		}
	}
	
	public bool IsInTutorialIntroduction
	{
		get 
		{
			return (meState < DjinState.EndOfIntrocuction);
		}
	}
	
	/// <summary>
	/// Consumes the OK flag: it returns true once per button press, and a second call in the same
	/// frame returns false.
	/// </summary>
	bool Clicked()
	{
		if (mbClicked)
		{
			mbClicked = false;
			return true;
		}
		return false;
	}
	
	void Update()
	{
		// Transitions run first, so a phase that reaches Speaking this frame already shows the
		// text this state sets.
		UpdateTransitions();
		UpdateTutorial();
	}
	
	void UpdateTransitions()
	{
		switch (mPhase)
		{
		case DjinnPhase.Appearing:
			// Clamp01 makes the value land exactly on 1, so the equality test below is reached.
			// For example, progress 0.99 plus 0.0167 clamps to 1, and the phase advances.
			mfProgress = Mathf.Clamp01(mfProgress + Time.deltaTime / TRANSITION_TIME);
			if (mfProgress == 1)
			{
				Phase = DjinnPhase.Speaking;
			}
			break;
			
		case DjinnPhase.Disappearing:
			mfProgress = Mathf.Clamp01(mfProgress + Time.deltaTime / TRANSITION_TIME);
			if (mfProgress == 1)
			{
				Phase = DjinnPhase.Hidden;
			}
			break;
		}
	}
	
	void UpdateTutorial()
	{
		// Reset every frame, so each state must set its text and image again on every frame it is
		// active.
		mDisplayedText = string.Empty;
		mIllustration = null;
		switch (meState)
		{
				
		// Entry step: it hides the sparkles, starts appearing and moves to A1, whose text shows
		// once the phase reaches Speaking.
		case DjinState.TutorialA0:
			mSparkleParticles.SetActive(false);
			Appear();
			meState = DjinState.TutorialA1;
			mbCanHideWithClickOnThermos = true;
			break;
		case DjinState.TutorialA1:
			mDisplayedText = Localized.Text("#djinn.tutorial.1", "blue");
			mbOKButton = true;
            mbWindowCentered = true;
			if (Clicked())
			{
				meState = DjinState.TutorialA2;
			}
			else if (ClickedOnThermos() && mbCanHideWithClickOnThermos)
			{
				meState = DjinState.Neutral;
				Disappear();
				UnlockFirstButton();
				Singleton<IngameInterface>.Instance.UnlockedShift = true;
			}
			break;
		case DjinState.TutorialA2:
			mDisplayedText = Localized.Text("#djinn.tutorial.2", "blue");
            mbOKButton = true;
			mbWindowCentered = true;
			if (Clicked())
			{
				meState = DjinState.TutorialA3;
				// Each step clears the flag it is about to wait for, so only a new action by the
				// player advances the tutorial.
				mPivotCamera.KnowsHowToScroll = false;
			}
			else if (ClickedOnThermos() && mbCanHideWithClickOnThermos)
			{
				meState = DjinState.Neutral;
				Disappear();
				UnlockFirstButton();
				Singleton<IngameInterface>.Instance.UnlockedShift = true;
			}
			break;
		case DjinState.TutorialA3:
			mDisplayedText = Localized.Text("#djinn.tutorial.3", "blue");
			mIllustration = mIllustrationMouseRight;
            mbOKButton = false;
			mbWindowCentered = false;
			// Also waits for the right button to be released, so the next step does not begin
			// mid-drag.
			if (mPivotCamera.KnowsHowToScroll && !Input.GetMouseButton(1))
			{
				meState = DjinState.TutorialA4;
				mPivotCamera.KnowsHowToZoom = false;
			}
			// From A3 to A6 this is a separate if, not else, so a thermos click on the frame a
			// step completes still wins, because its assignment comes last.
			if (ClickedOnThermos() && mbCanHideWithClickOnThermos)
			{
				meState = DjinState.Neutral;
				Disappear();
				UnlockFirstButton();
				Singleton<IngameInterface>.Instance.UnlockedShift = true;
			}
			break;
		case DjinState.TutorialA4:
			mDisplayedText = Localized.Text("#djinn.tutorial.4", "blue");
			mIllustration = mIllustrationMouseWheel;
            mbOKButton = false;
			mbWindowCentered = false;
			if (mPivotCamera.KnowsHowToZoom)
			{
				meState = DjinState.TutorialA5;
				Singleton<Railroad>.Instance.KnowsHowToMoveTrack = false;
				// The first button is unlocked here, before the track-moving step that needs it.
				UnlockFirstButton(); 
			}
			if (ClickedOnThermos() && mbCanHideWithClickOnThermos)
			{
				meState = DjinState.Neutral;
				Disappear();
				UnlockFirstButton();
				Singleton<IngameInterface>.Instance.UnlockedShift = true;
			}
			break;
		case DjinState.TutorialA5:
			mDisplayedText = Localized.Text("#djinn.tutorial.5", "blue");
			mIllustration = mIllustrationMouseLeft;
            mbOKButton = false;
			mbWindowCentered = false;
			if (Singleton<Railroad>.Instance.KnowsHowToMoveTrack)
			{
				meState = DjinState.TutorialA6;
				Singleton<Railroad>.Instance.KnowsHowToMoveTrackWithShift = false;
				Singleton<IngameInterface>.Instance.UnlockedShift = true;
			}
			if (ClickedOnThermos() && mbCanHideWithClickOnThermos)
			{
				meState = DjinState.Neutral;
				// No UnlockFirstButton here, because leaving A4 already called it.
				Disappear();
				Singleton<IngameInterface>.Instance.UnlockedShift = true;
			}
			break;
		case DjinState.TutorialA6:
			// The shift step picks its text by input: 6b while shift is held, 6a while another key
			// is held without the left or right mouse button, and otherwise 6.
			switch (Application.platform)
			{
			case RuntimePlatform.OSXEditor:
			case RuntimePlatform.OSXPlayer:
				if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				{
					mDisplayedText = Localized.Text("#djinn.tutorial.6b", "blue");
				}
				else
				{
					if (Input.anyKey && !Input.GetMouseButton(0) && !Input.GetMouseButton(1))
						mDisplayedText = Localized.Text("#djinn.tutorial.6a", "blue");
					else
						mDisplayedText = Localized.Text("#djinn.tutorial.6", "blue");
				}
				mIllustration = mIllustrationShift_Mac;
				break;
			default:
				if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				{
					mDisplayedText = Localized.Text("#djinn.tutorial.6b", "blue");
				}
				else
				{
					if (Input.anyKey && !Input.GetMouseButton(0) && !Input.GetMouseButton(1))
						mDisplayedText = Localized.Text("#djinn.tutorial.6a", "blue");
					else
						mDisplayedText = Localized.Text("#djinn.tutorial.6", "blue");
				}
				mIllustration = mIllustrationShift_PC;
				break;
			}
            mbOKButton = false;
			mbWindowCentered = false;
			if (Singleton<Railroad>.Instance.KnowsHowToMoveTrackWithShift)
			{
				meState = DjinState.TutorialA7;
			}
			if (ClickedOnThermos() && mbCanHideWithClickOnThermos)
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.TutorialA7:
			mDisplayedText = Localized.Text("#djinn.tutorial.7", "blue");
            mbOKButton = true;
			mbWindowCentered = true;
			if (Clicked() || (ClickedOnThermos() && mbCanHideWithClickOnThermos))
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;

		// The B steps start from Neutral when Dig mode is first entered and teach vertical track
		// moves and cuts.
		case DjinState.TutorialB1:
			mDisplayedText = Localized.Text("#djinn.tutorial.8", "blue");
			mIllustration = mIllustrationMouseRight;
            mbOKButton = false;
			mbWindowCentered = false;
			if (mPivotCameraCliff.KnowsHowToScroll && !Input.GetMouseButton(1))
			{
				meState = DjinState.TutorialB2;
				Singleton<Railroad>.Instance.KnowsHowToMoveTrackVertically = false;
			}
			else if (ClickedOnThermos() && mbCanHideWithClickOnThermos)
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.TutorialB2:
			mDisplayedText = Localized.Text("#djinn.tutorial.9", "blue");
			mIllustration = mIllustrationMouseLeft;
            mbOKButton = false;
			mbWindowCentered = false;
			if (Singleton<Railroad>.Instance.KnowsHowToMoveTrackVertically)
			{
				meState = DjinState.TutorialB3;
				Singleton<Railroad>.Instance.KnowsHowToMoveTrackVerticallyWithShift = false;
			}
			else if (ClickedOnThermos() && mbCanHideWithClickOnThermos)
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.TutorialB3:
			switch (Application.platform)
			{
			case RuntimePlatform.OSXEditor:
			case RuntimePlatform.OSXPlayer:
				mDisplayedText = Localized.Text("#djinn.tutorial.10", "blue");
				mIllustration = mIllustrationShift_Mac;
				break;
			default:
				mDisplayedText = Localized.Text("#djinn.tutorial.10", "blue");
				mIllustration = mIllustrationShift_PC;
				break;
			}
            mbOKButton = false;
			mbWindowCentered = false;
			if (Singleton<Railroad>.Instance.KnowsHowToMoveTrackVerticallyWithShift)
			{
				meState = DjinState.TutorialB4;
			}
			else if (ClickedOnThermos() && mbCanHideWithClickOnThermos)
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.TutorialB4:
			mDisplayedText = Localized.Text("#djinn.tutorial.11", "blue");
			mIllustration = mIllustrationCreateCut;
            mbOKButton = true;
			mbWindowCentered = true;
			if (Clicked())
			{
				meState = DjinState.TutorialB5;
			}
			else if (ClickedOnThermos() && mbCanHideWithClickOnThermos)
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.TutorialB5:
			mDisplayedText = Localized.Text("#djinn.tutorial.12", "blue");
			mIllustration = mIllustrationNeedCut;
            mbOKButton = true;
			mbWindowCentered = true;
			if (Clicked())
			{
				meState = DjinState.TutorialB6;
			}
			else if (ClickedOnThermos() && mbCanHideWithClickOnThermos)
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.TutorialB6:
			mDisplayedText = Localized.Text("#djinn.tutorial.13", "blue");
			mIllustration = mIllustrationEquilibratedCut;
            mbOKButton = true;
			mbWindowCentered = true;
			if (Clicked())
			{
				meState = DjinState.TutorialB7;
			}
			else if (ClickedOnThermos() && mbCanHideWithClickOnThermos)
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.TutorialB7:
			mDisplayedText = Localized.Text("#djinn.tutorial.14", "blue");
            mbOKButton = true;
			mbWindowCentered = true;
			if (Clicked() || (ClickedOnThermos() && mbCanHideWithClickOnThermos))
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.TutorialC1:
			mDisplayedText = Localized.Text("#djinn.tutorial.15", "blue");
            mbOKButton = true;
			mbWindowCentered = true;
			if (Clicked() || (ClickedOnThermos() && mbCanHideWithClickOnThermos))
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.Neutral:
			// UnlockedButtons drives the unlock sequence from 1 to 5. Each unlock calls Appear and
			// returns, which skips the slider and thermos handling for that frame.
			switch (Singleton<IngameInterface>.Instance.UnlockedButtons)
			{
			case 1:
				if (!Singleton<IngameInterface>.Instance.IsDragging
				    && !Singleton<SimpleEvaluator>.Instance.IsThereAnyProblem())
				{
					meState = DjinState.AddedButton2;
					Singleton<IngameInterface>.Instance.UnlockedButtons = 2;
					Appear();
					return;
				}
				break;
			case 2:
				// For example, with 2 buttons, the first entry into Dig starts TutorialB1. Later,
				// any frame in Dig mode with no drag and no reported problem unlocks button 3.
				if (!mbStartedDiggingTutorial && Singleton<IngameInterface>.Instance.InputMode == InputMode.Dig)
				{
					mbStartedDiggingTutorial = true;
					meState = DjinState.TutorialB1;
					mPivotCameraCliff.KnowsHowToScroll = false;
					Appear();
					return;
				}
				else if (Singleton<IngameInterface>.Instance.InputMode == InputMode.Dig
				    && !Singleton<IngameInterface>.Instance.IsDragging
				    && !Singleton<SimpleEvaluator>.Instance.IsThereAnyProblem())
				{
					meState = DjinState.AddedButton3;
					Singleton<IngameInterface>.Instance.UnlockedButtons = 3;
					Appear();
					return;
				}
				break;
			case 3:
				if (!mbStartedStructuresTutorial && Singleton<IngameInterface>.Instance.InputMode == InputMode.Structures)
				{
					mbStartedStructuresTutorial = true;
					meState = DjinState.TutorialC1;
					Appear();
					return;
				}
				else if (!Singleton<IngameInterface>.Instance.UnlockedTest
				    && !Singleton<IngameInterface>.Instance.IsDragging
				    && Singleton<Architect>.Instance.BadStructures == 0
				    && Singleton<Architect>.Instance.EmptyStructures == 0
				    && !Singleton<SimpleEvaluator>.Instance.IsThereAnyProblem())
				{
					meState = DjinState.AddedButtonTest;
					Singleton<IngameInterface>.Instance.UnlockedTest = true;
					Appear();
					Singleton<IngameInterface>.Instance.UnlockedButtons = 4;
					return;
				}
				break;
			case 4:
				if (!Singleton<IngameInterface>.Instance.IsDragging
				    && mTrain.HasFinishedTestRun)
				{
					meState = DjinState.WellDone;
					Appear();
					Singleton<IngameInterface>.Instance.UnlockedButtons = 5;
					return;
				}
				break;
			}
			// This runs only if no unlock fired above. A pending slider notice is shown once, then
			// marked as known.
			switch (mWhatDoIKnowAboutSliders)
			{
			case WhatDoIKnowAboutSliders.StrangeOrangeThingAppearedAtTunnel:
				meState = DjinState.HelpSliderTunnel;
				Appear();
				mWhatDoIKnowAboutSliders = WhatDoIKnowAboutSliders.KnowsWhatASliderIs;
				break;
			case WhatDoIKnowAboutSliders.StrangeOrangeThingAppearedAtViaduct:
				meState = DjinState.HelpSliderViaduct;
				Appear();
				mWhatDoIKnowAboutSliders = WhatDoIKnowAboutSliders.KnowsWhatASliderIs;
				break;
			default:
				// A thermos click while hidden opens help for the current input mode, and thermos
				// clicks may then close it.
				if (ClickedOnThermos() && mPhase == DjinnPhase.Hidden)
				{
					switch (Singleton<IngameInterface>.Instance.InputMode)
					{
					case InputMode.Move:
						meState = DjinState.Move;
						break;
					case InputMode.Dig:
						meState = DjinState.Dig;
						break;
					case InputMode.Structures:
						meState = DjinState.Structures;
						break;
					}
					Appear();
					mbCanHideWithClickOnThermos = true;
				}
				break;
			}
			break;
		case DjinState.AddedButton2:
			mDisplayedText = Localized.Text("#djinn.added_button_2", "blue");
            mbOKButton = true;
			mbWindowCentered = true;
			// These notice states close on any thermos click, whatever mbCanHideWithClickOnThermos
			// holds.
			if (Clicked() || ClickedOnThermos())
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.AddedButton3:
			mDisplayedText = Localized.Text("#djinn.added_button_3", "blue");
            mbOKButton = true;
			mbWindowCentered = true;
			if (Clicked() || ClickedOnThermos())
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.AddedButtonTest:
			mDisplayedText = Localized.Text("#djinn.added_button_test", "blue");
            mbOKButton = true;
			mbWindowCentered = true;
			if (Clicked() || ClickedOnThermos())
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.HelpSliderTunnel:
			mDisplayedText = Localized.Text("#djinn.sliders.tunnel", "blue");
            mbOKButton = true;
			mbWindowCentered = true;
			if (Clicked() || ClickedOnThermos())
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.HelpSliderViaduct:
			mDisplayedText = Localized.Text("#djinn.sliders.viaduct", "blue");
            mbOKButton = true;
			mbWindowCentered = true;
			if (Clicked() || ClickedOnThermos())
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.WellDone:
			mDisplayedText = Localized.Text("#djinn.well_done", "blue");
            mbOKButton = true;
			mbWindowCentered = true;
			if (Clicked() || ClickedOnThermos())
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.Move:
			mDisplayedText = Localized.Text("#djinn.help.move", "blue");
            mbOKButton = true;
			mbWindowCentered = true;
			if (Clicked() || (ClickedOnThermos() && mbCanHideWithClickOnThermos))
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.Dig:
			mDisplayedText = Localized.Text("#djinn.help.dig", "blue");
            mbOKButton = true;
			mbWindowCentered = true;
			if (Clicked() || (ClickedOnThermos() && mbCanHideWithClickOnThermos))
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		case DjinState.Structures:
			mDisplayedText = Localized.Text("#djinn.help.structures", "blue");
            mbOKButton = true;
			mbWindowCentered = true;
			if (Clicked() || (ClickedOnThermos() && mbCanHideWithClickOnThermos))
			{
				meState = DjinState.Neutral;
				Disappear();
			}
			break;
		// Nothing happens here; Popup is left only through Disappear.
		case DjinState.Popup:
			break;
		}
	}
	
	/// <summary>
	/// Acts only while the input mode is HideAll, so a later call after the mode has changed does
	/// nothing.
	/// </summary>
	void UnlockFirstButton()
	{
		if (Singleton<IngameInterface>.Instance.InputMode == InputMode.HideAll)
		{
			Singleton<IngameInterface>.Instance.UnlockedButtons = 1;
			Singleton<IngameInterface>.Instance.InputMode = InputMode.Move;
		}
	}
	
	void OnGUI()
	{
		// The layer is set to the djinn depth first, then switched to the popup depth just before
		// the bubble is drawn.
		GUI.depth = Globals.GUI_DEPTH_DJINN;
		GUI.skin = mSkin;
		
		if (mDisplayedText != string.Empty && mPhase == DjinnPhase.Speaking)
		{
			GUI.depth = Globals.GUI_DEPTH_POPUP;
			DisplayBubble(mDisplayedText, mIllustration);
		}
	}
	
	/// <summary>
	/// True only on the frame the left button goes down with the mouse ray hitting the thermos.
	/// Collider.Raycast tests this collider alone, so other objects in front do not block it.
	/// </summary>
	bool ClickedOnThermos()
	{
		if (Input.GetMouseButtonDown(0))
		{
			var mouseRay = mCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hitInfo;
			if (mThermosCollider.Raycast(mouseRay, out hitInfo, Mathf.Infinity))
			{
				return true;
			}
		}	
		return false;
	}
	
	void DisplayBubble(string strText, Texture2D illustrationifAny)
	{
		// The layout is a full-screen area. Flexible space on both sides centres a row holding a
		// 700-wide text column, with the OK button between two 250-pixel gaps, and a narrow
		// triangle column raised 100 pixels.
		GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
		GUILayout.BeginHorizontal();
		GUILayout.FlexibleSpace();
		GUILayout.BeginVertical();
		GUILayout.FlexibleSpace();
		GUILayout.Label(new GUIContent(strText, illustrationifAny), mSkin.GetStyle("WindowDjinn"), GUILayout.Width(700));
		GUILayout.BeginHorizontal();
		GUILayout.Space(250);
		// The button only records the click. UpdateTutorial reacts to it through Clicked on the
		// next frame.
		if (mbOKButton && GUILayout.Button(Localized.Text("#generic.ok", "blue")))
		{
			mbClicked = true;
		}
		GUILayout.Space(250);
		GUILayout.EndHorizontal();
		GUILayout.Space(8);
		GUILayout.EndVertical();
		GUILayout.BeginVertical();
		GUILayout.FlexibleSpace();
		GUILayout.Label(string.Empty, mSkin.GetStyle("TriangleDjinn"));
		GUILayout.Space(100);
		GUILayout.EndVertical();
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
		// Without this extra space and flexible space below the row, the row sits against the
		// bottom edge.
		if (mbWindowCentered)
		{
			GUILayout.Space(100);
			GUILayout.FlexibleSpace();
		}
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// Marks tunnel slider help as pending, but only if nothing about sliders is known yet.
	/// </summary>
	public void OnTunnelSliderCreated()
	{
		if (mWhatDoIKnowAboutSliders == WhatDoIKnowAboutSliders.WhatsASlider)
		{
			mWhatDoIKnowAboutSliders = WhatDoIKnowAboutSliders.StrangeOrangeThingAppearedAtTunnel;
		}
	}
	
	public void OnViaductSliderCreated()
	{
		if (mWhatDoIKnowAboutSliders == WhatDoIKnowAboutSliders.WhatsASlider)
		{
			mWhatDoIKnowAboutSliders = WhatDoIKnowAboutSliders.StrangeOrangeThingAppearedAtViaduct;
		}
	}
	
	/// <summary>
	/// Cancels pending slider help by going back to WhatsASlider. KnowsWhatASliderIs is left
	/// unchanged, so help already shown is never shown again.
	/// </summary>
	public void OnNoSliderCreated()
	{
		switch (mWhatDoIKnowAboutSliders)
		{
		case WhatDoIKnowAboutSliders.StrangeOrangeThingAppearedAtTunnel:
		case WhatDoIKnowAboutSliders.StrangeOrangeThingAppearedAtViaduct:
			mWhatDoIKnowAboutSliders = WhatDoIKnowAboutSliders.WhatsASlider;
			break;
		}
	}
}
