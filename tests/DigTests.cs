// Dig mode: the Dig button, vertical drags, tunnel/viaduct zones and their sliders, the dig tutorial, slopes, leaving.
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class DigTests
{
    /// <summary>
    /// Counts the OnEnterCutAwayView messages it gets; the method is private because Unity finds
    /// message methods by name.
    /// </summary>
    class CutAwayReceiver : MonoBehaviour
    {
        public int miCalls;
        void OnEnterCutAwayView() { miCalls++; }
    }

    static Railroad Rail { get { return Singleton<Railroad>.Instance; } }
    static Djinn Genie { get { return Singleton<Djinn>.Instance; } }

    /// <summary>
    /// Builds a "mouseat x y z" command that puts the mouse over a world point; InvariantCulture
    /// keeps the decimal point in any locale, e.g. (0.5, 0.1, 2) gives "mouseat 0.5 0.1 2".
    /// </summary>
    static string At(Vector3 v)
    {
        return string.Format(CultureInfo.InvariantCulture, "mouseat {0} {1} {2}", v.x, v.y, v.z);
    }

    // A click on the djinn's thermos: skips its introduction or its current lesson.
    static void Thermos()
    {
        // Press and release are one frame apart so that they arrive as separate events; the 40
        // frames let the click take effect before the next step.
        Play.Do("mouse 917 262", "down 0", "frames 1", "up 0", "frames 40");
    }

    // From the program's start: skip the introduction, OK the new-button text, click "Creuser".
    static void EnterDig()
    {
        Play.Game();
        Thermos();
        Play.Do("frames 20", "click OK", "frames 30", "click Creuser", "frames 40");
    }

    // Left-drag the track vertically from the track point at the given fraction of its length.
    static void Drag(float fAt, float fDy, bool bShift = false)
    {
        // TrackPoint takes an arc length, so the fraction is scaled: 0.5 on a track of total
        // length 10 gives the point at 5.
        Vector3 v = Rail.TrackPoint(fAt * Rail.mfTotalArcLength);
        // Shift is held for the whole drag, so it is down when the press, move and release are
        // read.
        if (bShift) Play.Do("keydown LeftShift");
        // The press, the move by fDy world units up and the release each fall in their own frame,
        // so each is seen as a separate step of the drag.
        Play.Do(At(v), "frames 1", "down 0", "frames 1", At(v + Vector3.up * fDy), "frames 2", "up 0", "frames 2");
        if (bShift) Play.Do("keyup LeftShift", "frames 1");
    }

    static float Elevation(float fAt) { return Rail.Elevation(fAt * Rail.mfTotalArcLength); }

    static bool SlopeColoured()
    {
        // Track vertices are white unless coloured, so any blue component below 0.999 counts as
        // slope colouring; the margin keeps float rounding of white from counting.
        return GameObject.Find("Track").GetComponent<MeshFilter>().sharedMesh.colors.Any(c => c.b < 0.999f);
    }

    [Fact]
    public void DigButtonCutsTheLandscapeAndADragRaisesTheTrack()
    {
        Play.Game();
        Thermos();
        // Same steps as EnterDig but stops before "Creuser", so that the receiver is in place when
        // Dig is entered.
        Play.Do("frames 20", "click OK", "frames 30");
        CutAwayReceiver receiver = new GameObject("Receiver").AddComponent<CutAwayReceiver>();
        receiver.transform.parent = GameObject.Find("_RootLandscapeObjects").transform;
        Play.Do("click Creuser", "frames 1");
        // The busy icon expected one frame after the click, read at the previous frame's time: 4
        // icons at 5 a second, e.g. 1.3 s gives floor(6.5) = 6, and 6 % 4 = 2.
        int iIcon = Mathf.FloorToInt((Time.time - Time.deltaTime) * 5f) % 4;
        Assert.True(Play.Shows("mBlackVeil") && Play.Shows("maBusyIconFrames[" + iIcon + "]"));
        Assert.Equal(InputMode.Calculating, Singleton<IngameInterface>.Instance.InputMode);

        // The cut is made in a coroutine a frame after the click, so after 40 frames the
        // calculating mode has ended.
        Play.Do("frames 40");
        Assert.Equal(InputMode.Dig, Singleton<IngameInterface>.Instance.InputMode);
        GameObject cut = GameObject.Find("Landscape_West");
        GameObject landscape = GameObject.Find("Landscape");
        // The cut landscape must be on the Terrain layer, the layer Gravity's raycasts hit.
        Assert.Equal("Terrain", LayerMask.LayerToName(cut.layer));
        Assert.True(cut.renderer.enabled && cut.collider.enabled && !landscape.renderer.enabled);
        int iAll = landscape.GetComponent<MeshFilter>().sharedMesh.triangles.Length;
        int iCut = cut.GetComponent<MeshFilter>().sharedMesh.triangles.Length;
        // About half of the landscape is kept; with 3000 triangle indices the cut must hold 750 to
        // 2250.
        Assert.InRange(iCut, iAll / 4, iAll * 3 / 4);
        // Entering Dig sends the cut-away message exactly once to objects under the landscape
        // root.
        Assert.Equal(1, receiver.miCalls);
        PivotCamera dig = Singleton<IngameInterface>.Instance.mPivotCameraDigMode;
        Assert.Same(dig, PivotCamera.ActiveCamera);
        Assert.True((Camera.main.transform.position - dig.transform.position).magnitude < 0.01f);
        Assert.True(Play.Shows("Voici la voie vue de côté"));

        ObstacleSection river = Singleton<Architect>.Instance.ObstacleSections.First(o => o.mObstacleType == ObstacleType.OverRiver);
        float fRiverBefore = river.mfElevationOverTerrain;
        Play.Do(At(Rail.TrackPoint(0.5f * Rail.mfTotalArcLength)), "frames 1");
        Assert.Equal("mCursorVertical", Host.CursorName);
        Drag(0.5f, 0.15f);
        // A 0.15 raise at the middle leaves it between 0.1 and 0.2; 1.6 units further along the
        // track it is still above 0.04, so a broad piece moved, while near the start it stays 0.02
        // to three decimals.
        Assert.InRange(Elevation(0.5f), 0.1f, 0.2f);
        Assert.True(Elevation(0.5f + 1.6f / Rail.mfTotalArcLength) > 0.04f);
        Assert.Equal(0.02f, Elevation(0.02f), 3);
        // The river section's elevation over the terrain follows the raised track.
        Assert.True(river.mfElevationOverTerrain > fRiverBefore + 0.05f);
        Assert.Empty(Host.Errors);
    }

    // Bubble weights: with Shift a smaller piece of track moves.
    [Fact]
    public void ShiftDragMovesASmallerPieceOfTrack()
    {
        EnterDig();
        Drag(0.5f, 0.1f, true);
        Assert.InRange(Elevation(0.5f), 0.06f, 0.13f);
        // Unlike the plain drag, 1.6 units away the track stays at 0.02 to two decimals, so less
        // track moved.
        Assert.Equal(0.02f, Elevation(0.5f + 1.6f / Rail.mfTotalArcLength), 2);
    }

    // The limits refuse what goes past them: 0.6 over the terrain, -0.3 over the sea level.
    [Theory]
    [InlineData(3f)]
    [InlineData(-3f)]
    public void ElevationLimitsRefuseADragPastThem(float fDy)
    {
        EnterDig();
        Drag(0.5f, fDy);
        // A drag of 3 or -3 is refused: the middle stays within 0 to 0.05.
        Assert.InRange(Elevation(0.5f), 0f, 0.05f);
        for (float t = 0; t <= 1; t += 0.01f)
        {
            // The curves are sampled every 0.01 over their 0..1 parameter; track over terrain plus
            // terrain over sea level is the track's height over sea level.
            float fOverTerrain = Rail.mCurve01_TrackOverTerrain.Evaluate(t);
            Assert.True(fOverTerrain < 0.6f && fOverTerrain + Rail.mCurve01_TerrainOverMSL.Evaluate(t) > -0.3f);
        }
    }

    // Deep enough under or high enough over the terrain: tunnel or viaduct zone with its sliders, the djinn explains them once.
    [Theory]
    [InlineData(0.25f, CrossSectionType.Viaduct, "du [viaduc]")]
    [InlineData(-0.3f, CrossSectionType.Tunnel, "du [tunnel]")]
    public void ZonesGetSlidersThatTheDjinnExplainsOnce(float fDy, CrossSectionType zoneType, string strHelp)
    {
        EnterDig();
        // Skips the dig tutorial lesson so that only the slider help is tested.
        Thermos();
        Drag(0.7f, fDy);
        TrackInterval zone = Rail.mlTrackIntervals.First(i => i.GetCrossSectionType() == zoneType);
        // A slider sits at the zone's end or at its predecessor's end, which is the zone's start.
        Assert.True(zone.mPredecessor.mSliderAtEnd != null || zone.mSliderAtEnd != null);
        Assert.Equal("Slider", LayerMask.LayerToName(Rail.mlTrackIntervals.First(i => i.mSliderAtEnd != null).mSliderAtEnd.gameObject.layer));

        string strText = Localized.Text(zoneType == CrossSectionType.Tunnel ? "#djinn.sliders.tunnel" : "#djinn.sliders.viaduct", "blue");
        // The help text's highlighted words come from the colour argument: "[x]" in the test
        // string is rewritten as bold blue markup.
        Assert.Contains(strHelp.Replace("[", "<b><color=blue>").Replace("]", "</color></b>"), strText);
        // Other djinn messages may come first; up to 12 OKs dismiss them until the slider help
        // shows.
        for (int i = 0; i < 12 && !Play.Shows(strText); i++)
        {
            Play.Do("click OK", "frames 40");
        }
        Assert.True(Play.Shows(strText));
        Play.Do("click OK", "frames 40");
        // A second zone, made after the help was read, must not bring the help back.
        Drag(0.3f, fDy);
        Play.Do("frames 40");
        Assert.False(Play.Shows(strText));
        Assert.Equal(Djinn.WhatDoIKnowAboutSliders.KnowsWhatASliderIs, Genie.mWhatDoIKnowAboutSliders);
    }

    [Fact]
    public void DraggingASliderMovesTheEndOfItsZone()
    {
        EnterDig();
        Drag(0.7f, 0.2f);
        TrackInterval interval = Rail.mlTrackIntervals.First(i => i.mSliderAtEnd != null);
        float fEnd = interval.mfEndArcLength;
        Mesh track = GameObject.Find("Track").GetComponent<MeshFilter>().sharedMesh;
        float fHeights = track.vertices.Sum(v => v.y);
        Vector3 vSlider = interval.mSliderAtEnd.transform.position;
        Play.Do(At(vSlider), "frames 1");
        Assert.Equal("mCursorHorizontal", Host.CursorName);
        // The slider is dragged 0.4 world units along -z; while the button is down the cursor
        // shows its focus form.
        Play.Do("down 0", "frames 1", At(vSlider + Vector3.back * 0.4f), "frames 2");
        Assert.Equal("mCursorHorizontal_focus", Host.CursorName);
        Play.Do("up 0", "frames 2");
        // That move lengthens the zone by about 0.4, to one decimal.
        Assert.Equal(fEnd + 0.4f, interval.mfEndArcLength, 1);
        // The successor starts where the zone ends, so the intervals stay contiguous.
        Assert.Equal(interval.mfEndArcLength, interval.mSuccessor.mfStartArcLength);
        Assert.NotEqual(fHeights, track.vertices.Sum(v => v.y)); // rebuilt with the zone's new extent
        // After release the interface is back to its default input status.
        Assert.Equal(IngameInterface.InputStatus.Default, Singleton<IngameInterface>.Instance.CurrentInputStatus);
    }

    [Fact]
    public void DigTutorialRunsTheFirstTimeDigIsEntered()
    {
        EnterDig();
        Assert.Equal(Djinn.DjinState.TutorialB1, Genie.meState);
        // A right-button drag across the screen moves the tutorial from B1 to B2.
        Play.Do("mouse 640 300", "down 1", "frames 1", "mouse 700 300", "frames 2", "up 1", "frames 2");
        Assert.Equal(Djinn.DjinState.TutorialB2, Genie.meState);
        Drag(0.5f, 0.05f);
        Assert.Equal(Djinn.DjinState.TutorialB3, Genie.meState);
        Drag(0.5f, -0.05f, true);
        Assert.Equal(Djinn.DjinState.TutorialB4, Genie.meState);
        foreach (Djinn.DjinState state in new[] { Djinn.DjinState.TutorialB5, Djinn.DjinState.TutorialB6, Djinn.DjinState.TutorialB7 })
        {
            Play.Do("frames 40", "click OK", "frames 2");
            Assert.Equal(state, Genie.meState);
        }
        Play.Do("frames 40", "click OK", "frames 40", "click Déplacer", "frames 20", "click Creuser", "frames 20");
        Assert.Equal(InputMode.Dig, Singleton<IngameInterface>.Instance.InputMode);
        // After leaving and re-entering Dig the tutorial does not run again; the check relies on
        // B1..B7 being consecutive states.
        Assert.True(Genie.meState < Djinn.DjinState.TutorialB1 || Genie.meState > Djinn.DjinState.TutorialB7);
    }

    // Slope colours and signs only once Dig has been changed; the steep-slope problem in Dig mode.
    [Fact]
    public void SteepSlopeShowsItsSignsAndProblemInDigMode()
    {
        EnterDig();
        // No slope colouring before the track has been changed in Dig.
        Assert.False(SlopeColoured());
        Drag(0.3f, 0.4f, true);
        // Two frames let the colours, signs and evaluator update after the drag.
        Play.Do("frames 2");
        Assert.True(SlopeColoured());
        Assert.True(Play.Shows("mWarningSignSlopeLeft") || Play.Shows("mWarningSignSlopeRight"));
        Assert.True(Singleton<SimpleEvaluator>.Instance.IsProblem(SimpleEvaluator.ProblemType.SteepSlope));
        Assert.True(Play.Shows("sont trop raides"));
    }

    [Theory]
    [InlineData("Déplacer", InputMode.Move)]
    [InlineData("Ouvrages", InputMode.Structures)]
    public void LeavingDigBringsTheLandscapeBack(string strButton, InputMode mode)
    {
        EnterDig();
        Drag(0.5f, 0.03f);
        Thermos();
        Play.Do("click OK", "frames 40", "click " + strButton, "frames 20");
        Assert.Equal(mode, Singleton<IngameInterface>.Instance.InputMode);
        // Leaving Dig shows the whole landscape again and hides the cut part.
        Assert.True(GameObject.Find("Landscape").renderer.enabled && !GameObject.Find("Landscape_West").renderer.enabled);
        Assert.NotNull(GameObject.Find("Forest"));
        PivotCamera move = Singleton<IngameInterface>.Instance.mPivotCameraMoveMode;
        Assert.Same(move, PivotCamera.ActiveCamera);
        // The camera is back at the Move-mode pivot camera, within 0.01.
        Assert.True((Camera.main.transform.position - move.transform.position).magnitude < 0.01f);
    }
}
