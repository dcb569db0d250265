// The track in Game04 and its rules, played through the program's own commands.
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Problem = SimpleEvaluator.ProblemType;

public class TrackTests
{
    /// <summary>
    /// Every accessor reads the shared Singleton instance on each use, so after Play.Game() it sees
    /// the objects of the game that is running.
    /// </summary>
    static Railroad Rail => Singleton<Railroad>.Instance;
    static SimpleEvaluator Eval => Singleton<SimpleEvaluator>.Instance;
    static IngameInterface Ui => Singleton<IngameInterface>.Instance;
    static Djinn TheDjinn => Singleton<Djinn>.Instance;
    static System.Collections.Generic.List<ObstacleSection> Obstacles => Singleton<Architect>.Instance.ObstacleSections;

    // The djinn's introduction, lesson by lesson, from text 1 (as README's first game, then the Shift lesson)
    static readonly string[][] INTRODUCTION =
    {
        new[] { "click OK", "frames 40" },
        new[] { "click OK", "frames 40" },
        new[] { "mouseat 0 0.2 -2", "down 1", "frames 1", "mouseat 0.5 0.2 -2", "frames 2", "up 1", "frames 40" },
        new[] { "wheel 0.1", "frames 40" },
        new[] { "mouseat 0 0.1 0", "down 0", "frames 1", "mouseat 0.6 0.1 0", "frames 2", "up 0", "frames 40" },
        new[] { "keydown LeftShift", "mouseat -0.3 0.2 -1.5", "down 0", "frames 1", "mouseat 0 0.2 -1.5", "frames 2", "up 0", "keyup LeftShift", "frames 40" },
    };

    /// <summary>
    /// Clicks the fixed screen point 917 262 with the left button, held for one frame, then waits
    /// iFramesAfter frames. ModeButtons passes 0 to look at the screen right after the click.
    /// </summary>
    static void Thermos(int iFramesAfter = 40) => Play.Do("mouse 917 262", "down 0", "frames 1", "up 0", "frames " + iFramesAfter);

    /// <summary>
    /// The invariant culture keeps a decimal point in the command text, so 0.5 is never written as
    /// 0,5.
    /// </summary>
    static void MouseAt(Vector3 v) => Play.Do(string.Format(CultureInfo.InvariantCulture, "mouseat {0} {1} {2}", v.x, v.y, v.z));

    /// <summary>
    /// Points the mouse at the center of the control's rect, flipping the vertical axis as 800
    /// minus the center's y. For example, a center at y 100 becomes mouse y 700. The two frames let
    /// the tooltip show.
    /// </summary>
    static void Hover(DrawnControl control) => Play.Do(string.Format(CultureInfo.InvariantCulture, "mouse {0} {1}", control.Rect.Value.center.x, 800 - control.Rect.Value.center.y), "frames 2");

    // Press the left button on the first point, move through the others (one frame each), release
    static void Drag(bool bShift, params Vector3[] aPoints)
    {
        // "frames 0" keeps the same step when Shift is not wanted. The final "keyup LeftShift" is
        // sent in both cases.
        Play.Do(bShift ? "keydown LeftShift" : "frames 0");
        // With a single point, the button is pressed and released on the same spot.
        MouseAt(aPoints[0]);
        Play.Do("down 0", "frames 1");
        foreach (Vector3 v in aPoints.Skip(1))
        {
            MouseAt(v);
            Play.Do("frames 1");
        }
        Play.Do("up 0", "frames 1", "keyup LeftShift", "frames 2");
    }

    /// <summary>
    /// Adds the offsets only in x and z, so the point keeps the track's height at that arc length.
    /// </summary>
    static Vector3 Track(float fArcLength, float fDx = 0, float fDz = 0) => Rail.TrackPoint(fArcLength) + new Vector3(fDx, 0, fDz);

    /// <summary>
    /// Single() fails the test if no toggle, or more than one toggle, has this text.
    /// </summary>
    static DrawnControl ModeButton(string strText) => Host.Screen.Single(c => c.Kind == "Toggle" && c.Text == strText);

    /// <summary>
    /// Counts the vertices of the shared mesh, which lets the tests tell whether the track or its
    /// ghost has been rebuilt.
    /// </summary>
    static int Vertices(string strObject) => GameObject.Find(strObject).GetComponent<MeshFilter>().sharedMesh.vertices.Length;

    [Fact]
    public void TrackAtStartUp()
    {
        Play.Game();
        // The expected values scale with segments of 0.025 arc length. For a track of length 10,
        // that is 400 segments, a cost of 400 × 0.020008 ≈ 8.003, a fill of -3.2 and 21 waypoints,
        // one every 0.5 plus one.
        int iSegments = Mathf.RoundToInt(Rail.TotalArcLength / 0.025f);
        Assert.Equal(Mathf.RoundToInt(Rail.TotalArcLength / 0.5f) + 1, Rail.maWaypoints.Length);
        Assert.Equal(iSegments * 0.020008f, Eval.ConstructionCost, 2);
        Assert.Equal(-iSegments * 0.008f, Eval.GeneratedFill, 2);
        // The shown track length is 32 times the arc length, checked to three decimals.
        Assert.Equal(32 * Rail.TotalArcLength, Eval.TrackLength, 3);
        Assert.True(Eval.RideTime > 60 && Eval.MaxSpeed > Eval.AverageSpeed && Eval.AverageSpeed > 50);
        // At start-up the whole track is one interval in zone 0, which
        // IntervalZonesToCrossSectionTypes maps to a dam.
        Assert.Equal(0, Rail.mlTrackIntervals.Single().miZone);
        Assert.True(Vertices("Track") > 10000 && Vertices("TrackGhost") > 1000);
        Assert.Equal(new[] { ObstacleType.OverRoad, ObstacleType.OverRiver }, Obstacles.Select(s => s.mObstacleType));
        Thermos();
        Assert.True(Play.Shows("maFillSymbols[3]") && Play.Shows("maMoneyHeaps[7]"));
        // Play.Find("") is used to check every matching control for the Warning style.
        Assert.False(Play.Shows("mWarningSignAngle") || Play.Find("").Any(c => c.Style == "Warning"));
    }

    [Theory]
    [InlineData("Road", 85f, Problem.SmallAngleRoad, "route")]
    [InlineData("River", 100f, Problem.SmallAngleRiver, "rivière")]
    [InlineData("Sea", 0f, Problem.CrossesSea, "mer")]
    public void ObstaclesAndTheirProblems(string strObstacle, float fYaw, Problem problem, string strText)
    {
        Play.Game();
        Thermos();
        Transform obstacle = GameObject.Find(strObstacle).transform;
        // Only the Sea is also moved, to (0.5, 0, -3). Road and River keep their place and only
        // turn to the given yaw.
        obstacle.rotation = Quaternion.Euler(0, fYaw, 0);
        obstacle.position = strObstacle == "Sea" ? new Vector3(0.5f, 0, -3f) : obstacle.position;
        // The obstacle check is called right after the transforms change. The two frames let the
        // interface show the warning.
        Rail.CheckForObstacles();
        Play.Do("frames 2");
        Assert.True(Eval.IsProblem(problem));
        Assert.Contains(Play.Find(strText), c => c.Style == "Warning");
        Assert.True(ModeButton("Creuser").Disabled);
        // Crossing the sea has no angle sign, so the tooltip check is done only for the road and
        // the river.
        if (problem != Problem.CrossesSea)
        {
            Hover(Play.Find("mWarningSignAngle").Single());
            Assert.True(Play.Shows("cet obstacle trop en biais"));
        }
    }

    [Fact]
    public void IntroductionStepByStep()
    {
        Play.Game();
        // aTexts[i] is the text expected on screen after step i of INTRODUCTION. The last entry is
        // checked after the sixth step.
        string[] aTexts = { "La voie doit relier", "bouton droit", "molette", "bouton gauche", "touche <b><color=blue>Maj", "Bravo, vous savez" };
        for (int i = 0; i < INTRODUCTION.Length; i++)
        {
            Play.Do(INTRODUCTION[i]);
            Assert.True(Play.Shows(aTexts[i]), aTexts[i]);
            // The Move button, "Déplacer", must be hidden during the first three steps and shown
            // from the fourth on.
            Assert.Equal(i >= 3, Play.Shows("Déplacer"));
        }
        Play.Do("click OK", "frames 2");
        Assert.Equal(Djinn.DjinState.Neutral, TheDjinn.meState);
        Assert.Equal(InputMode.Move, Ui.InputMode);
        Assert.True(Ui.UnlockedShift);
    }

    // A click on the thermos at any step of the introduction ends it with the Move button and Shift unlocked
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    [InlineData(5)]
    [InlineData(6)]
    public void ThermosSkipsTheIntroduction(int iStep)
    {
        Play.Game();
        // With iStep 6, Take returns all six steps, so the click comes after the whole
        // introduction.
        foreach (string[] aCommands in INTRODUCTION.Take(iStep))
        {
            Play.Do(aCommands);
        }
        // Only the press is sent, with no release, and the state is checked one frame later.
        Play.Do("mouse 917 262", "down 0", "frames 1");
        Assert.Equal(Djinn.DjinState.Neutral, TheDjinn.meState);
        Assert.Equal(1, Ui.UnlockedButtons);
        Assert.Equal(InputMode.Move, Ui.InputMode);
        Assert.True(Ui.UnlockedShift);
    }

    [Fact]
    public void Cameras()
    {
        Play.Game();
        Thermos();
        PivotCamera move = Ui.mPivotCameraMoveMode;
        for (int i = 0; i < 4; i++)
        {
            // Four right-button drags upward from the screen center scroll the pivot far enough
            // for it to stop at mfScrollLimit.
            Play.Do("mouse 640 400", "down 1", "frames 1", "mouse 640 100", "frames 2", "up 1", "frames 1");
        }
        Assert.Equal(move.mfScrollLimit, move.mCameraPivot.transform.position.z, 3);
        Assert.Equal(move.transform.position, Camera.main.transform.position);
        Transform vertical = move.mVerticalCameraPivot.transform;
        float fDistance = move.transform.localPosition.z, fPitch = vertical.localEulerAngles.x;
        Play.Do("wheel 0.1", "frames 1");
        // One wheel step must both move the camera back along its local z and lower the vertical
        // pivot's pitch.
        Assert.True(move.transform.localPosition.z > fDistance && vertical.localEulerAngles.x < fPitch);
        Play.Do("click RotateClockwise", "down 0", "frames 10");
        // Holding a rotate button for 10 frames turns the yaw into 10 to 90 degrees for clockwise.
        // For counter-clockwise it turns into 270 to 350, which is the same turn the other way.
        Assert.InRange(vertical.localEulerAngles.y, 10f, 90f);
        Play.Do("up 0", "frames 40", "click RotateCounterClockwise", "down 0", "frames 10");
        Assert.InRange(vertical.localEulerAngles.y, 270f, 350f);
        Play.Do("up 0", "frames 40", "click OK", "frames 2", "click Creuser", "frames 4");
        Vector3 vDig = Ui.mPivotCameraDigMode.transform.position;
        Assert.Equal(Ui.mPivotCameraDigMode, PivotCamera.ActiveCamera);
        // Just after switching to Creuser, the main camera is still over 0.5 away from the dig
        // pivot. Ten frames later it is within 0.001 of it, so it reaches the pivot over several
        // frames.
        Assert.True((Camera.main.transform.position - vDig).magnitude > 0.5f);
        Play.Do("frames 10");
        Assert.True((Camera.main.transform.position - vDig).magnitude < 0.001f);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MoveTheTrack(bool bShift)
    {
        Play.Game();
        Thermos();
        float fRoad = Obstacles[0].mfArcLengthStart;
        // Waypoint 10 and the road's start arc length are taken before the drag, so they can be
        // compared after it.
        Vector3 vFar = Rail.maWaypoints[10].transform.position;
        int iTrackVertices = Vertices("Track");
        Play.Do(bShift ? "keydown LeftShift" : "frames 0");
        MouseAt(Track(3f));
        Play.Do("frames 1");
        Assert.Equal("mCursorMove", Host.CursorName);
        Play.Do("down 0", "frames 1");
        MouseAt(Track(3f, 1f));
        Play.Do("frames 1");
        Assert.Equal("mCursorMove_focus", Host.CursorName);
        // While the button is held, only the ghost is redrawn with fewer than 500 vertices, and
        // the track mesh keeps its vertex count.
        Assert.True(Vertices("TrackGhost") < 500);
        Assert.Equal(iTrackVertices, Vertices("Track"));
        Play.Do("up 0", "frames 1", "keyup LeftShift", "mouse 100 400", "frames 1");
        Assert.Equal("mCursorDefault", Host.CursorName);
        Assert.True(Vertices("TrackGhost") > 1000 && Vertices("Track") != iTrackVertices);
        // With Shift, waypoint 10 stays on the track, within 0.02. Without Shift, the road's start
        // moves more than 0.2 along the track. So the two modes are expected to differ in how far
        // along the track the drag reaches.
        Assert.Equal(bShift, Rail.RailDistanceTo(vFar) < 0.02f);
        Assert.Equal(!bShift, Obstacles[0].mfArcLengthStart > fRoad + 0.2f);
    }

    [Theory]
    [InlineData(-4.5f)]
    [InlineData(6f)]
    public void MovesIntoTheSeaOrOutOfBoundsRefused(float fX)
    {
        Play.Game();
        Thermos();
        Vector3 vFrom = Track(3f), vTo = new Vector3(fX, 0.1f, 1f);
        // Nine points from vFrom to vTo, at steps of i/8, move the mouse one eighth of the way
        // each frame instead of jumping to the target.
        Drag(false, Enumerable.Range(0, 9).Select(i => Vector3.Lerp(vFrom, vTo, i / 8f)).ToArray());
        float fFarthest = fX > 0 ? Rail.maWaypoints.Max(w => w.transform.position.x) : Rail.maWaypoints.Min(w => w.transform.position.x);
        // For x = 6, the farthest waypoint must lie between 4.3 and the right edge of mBounds. For
        // x = -4.5, it must stay between -3.5 and -2.9, so the drag is expected to stop short of
        // its target.
        Assert.InRange(fFarthest, fX > 0 ? 4.3f : -3.5f, fX > 0 ? Rail.mBounds.max.x : -2.9f);
    }

    [Fact]
    public void TrackPastItsMaximumLengthReverted()
    {
        Play.Game();
        Thermos();
        float fLength = Rail.TotalArcLength;
        // Sets the private limit by reflection to only 0.2 above the current length. This makes a
        // one-unit sideways drag exceed it.
        typeof(Railroad).GetField("MAX_TRACK_LENGTH", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Rail, fLength + 0.2f);
        Drag(false, Track(3f), Track(3f, 1f));
        // Precision 1 compares the lengths rounded to one decimal.
        Assert.Equal(fLength, Rail.TotalArcLength, 1);
    }

    // A loop dragged across the track below: the self-intersection problem, gone with Move's undo button
    [Fact]
    public void SelfIntersectionAndUndo()
    {
        Play.Game();
        Thermos();
        // With Shift, the drag leaves at arc length 2, goes 2.5 right, 5 back and across to 2
        // left. This brings the track back over its own path.
        Drag(true, Track(2f), Track(2f, 2.5f), Track(2f, 2.5f, -5f), Track(2f, -2f, -5f));
        Assert.True(Eval.IsProblem(Problem.SelfIntersection));
        Assert.Contains(Play.Find("croise"), c => c.Style == "Warning");
        Play.Do("click Annuler le tracé", "frames 2");
        Assert.False(Eval.IsProblem(Problem.SelfIntersection));
        Assert.False(Play.Shows("croise") || Play.Shows("Annuler le tracé"));
        // After undo, the waypoint count must be 18.
        Assert.Equal(18, Rail.maWaypoints.Length);
    }

    [Fact]
    public void ModeButtons()
    {
        Play.Game();
        Thermos(0);
        Assert.True(Play.Shows("Déplacer") && !Play.Shows("Creuser"));
        Play.Do("frames 40");
        // The new Creuser button is announced and enabled only after the 40 frames that follow the
        // click.
        Assert.True(Play.Shows("Nouveau bouton : <b><color=blue>Creuser") && !ModeButton("Creuser").Disabled);
        Play.Do("click OK", "frames 2", "click Creuser", "frames 40");
        Thermos();
        Assert.True(ModeButton("Ouvrages").Disabled);
        // A purely vertical drag of 0.3 at arc length 4.4 is what enables "Ouvrages". Undoing the
        // earthworks puts the elevation there back to 0 and disables it again.
        Drag(false, Track(4.4f), Track(4.4f) + new Vector3(0, 0.3f, 0));
        Assert.False(ModeButton("Ouvrages").Disabled);
        Play.Do("click Annuler les terrassements", "frames 2");
        Assert.Equal(0f, Rail.Elevation(4.4f));
        Assert.True(ModeButton("Ouvrages").Disabled && !Play.Shows("Annuler"));
    }

    [Fact]
    public void Mayors()
    {
        Play.Game();
        Thermos();
        Play.Do("click OK", "frames 40");
        foreach (Character mayor in new[] { Eval.mMayorPoitiers, Eval.mMayorAngouleme })
        {
            // Hovers 0.1 above each mayor. At start both show smiley index 1 and the same text.
            MouseAt(mayor.transform.position + new Vector3(0, 0.1f, 0));
            Play.Do("frames 2");
            Assert.True(Play.Shows(mayor == Eval.mMayorPoitiers ? "Maire de Poitiers" : "Maire d'Angoulême"));
            Assert.True(Play.Shows("maSmileysByMood[1]") && Play.Shows("près de chez nous"));
        }
        // A drag at z = 1.5 makes the Angoulême mayor happy, while the Poitiers mayor turns to
        // smiley 0. In this case the cities still count as not connected.
        Drag(false, new Vector3(0.6f, 0.2f, 1.5f), new Vector3(-0.1f, 0.2f, 1.5f));
        Assert.Equal(Mood.Happy, Eval.mMayorAngouleme.Mood);
        MouseAt(Eval.mMayorPoitiers.transform.position + new Vector3(0, 0.1f, 0));
        Play.Do("frames 2");
        Assert.True(Play.Shows("Maire de Poitiers") && Play.Shows("maSmileysByMood[0]") && Play.Shows("bien trop loin"));
        Assert.True(Eval.IsProblem(Problem.DoesntConnectCities) && Play.Shows("cercles bleus") && ModeButton("Creuser").Disabled);
        // A drag at z = -1.5 makes the Angoulême mayor unhappy, and the connection problem stays.
        Drag(false, new Vector3(-0.45f, 0.2f, -1.5f), new Vector3(0.25f, 0.2f, -1.5f));
        Assert.Equal(Mood.Unhappy, Eval.mMayorAngouleme.Mood);
        Assert.True(Eval.IsProblem(Problem.DoesntConnectCities) && Play.Shows("cercles bleus") && ModeButton("Creuser").Disabled);
    }

    // The angle signs: see ObstaclesAndTheirProblems
    [Theory]
    [InlineData(false, "mWarningSignCurve", "Virage trop serré")]
    [InlineData(true, "mWarningSignSlopeLeft", "Pente trop raide")]
    public void WarningSignsAndTheirTooltips(bool bDig, string strSign, string strTooltip)
    {
        Play.Game();
        Thermos();
        if (bDig)
        {
            Play.Do("click OK", "frames 2", "click Creuser", "frames 40");
            Thermos();
        }
        // Both cases drag with Shift at arc length 4.4. Digging raises the track by 0.5, giving a
        // slope sign, and the other case moves it 1 sideways, giving a curve sign. First() is used
        // since several signs may show.
        Drag(true, Track(4.4f), bDig ? Track(4.4f) + new Vector3(0, 0.5f, 0) : Track(4.4f, 1f));
        Assert.False(Play.Shows(strTooltip));
        Hover(Play.Find(strSign).First());
        Assert.True(Play.Shows(strTooltip));
    }

    [Fact]
    public void TreasureBuriedAfterEachHorizontalDrag()
    {
        Play.Game();
        Thermos();
        // Single() also asserts that exactly one treasure projector is enabled before the drag and
        // after it.
        Vector3 vBefore = Rail.maTreasureProjectors.Single(p => p.enabled).transform.position;
        Drag(false, Track(3f), Track(3f, 0.5f));
        Vector3 vTreasure = Rail.maTreasureProjectors.Single(p => p.enabled).transform.position;
        // After the drag, the treasure must sit at x = -6, with y from -1.2 to -0.5 and |z| at
        // most 3, and at a new position.
        Assert.True(vTreasure != vBefore && vTreasure.x == -6f && vTreasure.y >= -1.2f && vTreasure.y <= -0.5f && Mathf.Abs(vTreasure.z) <= 3f);
    }

    /// <summary>
    /// Calls DisplayShiftTouch on every GUI pass and keeps the returned value. This way the toggled
    /// state carries from one frame to the next, and the test can read it from mbShift.
    /// </summary>
    public class ShiftTouchCaller : MonoBehaviour
    {
        public bool mbShift;

        void OnGUI()
        {
            mbShift = Singleton<IngameInterface>.Instance.DisplayShiftTouch(mbShift);
        }
    }

    [Fact]
    public void ShiftTouchToggles()
    {
        Play.Game();
        Thermos();
        ShiftTouchCaller caller = new GameObject("ShiftTouchCaller").AddComponent<ShiftTouchCaller>();
        // One frame lets OnGUI run so the Shift control is drawn before it is searched for.
        Play.Do("frames 1");
        Assert.Equal("Shift", Play.Find("mShift_off").Single().Style);
        Play.Do("click Shift", "frames 1");
        Assert.True(caller.mbShift && Play.Shows("mShift_on"));
    }

    // ---------------------------------------------------------------------------------------------- rules

    [Theory]
    [InlineData(-3, CrossSectionType.Tunnel)]
    [InlineData(-1, CrossSectionType.Trench)]
    [InlineData(0, CrossSectionType.Dam)]
    [InlineData(2, CrossSectionType.Viaduct)]
    public void IntervalZonesToCrossSectionTypes(int iZone, CrossSectionType type)
    {
        // Only the start menu is loaded. The mapping is checked on a bare TrackInterval, with no
        // track built.
        Play.StartMenu();
        Assert.Equal(type, new TrackInterval { miZone = iZone }.GetCrossSectionType());
    }

    [Theory]
    [InlineData(CrossSectionType.Dam, 0.5f, 0.025f, -5f)]
    [InlineData(CrossSectionType.Tunnel, -0.5f, 0.3f, 0.1f)]
    [InlineData(CrossSectionType.Viaduct, 0.5f, 0.075f, 0f)]
    [InlineData(CrossSectionType.ViaductDense, 0.5f, 0.15f, 0f)]
    public void CostAndFillPerSegment(CrossSectionType type, float fElevation, float fCost, float fFill)
    {
        Play.StartMenu();
        CustomMesh mesh = new CustomMesh();
        CrossSection[] aSections = new CrossSection[2];
        for (int i = 0; i < 2; i++)
        {
            // Two sections 0.025 apart along z share one mesh and the same elevation at both ends.
            // The link from the first to the second then forms one segment.
            aSections[i] = new CrossSection(type, mesh, mesh, mesh, mesh, mesh, mesh, mesh, new Vector3(0, 0, i * 0.025f), fElevation, fElevation, Vector3.forward * 0.05f, Vector3.right * 0.05f, i);
        }
        aSections[0].LinkTo(aSections[1], type);
        // The first section holds the linked segment's cost and fill, compared to four decimals.
        Assert.Equal(fCost, aSections[0].Cost, 4);
        Assert.Equal(fFill, aSections[0].GeneratedFill, 4);
    }

    [Theory]
    [InlineData(-13.9f, 1, 3, Problem.TooMuchFillNeeded)]
    [InlineData(10f, 6, 2, null)]
    [InlineData(10.1f, 7, 3, Problem.TooMuchFillProduced)]
    public void FillThresholds(float fFill, int iSymbol, int iFillCost, Problem? problem)
    {
        Play.Game();
        Thermos();
        // GeneratedFill is set directly, and one frame lets the symbols, the fill cost and the
        // problems update. For example, -13.9 gives symbol 1, cost 3 and TooMuchFillNeeded; 10
        // gives symbol 6, cost 2 and no problem; 10.1 gives symbol 7, cost 3 and
        // TooMuchFillProduced.
        Eval.GeneratedFill = fFill;
        Play.Do("frames 1");
        Assert.True(Play.Shows("maFillSymbols[" + iSymbol + "]"));
        Assert.Equal(iFillCost, Eval.miFillCosts);
        // With a null problem, both comparisons are false, so neither fill problem may be raised.
        Assert.Equal(problem == Problem.TooMuchFillNeeded, Eval.IsProblem(Problem.TooMuchFillNeeded));
        Assert.Equal(problem == Problem.TooMuchFillProduced, Eval.IsProblem(Problem.TooMuchFillProduced));
    }

    // The fill costs 1 at start-up: 29 + 1 is still in the budget, 30 + 1 is not
    [Theory]
    [InlineData(29f, false)]
    [InlineData(29.6f, true)]
    public void MoneyLimit(float fConstructionCost, bool bNoMoney)
    {
        Play.Game();
        Thermos();
        Eval.ConstructionCost = fConstructionCost;
        Play.Do("frames 1");
        Assert.Equal(bNoMoney, Eval.IsProblem(Problem.NoMoney));
        Assert.Equal(bNoMoney, Play.Shows("mMoreCash") && Play.Shows("plus assez d'argent"));
        // The count of money heap 9 controls must stay 3, whether or not the money limit is
        // exceeded.
        Assert.Equal(3, Play.Find("maMoneyHeaps[9]").Count());
    }
}
