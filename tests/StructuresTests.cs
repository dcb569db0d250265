// Structures and costs: bubbles over the obstacles, the structure window, the Architect's rules.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests reach Structures mode either as a player does (ToStructures) or by setting InputMode
/// directly (QuickStructures). A re-reads the Architect singleton on every use.
/// </summary>
public class StructuresTests
{
    static Architect A { get { return Singleton<Architect>.Instance; } }

    static ObstacleSection Section(ObstacleType type, int iNth = 0)
    {
        // ElementAt throws when there are fewer sections of that type. For example,
        // Section(ObstacleType.OverRoad, 1) is the second road in list order.
        return A.ObstacleSections.Where(s => s.mObstacleType == type).ElementAt(iNth);
    }

    static void Thermos()
    {
        Play.Do("mouse 917 262", "down 0", "frames 1", "up 0", "frames 2");
    }

    // As a player: the introduction and the djinn's texts skipped on its thermos, Dig used with no problem, then
    // the button the djinn added (Ouvrages) clicked.
    static void ToStructures()
    {
        Play.Game();
        Thermos();
        Thermos();
        Play.Do("click Creuser", "frames 40");
        Thermos();
        Thermos();
        // The press is made at one world point and the pointer is moved 0.01 higher in y at the
        // same x and z before the release.
        Play.Do("mouseat -0.5 0.226 -1.4", "frames 1", "down 0", "frames 1", "mouseat -0.5 0.236 -1.4", "frames 1", "up 0",
                "frames 2", "click Ouvrages", "frames 40");
    }

    // Structures mode set directly, for the rules' tests.
    static void QuickStructures()
    {
        Play.Game();
        Thermos();
        // InputMode is set straight on IngameInterface, which skips the djinn's texts and the
        // Ouvrages button. The next frame draws the screen in that mode.
        Singleton<IngameInterface>.Instance.InputMode = InputMode.Structures;
        Play.Do("frames 1");
    }

    static void ClickBubble(ObstacleSection section)
    {
        // Mouse commands take screen coordinates with y growing upward, as WorldToScreenPoint
        // returns them. So the click lands 32 pixels above the obstacle's centre.
        Vector3 v = Camera.main.WorldToScreenPoint(section.mvCenter);
        Play.Do("mouse " + v.x + " " + (v.y + 32), "down 0", "frames 1", "up 0", "frames 1");
    }

    static void SetPlan(ObstacleSection section, int iPlan, float fElevation)
    {
        section.miPlanIndex = iPlan;
        section.mPlan = A.maStructurePlans[iPlan];
        section.mfElevationOverTerrain = fElevation;
        // Adequacy is computed last, after the plan and the elevation are in place. Only these
        // fields are set here: no model is built.
        section.mAdequacy = section.mPlan.IsAdequateFor(section);
    }

    static float Correction(ObstacleSection section)
    {
        Railroad railroad = Singleton<Railroad>.Instance;
        // The curve runs over the track fraction from 0 to 1. A centre at 30 on a 120-long track
        // reads it at 0.25, and the tests add the result to mfElevationOverTerrain.
        return railroad.mCurve01_CorrectionsDueToStructures.Evaluate(section.ArcLengthCenter / railroad.mfTotalArcLength);
    }

    static DrawnControl Button(string strText)
    {
        // Single needs exactly one control whose text equals this one. A button text repeated
        // elsewhere would fail.
        return Host.Screen.Single(c => c.Text == strText);
    }

    static DrawnControl Find(string strImage)
    {
        return Play.Find(strImage).First();
    }

    [Fact]
    public void StructuresModeBuildsAGirderBridgeOverTheRiver()
    {
        ToStructures();
        Assert.True(Play.Shows("Voici les <b><color=blue>ouvrages d'art"));
        Play.Do("click OK", "frames 1");
        ObstacleSection river = Section(ObstacleType.OverRiver);
        ClickBubble(river);
        Assert.True(Play.Shows("La voie franchit une <b><color=blue>rivière"));
        Assert.True(A.mZoomCam.camera.enabled);
        // The zoom camera's grandparent, its rig, is moved to the river's centre.
        Assert.Equal(river.mvCenter, A.mZoomCam.transform.parent.parent.position);

        Play.Do("click Choisir un ouvrage", "frames 1");
        Assert.True(Button("Choisir").Disabled); // the default dam is impossible over a river
        Assert.True(Find("mArrowLeft").Disabled);
        // Three money-bag icons lie between the girder bridge's picture and the arch bridge's.
        // This is the same 3 that StructuresCost reports once the bridge is chosen.
        Assert.Equal(3, Play.Find("mIconMoneyBag").Count(c => c.Rect.Value.x > Find("mImage_girder_bridge").Rect.Value.x
                                                             && c.Rect.Value.x < Find("mImage_arch_bridge").Rect.Value.x));
        Play.Do("click mArrowRight", "frames 4");
        Assert.False(Find("mArrowLeft").Disabled);
        Play.Do("click mThumbnail_girder_bridge", "frames 15");
        Rect rScroll = Find("mFadeMaskLeft").Rect.Value;
        // GUI rects count y from the top of the 800-pixel screen, so the rect is flipped for the
        // mouse. For example, y 500 gives 800 - 500 - 100 = 200, which is 100 pixels inside the
        // scroll area.
        Play.Do("mouse " + (rScroll.x + 100) + " " + (800 - rScroll.y - 100), "frames 2");
        Assert.True(Play.Shows("des poutres posées sur des appuis"));

        Play.Do("click Choisir", "frames 1");
        // The girder bridge over the unraised river asks to raise the track. Non returns to the
        // list with the bridge still shown, and Oui applies it.
        Assert.True(Play.Shows("Relever la voie ?"));
        Play.Do("click Non", "frames 1");
        Assert.True(Play.Shows("Pont à poutres"));
        Play.Do("click Choisir", "frames 1", "click Oui", "frames 1");

        // The section is fetched again rather than reusing river, so the checks read the section A
        // holds now.
        river = Section(ObstacleType.OverRiver);
        Assert.Equal(5, river.miPlanIndex);
        Assert.False(A.mZoomCam.camera.enabled);
        Assert.True(Play.Shows("mBigThumbnail_girder_bridge"));
        // The track's height plus its correction reaches 0.1, with 0.001 of float slack.
        Assert.True(river.mfElevationOverTerrain + Correction(river) >= 0.1f - 0.001f);
        EngineeringStructure model = river.mStructureModel;
        Assert.Equal("Structure_girder_bridge(Clone)", model.name);
        Assert.Same(A.transform, model.transform.parent);
        Assert.True((model.transform.position - Singleton<Railroad>.Instance.CurvePoint(river.ArcLengthCenter)).magnitude < 0.001f);
        Assert.NotEqual(0f, model.mShearPartLeft.transform.localPosition.x);
        Assert.Equal(3f, Singleton<SimpleEvaluator>.Instance.StructuresCost);
        // After the choice the counts are one empty (the road), no bad and one good.
        Assert.Equal(new[] { 1, 0, 1 }, new[] { A.EmptyStructures, A.BadStructures, A.GoodStructures });
        Assert.True(Play.Shows("Certains <b><color=blue>ouvrages</color></b> ne sont pas encore choisis."));
    }

    [Fact]
    public void CostsAreShownAndHidden()
    {
        ToStructures();
        ClickBubble(Section(ObstacleType.OverRoad));
        Play.Do("click Choisir un ouvrage", "frames 1", "click Choisir", "frames 1", "click Afficher les coûts", "frames 1");
        int iSigns = Singleton<Railroad>.Instance.mvCostsSigns.Count;
        Assert.True(iSigns > 0);
        // The railroad's cost signs each draw one mtMoneySign control.
        Assert.Equal(iSigns, Play.Find("mtMoneySign").Count());
        Assert.True(Play.Shows("maCosts[0]")); // the dam's cost, 1
        Assert.Contains(Play.Find("DigCost"), c => c.Image == "mMoneyBag" && c.Text.Trim() == Singleton<SimpleEvaluator>.Instance.miFillCosts.ToString());

        Play.Do("click Cacher les coûts", "frames 1");
        // After hiding, every cost drawing is gone and the toggle's text returns to Afficher.
        Assert.False(Play.Shows("mtMoneySign") || Play.Shows("maCosts[0]") || Play.Shows("DigCost"));
        Assert.True(Play.Shows("Afficher les coûts"));
    }

    [Theory]
    [InlineData(ObstacleType.OverRiver, 0, 0f, "impossible ici", true)]
    [InlineData(ObstacleType.OverRiver, 2, 0f, "ne convient pas", false)]
    [InlineData(ObstacleType.OverRiver, 5, 0.2f, "Bon choix", false)]
    [InlineData(ObstacleType.OverRiver, 7, 0.3f, "trop coûteux", false)]
    [InlineData(ObstacleType.OverRiver, 6, 0f, "trop basse", false)]
    [InlineData(ObstacleType.OverRoad, 9, 0f, "trop haute", false)]
    public void ReopenedBubbleTellsTheAdequacy(ObstacleType type, int iPlan, float fElevation, string strText, bool bChooseDisabled)
    {
        QuickStructures();
        SetPlan(Section(type), iPlan, fElevation);
        ClickBubble(Section(type));
        Play.Do("click Choisir un ouvrage", "frames 1");
        Assert.Contains(Play.Find("LabelDjinn"), c => c.Text != null && c.Text.Contains(strText));
        Assert.Equal(bChooseDisabled, Button("Choisir").Disabled);
    }

    [Fact]
    public void TooHighTrackIsLoweredForATunnel()
    {
        QuickStructures();
        ClickBubble(Section(ObstacleType.OverRoad));
        // The tunnel is picked and 30 frames let the list move before Choisir.
        Play.Do("click Choisir un ouvrage", "frames 1", "click mThumbnail_tunnel", "frames 30", "click Choisir", "frames 1");
        Assert.True(Play.Shows("Abaisser la voie ?"));
        Play.Do("click Oui", "frames 1");
        ObstacleSection road = Section(ObstacleType.OverRoad);
        Assert.Equal(9, road.miPlanIndex);
        // Oui lowers the track to -0.15 or below at the road, with 0.001 of slack.
        Assert.True(road.mfElevationOverTerrain + Correction(road) <= -0.15f + 0.001f);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CloseCancels(bool bFromTheList)
    {
        QuickStructures();
        ClickBubble(Section(ObstacleType.OverRiver));
        // Fermer is clicked either from the bubble's window or from the plan list. Both ways leave
        // no plan, no zoom camera and no Fermer button.
        Play.Do(bFromTheList ? "click Choisir un ouvrage" : "frames 0", "frames 1", "click Fermer", "frames 1");
        Assert.Equal(-1, Section(ObstacleType.OverRiver).miPlanIndex);
        Assert.False(A.mZoomCam.camera.enabled);
        Assert.False(Play.Shows("Fermer"));
        Assert.Equal(2, Play.Find("mThumbnailNoStructure").Count());
    }

    static GameObject AddObstacle(string strTag, float fZ)
    {
        // The "2" suffix keeps GameObject.Find on the original name pointing at the original.
        // Railroad.CheckForObstacles must run after this for a section to exist.
        GameObject go = new GameObject(strTag + "2");
        go.layer = LayerMask.NameToLayer("LandscapeColliders");
        go.tag = strTag;
        go.transform.position = new Vector3(0, 0, fZ);
        go.AddComponent<BoxCollider>().size = new Vector3(12f, 4f, 0.12f);
        return go;
    }

    [Fact]
    public void OverlappingBubblesOpenTheFrontMost()
    {
        QuickStructures();
        AddObstacle("Road", 0.3f); // just before the river along the track: its bubble is drawn over the river's
        Singleton<Railroad>.Instance.CheckForObstacles();
        Play.Do("frames 1");
        Vector3 vRoad = Camera.main.WorldToScreenPoint(Section(ObstacleType.OverRoad, 1).mvCenter);
        Vector3 vRiver = Camera.main.WorldToScreenPoint(Section(ObstacleType.OverRiver).mvCenter);
        Assert.InRange(vRoad.y - vRiver.y, 1f, 60f);
        Assert.InRange(vRoad.x - vRiver.x, -60f, 60f);
        // The click is made midway in x, 62 pixels above the river's centre. If the road's centre
        // is 20 pixels higher, the click is 30 above the river's bubble point and 10 above the
        // road's, inside both bubbles, and the road must win.
        Play.Do("mouse " + (vRoad.x + vRiver.x) / 2 + " " + (vRiver.y + 62), "down 0", "frames 1", "up 0", "frames 1");
        Assert.True(Play.Shows("La voie croise une <b><color=blue>route"));
    }

    // Structures chosen (plan indexes in track order), the drag started, the landscape changed, the drag finished.
    [Theory]
    [InlineData(float.NaN, new[] { 3, 5 }, "move River", "OverRoad:3 OverRiver:5")]
    [InlineData(-2f, new[] { 3, -1, 5 }, "hide Road", "OverRiver:-1 OverRoad:5")]
    [InlineData(float.NaN, new[] { 3, -1 }, "add 3.5", "OverRoad:-1 OverRoad:3 OverRiver:-1")]
    public void ArchitectRestoresStructuresToTheNearestObstacles(float fExtraRoadZ, int[] aPlans, string strChange, string strExpected)
    {
        Play.Game();
        if (!float.IsNaN(fExtraRoadZ))
        {
            AddObstacle("Road", fExtraRoadZ);
            Singleton<Railroad>.Instance.CheckForObstacles();
        }
        for (int i = 0; i < aPlans.Length; i++)
        {
            if (aPlans[i] != -1)
            {
                SetPlan(A.ObstacleSections[i], aPlans[i], A.ObstacleSections[i].mfElevationOverTerrain);
            }
        }
        A.OnDraggingStarted();
        string[] aChange = strChange.Split(' ');
        switch (aChange[0])
        {
            case "move": GameObject.Find(aChange[1]).transform.position = new Vector3(0, 0, -0.3f); break;
            case "hide": GameObject.Find(aChange[1]).SetActive(false); break;
            case "add": AddObstacle("Road", float.Parse(aChange[1], System.Globalization.CultureInfo.InvariantCulture)); break;
        }
        A.OnDraggingFinished();
        Assert.Equal(strExpected, string.Join(" ", A.ObstacleSections.Select(s => s.mObstacleType + ":" + s.miPlanIndex)));
        // After the drag, every section with a plan has a model and every section without one has
        // none.
        Assert.All(A.ObstacleSections, s => Assert.Equal(s.miPlanIndex != -1, s.mStructureModel != null));
    }

    [Theory]
    [InlineData(9, -0.2f, -1, true)]
    [InlineData(9, -0.1f, -1, false)]
    [InlineData(9, -0.2f, 9, false)]
    public void PerfectDefaultStructureHasNoBubble(int iDefault, float fElevation, int iPlan, bool bPerfect)
    {
        QuickStructures();
        ObstacleSection road = Section(ObstacleType.OverRoad);
        road.miDefaultStructureIndex = iDefault;
        road.mfElevationOverTerrain = fElevation;
        if (iPlan != -1)
        {
            SetPlan(road, iPlan, fElevation);
        }
        // The counts are recomputed from the fields just changed.
        A.CountStructures();
        Play.Do("frames 1");
        Assert.Equal(bPerfect, road.DefaultStructureIsPerfectDontDisplayBubble());
        // Only row one is perfect: the default 9 at -0.2 with nothing chosen. That row has 1
        // bubble and 1 empty. Row two (-0.1) has 2 bubbles and 2 empty. Row three, with plan 9
        // chosen, has 2 bubbles but only 1 empty.
        Assert.Equal(bPerfect ? 1 : 2, Play.Find("StructureBubble").Count());
        Assert.Equal(bPerfect || iPlan != -1 ? 1 : 2, A.EmptyStructures);
    }

    // The track dug to a trench up to the second half of the road, left on the ground after it: the road's type is the trench's
    [Fact]
    public void ObstacleTakesTheCrossSectionTypeAtItsCentre()
    {
        QuickStructures();
        Railroad railroad = Singleton<Railroad>.Instance;
        ObstacleSection road = Section(ObstacleType.OverRoad);
        // fStep is the fraction halfway between the road's centre and its end. A centre at 40, end
        // at 44 and total of 160 give 42 / 160 = 0.2625, so the centre lies in the dug part.
        float fStep = (road.ArcLengthCenter + road.mfArcLengthEnd) / 2 / railroad.mfTotalArcLength;
        railroad.mCurve01_TrackOverTerrain = new AnimationCurve(new Keyframe(0, -0.05f), new Keyframe(fStep, -0.05f), new Keyframe(fStep + 0.001f, 0), new Keyframe(1, 0));
        // The track is rebuilt before the obstacles are checked again, so the new sections read
        // the new cross-sections.
        railroad.BuildTrack(Railroad.DO_RECOMPUTE_TRACK_INTERVALS);
        railroad.CheckForObstacles();
        Assert.Equal(CrossSectionType.Trench, Section(ObstacleType.OverRoad).mOriginalCrossSectionType);
        Assert.Equal(A.miDefaultPlanTrench, Section(ObstacleType.OverRoad).miDefaultStructureIndex);
    }

    [Fact]
    public void WrongStructureIsCountedAndUndoRemovesThemAll()
    {
        ToStructures();
        ClickBubble(Section(ObstacleType.OverRoad));
        Play.Do("click Choisir un ouvrage", "frames 1", "click Choisir", "frames 2"); // the default dam, wrong over a road
        Assert.Equal(1, A.BadStructures);
        Assert.NotNull(Section(ObstacleType.OverRoad).mStructureModel);
        Assert.True(Play.Shows("ne conviennent pas"));

        Play.Do("click Annuler les ouvrages", "frames 2");
        Assert.All(A.ObstacleSections, s => Assert.Equal(-1, s.miPlanIndex));
        // Undo leaves no EngineeringStructure under the Architect, no cost and both sections
        // empty.
        Assert.True(A.GetComponentInChildren<EngineeringStructure>() == null);
        Assert.Equal(0f, Singleton<SimpleEvaluator>.Instance.StructuresCost);
        Assert.Equal(new[] { 2, 0 }, new[] { A.EmptyStructures, A.BadStructures });
        Assert.False(Play.Shows("ne conviennent pas"));
    }
}
