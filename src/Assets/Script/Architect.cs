/*
 * Manages the structure plans the player can put on each obstacle section of the railroad track,
 * and draws their Unity immediate-mode GUI. OnGUI either draws a clickable bubble over every
 * section or, once one is selected, a popup. The popup steps through a zoom-camera snapshot, then
 * a carousel of plans, then an optional confirmation about raising or lowering the track.
 * mSelectedObstacleSection and mWindowState decide which of these OnGUI draws, and Update eases
 * mfScrollPosition toward miScrollTarget to animate the carousel. Applying a plan rebuilds the
 * track and every structure model, pushes the total cost to SimpleEvaluator and recounts empty,
 * bad and good sections. Around a track drag, OnDraggingStarted memorizes chosen plans per
 * obstacle type and OnDraggingFinished re-attaches them to the new sections by matching arc
 * lengths.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

/// <summary>
/// The section list and the per-type memory are created in the AwakeSingleton override; both must
/// exist before OnGUI, CountStructures or MemorizeStructures iterate them.
/// </summary>
public class Architect : Singleton<Architect>
{
    /// <summary>
    /// Obstacle sections currently on the track. OnGUI draws their bubbles from last to first, and
    /// RestoreStructures groups them by type while keeping this list order.
    /// </summary>
    private
        List<ObstacleSection> mlObstacleSections;

    /// <summary>
    /// Bubble thumbnail for a section whose miPlanIndex is -1, meaning no plan has been chosen.
    /// </summary>
    public
        Texture2D mThumbnailNoStructure;

	public
		Texture2D mIconMoneyBag;

    /// <summary>
    /// All choosable plans; a section's miPlanIndex and the carousel position are both indexes into
    /// this array. The carousel sizes every slide from element 0's image, so it needs at least one
    /// plan.
    /// </summary>
    public
        StructurePlan[] maStructurePlans;

    /// <summary>
    /// Null means no popup is open and OnGUI draws bubbles; otherwise OnGUI draws the popup for
    /// this section in the step given by mWindowState.
    /// </summary>
    private
        ObstacleSection mSelectedObstacleSection;

    /// <summary>
    /// Question heading for the popup, chosen from the obstacle type when a bubble is clicked; a
    /// type missing from that switch keeps the previous text.
    /// </summary>
    private
		string       mstrQuestion;
    /// <summary>
    /// Fractional carousel index, rounded wherever a plan must be picked, so 2.6 shows and applies
    /// plan 3.
    /// </summary>
    private
        float       mfScrollPosition;
    /// <summary>
    /// Rectangle reserved by GUILayoutUtility.GetRect inside the popup layout; the zoom-camera
    /// texture or the carousel is drawn into it after the layout area is closed.
    /// </summary>
    private
        Rect        mScrollRect;

    public
        Texture2D mFadeMaskLeft, mFadeMaskRight;

    public
        Texture2D mIllustrationRiseTrack;
    public
        Texture2D mIllustrationLowerTrack;

	/// <summary>
	/// True only when the popup opened on a section that already had a plan and the player has not
	/// moved the carousel since; it gates the adequacy verdict text.
	/// </summary>
	private
		bool mbTellIfGoodChoice;

    public
        int miDefaultPlanDam;

    public
        int miDefaultPlanViaduc = 7;
    public
        int miDefaultPlanTrench = 1;
    public
        int miDefaultPlanTunnel = 9;

    public
        Texture2D mArrowRight;
    public
        Texture2D mArrowLeft;

    /// <summary>
    /// Cost badges indexed by miCost - 1, so a plan costing 1 uses maCosts[0]; cost 0 shows no
    /// badge.
    /// </summary>
    public
        Texture2D[] maCosts;

	// memory between iterations
	private
		List<MemorizedSolution>[]   malSolutionsPerObstacleType;

    public override void AwakeSingleton()
    {
        mlObstacleSections = new List<ObstacleSection>();
		// One list per obstacle type, indexed by (int)mObstacleType, so every ObstacleType value
		// must lie between 0 and 5.
		malSolutionsPerObstacleType = new List<MemorizedSolution>[6];
		for (int i = 0; i < malSolutionsPerObstacleType.Length; ++i)
		{
			malSolutionsPerObstacleType[i] = new List<MemorizedSolution>();
		}
    }

	/// <summary>
	/// The three counters reflect the last CountStructures call, not live state.
	/// </summary>
	public int         EmptyStructures
	{
		get { return miEmptyStructures; }
	}

	public int         BadStructures
	{
		get { return miBadStructures; }
	}

	public int         GoodStructures
	{
		get { return miGoodStructures; }
	}

    public List<ObstacleSection>    ObstacleSections
    {
        get { return mlObstacleSections; }
        // Replaces the list without destroying the models of the old sections, unlike
        // CleanUpObstacleSections.
        set { mlObstacleSections = value; }
    }

    /// <summary>
    /// Destroys the models of the current sections, starts an empty list, drops the track's
    /// elevation corrections and zeroes the structure cost. The recount then leaves all three
    /// counters at 0.
    /// </summary>
    public void CleanUpObstacleSections()
    {
        if (mlObstacleSections != null)
            DeleteAllOldEngineeringStructures();
        mlObstacleSections = new List<ObstacleSection>();
        Singleton<Railroad>.Instance.DeleteElevationCorrections();
        Singleton<SimpleEvaluator>.Instance.StructuresCost = 0;
		CountStructures();
    }

    public ZoomCam  mZoomCam;

    /// <summary>
    /// Popup steps: ShowZoomCam first, then SelectStructure, and one of the two warnings only when
    /// the chosen plan does not fit the track height.
    /// </summary>
    enum StructureWindowState
    {
        None,
        ShowZoomCam,
        SelectStructure,
        WarningRiseTrack,
        WarningLowerTrack
    }

    StructureWindowState    mWindowState;

    /// <summary>
    /// -1 means no carousel animation is running; any other value is the plan index Update is
    /// moving toward.
    /// </summary>
    private int miScrollTarget = -1;

    void OnGUI()
    {
        if (Singleton<Djinn>.Instance.IsInTutorialIntroduction)
            return;

		// Bubbles are only clickable while the interface is in structures input mode.
		bool   bSelectable    = Singleton<IngameInterface>.Instance.InputMode == InputMode.Structures;

        if (mSelectedObstacleSection == null)
        {
            GUI.depth = Globals.GUI_DEPTH_LANDSCAPE_BUBBLES;

            // Walks the list backwards so earlier sections are drawn last and end up on top of
            // later ones.
            for (int i = mlObstacleSections.Count - 1; i >= 0; --i)
            {
                ObstacleSection obstacleSection = mlObstacleSections[i];
                // Sections without a plan are shown only while they can be clicked; sections with
                // a plan always show their bubble.
                if (obstacleSection.miPlanIndex != -1 || bSelectable)
                    DisplayStructureBubble(obstacleSection, bSelectable);
            }
        }
        else
        {
            GUI.depth = Globals.GUI_DEPTH_POPUP;
            switch (mWindowState)
            {
                case StructureWindowState.ShowZoomCam:
                    DisplaySituationSnapshot(mSelectedObstacleSection);
                    break;

                case StructureWindowState.SelectStructure:
                    DisplayStructureChoice(mSelectedObstacleSection);
                    break;
				case StructureWindowState.WarningRiseTrack:
				case StructureWindowState.WarningLowerTrack:
					// The warning applies the plan currently centred in the carousel, rounded from
					// the animated position.
					DisplayWarning(mSelectedObstacleSection, Mathf.RoundToInt(mfScrollPosition));
					break;
            }
        }
    }
    
	/// <summary>
	/// Draws one bubble above a section's centre, tinted by its adequacy, with an optional cost
	/// badge. A click opens the popup, seeds the carousel and the question text, and points the
	/// zoom camera at the section.
	/// </summary>
	public void DisplayStructureBubble(ObstacleSection obstacleSection, bool bCanClick)
	{
        // Sections whose default structure is already perfect get no bubble at all;
        // CountStructures skips them the same way.
        if (obstacleSection.DefaultStructureIsPerfectDontDisplayBubble())
            return;

        GUI.skin = Singleton<IngameInterface>.Instance.mSkin;
        Vector3     vOnScreen = Camera.main.WorldToScreenPoint(obstacleSection.mvCenter);
        // WorldToScreenPoint measures y from the bottom of the screen while GUI coordinates
        // measure it from the top, hence the flip.
        vOnScreen.y = Screen.height - vOnScreen.y;
        GUIStyle gs = GUI.skin.GetStyle("StructureBubble");
		// Centres the bubble horizontally on the point and puts its bottom edge on it, so it sits
		// above the section.
		Rect     rButton = new Rect(vOnScreen.x - gs.fixedWidth / 2, vOnScreen.y - gs.fixedHeight, gs.fixedWidth, gs.fixedHeight);

        Texture2D thumbnail = mThumbnailNoStructure;
        if (obstacleSection.miPlanIndex != -1)
			thumbnail = maStructurePlans[obstacleSection.miPlanIndex].mBigThumbnail;

		switch (obstacleSection.mAdequacy)
		{
			case Adequacy.Wrong:
				// Time.time % 1 is below 0.5 for the first half of each second, so a Wrong bubble
				// flashes red and yellow twice a second.
				bool   bToggleColor = Time.time % 1 < 0.5f;
				GUI.backgroundColor = bToggleColor ? Color.red : Color.yellow;
				break;
			case Adequacy.Overkill:
				GUI.backgroundColor = Color.yellow;
				break;
			default:
				GUI.backgroundColor = Color.white;
				break;
		}


		bool   bPressed = false;
		if (bCanClick)
			bPressed = CitizensForABetterHandlingOfOverlappingButtons.Button(rButton, thumbnail, gs);
		else
			GUI.Label(rButton, thumbnail, gs);


		if (Singleton<IngameInterface>.Instance.DisplayCosts && obstacleSection.mPlan != null)
		{
			int iCost = obstacleSection.mPlan.miCost;
			// A plan of cost 3 is decremented to index 2 and draws maCosts[2] centred on the
			// bubble's top edge.
			if (iCost >= 1)
			{
				iCost--;
				Rect   rCost = new Rect(rButton.x + rButton.width / 2f - maCosts[iCost].width / 2,
				                        rButton.y - rButton.height / 2f + maCosts[iCost].height / 2,
										maCosts[iCost].width, maCosts[iCost].height);

				GUI.DrawTexture(rCost, maCosts[iCost]);
			}
		}

		// Resets the tint so GUI drawn after this bubble is not coloured.
		GUI.backgroundColor = Color.white;

		if (bPressed)
        {
            mSelectedObstacleSection            = obstacleSection;

            Singleton<Djinn>.Instance.AppearForPopup();

            // With no plan yet, the carousel starts on the section's default structure and gives
            // no verdict; with a plan, it starts on that plan and shows its verdict.
            if (obstacleSection.miPlanIndex == -1)
            {
                mfScrollPosition = obstacleSection.miDefaultStructureIndex;
				mbTellIfGoodChoice = false;
            }
            else
            {
                mfScrollPosition = obstacleSection.miPlanIndex;
				mbTellIfGoodChoice = true;
            }

            switch (obstacleSection.mObstacleType)
            {
                case ObstacleType.OverRoad:
                    mstrQuestion = Localized.Text("#question.road", "blue");
                    break;

                case ObstacleType.OverCity:
                    mstrQuestion = Localized.Text("#question.city", "blue");
                    break;

                case ObstacleType.OverDeerPath:
                    mstrQuestion = Localized.Text("#question.deer_path", "blue");
                    break;

                case ObstacleType.OverWaterFlow:
                    mstrQuestion = Localized.Text("#question.water_flow", "blue");
                    break;

                case ObstacleType.OverRiver:
                    mstrQuestion = Localized.Text("#question.river", "blue");
                    break;
                
                case ObstacleType.OverSea:
                    mstrQuestion = Localized.Text("#question.sea", "blue");
                    break;
            }

            // The zoom camera is aimed at the section before ShowZoomCam, whose window draws that
            // camera's render texture.
            mZoomCam.ActivateFor(mSelectedObstacleSection.mvCenter);
            mWindowState = StructureWindowState.ShowZoomCam;
        }
    }

    /// <summary>
    /// Eases the carousel at 10 plan slots per second and snaps onto the target when it is reached
    /// or passed, then clears it. For example, position 2 with target 4 and a 0.05 s frame moves to
    /// 2.5; later frames land on 4 and reset the target to -1.
    /// </summary>
    void Update()
    {
        if (miScrollTarget != -1)
        {
            if (mfScrollPosition < miScrollTarget)
            {
                mfScrollPosition += Time.deltaTime * 10;
                if (mfScrollPosition >= miScrollTarget)
                {
                    mfScrollPosition = miScrollTarget;
                    miScrollTarget   = -1;
                }
            }
            else
            {
                mfScrollPosition -= Time.deltaTime * 10;
                if (mfScrollPosition <= miScrollTarget)
                {
                    mfScrollPosition = miScrollTarget;
                    miScrollTarget   = -1;
                }
            }
        }
    }

    /// <summary>
    /// First popup step: the question, the zoom-camera view, and buttons to close or go on to the
    /// plan carousel. The outer flexible spaces centre the 500-wide window, and a second column to
    /// its right holds the TriangleDjinn label.
    /// </summary>
    public void DisplaySituationSnapshot(ObstacleSection obstacleSection)
    {
        GUI.skin = Singleton<IngameInterface>.Instance.mSkin;

        GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
        GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.BeginVertical();
                GUILayout.FlexibleSpace();
                    GUILayout.BeginVertical(GUI.skin.GetStyle("WindowDjinn"), GUILayout.Width(500));


						GUILayout.Label(mstrQuestion, GUI.skin.GetStyle("TitleDjinn"));

						// Only reserves space sized to the zoom camera; the texture is drawn into
						// this rectangle after GUILayout.EndArea.
						mScrollRect = GUILayoutUtility.GetRect(mZoomCam.miWidth, mZoomCam.miHeight);

						GUILayout.BeginHorizontal();
							// Closing resets the selection, turns off the zoom camera and
							// dismisses the Djinn; mWindowState keeps its value until the next
							// bubble click sets it.
							if (GUILayout.Button(Localized.Text("#architect.close", "blue")))
							{
								mSelectedObstacleSection = null;
								mZoomCam.Deactivate();
								Singleton<Djinn>.Instance.Disappear();
							}
							if (GUILayout.Button(Localized.Text("#architect.structures", "blue")))
							{
								mWindowState = StructureWindowState.SelectStructure;
							}
						GUILayout.EndHorizontal();


                    GUILayout.EndVertical();
                GUILayout.FlexibleSpace();
            GUILayout.EndVertical();

            GUILayout.BeginVertical();
                GUILayout.FlexibleSpace();
                    GUILayout.Label("", GUI.skin.GetStyle("TriangleDjinn"));
                    GUILayout.Space(100);
                GUILayout.FlexibleSpace();
            GUILayout.EndVertical();

            GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.EndArea();

        GUI.color = Color.white;
        // Drawn outside the layout so the render texture covers exactly the reserved rectangle.
        GUI.DrawTexture(mScrollRect, mZoomCam.MyRenderTexture);
    }

	/// <summary>
	/// Set only during Repaint at the end of DisplayStructureChoice and read on the next call to
	/// decide whether the centred slide shows its description.
	/// </summary>
	bool mbCursorIsInScrollRect = false;

    /// <summary>
    /// Second popup step: a scrolling carousel of plan images with arrows, a row of thumbnails, an
    /// adequacy verdict, and Close and Choose buttons. It also handles the track-height cases by
    /// switching to a warning step instead of applying.
    /// </summary>
    public void DisplayStructureChoice(ObstacleSection obstacleSection)
    {
        // Rounded once here and used for the thumbnail highlight, the adequacy check and the plan
        // that Choose applies.
        int     iScrollPosition = Mathf.RoundToInt(mfScrollPosition);
        
		GUI.skin = Singleton<IngameInterface>.Instance.mSkin;

		GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
			GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				GUILayout.BeginVertical();
					GUILayout.FlexibleSpace();
						GUILayout.BeginVertical(GUI.skin.GetStyle("WindowDjinn"), GUILayout.Width(500));
	
							GUILayout.Label(mstrQuestion, GUI.skin.GetStyle("TitleDjinn"));
	
							// fFallow is the margin on each side of the centred slide and fSpace
							// is the gap between slides. Every slide takes its size from plan 0's
							// image.
							float   fFallow     = 50;
							float   fSpace      = 15;
							float   fWidth      = maStructurePlans[0].mImage.width;
							float   fHeight     = maStructurePlans[0].mImage.height;
	
	

							GUILayout.BeginHorizontal();
								// Below 0.5 the position rounds to plan 0, so there is nothing
								// further left.
								if (mfScrollPosition < 0.5f)
									GUI.enabled = false;
								if (GUILayout.Button(mArrowLeft, GUILayout.Height(fHeight)))
								{
									// Steps from the rounded position, so repeated clicks during
									// an animation move one plan per click.
									miScrollTarget = Mathf.RoundToInt(mfScrollPosition) - 1;
									mbTellIfGoodChoice = false;
                }
                                GUI.enabled = true;

								mScrollRect = GUILayoutUtility.GetRect(fFallow + fWidth + fFallow, fHeight);

								// With 5 plans the threshold is 3.5, above which the position
								// rounds to the last index 4.
								if (mfScrollPosition > maStructurePlans.Length - 1.5f)
									GUI.enabled = false;
								if (GUILayout.Button(mArrowRight, GUILayout.Height(fHeight)))
								{
									miScrollTarget = Mathf.RoundToInt(mfScrollPosition) + 1;
									mbTellIfGoodChoice = false;
								}
                                GUI.enabled = true;
							GUILayout.EndHorizontal();
	
	
							GUILayout.BeginHorizontal();
								GUILayout.FlexibleSpace();
	
								// Only the current plan's toggle is drawn on; clicking any other
								// thumbnail sets it as the scroll target, and the carousel
								// animates there over several frames.
								for (int iStructure = 0; iStructure < maStructurePlans.Length; ++iStructure)
								{
									bool   bIsCurrentState = iStructure == iScrollPosition;
									if (bIsCurrentState)
									{
										GUILayout.Toggle(true, maStructurePlans[iStructure].mThumbnail, 
									                 GUI.skin.FindStyle("StructureThumb"));
									}
									else
									{
                                        GUI.color = new Color(1, 1, 1, 0.8f);
										if (GUILayout.Toggle(false, maStructurePlans[iStructure].mThumbnail, 
									                 GUI.skin.FindStyle("StructureThumb")))
										{
											miScrollTarget = iStructure;
											mbTellIfGoodChoice = false;
										}
                                        GUI.color = Color.white;
									}
								}
								
								GUILayout.FlexibleSpace();
							GUILayout.EndHorizontal();

								// Recomputed every GUI call for the plan under the carousel, so it
								// follows the animation.
								Adequacy adequacy        = maStructurePlans[iScrollPosition].IsAdequateFor(obstacleSection);
								Color    clrWarning      = Color.white;
								string   strWarning      = string.Empty;
								// Fine leaves the colour white, and an adequacy with no case here
								// leaves the label empty.
								if (mbTellIfGoodChoice || adequacy == Adequacy.Undefined)
								{
									switch (adequacy)
									{
										case Adequacy.Impossible:
											strWarning = Localized.Text("#adequacy.impossible", "blue"); 
											clrWarning = Color.red;
											break;
										case Adequacy.Wrong:
											strWarning = Localized.Text("#adequacy.wrong", "blue"); 
											clrWarning = Color.red;
											break;
										case Adequacy.Fine:
											strWarning = Localized.Text("#adequacy.fine", "blue");
											break;
										case Adequacy.Overkill:
											strWarning = Localized.Text("#adequacy.overkill", "blue"); 
											clrWarning = Color.yellow;
											break;
										case Adequacy.TrackTooLow:
											strWarning = Localized.Text("#adequacy.too_low", "blue");
											clrWarning = Color.red;
											break;
										case Adequacy.TrackTooHigh:
											strWarning = Localized.Text("#adequacy.too_high", "blue");
											clrWarning = Color.red;
											break;
									}
								}
                                GUI.color = clrWarning;
								GUILayout.Label(strWarning, GUI.skin.GetStyle("LabelDjinn"));
                                GUI.color = Color.white;


							GUILayout.BeginHorizontal();
								if (GUILayout.Button(Localized.Text("#architect.close", "blue")))
								{
									mSelectedObstacleSection = null;
									mZoomCam.Deactivate();
									Singleton<Djinn>.Instance.Disappear();
								}
		
								// Impossible plans cannot be chosen; GUI.enabled is restored
								// afterwards so later controls stay active.
								GUI.enabled = adequacy != Adequacy.Impossible;
								if (GUILayout.Button(Localized.Text("#architect.choose", "blue")))
								{
									// A plan that is too high or too low for the track opens the
									// matching warning instead of being applied; any other verdict
									// is applied at once and the popup closes.
									switch (adequacy)
									{
										case Adequacy.TrackTooHigh:
											mWindowState = StructureWindowState.WarningLowerTrack;
											break;
										case Adequacy.TrackTooLow:
											mWindowState = StructureWindowState.WarningRiseTrack;
											break;
										default:
											OnStructureSelected(mSelectedObstacleSection, iScrollPosition, adequacy);
											mSelectedObstacleSection = null;
											mZoomCam.Deactivate();
											Singleton<Djinn>.Instance.Disappear();
											break;
									}
								}
								GUI.enabled = true;
							GUILayout.EndHorizontal();
						GUILayout.EndVertical();
					GUILayout.FlexibleSpace();
				GUILayout.EndVertical();
	
				GUILayout.BeginVertical();
					GUILayout.FlexibleSpace();
						GUILayout.Label("", GUI.skin.GetStyle("TriangleDjinn"));
						GUILayout.Space(100);
					GUILayout.FlexibleSpace();
				GUILayout.EndVertical();
				
				GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		GUILayout.EndArea();



        GUI.BeginGroup(mScrollRect);
            // Slide i starts at fFallow + (i - position) * (fWidth + fSpace). With a 300-wide
            // image, 15 spacing and position 1, slide 0 starts at -265 and is clipped by the
            // group, and slide 1 starts at 50.
            float   fx = fFallow - mfScrollPosition * (fWidth + fSpace);
            Rect    r  = new Rect(fx, 0, fWidth, fHeight);

            for (int iStructure = 0; iStructure < maStructurePlans.Length; ++iStructure)
            {
                StructurePlan   s = maStructurePlans[iStructure];

                GUI.DrawTexture(r, maStructurePlans[iStructure].mImage);
                GUILayout.BeginArea(r);
                GUILayout.BeginHorizontal(GUI.skin.FindStyle("BlackVeil"));
                GUILayout.Label(Localized.Text(s.mlocRoot + ".title", "blue"), GUI.skin.FindStyle("StructureName"));
                GUILayout.FlexibleSpace();

                // Variable-cost plans show a remark; the others show one money-bag icon per cost
                // unit.
                if (s.mbVariableCost)
                    GUILayout.Label(Localized.Text("#variable_cost", "blue"), GUI.skin.FindStyle("StructureCostRemark"));
                else
                {
                    for (int j = 0; j < s.miCost; ++j)
                        GUILayout.Label(mIconMoneyBag);
                }
                GUILayout.EndHorizontal();
                GUILayout.FlexibleSpace();
                // The long description is shown only for the centred slide and only while the
                // cursor is over the carousel.
                if (mbCursorIsInScrollRect && iStructure == Mathf.RoundToInt(mfScrollPosition))
                {
                    GUILayout.BeginVertical(GUI.skin.FindStyle("BlackVeil"));
                    GUILayout.Label(Localized.Text(s.mlocRoot + ".text", "blue"), GUI.skin.FindStyle("StructureLabel"));
                    GUILayout.EndVertical();
                }
                GUILayout.EndArea();
                r.x += fWidth + fSpace;
            }



            GUI.DrawTexture(new Rect(0, 0, mFadeMaskLeft.width, fHeight), mFadeMaskLeft);
            // The right mask is placed against the group's right edge, using the same width as the
            // reserved rectangle.
            GUI.DrawTexture(new Rect(fFallow + fWidth + fFallow - mFadeMaskRight.width + 10, 0, mFadeMaskRight.width, fHeight), mFadeMaskRight);
        GUI.EndGroup();

        // Checked only on Repaint, when mScrollRect holds its final layout position. The area
        // starts at screen origin, so that rectangle is in screen coordinates, and the mouse y is
        // flipped to match.
        if (Event.current.type == EventType.Repaint)
        {
            Vector2     mouse_position = Input.mousePosition;
            mouse_position.y = Screen.height - mouse_position.y;

            mbCursorIsInScrollRect = mScrollRect.Contains(mouse_position);
        }
    }


	/// <summary>
	/// Last popup step: asks whether to raise or lower the track for the plan. No returns to the
	/// carousel; Yes applies iDisplayedStructure with TrackTooHigh or TrackTooLow as its adequacy,
	/// depending on the current warning.
	/// </summary>
	public void DisplayWarning(ObstacleSection obstacleSection, int iDisplayedStructure)
	{
        GUI.skin = Singleton<IngameInterface>.Instance.mSkin;

		// Stays Fine only if this is drawn in a state with no case below.
		Adequacy       adequacyNeeded = Adequacy.Fine;
		GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
			GUILayout.BeginHorizontal();
				GUILayout.FlexibleSpace();
				GUILayout.BeginVertical();
					GUILayout.FlexibleSpace();

						GUILayout.BeginVertical(GUI.skin.GetStyle("WindowDjinn"), GUILayout.Width(500));
							switch (mWindowState)
							{
								case StructureWindowState.WarningLowerTrack:
									GUILayout.Label(mIllustrationLowerTrack, 
									                GUI.skin.FindStyle("CenteredIllustration"));
									GUILayout.Label(Localized.Text("#architect.lower_track", "blue"), GUI.skin.GetStyle("TitleDjinn"));
									adequacyNeeded = Adequacy.TrackTooHigh;
									break;

								case StructureWindowState.WarningRiseTrack:
									GUILayout.Label(mIllustrationRiseTrack, 
									                GUI.skin.FindStyle("CenteredIllustration"));
									GUILayout.Label(Localized.Text("#architect.rise_track", "blue"), GUI.skin.GetStyle("TitleDjinn"));
									adequacyNeeded = Adequacy.TrackTooLow;
									break;
							}
							GUILayout.BeginHorizontal();
								if (GUILayout.Button(Localized.Text("#architect.no", "blue")))
								{
									mWindowState = StructureWindowState.SelectStructure;
								}
								if (GUILayout.Button(Localized.Text("#architect.yes", "blue")))
								{
									OnStructureSelected(mSelectedObstacleSection, iDisplayedStructure, adequacyNeeded);
									mWindowState = StructureWindowState.None;
									mSelectedObstacleSection = null;
									mZoomCam.Deactivate();
									Singleton<Djinn>.Instance.Disappear();
								}
							GUILayout.EndHorizontal();
						GUILayout.EndVertical();

					GUILayout.FlexibleSpace();
				GUILayout.EndVertical();

				GUILayout.BeginVertical();
					GUILayout.FlexibleSpace();
						GUILayout.Label("", GUI.skin.GetStyle("TriangleDjinn"));
						GUILayout.Space(100);
					GUILayout.FlexibleSpace();
				GUILayout.EndVertical();
                
				GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
		GUILayout.EndArea();
    }


    /// <summary>
    /// Destroys only the model GameObject; the section keeps its plan index and adequacy.
    /// </summary>
    void DeleteOldStructure(ObstacleSection obstacleSection)
    {
        if (obstacleSection.mStructureModel != null)
        {
            Destroy(obstacleSection.mStructureModel.gameObject);
        }
    }

    /// <summary>
    /// Stores the plan on the section, then rebuilds the track with structures applied and
    /// recreates every section's model, not just this one. Elevation correction is left to the
    /// callers, OnStructureSelected and RestoreStructures.
    /// </summary>
    void ApplyStructure(ObstacleSection obstacleSection, int iPlanIndex, Adequacy adequacy)
    {
        obstacleSection.miPlanIndex      = iPlanIndex;
        obstacleSection.mPlan            = maStructurePlans[iPlanIndex];
        obstacleSection.mAdequacy = adequacy;

        Singleton<Railroad>.Instance.BuildTrack(Railroad.DO_APPLY_STRUCTURES);

        DeleteAllOldEngineeringStructures();
        BuildAllEngineeringStructures();
    }

    void DeleteAllOldEngineeringStructures()
    {
        for (int i = 0; i < mlObstacleSections.Count; ++i)
            DeleteOldStructure(mlObstacleSections[i]);
    }

    /// <summary>
    /// Instantiates a model for each section that has a plan with a prefab, and parents it under
    /// this object so the whole set can be found and destroyed together. The cost sums miCost over
    /// all planned sections, including those with no prefab.
    /// </summary>
    public void BuildAllEngineeringStructures()
    {
        float   fTotalCost = 0;
        for (int i = 0; i < mlObstacleSections.Count; ++i)
        {
            ObstacleSection s   = mlObstacleSections[i];
            if (s.mPlan != null)
            {
                if (s.mPlan.mStructurePrefab != null)
                {
                    GameObject    go = GameObject.Instantiate(s.mPlan.mStructurePrefab.gameObject) as GameObject;

                    s.mStructureModel = go.GetComponent<EngineeringStructure>();

                    // Placed at the midpoint of the section's arc length, so a section from 100 to
                    // 140 gets its model at 120, oriented by the obstacle normal.
                    s.mStructureModel.Initialize((s.mfArcLengthStart + s.mfArcLengthEnd) * 0.5f, s.mvObstacleNormal);

                    s.mStructureModel.transform.parent = this.transform;
                }

                fTotalCost += s.mPlan.miCost;
            }
        }

        Singleton<SimpleEvaluator>.Instance.StructuresCost = fTotalCost;

		CountStructures();
    }

	private
		int         miEmptyStructures = 0;

	private
		int         miBadStructures = 0;
	
	private
		int         miGoodStructures = 0;

	void CorrectElevationsAccordingToStructures()
	{
		Singleton<Railroad>.Instance.CorrectElevationAccordingToStructures();
	}

	/// <summary>
	/// Sections with a perfect default are not counted. Wrong counts as bad, Undefined as empty,
	/// and every other adequacy, including Overkill and the track-height verdicts, as good.
	/// </summary>
	public void CountStructures()
    {
		miEmptyStructures = 0;
		miBadStructures = 0;
		miGoodStructures = 0;

		for (int i = 0; i < mlObstacleSections.Count; ++i)
		{
			ObstacleSection       s = mlObstacleSections[i];

			if (!s.DefaultStructureIsPerfectDontDisplayBubble())
			{
				switch (s.mAdequacy)
				{
					case Adequacy.Wrong:
						miBadStructures++;
						break;
					case Adequacy.Undefined:
						miEmptyStructures++;
						break;
					default:
						miGoodStructures++;
						break;
				}
			}
		}
	}

	/// <summary>
	/// Throws away the previous memory and records every section's plan index, including -1, with
	/// its central arc length, grouped by obstacle type in list order.
	/// </summary>
	void MemorizeStructures()
    {
		for (int i = 0; i < malSolutionsPerObstacleType.Length; ++i)
		{
			malSolutionsPerObstacleType[i] = new List<MemorizedSolution>();
		}

		for (int j = 0; j < mlObstacleSections.Count; ++j)
		{
			ObstacleSection   obstSect = mlObstacleSections[j];
			
			malSolutionsPerObstacleType[(int)obstSect.mObstacleType].Add(new MemorizedSolution(obstSect.miPlanIndex,
			                                                	                               obstSect.ArcLengthCenter));
		}
	}

	/// <summary>
	/// Matches the memorized plans to the current sections type by type and reapplies them, then
	/// corrects elevations once for all of them.
	/// </summary>
	void RestoreStructures()
	{
		List<ObstacleSection>[]
		       aObstacleSectionPerType;
	
		aObstacleSectionPerType = new List<ObstacleSection>[6];
		for (int i = 0; i < aObstacleSectionPerType.Length; ++i)
		{
			aObstacleSectionPerType[i] = new List<ObstacleSection>();
		}

		for (int j = 0; j < mlObstacleSections.Count; ++j)
		{
			ObstacleSection   obstSect = mlObstacleSections[j];
			
			aObstacleSectionPerType[(int)obstSect.mObstacleType].Add(obstSect);
		}

		for (int i = 0; i < 6; ++i)
		{
			int    iNumberOfObstacleSect = aObstacleSectionPerType[i].Count;

			List<MemorizedSolution>    lSolutions = malSolutionsPerObstacleType[i];
			int                        iNumberOfMemorySlots = lSolutions.Count;

			// Equal counts pair the j-th memorized solution with the j-th section of that type,
			// trusting that list order still matches.
			if (iNumberOfObstacleSect == iNumberOfMemorySlots)
			{
				// same number of obstacles as structures
				// let's hope nothing changed
				// this is probably the most common case

				// restore the solutions to the obstacle sections
				for (int j = 0; j < iNumberOfObstacleSect; ++j)
				{
					int    iPlanIndex = malSolutionsPerObstacleType[i][j].miPlanIndex;

					// we do not restore no-structure as no structure = default structure
					if (iPlanIndex != -1)
					{
						ObstacleSection    obstsect = aObstacleSectionPerType[i][j];
						
						// Adequacy is evaluated again against the current section rather than
						// taken from memory.
						Adequacy    adequacy  = maStructurePlans[iPlanIndex].IsAdequateFor(obstsect);

						ApplyStructure(obstsect, iPlanIndex, adequacy);
					}
				}
			}
			else if (iNumberOfObstacleSect < iNumberOfMemorySlots)
			{
				// there are fewer obstacles now but we still want to 
				// restore at least some of our previous solutions

				while (iNumberOfObstacleSect > 0)
				{
					// attribute first solution to obstacle closest to that solution

					// start with the first obstacle of that type in the arclength

					ObstacleSection    obstsect = aObstacleSectionPerType[i][0];

					// search closest solution
					float   fNearestDistance = float.PositiveInfinity;
					// At least one memory slot exists here, since there are more slots than
					// sections, so a nearest solution is always found. Ties keep the earlier
					// solution because the comparison is strict. For example, a section at 500
					// with solutions at 200 and 450 takes the one at 450.
					int     iSolutionIndex = -1;
					for (int k = 0; k < iNumberOfMemorySlots; ++k)
					{
						MemorizedSolution   sol = malSolutionsPerObstacleType[i][k];

						float    fLengthDistance = Mathf.Abs(sol.mfArcLengthCenter - obstsect.ArcLengthCenter);
                        if (fLengthDistance < fNearestDistance)
                        {
							fNearestDistance = fLengthDistance;
							iSolutionIndex   = k;
                        }
					}
					
					int    iPlanIndex = malSolutionsPerObstacleType[i][iSolutionIndex].miPlanIndex;
					if (iPlanIndex != -1)
					{
						Adequacy    adequacy  = maStructurePlans[iPlanIndex].IsAdequateFor(obstsect);
						ApplyStructure(obstsect, iPlanIndex, adequacy);
					}

					// consume solution and obstacle
					aObstacleSectionPerType[i].RemoveAt(0);
					// Removing the matched pair makes index 0 the next section in list order;
					// memory entries are consumed, but MemorizeStructures rebuilds them on the
					// next drag.
					malSolutionsPerObstacleType[i].RemoveAt(iSolutionIndex);
					iNumberOfObstacleSect--;
					iNumberOfMemorySlots--;

					// until there are no obstacles left
				}

				// leaving the rest of solutions unused, and obstacle unsolved
			}
			else
			{
				// iNumberOfObstacleSect > iNumberOfMemorySlots
				// there are more obstacles and solutions, but yet another less favorable combination
				while (iNumberOfMemorySlots > 0)
				{
					// attribute first solution to obstacle closest to that solution

					// start with the first solution 

					MemorizedSolution   sol = malSolutionsPerObstacleType[i][0];
					
					// search closest obstacle, start with the obstacle closest in the arclength
					float   fNearestDistance = float.PositiveInfinity;
					// Mirror of the case above: each solution, in memorized order, takes the
					// nearest section still unmatched, and the sections left over keep no plan.
					int     iObstacleIndex = -1;
					for (int j = 0; j < iNumberOfObstacleSect; ++j)
					{
						ObstacleSection    candidate = aObstacleSectionPerType[i][j];

						float    fLengthDistance = Mathf.Abs(sol.mfArcLengthCenter - candidate.ArcLengthCenter);
                        if (fLengthDistance < fNearestDistance)
                        {
							fNearestDistance = fLengthDistance;
							iObstacleIndex   = j;
                        }
					}

					// Taken from index 0 because solutions are consumed from the front of the
					// list.
					int   iPlanIndex = malSolutionsPerObstacleType[i][0].miPlanIndex;
					ObstacleSection obstsect = aObstacleSectionPerType[i][iObstacleIndex];
					if (iPlanIndex != -1)
					{
						Adequacy adequacy  = maStructurePlans[iPlanIndex].IsAdequateFor(obstsect);
						ApplyStructure(obstsect, iPlanIndex, adequacy);
					}

					// consume solution and obstacle
					aObstacleSectionPerType[i].RemoveAt(iObstacleIndex);
					malSolutionsPerObstacleType[i].RemoveAt(0);
					iNumberOfObstacleSect--;
					// until there are no solutions left
					iNumberOfMemorySlots--;
				}
			}
		}

		// Done once after all types, because ApplyStructure rebuilds the track without correcting
		// elevations.
		CorrectElevationsAccordingToStructures();
	}

	/// <summary>
	/// Applies the chosen plan and corrects elevations, then calls Deflower on the interface with
	/// the structures mode. Counters are recomputed last.
	/// </summary>
	private void OnStructureSelected(ObstacleSection obstacleSection, int iStructure, Adequacy adequacy)
	{
		ApplyStructure(obstacleSection, iStructure, adequacy);

		CorrectElevationsAccordingToStructures();

		Singleton<IngameInterface>.Instance.Deflower(InputMode.Structures);
	
		CountStructures();
	}

	public void OnVerticalDraggingStarted()
	{
	}

	/// <summary>
	/// Vertical drags only change the track profile, so the sections and their plans stay put and
	/// only elevations are corrected.
	/// </summary>
	public void OnVerticalDraggingFinished()
	{
		// correct eventual track profile modification due to new structures
		CorrectElevationsAccordingToStructures();
	}

	/// <summary>
	/// Memorizes plans before the models are destroyed so they can be reapplied when the drag ends.
	/// </summary>
	public void OnDraggingStarted()
	{
		MemorizeStructures();
		DeleteAllOldEngineeringStructures();
		CountStructures();
	}

	/// <summary>
	/// Order matters: old models go first, the obstacle check runs before RestoreStructures so the
	/// restore matches against the sections that exist after it, and the counts are taken last.
	/// </summary>
	public void OnDraggingFinished()
	{
		DeleteAllOldEngineeringStructures();
		Singleton<Railroad>.Instance.CheckForObstacles(); // new obstacles might have appeared
		RestoreStructures();
		CountStructures();
	}
}
