// The test run, and the game's smaller components.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// ReachTest plays to the Test button for the test-run tests. The tests after the divider build
/// bare GameObjects on a reset Host.
/// </summary>
public class TestRunAndComponentsTests
{
    // A player's path to Test: the introduction skipped on the thermos, Dig (its lesson skipped) to raise the track over
    // the road (an underpass needs 0.1; the track's own raise there would be too steep) and to dig a cut for the earth,
    // Structures: a girder bridge over the river (track raised), an underpass under the road. Each djinn's word OKed (new
    // buttons, the handles of the viaduct made over the road, the structures lesson, the Test button).
    private static void ReachTest()
    {
        Play.Game();
        Thermos();
        Play.Do("click OK", "frames 2", "click Creuser", "frames 40");
        Thermos();
        Play.Do("click OK", "frames 2");
        // At x 0.84, z 2.29 the track is lifted by 0.1 in y. At x -0.68, z -2.47 it is pressed
        // down by 0.1.
        Play.Do("mouseat 0.84 0.295 2.29", "frames 1", "down 0", "frames 1", "mouseat 0.84 0.395 2.29", "frames 1", "up 0", "frames 2");
        Play.Do("mouseat -0.68 0.243 -2.47", "frames 1", "down 0", "frames 1", "mouseat -0.68 0.143 -2.47", "frames 1", "up 0", "frames 40");
        Play.Do("click OK", "frames 2", "click Ouvrages", "frames 40", "click OK", "frames 2");
        Architect architect = Singleton<Architect>.Instance;
        // Single needs exactly one river section and one road section at this point.
        ClickBubble(architect.ObstacleSections.Single(s => s.mObstacleType == ObstacleType.OverRiver));
        Play.Do("click Choisir un ouvrage", "frames 1", "click mThumbnail_girder_bridge", "frames 15", "click Choisir", "frames 1");
        Assert.True(Play.Shows("Relever la voie ?"));
        Play.Do("click Oui", "frames 2");
        ClickBubble(architect.ObstacleSections.Single(s => s.mObstacleType == ObstacleType.OverRoad));
        Play.Do("click Choisir un ouvrage", "frames 1", "click mThumbnail_underpass", "frames 15", "click Choisir", "frames 40");
        Assert.True(Play.Shows("Cliquez sur <b><color=blue>Tester</color></b>"));
        Play.Do("click OK", "frames 2");
    }

    private static void Thermos()
    {
        // Unlike StructuresTests' Thermos, this one waits 40 frames after the release.
        Play.Do("mouse 917 262", "down 0", "frames 1", "up 0", "frames 40");
    }

    // As in StructuresTests: a click in the middle of the bubble drawn over the obstacle.
    private static void ClickBubble(ObstacleSection section)
    {
        Vector3 v = Camera.main.WorldToScreenPoint(section.mvCenter);
        Play.Do("mouse " + v.x + " " + (v.y + 32), "down 0", "frames 1", "up 0", "frames 1");
    }

    private static string Text(string strPattern)
    {
        // Single throws unless exactly one drawn text matches. Number then parses group 1:
        // "Longueur : 123 km" gives 123.
        return Host.Screen.Select(c => c.Text).Single(s => s != null && Regex.IsMatch(s, strPattern));
    }

    private static int Number(string strPattern)
    {
        return int.Parse(Regex.Match(Text(strPattern), strPattern).Groups[1].Value);
    }

    [Fact]
    public void TestRunsTheTrainSqueezedInTunnelsWithItsEvaluationUntilStop()
    {
        ReachTest();
        // Back in Dig, dig the middle of the track down into a tunnel (the djinn told of the handles at the viaduct).
        Play.Do("click Creuser", "frames 40", "mouseat -0.5 0.23 -1.4", "frames 2", "down 0", "frames 1", "mouseat -0.5 0.05 -1.4", "frames 2", "up 0", "frames 40");
        Play.Do("click Tester", "frames 2");

        Assert.Matches(@"^\d+ km/h$", Play.Find("SpeedLabel").Single().Text);
        Assert.NotNull(GameObject.Find("Wheel0"));
        SimpleEvaluator evaluator = Singleton<SimpleEvaluator>.Instance;
        Assert.Equal(Mathf.RoundToInt(evaluator.TrackLength), Number(@"^Longueur : (\d+) km$"));
        Assert.Equal(Mathf.RoundToInt(evaluator.MaxSpeed), Number(@"^Vitesse maximale : (\d+) km/h$"));
        Assert.Equal(Mathf.RoundToInt(evaluator.AverageSpeed), Number(@"^Vitesse moyenne : (\d+) km/h$"));
        Match time = Regex.Match(Text("^Durée du trajet : "), @"^Durée du trajet : (\d+) h (\d+) min$");
        Assert.True(int.Parse(time.Groups[2].Value) < 60);
        // A RideTime of 95.4 rounds to 95, shown as 1 h 35 min, since 60 × 1 + 35 = 95.
        Assert.Equal(Mathf.RoundToInt(evaluator.RideTime), 60 * int.Parse(time.Groups[1].Value) + int.Parse(time.Groups[2].Value));
        Assert.Equal(evaluator.TotalCostsRounded, Number(@"^Coût total : (\d+) $"));
        Assert.Matches(@"^Points : \d+ - (Insuffisant|Médiocre|Moyen|Bien|Très bien|Excellent)$", Text("^Points"));

        // One way to the far end: the wagons go flat in the tunnel and are back up outside; then the djinn's "well done".
        Transform wagon = GameObject.Find("Wheel1Wagon").transform;
        float fFlattest = 1f;
        // The loop polls every 10 frames for at most 1500 frames and stops once Bravo shows. It
        // keeps the wagon's smallest y scale, which must be 0.2 to three decimals.
        for (int i = 0; i < 1500 && !Play.Shows("Bravo"); i += 10)
        {
            Play.Do("frames 10");
            fFlattest = Mathf.Min(fFlattest, wagon.localScale.y);
        }
        Assert.Equal(0.2f, fFlattest, 3);
        Assert.Equal(1f, wagon.localScale.y, 3);
        Assert.True(Play.Shows("Bravo, le train est arrivé à bon port"));

        Play.Do("click Arrêter le test", "frames 2");
        // Stopping removes the speed and score labels and the train's wheels.
        Assert.False(Play.Shows("SpeedLabel") || Play.Shows("Points"));
        Assert.Null(GameObject.Find("Wheel0"));
        Assert.True(Play.Shows("Tester"));
    }

    [Fact]
    public void TrainTurnsAtBothEndsHalfAUnitBeforeTheTrackEnds()
    {
        ReachTest();
        Play.Do("click Tester", "frames 2");
        Railroad railroad = Singleton<Railroad>.Instance;
        // Both ends are read half a unit inside the track.
        float fStartZ = railroad.TrackPoint(0.5f).z, fEndZ = railroad.TrackPoint(railroad.TotalArcLength - 0.5f).z;
        Transform wheel = GameObject.Find("Wheel0").transform;
        float fFarthest = float.MaxValue, fBack = float.MinValue;
        int iFramesSinceTurn = 0;
        // Before the run ends, the least z marks the far end. Afterwards z rises back to the
        // start, and once it falls again 30 frames are counted. The 3000-frame cap ends the loop
        // in any case.
        for (int i = 0; i < 3000 && iFramesSinceTurn < 30; i++)
        {
            Play.Do("frames 1");
            if (!Singleton<Train>.Instance.HasFinishedTestRun)
            {
                fFarthest = Mathf.Min(fFarthest, wheel.position.z);
            }
            else if (wheel.position.z >= fBack)
            {
                fBack = wheel.position.z;
            }
            else
            {
                iFramesSinceTurn++; // going forward again after the turn at the start
            }
        }
        Assert.Equal(fEndZ, fFarthest, 1);
        Assert.Equal(fStartZ, fBack, 2);
        Assert.Equal(30, iFramesSinceTurn);
    }

    [Fact]
    public void ScoreAddsItsPartsAndGradesStartAtTheirThresholds()
    {
        ReachTest();
        Play.Do("click Tester", "frames 2");
        SimpleEvaluator evaluator = Singleton<SimpleEvaluator>.Instance;
        int iScore = Number(@"^Points : (\d+) - ");
        // Mathf.Log is the natural log. RideTime 75 gives -ln(0.5) × 10000 = 6931, and a rounded
        // cost of 25 adds 20 × 5 = 100.
        int iExpected = (evaluator.mMayorAngouleme.IsNearTrack ? 1000 : 0) + (evaluator.mMayorPoitiers.IsNearTrack ? 1000 : 0)
            + Mathf.FloorToInt(-Mathf.Log(evaluator.RideTime / 150f) * 10000f) + 20 * Mathf.Max(0, 30 - evaluator.TotalCostsRounded);
        Assert.Equal(iExpected, iScore);

        string[] aGrades = { "Insuffisant", "Médiocre", "Moyen", "Bien", "Très bien", "Excellent" };
        for (int iGrade = 0; iGrade < aGrades.Length; iGrade++)
        {
            // Thresholds below grade iGrade are reached, the last of them exactly; those above are one point out of reach.
            evaluator.maGradeTresholdsPoints = Enumerable.Range(0, 5).Select(i => iScore + i - iGrade + 1).ToArray();
            Play.Do("frames 1");
            Assert.Equal("Points : " + iScore + " - " + aGrades[iGrade], Text("^Points"));
        }
    }

    // ---------------------------------------------------------------------------------------------- components

    private const string GRAPH = @"
# a mayor's discussion
panel start Start
slot Start situation -> s1
slot Start solution -> f1
panel s1 Situation
slot Text = The mayor wants the station closer.
panel f1 Solution
slot Mood modifier = -1
slot Delay = 2
slot Cost = 3
slot Text = Move the station.
panel p1 Payment
slot Cost = 4
slot Mood modifier = 2
slot Text = A new square.";

    [Fact]
    public void DiscussionReadsItsStartSolutionAndAddsASidePayment()
    {
        Host.Reset();
        Discussion discussion = new GameObject("Discussion").AddComponent<Discussion>();
        discussion.mSpaghettiGraph = new TextAsset(GRAPH);
        Host.Frame();
        discussion.Initialize();
        Assert.Same(discussion.FindPanelByType("Situation"), discussion.CurrentSituation);
        Assert.Same(discussion.FindPanelByType("Solution"), discussion.CurrentSolution);
        // The start panel gives situation s1 and solution f1. From f1 come mood -1, delay 2 and
        // payment 3, with no side payment yet.
        Assert.Equal(new[] { -1, 2, 3, 0, 3 }, new[] { discussion.MoodModifier, discussion.Delay, discussion.SolutionPayment, discussion.SidePayment, discussion.TotalPayment });
        Assert.Equal("Move the station.", discussion.mstrTextSolution);

        // The p1 panel is linked from nowhere, so it is applied by hand. Its values add up: mood
        // -1 + 2 = 1, side payment 4, total 3 + 4 = 7.
        discussion.ApplyPayment(discussion.FindPanelByType("Payment"));
        Assert.Equal(new[] { 1, 4, 7 }, new[] { discussion.MoodModifier, discussion.SidePayment, discussion.TotalPayment });
        Assert.Equal("A new square.", discussion.mstrTextPayment);
    }

    [Fact]
    public void MoveAtAwakePutsTheLandscapeObjectsUnderTheirRootInGame04()
    {
        Play.Game();
        foreach (string strName in new[] { "Forest", "CityPoitiers", "CityAngouleme" })
        {
            Assert.Equal("_RootLandscapeObjects", GameObject.Find(strName).transform.parent.name);
        }
    }

    [Fact]
    public void MoveAtAwakeLogsTheAbsenceOfItsParent()
    {
        Host.Reset();
        // "Elsewhere" is not the named root, so Tree stays unparented and exactly one error names
        // it.
        new GameObject("Elsewhere");
        GameObject go = new GameObject("Tree");
        go.AddComponent<MoveAtAwake>();
        Host.Frame();
        Assert.Null(go.transform.parent);
        Assert.Equal(1, Host.Errors.Count(e => e.Contains("Couldn't find \"_RootLandscapeObjects\" for Tree")));
    }

    [Theory]
    [InlineData(2)]
    [InlineData(0)]
    public void SetRenderQueueSetsTheQueuesAsFarAsBothListsGo(int iMaterials)
    {
        Host.Reset();
        GameObject go = new GameObject("Water");
        Material[] aMaterials = Enumerable.Range(0, iMaterials).Select(i => new Material(Shader.Find("Diffuse"))).ToArray();
        go.AddComponent<MeshRenderer>().materials = aMaterials;
        go.AddComponent<SetRenderQueue>();
        Host.Frame();
        // With two materials the queues are 3000 and 2000 in order. With none, nothing is set and
        // no error is logged.
        Assert.Equal(new[] { 3000, 2000 }.Take(iMaterials), aMaterials.Select(m => m.renderQueue));
        Assert.Empty(Host.Errors);
    }

    [Theory]
    [InlineData("TrainSqueezeCollider", 0.2f)]
    [InlineData("River", 1f)]
    public void SqueezableWagonFlattensInsideASqueezeTriggerOnly(string strTag, float fInsideScale)
    {
        Host.Reset();
        GameObject trigger = new GameObject("Tunnel");
        trigger.tag = strTag;
        trigger.transform.position = new Vector3(0, 0, 5);
        trigger.AddComponent<BoxCollider>().isTrigger = true;
        GameObject wagon = new GameObject("Wagon");
        wagon.AddComponent<BoxCollider>();
        wagon.AddComponent<SqueezableWagon>();
        // Three frames away from the trigger at z 5 leave the wagon's y scale at 1. Inside, only
        // the TrainSqueezeCollider tag flattens it, and leaving restores 1.
        Host.Frames(3);
        Assert.Equal(1f, wagon.transform.localScale.y);

        wagon.transform.position = new Vector3(0, 0, 5);
        Host.Frames(10);
        Assert.Equal(fInsideScale, wagon.transform.localScale.y, 3);

        wagon.transform.position = Vector3.zero;
        Host.Frames(10);
        Assert.Equal(1f, wagon.transform.localScale.y, 3);
    }

    [Fact]
    public void ZoomCamRendersIntoItsTextureAndIsOnOnlyBetweenActivateForAndDeactivate()
    {
        Host.Reset();
        GameObject rig = new GameObject("ZoomCamRig");
        GameObject arm = new GameObject("ZoomCamArm");
        arm.transform.parent = rig.transform;
        GameObject cam = new GameObject("ZoomCam");
        cam.transform.parent = arm.transform;
        cam.transform.position = new Vector3(0, 1, -1.5f);
        // The camera stays inactive while its components and sizes are set, so they are in place
        // when Unity activates it.
        cam.SetActive(false);
        Camera camera = cam.AddComponent<Camera>();
        ZoomCam zoomCam = cam.AddComponent<ZoomCam>();
        zoomCam.miWidth = 400;
        zoomCam.miHeight = 250;
        cam.SetActive(true);
        Host.Frame();
        Assert.False(camera.enabled);
        Assert.Same(zoomCam.MyRenderTexture, camera.targetTexture);

        zoomCam.ActivateFor(new Vector3(2, 0.5f, -1));
        Host.Frame();
        Assert.True(camera.enabled);
        Assert.Equal(new Vector3(2, 0.5f, -1), rig.transform.position);
        // The rig moves to the point and the camera keeps its offset: (2, 0.5, -1) + (0, 1, -1.5)
        // = (2, 1.5, -2.5).
        Assert.Equal(new Vector3(2, 1.5f, -2.5f), cam.transform.position);

        zoomCam.Deactivate();
        Host.Frame();
        Assert.False(camera.enabled);
    }
}
