/*
 * Keeps an editable railway line as a cubic Bezier curve through waypoints. Track height, terrain
 * height and structure corrections are stored as curves over normalized track position. Awake
 * builds the curve, samples those curves and resamples the waypoints evenly. Start runs a
 * non-preview build, then finds obstacles by raycasting along the track and registers them with
 * the Architect. Drags move weighted waypoints or elevation keys, recompute the curve and rebuild
 * only the coarse ghost preview; finishing a drag resamples the waypoints and rebuilds fully. Each
 * build also works out speed limits, ride time, cost, warning sign positions and wagon squeeze
 * flags for SimpleEvaluator.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class Railroad : Singleton<Railroad>
{
    /// <summary>
    /// Bit flags for BuildTrack, combined with |: 1 cuts the landscape along the track, 2 rebuilds
    /// the elevation intervals and their sliders, 4 applies planned structures, 8 builds only the
    /// coarse ghost mesh. For example DO_RECOMPUTE_TRACK_INTERVALS | DO_APPLY_STRUCTURES is 6.
    /// </summary>
    public const int DO_CUT_LANDSCAPE_IN_TWO = 1;
    public const int DO_RECOMPUTE_TRACK_INTERVALS = 2;
    public const int DO_APPLY_STRUCTURES = 4;
    public const int DO_ONLY_BUILD_PREVIEW = 8;

    /// <summary>
    /// Zero-valued counterparts, so a call can spell out which options are off; OR-ing them in
    /// changes nothing.
    /// </summary>
    public const int DONT_CUT_LANDSCAPE_IN_TWO = 0;
    public const int DONT_RECOMPUTE_TRACK_INTERVALS = 0;
    public const int DONT_APPLY_STRUCTURES = 0;
    public const int DONT_ONLY_BUILD_PREVIEW = 0;

    /// <summary>
    /// Ordered waypoints the curve passes through. RepositionWaypoints and the restore methods
    /// replace them with freshly instantiated objects, so references to single entries go stale
    /// after those calls.
    /// </summary>
    public Waypoint[] maWaypoints;
    /// <summary>
    /// Copy taken when a horizontal drag starts; OnDraggingFinished restores it when the dragged
    /// track exceeds MAX_TRACK_LENGTH.
    /// </summary>
    private Waypoint[] maOldWaypoints;
    /// <summary>
    /// Copy taken in AwakeSingleton after the first resampling. ResetMode(Move) clones it back, so
    /// this set itself stays untouched.
    /// </summary>
    private Waypoint[] maOriginalWaypoints;
    /// <summary>
    /// Points beyond the curve ends. They set the start and end tangent directions and receive the
    /// straight stub sections built before and after the curve.
    /// </summary>
    public Waypoint mPreStartWaypoint;
    public Waypoint mPostEndWaypoint;
    public Material mTrackMaterial;
    public Material mTrackMaskMaterial;
    public Material mGhostMaterial;
    public Material mLandscapeMaterial;
    public Material mUndergroundMaterial;
    public AnimationCurve mSlopeToRedness;
    public AnimationCurve mCurvatureToBlueness;
    public AnimationCurve mSlopeToSpeed;
    public AnimationCurve mCurvatureToSpeed;
    /// <summary>
    /// Curves named mCurve01_* are keyed by normalized track position, 0 at the start and 1 at the
    /// end, so they are evaluated at arc length divided by mfTotalArcLength.
    /// </summary>
    public AnimationCurve mCurve01_CumulatedTrackCost;
    /// <summary>
    /// World positions where the running construction cost crosses a whole number during the last
    /// full build.
    /// </summary>
    public List<Vector3> mvCostsSigns;
    public AnimationCurve mCurve01_TerrainOverMSL;
    public AnimationCurve mCurve01_TrackOverTerrain;
    public AnimationCurve mCurve01_CorrectionsDueToStructures;
    public AnimationCurve mCurve01_Weight;
    /// <summary>
    /// Speed limit per mesh section keyed by arc length, and the speed actually reached after the
    /// acceleration cap; both are rebuilt by each BuildTrack.
    /// </summary>
    private AnimationCurve mCurveArcLength_SpeedLimit;
    private AnimationCurve mCurveArcLength_ActualSpeed;
    /// <summary>
    /// maW holds waypoint positions. maP1[i] and maP2[i] are the two inner Bezier control points of
    /// the segment from waypoint i to i+1, so both arrays have one entry fewer than maW.
    /// </summary>
    private Vector3[] maW;
    private Vector3[] maP1;
    private Vector3[] maP2;
    /// <summary>
    /// Waypoint count captured by ComputeCurve; CurvePointRaw and ArcLengthCorrespondingToWaypoint
    /// use it, so they follow the waypoints present at the last ComputeCurve.
    /// </summary>
    private int mN;
    public float mfTotalArcLength;
    /// <summary>
    /// Maps arc length to the curve's raw parameter in [0, 1]; mRawParameterToArcLength maps the
    /// other way. ComputeCurve fills both by sampling.
    /// </summary>
    public AnimationCurve mCurveArcLength_RawParameter;
    public AnimationCurve mRawParameterToArcLength;
    /// <summary>
    /// Cross-section type of each mesh section in the last build, taken from the elevation
    /// intervals before any structure override. CheckForObstacles reads it by segment index.
    /// </summary>
    private List<CrossSectionType> mlCrossSectionTypesPerSegment;
    /// <summary>
    /// One flag per mesh section telling whether wagons squeeze there. After each build every set
    /// flag is widened by five sections on each side.
    /// </summary>
    public List<bool> mlSqueezeWagonFlagsPerSegment;
    /// <summary>
    /// Runs of consecutive sections that share an elevation zone, each linked to its predecessor
    /// and successor.
    /// </summary>
    public List<TrackInterval> mlTrackIntervals;
    public CurveSlider mTransitionSliderPrefab;
    public MeshFilter mLandscapeMesh;
    private GameObject mTrack;
    private GameObject mTrackMask;
    private GameObject mTrackGhost;
    private GameObject mTrackHideableSlope;
    private GameObject mLandscape_West;
    private GameObject mLandscapeTrackStrip;
    private GameObject mLandscapeVerticalCut;
    private GameObject mVerticalDeformationCollider;
    public GameObject mLandscapeFrame;
    /// <summary>
    /// Cursor state kept between drag events: the last cursor point and, for vertical drags, its
    /// last height.
    /// </summary>
    private Vector3 mvLastCursorPoint;
    private float mfLastY;
    private float mfTotalRideTimeInMinutes;
    private float mfMaxSpeed;
    private float mfAverageSpeed;
    public GameObject[] maHideThoseInCutView;
    public Projector[] maTreasureProjectors;
    public Color mcDebugBoundsColor;
    public Bounds mBounds;
    public bool mbHideBounds;
    public Color mcDebugWaypointsColor;
    /// <summary>
    /// Tutorial state: whether the player has dragged with and without Shift, horizontally and
    /// vertically, and how many drags of each kind have finished.
    /// </summary>
    private bool mbShiftDrag;
    private bool mbKnowsHowToMoveTrack;
    private bool mbKnowsHowToMoveTrackWithShift;
    private bool mbKnowsHowToMoveTrackVertically;
    private bool mbKnowsHowToMoveTrackVerticallyWithShift;
    private int miMovedTrackHorizontally;
    private int miMovedTrackVertically;
    /// <summary>
    /// World points for warning signs found by the last build; angle warnings come from
    /// CheckForObstacles instead.
    /// </summary>
    private List<Vector3> mlSlopeLeftWarningPoints;
    private List<Vector3> mlSlopeRightWarningPoints;
    private List<Vector3> mlCurveWarningPoints;
    private List<Vector3> mlAngleWarningPoints;
    public Texture2D mWarningSignSlopeLeft;
    public Texture2D mWarningSignSlopeRight;
    public Texture2D mWarningSignCurve;
    public Texture2D mWarningSignAngle;

    /// <summary>
    /// When true, drag events rebuild only the ghost preview, and the full mesh is rebuilt when the
    /// drag ends.
    /// </summary>
    private bool OPTIMIZE_MESH_COMPUTATION = true;
    /// <summary>
    /// Half the track width; section width vectors and side normals are scaled by it.
    /// </summary>
    private float TRACK_HALF_WIDTH = 0.05f;
    /// <summary>
    /// Target mesh section lengths. The section count is the arc length divided by these, rounded,
    /// so a track 4 long gets 160 sections in a full build and 40 in a preview.
    /// </summary>
    private float IDEAL_SEGMENT_LENGTH = 0.025f;
    private float IDEAL_PREVIEW_SEGMENT_LENGTH = 0.1f;
    /// <summary>
    /// Target spacing of resampled waypoints; a track 4 long gets 9 waypoints.
    /// </summary>
    private float WAYPOINT_IDEAL_DISTANCE = 0.5f;
    /// <summary>
    /// Reach of a drag along the track in arc length: a point this far from the grabbed point gets
    /// weight zero. Holding Shift narrows it to SHIFT_BUBBLE_RADIUS.
    /// </summary>
    private float BUBBLE_RADIUS = 3;
    private float SHIFT_BUBBLE_RADIUS = 1;
    /// <summary>
    /// Within this arc length of either end, drag weights fall linearly to zero at the end, so the
    /// endpoints stay put.
    /// </summary>
    private float END_STIFFNESS = 1;
    private float DRAG_SMOOTHING_FACTOR = 20;
    private int VERTICAL_SMOOTHING_ITERATIONS = 10;
    private float MIN_ELEVATION_OVER_RIVER = 0.05f;
    private float INITIAL_TRACK_ELEVATION = 0.02f;
    /// <summary>
    /// Crossing angles in degrees below which a road or river crossing gets an angle warning.
    /// </summary>
    private float MIN_INTERSECTION_RIVER = 30;
    private float MIN_INTERSECTION_ROAD = 30;
    /// <summary>
    /// Used in the ride time estimate: the speed may rise by at most this much per unit of arc
    /// length away from any neighbouring limit.
    /// </summary>
    private float ACCELERATION = 200;
    private float STATION_SPEED = 50;
    /// <summary>
    /// Converts scene arc length into track length for the evaluator and the ride time.
    /// </summary>
    private float SCENE_UNITS_TO_KM = 32;
    /// <summary>
    /// Slopes and curvatures above the prewarning values are watched. A sign is placed only if the
    /// peak of a watched stretch exceeds the warning value.
    /// </summary>
    private float SLOPE_PREWARNING_TRESHOLD = 0.1f;
    private float SLOPE_WARNING_TRESHOLD = 0.3f;
    private float CURVE_PREWARNING_TRESHOLD = 30.0f;
    private float CURVE_WARNING_TRESHOLD = 100.0f;
    /// <summary>
    /// Normalized sampling step for the elevation curves, giving about 101 keys.
    /// </summary>
    private float CURVE_STEP = 0.01f;
    /// <summary>
    /// Thresholds on elevation over terrain plus structure corrections that split the track into
    /// zones +3 down to -4 in BuildTrack.
    /// </summary>
    private float THIRD_SPHERE_OF_HEAVEN = +0.2f;
    private float SECOND_SPHERE_OF_HEAVEN = +0.1f;
    private float FIRST_SPHERE_OF_HEAVEN = +0.05f;
    private float FIRST_CIRCLE_OF_HELL = -0.1f;
    private float SECOND_CIRCLE_OF_HELL = -0.15f;
    private float THIRD_CIRCLE_OF_HELL = -0.2f;
    private float MASK_CENTER_EDGE_ELEVATION = 0.1f;
    /// <summary>
    /// Box in which BuryRandomTreasure places the single active treasure projector.
    /// </summary>
    private float TREASURE_X = -6.0f;
    private float TREASURE_MIN_Y = -1.2f;
    private float TREASURE_MAX_Y = -0.5f;
    private float TREASURE_MIN_Z = -3.0f;
    private float TREASURE_MAX_Z = +3.0f;
    private Vector3 mvLastPointUnderCursor = new Vector3(0, 0, 0);
    /// <summary>
    /// Gizmo sphere size and sphere-cast radius for ConstrainPoint; mfDistanceMargin is the
    /// sphere-cast length.
    /// </summary>
    public float mfWaypointsRadius = 0.25f;
    public float mfDistanceMargin = 1.0f;
    /// <summary>
    /// Limits for ConstrainElevation: the maximum applies to height over terrain, the minimum to
    /// height over MSL.
    /// </summary>
    public float mfMaxElevation = 1.0f;
    public float mfMinElevation = 1.0f;
    /// <summary>
    /// Reference height that all over-MSL values are measured from; TrackPoint adds it back to get
    /// a world y.
    /// </summary>
    public static float MSL = -0.2f + 0.1f;
    /// <summary>
    /// A horizontal drag that leaves the track longer than this is undone when the drag ends.
    /// </summary>
    private float MAX_TRACK_LENGTH = 40;
    /// <summary>
    /// Tooltip captured during the last Repaint and shown on the following OnGUI pass.
    /// </summary>
    private string mstrTooltip = string.Empty;

	
	//##################################################################################################################
    private void OnDrawGizmos()
    {
        // Editor scene view drawing. Hiding the bounds also skips the waypoint spheres, because
        // the method returns before drawing anything.
        if (mbHideBounds) { return; }

        // Draw waypoints is SceneView
        Gizmos.color = mcDebugWaypointsColor;
        foreach (Waypoint point in maWaypoints)
        {
            Gizmos.DrawSphere(point.transform.position, mfWaypointsRadius);
        }

        // Draw Bounds in SceneView
        Gizmos.color = mcDebugBoundsColor;
        // Filled and wire cube of the area that ConstrainPoint lets waypoints move in.
        Gizmos.DrawCube(mBounds.center, mBounds.size);
        Gizmos.DrawWireCube(mBounds.center, mBounds.size);
    }

    //##################################################################################################################
    public override void AwakeSingleton()
    {
        // Created first so the list exists before any obstacle check fills it.
        mlAngleWarningPoints = new List<Vector3>();
        // Order matters. ComputeCurve gives the arc length that InitializeCurves samples over;
        // RepositionWaypoints then spaces the waypoints evenly along that curve and recomputes it;
        // only the resampled set is memorized for ResetMode(Move).
        ComputeCurve();
        InitializeCurves();
        RepositionWaypoints();
        MemorizeOriginalWaypoints();
    }

    //##################################################################################################################
    public void Start()
    {
        // Builds full meshes with fresh intervals but without structures or a landscape cut. The
        // obstacle check comes after it because it reads the per-section cross-section types this
        // build records.
        BuildTrack(DO_RECOMPUTE_TRACK_INTERVALS);
        ShowOrHideMeshesAccordingToMode();
        BuryRandomTreasure();
        CheckForObstacles();

        StartCoroutine(VeryLateStart());
    }

    //##################################################################################################################
    private IEnumerator VeryLateStart()
    {
        // Two null yields put off the population happiness update until two frames after Start.
        yield return null;
        yield return null;
        Character.UpdatePopulationHappyness();
    }

    //##################################################################################################################
    private void InitializeCurves()
    {
        mCurve01_TrackOverTerrain = new AnimationCurve();
        mCurve01_TerrainOverMSL = new AnimationCurve();
        mCurve01_CorrectionsDueToStructures = new AnimationCurve();
        // The cost curve starts empty here; BuildTrack refills it.
        mCurve01_CumulatedTrackCost = new AnimationCurve();
        // Samples about 101 normalized positions. All three curves get keys at the same times,
        // which SmoothElevation and OnDraggingVertically rely on when they pair keys by index.
        for (float t = 0; t <= 1; t += CURVE_STEP)
        {
            // Terrain height under the curve at this position, measured from MSL. The track starts
            // at a constant INITIAL_TRACK_ELEVATION above it.
            Vector3 vActualPointOnCurve = Gravity.GlueToGround(CurvePoint(t * mfTotalArcLength));
            
            mCurve01_TrackOverTerrain.AddKey(t, INITIAL_TRACK_ELEVATION);
            mCurve01_TerrainOverMSL.AddKey(t, vActualPointOnCurve.y - MSL);
            mCurve01_CorrectionsDueToStructures.AddKey(t, 0);
        }
        // Only the terrain profile needs linear tangents here; the other two curves are constant.
        MakeCurvePiecewiseLinear(ref mCurve01_TerrainOverMSL);
    }

    //##################################################################################################################
    private void ComputeCurve()
    {
        // Rebuilds the piecewise cubic Bezier through the current waypoints, then its arc-length
        // tables and the terrain profile. Needs at least two waypoints plus the pre-start and
        // post-end points.
        mN = maWaypoints.Length;

        // Convert gameobject waypoints into vectors
        maW = new Vector3[mN];
        maP1 = new Vector3[mN - 1];
        maP2 = new Vector3[mN - 1];
        for (int i = 0; i < mN; i++)
        {
            maW[i] = maWaypoints[i].transform.position;
        }

        // Calculate p1, p2 waypoints vectors for each waypoint
        for (int i = 1; i < mN - 1; i++)
        {
            // Each interior waypoint gets a tangent parallel to the line from its previous to its
            // next waypoint. Its incoming handle (maP2 of the earlier segment) and outgoing handle
            // (maP1 of the later one) sit at 0.33 of the adjacent segment length along it, so the
            // curve passes smoothly through the waypoint. For waypoints at (0,0,0), (1,0,0) and
            // (2,0,1), the middle tangent is (2,0,1) normalized.
            Vector3 vTangent = (maW[i + 1] - maW[i - 1]).normalized;
            maP2[i - 1] = maW[i] - vTangent * 0.33f * (maW[i] - maW[i - 1]).magnitude;
            maP1[i] = maW[i] + vTangent * 0.33f * (maW[i + 1] - maW[i]).magnitude;
        }
        // End tangents point from the pre-start point into the first waypoint, and from the last
        // waypoint toward the post-end point, so the curve lines up with the stub sections
        // BuildTrack draws there.
        Vector3 vTangentStart = (maW[0] - mPreStartWaypoint.transform.position).normalized;
        maP1[0] = maW[0] + vTangentStart * 0.33f * (maW[1] - maW[0]).magnitude;

        Vector3 vTangentEnd = (mPostEndWaypoint.transform.position - maW[mN - 1]).normalized;
        maP2[mN - 2] = maW[mN - 1] - vTangentEnd * 0.33f * (maW[mN - 1] - maW[mN - 2]).magnitude;

        // Force p1, p2 waypoints above terrain
        for (int i = 0; i < mN - 1; i++)
        {
            maP1[i] = Gravity.GlueToGround(maP1[i]);
            maP2[i] = Gravity.GlueToGround(maP2[i]);
        }

        // Arc length is measured by summing chord lengths between samples taken every 0.01 of the
        // raw parameter. With 5 waypoints that is 25 samples per segment.
        mfTotalArcLength = 0.0f;
        mCurveArcLength_RawParameter = new AnimationCurve();
        mRawParameterToArcLength = new AnimationCurve();
        Vector3 vLastPointRaw = maW[0];
        float fStep = 0.01f;

        Keyframe key1 = new Keyframe(0.0f, 0);
        Keyframe key1b = new Keyframe(0, 0);
        Keyframe key2 = new Keyframe(0, 0);
        Keyframe key2b = new Keyframe(0, 0);

        mCurveArcLength_RawParameter.AddKey(key1);
        mRawParameterToArcLength.AddKey(key2);
        for (float t = fStep; t < mN - 1 + fStep; t += fStep)
        {
            Vector3 vPointRaw = CurvePointRaw(t);
            mfTotalArcLength += (vPointRaw - vLastPointRaw).magnitude;

            key1 = new Keyframe(mfTotalArcLength, t);
            // Each key's tangent is the secant slope from the previous key, so the tables
            // interpolate almost linearly between samples.
            float fTangent = (key1.value - key1b.value) / (key1.time - key1b.time);
            key1.inTangent = fTangent; key1.outTangent = fTangent;
            mCurveArcLength_RawParameter.AddKey(key1);

            key2 = new Keyframe(t, mfTotalArcLength);
            fTangent = (key2.value - key2b.value) / (key2.time - key2b.time);
            key2.inTangent = fTangent; key2.outTangent = fTangent;
            mRawParameterToArcLength.AddKey(key2);

            vLastPointRaw = vPointRaw;
            key1b = key1;
            key2b = key2;
        }

        // Normalized waypoint locations depend on the new total length.
        UpdateWaypointsInfo();

        // Re-samples the terrain profile at the times of its existing keys, keeping their count
        // and spacing, because the plan shape of the curve has changed underneath them.
        for (int i = 0; i < mCurve01_TerrainOverMSL.length; i++)
        {
            float fN = mCurve01_TerrainOverMSL[i].time;
            Vector3 vActualPointOnCurve = Gravity.GlueToGround(CurvePoint(fN * mfTotalArcLength));
            float fElevationOverMSL = vActualPointOnCurve.y - MSL;
            mCurve01_TerrainOverMSL.MoveKey(i, new Keyframe(fN, fElevationOverMSL));
        }
        MakeCurvePiecewiseLinear(ref mCurve01_TerrainOverMSL);

    }

    //##################################################################################################################
    private void UpdateWaypointsInfo()
    {
        for (int i = 0; i < maWaypoints.Length; i++)
        {
            // Locations are set by index and assume even spacing along the curve, as
            // RepositionWaypoints produces. With 5 waypoints they are 0, 0.25, 0.5, 0.75 and 1,
            // scaled by the total arc length. Between resamplings the real spacing can differ from
            // these values.
            maWaypoints[i].mfNormedLocation = (float)i / (maWaypoints.Length - 1);
            maWaypoints[i].mfArcLengthLocation = mfTotalArcLength * maWaypoints[i].mfNormedLocation;
            maWaypoints[i].DEBUG_MESSAGE2 = "mfNormedLocation = " + maWaypoints[i].mfNormedLocation;
        }
    }

    //##################################################################################################################
    private void RepositionWaypoints()
    {
        // Picks a count that puts neighbours about WAYPOINT_IDEAL_DISTANCE apart along the curve.
        // A length of 4.2 gives round(8.4) + 1 = 9 waypoints, spaced 0.525 apart.
        int iNewWaypointsNumber = Mathf.RoundToInt(mfTotalArcLength / WAYPOINT_IDEAL_DISTANCE) + 1;

        // New waypoints
        Waypoint[] maNewWaypoints = new Waypoint[iNewWaypointsNumber];
        for (int i = 0; i < iNewWaypointsNumber; i++)
        {
            // New waypoints are cloned from the first old one before the old set is destroyed.
            // They are placed on the curve still built from the old set, and they start hidden.
            Waypoint newWaypoint = (Instantiate(maWaypoints[0].gameObject) as GameObject).GetComponent<Waypoint>();
            newWaypoint.renderer.enabled = false;
            newWaypoint.transform.position = Gravity.GlueToGround(CurvePoint(mfTotalArcLength * ((float)i / (iNewWaypointsNumber - 1))));
            newWaypoint.name = "Waypoint" + i;
            newWaypoint.transform.parent = transform;
            newWaypoint.miIndex = i;
            maNewWaypoints[i] = newWaypoint;
            newWaypoint.DEBUG_MESSAGE = "-clone-";
            newWaypoint.DEBUG_MESSAGE2 = "-clone-";
        }

        // Destroy old waypoints
        foreach (Waypoint point in maWaypoints)
        {
            Destroy(point.gameObject);
        }

        maWaypoints = maNewWaypoints;
        UpdateWaypointsInfo();
        // The curve is recomputed from the new positions, which can change its shape and arc
        // length slightly.
        ComputeCurve();
    }

    //##################################################################################################################
    private void CopyWaypoints(ref Waypoint[] aSource, ref Waypoint[] aDestination)
    {
        // delete previous list aDestination
        if (aDestination != null)
        {
            // The destination's previous objects are destroyed first, so each memorized or
            // restored set owns its own GameObjects. The source set is left alone.
            foreach (Waypoint xWaypoint in aDestination)
            {
                Destroy(xWaypoint.gameObject);
            }
        }


        aDestination = new Waypoint[aSource.Length];
        for (int i = 0; i < aSource.Length; i++)
        {
            Waypoint xrSrcWaypoint = aSource[i];
            // Clones take the source's position and parent; any other state is whatever
            // Instantiate copies.
            Waypoint xrDestWapoint = (Instantiate(xrSrcWaypoint.gameObject) as GameObject).GetComponent<Waypoint>();

            xrDestWapoint.transform.position = xrSrcWaypoint.transform.position;
            xrDestWapoint.transform.parent = xrSrcWaypoint.transform.parent;

            aDestination[i] = xrDestWapoint;
        }
    }

    //##################################################################################################################
    private void MemorizeOriginalWaypoints()
    {
        CopyWaypoints(ref maWaypoints, ref maOriginalWaypoints);
    }

    //##################################################################################################################
    private void RestoreOriginalWaypoints()
    {
        CopyWaypoints(ref maOriginalWaypoints, ref maWaypoints);
    }

    //##################################################################################################################
    private void MemorizeOldWaypoints()
    {
        CopyWaypoints(ref maWaypoints, ref maOldWaypoints);
    }

    //##################################################################################################################
    private void RestoreOldWaypoints()
    {
        CopyWaypoints(ref maOldWaypoints, ref maWaypoints);
    }

    //##################################################################################################################
    private void SmoothCurve(float fAmount, bool bUseDragWeights = false)
    {
        // Moves each interior waypoint part of the way toward a position worked out from its
        // neighbours in the XZ plane; the end waypoints never move. fAmount is clamped to [0, 1],
        // the step is half of it, and it is scaled by the drag weight when bUseDragWeights is set.
        fAmount = Mathf.Clamp01(fAmount);
        Vector3[] aNewWaypointPostions = new Vector3[maWaypoints.Length - 1];

        // just some tweak values to make smoothing more even
        // this has no phsically meaning whatsoever
        float fExtraTangent = 0.333f;

        // The first pass computes every target from unchanged positions and the second pass
        // applies them, so the result does not depend on iteration order.
        for (int i = 1; i < maWaypoints.Length - 1; i++)
        {
            // Calculate central position
            Vector3 v12 = maWaypoints[i - 1].transform.position; v12.y = 0;
            Vector3 v32 = maWaypoints[i + 1].transform.position; v32.y = 0;
            // v13 is the midpoint of the two neighbours. The target lies on the perpendicular
            // through it, at a distance set by how sharply the neighbouring corners turn.
            Vector3 v13 = (v12 + v32) * 0.5f;
            
            // Calculate normal
            Vector3 vDir03 = v32 - v12;
            Vector3 vNormal13 = new Vector3(vDir03.z, 0, -vDir03.x);
            vNormal13.Normalize();

            // Calculate angle
            float fAlpha21 = 0; // angle between 21 and 12
            float fAlpha23 = 0; // angle between 23 and 32
            if (i == 1)
            {
                // special treatment because we can't just project through a control point
                Vector3 v04 = maWaypoints[i + 2].transform.position; v04.y = 0;

                // Next to the start there is no waypoint i-2, so the bend at the next waypoint
                // stands in for both angles.
                float fBeta = Vector3.Angle(v12 - v32, v04 - v32) * Mathf.Deg2Rad; // angle 43 32 1
                fAlpha23 = fExtraTangent * (Mathf.PI - fBeta); // approx. equal to angle 3 13 2 if the angle is above 90 degrees
                fAlpha21 = fAlpha23;

                // If case of violent curvature we have to choose the normal that minimizes the distance
                if (Vector3.Dot(v32 - v04, vNormal13) < 0) { vNormal13 = -vNormal13; }

            }
            else if (i == maWaypoints.Length - 2)
            {
                // special treatment because we can't just project through a control point
                Vector3 v01 = maWaypoints[i - 2].transform.position; v01.y = 0;
                // Next to the end there is no waypoint i+2, so the bend at the previous waypoint
                // stands in for both angles.
                float fBeta2 = Vector3.Angle(v01 - v12, v32 - v12) * Mathf.Deg2Rad;
                fAlpha21 = fExtraTangent * (Mathf.PI - fBeta2);
                fAlpha23 = fAlpha21;

                // If case of violent curvature we have to choose the normal that minimizes the distance
                if (Vector3.Dot(v12 - v01, vNormal13) < 0) { vNormal13 = -vNormal13; }
            }
            else
            {
                Vector3 v01 = maWaypoints[i - 2].transform.position; v01.y = 0;
                Vector3 v04 = maWaypoints[i + 2].transform.position; v04.y = 0;

                float fBeta = Vector3.Angle(v01 - v12, v32 - v12) * Mathf.Deg2Rad;
                fAlpha21 = fExtraTangent * (Mathf.PI - fBeta);
                float fGamma = Vector3.Angle(v12 - v32, v04 - v32) * Mathf.Deg2Rad; // angle 43 32 1
                fAlpha23 = fExtraTangent * (Mathf.PI - fGamma);

                // If the track bends one way at the previous waypoint and the other way at the
                // next (an S shape), the normal is zeroed and the target becomes the plain
                // midpoint.
                if (Mathf.Sign(Vector3.Dot(v12 - v01, vNormal13)) != Mathf.Sign(Vector3.Dot(v32 - v04, vNormal13)))
                    vNormal13 = Vector3.zero; /* drop idea of flattening, curve flips too severely to one side */
                else if (Vector3.Dot(v12 - v01, vNormal13) < 0)
                    vNormal13 = -vNormal13; /* we have to choose the normal that minimizes the distance */

            }

            // Adjust wapoint position
            Vector3 vNewPosition;
            // The offset from the midpoint is tan of the averaged alphas times half the neighbour
            // distance. Each alpha is 0.333 times how far the corner deviates from straight.
            // Straight neighbours measure 180 degrees, so both alphas are 0 and the target sits
            // exactly on the midpoint.
            vNewPosition = v13 + vNormal13 * Mathf.Tan((fAlpha21 + fAlpha23) * 0.5f) * (v13 - v12).magnitude;

            Debug.DrawLine(v12, v32, Color.blue, 1);
            Debug.DrawLine(v13, vNewPosition, Color.red, 1);
            
            // Apply weights
            if (bUseDragWeights)
            {
                // Example: fAmount 0.4 with drag weight 0.5 moves the waypoint 0.5 * 0.4 * 0.5 =
                // 0.1 of the way to its target.
                aNewWaypointPostions[i] = Gravity.GlueToGround(Vector3.Lerp(maWaypoints[i].transform.position, vNewPosition, 0.5f * fAmount * maWaypoints[i].mfCurrentDragWeight));
            }
            else
            {
                aNewWaypointPostions[i] = Gravity.GlueToGround(Vector3.Lerp(maWaypoints[i].transform.position, vNewPosition, 0.5f * fAmount));
            }
        }

        for (int i = 1; i < maWaypoints.Length - 1; i++)
        {
            // A target is applied only if ConstrainPoint accepts the move, so waypoints that would
            // touch the sea or leave the bounds stay where they are.
            if (ConstrainPoint(maWaypoints[i].transform.position, aNewWaypointPostions[i]))
            {
                maWaypoints[i].transform.position = aNewWaypointPostions[i];
            }
        }
    }

    //##################################################################################################################
    private bool CurveIsAutoIntersecting()
    {
        // Tests the waypoint polyline, not the Bezier curve, and only in the XZ plane. j starts at
        // i + 2 so that neighbouring segments, which share an endpoint, are never compared. The
        // cost grows with the square of the waypoint count.
        for (int i = 0; i < maWaypoints.Length - 1; i++)
        {
            Vector3 vOrigin1 = maWaypoints[i].transform.position;
            Vector3 vEnd1 = maWaypoints[i + 1].transform.position;
            for (int j = i + 2; j < maWaypoints.Length - 1; j++)
            {
                Vector3 vOrigin2 = maWaypoints[j].transform.position;
                Vector3 vEnd2 = maWaypoints[j + 1].transform.position;
                if (GeometryToolbox.SegmentsIntersectXZ(vOrigin1, vEnd1, vOrigin2, vEnd2))
                {
                    return true;
                }
            }
        }

        return false;
    }

    //##################################################################################################################
    private void SmoothElevation(int iNumberOfIterations, bool bUseDragWeights = false)
    {

        // Works on absolute track height over MSL, that is track over terrain plus terrain over
        // MSL, pairing the two curves key by key.
        float[] aT = new float[mCurve01_TrackOverTerrain.keys.Length];
        for (int i = 0; i < mCurve01_TrackOverTerrain.keys.Length; i++)
        {
            aT[i] = mCurve01_TrackOverTerrain.keys[i].value + mCurve01_TerrainOverMSL.keys[i].value;
        }

        // Updates run in place, so later keys in a pass already see the updated earlier ones. The
        // first and last keys never change.
        for (int iIter = 0; iIter < iNumberOfIterations; iIter++)
        {
            for (int i = 1; i < mCurve01_TrackOverTerrain.keys.Length - 1; i++)
            {
                float fNewTrackOverMSL;
                // Next to an end, a three-point formula stands in for the missing neighbour.
                // Heights 0, ?, 2, 3 give (0 + 3 * 2 - 3) * 0.333 = 1, which keeps a straight line
                // straight.
                if (i == 1)
                {
                    float y1 = aT[i - 1];
                    float y2 = aT[i + 1];
                    float y3 = aT[i + 2];
                    fNewTrackOverMSL = (y1 + 3 * y2 - y3) * 0.333f;
                }
                else if (i == aT.Length - 2)
                {
                    float y0 = aT[i - 2];
                    float y1 = aT[i - 1];
                    float y2 = aT[i + 1];
                    fNewTrackOverMSL = (-y0 + 3 * y1 + y2) * 0.333f;
                }
                else
                {
                    float y0 = aT[i - 2];
                    float y1 = aT[i - 1];
                    float y2 = aT[i + 1];
                    float y3 = aT[i + 2];
                    // Cubic interpolation from two neighbours on each side, (-y0 + 4y1 + 4y2 - y3)
                    // / 6, leaves straight lines unchanged: heights 0, 1, ?, 3, 4 give (0 + 4 + 12
                    // - 4) / 6 = 2.
                    fNewTrackOverMSL = (-y0 + 4 * y1 + 4 * y2 - y3) * 0.166666f;
                }

                aT[i] = fNewTrackOverMSL;
            }
        }

        for (int i = 1; i < mCurve01_TrackOverTerrain.keys.Length - 1; i++)
        {
            float fN = mCurve01_TrackOverTerrain.keys[i].time;
            float fTerrainOverMSL = mCurve01_TerrainOverMSL.keys[i].value;
            float fActualTrackElevationOverMSL = mCurve01_TrackOverTerrain.keys[i].value + fTerrainOverMSL;

            float fNewElevation;
            if (bUseDragWeights)
            {
                // The drag weight is multiplied by 10 and clamped, so keys with weight 0.1 or more
                // are fully smoothed and weight 0.05 is smoothed halfway.
                float fWeigth = Mathf.Clamp01(mCurve01_Weight.Evaluate(fN) * 10);
                fNewElevation = Mathf.Lerp(fActualTrackElevationOverMSL, aT[i], fWeigth);
            }
            else
            {
                fNewElevation = aT[i];
            }

            float fNewTrackOverTerrain = fNewElevation - mCurve01_TerrainOverMSL.keys[i].value;

            // The smoothed height is turned back into height over terrain and kept only if
            // ConstrainElevation accepts it.
            if (ConstrainElevation(fTerrainOverMSL, fNewTrackOverTerrain))
            {
                mCurve01_TrackOverTerrain.MoveKey(i, new Keyframe(fN, fNewTrackOverTerrain));
            }
        }

        MakeCurvePiecewiseLinear(ref mCurve01_TrackOverTerrain);
    }


    //##################################################################################################################
    public void BuildTrack(int iFlagField)
    {
        // bUnderground and bViaduct record whether a tunnel-side or viaduct-side transition slider
        // was created, for the Djinn message at the end.
        bool bUnderground = false;
        bool bViaduct = false;
        bool bPreviewMode = (iFlagField & DO_ONLY_BUILD_PREVIEW) != 0;

        // Every cross-section writes into these shared mesh builders; after the loop they are
        // attached to the persistent mesh objects.
        CustomMesh customMeshTrack = new CustomMesh();
        CustomMesh customMeshBlindLandscape = new CustomMesh();
        CustomMesh customMeshGhostTrack = new CustomMesh();
        CustomMesh customMeshTrackHideableSlope = new CustomMesh();
        CustomMesh customMeshLandscapeTrackStrip = new CustomMesh();
        CustomMesh customMeshLandscapeVerticalCut = new CustomMesh();
        CustomMesh customMeshVerticalDeformationCollider = new CustomMesh();
        List<Vector3> laPolygonToCut = new List<Vector3>();

        // Common variables
        int iNumberOfSegments = Mathf.RoundToInt(mfTotalArcLength / IDEAL_SEGMENT_LENGTH);
        // Preview builds use sections four times longer, giving about a quarter as many.
        if (bPreviewMode)
        {
            iNumberOfSegments = Mathf.RoundToInt(mfTotalArcLength / IDEAL_PREVIEW_SEGMENT_LENGTH);
        }
        float DELTA_t = mfTotalArcLength / iNumberOfSegments; // time between mesh sections
        
        // Building meshes
        float fArcLength = 0;
        float fLastRailAltitudeOverMSL = mCurve01_TrackOverTerrain.Evaluate(0) + mCurve01_TerrainOverMSL.Evaluate(0);
        Vector3 vLastDirection = CurveDirection(0);

        mCurveArcLength_SpeedLimit = new AnimationCurve();
        float fSectionLength = mfTotalArcLength / iNumberOfSegments;

        Vector3 vLastPointOnCurve = CurvePoint(0);
        float fAmountOfMaterialMovedFromLandscape = 0;
        float fConstructionCost = 0;
        mCurve01_CumulatedTrackCost = new AnimationCurve();
        mvCostsSigns = new List<Vector3>();

        // Clears the sea-crossing problem; CheckForObstacles is what sets it again.
        Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.CrossesSea, false);

        List<CrossSection> aCrossSection = new List<CrossSection>();
        CrossSection lastSection = null;

        // ********** Waypoint 0 <- Prestart point ************************************
        if (!bPreviewMode)
        {
            // Prestart
            Vector3 vPreStartPoint = mPreStartWaypoint.transform.position;
            // A straight stub runs from the pre-start point toward the curve start in steps of
            // 0.1, with zero height over terrain and OnlyCut type. Preview builds skip it.
            Vector3 vFirstPointOnCurve = CurvePoint(0);
            float fDistance = (vFirstPointOnCurve - vPreStartPoint).magnitude;

            // For the stub, vWidth runs along its own direction, while the side normal is taken
            // from the curve start.
            Vector3 vWidth = (vFirstPointOnCurve - vPreStartPoint).normalized * TRACK_HALF_WIDTH;
            Vector3 vTrackNormal = RightHandNormal(0) * TRACK_HALF_WIDTH;
            Vector3 vAlongDirection = vWidth.normalized;

            for (float f = 0; f < fDistance; f += .1f)
            {
                Vector3 vPos = vPreStartPoint + f * vAlongDirection;

                CrossSection section = new CrossSection(CrossSectionType.OnlyCut, customMeshTrack, customMeshBlindLandscape, customMeshGhostTrack, customMeshTrackHideableSlope, customMeshLandscapeTrackStrip, customMeshLandscapeVerticalCut, customMeshVerticalDeformationCollider, vPos, 0, vPos.y - MSL, vWidth, vTrackNormal, 0, 1.0f);
                if (lastSection != null) { lastSection.LinkTo(section, CrossSectionType.OnlyCut); }
                aCrossSection.Add(section);
                lastSection = section;
            }
        }

        // ********** Waypoints 0..n <- of the curve ************************************
        
        // Create and attach mesh sections according to actual terrain shape
        if ((iFlagField & DO_RECOMPUTE_TRACK_INTERVALS) != 0)
        {

            // With this flag the old intervals' sliders are destroyed and the intervals are
            // rebuilt. Without it, the intervals and sliders of the previous build are reused, so
            // the first build must set it.
            if (mlTrackIntervals != null)
            {
                // Destroy old sliders
                foreach (TrackInterval xInterval in mlTrackIntervals)
                {
                    xInterval.DestroySlider();
                }
            }

            TrackInterval xLastInterval = new TrackInterval();
            xLastInterval.mfStartArcLength = 0;
            xLastInterval.miZone = 0;
            xLastInterval.mPredecessor = null;

            mlTrackIntervals = new List<TrackInterval>();

            for (int i = 1; i <= iNumberOfSegments; i++)
            {
                // Classifies each section by height over terrain plus structure correction. 0.12
                // is above 0.1, so zone +2; -0.12 is below -0.1 but above -0.15, so zone -2; -0.25
                // falls into zone -4.
                int iCurrentZone = 0;
                float fThisSlope = mCurve01_TrackOverTerrain.Evaluate(fArcLength / mfTotalArcLength);
                fThisSlope += mCurve01_CorrectionsDueToStructures.Evaluate(fArcLength / mfTotalArcLength);

                if (fThisSlope > THIRD_SPHERE_OF_HEAVEN) { iCurrentZone = +3; }
                else if (fThisSlope > SECOND_SPHERE_OF_HEAVEN) { iCurrentZone = +2; }
                else if (fThisSlope > FIRST_SPHERE_OF_HEAVEN) { iCurrentZone = +1; }
                else if (fThisSlope >= 0) { iCurrentZone = 0; }
                else if (fThisSlope > FIRST_CIRCLE_OF_HELL) { iCurrentZone = -1; }
                else if (fThisSlope > SECOND_CIRCLE_OF_HELL) { iCurrentZone = -2; }
                else if (fThisSlope > THIRD_CIRCLE_OF_HELL) { iCurrentZone = -3; }
                else { iCurrentZone = -4; }

                // A zone change closes the current interval at this arc length and opens a linked
                // one. Preview builds ignore zone changes and end up with a single interval over
                // the whole track.
                if (xLastInterval.miZone != iCurrentZone && !bPreviewMode)
                {
                    xLastInterval.mfEndArcLength = fArcLength;
                    mlTrackIntervals.Add(xLastInterval);
                    TrackInterval oldLastInterval = xLastInterval;

                    xLastInterval = new TrackInterval();
                    xLastInterval.mfStartArcLength = fArcLength;
                    xLastInterval.miZone = iCurrentZone;
                    xLastInterval.mPredecessor = oldLastInterval;
                    oldLastInterval.mSuccessor = xLastInterval;

                    bool bCreateTransition = false;
                    float fSliderPositionArcLength = 0;

                    // Only a change between zones +1 and +2, or between -2 and -3, gets a slider
                    // on the interval being closed. Entering +1 or -3 places it one section length
                    // in.
                    switch (iCurrentZone)
                    {
                        case +3: bCreateTransition = false; fSliderPositionArcLength = 0; break;
                        case +2: bCreateTransition = (oldLastInterval.miZone == +1); fSliderPositionArcLength = 0; break;
                        case +1: bCreateTransition = (oldLastInterval.miZone == +2); fSliderPositionArcLength = fSectionLength; break;
                        case 0: bCreateTransition = false; fSliderPositionArcLength = 0; break;
                        case -1: bCreateTransition = false; fSliderPositionArcLength = 0; break; // -1 -> between 0 and -0.1
                        case -2: bCreateTransition = (oldLastInterval.miZone == -3); fSliderPositionArcLength = 0; break;
                        case -3: bCreateTransition = (oldLastInterval.miZone == -2); fSliderPositionArcLength = fSectionLength; break;
                        case -4: bCreateTransition = false; fSliderPositionArcLength = 0; break;
                    }

                    if (bCreateTransition)
                    {
                        oldLastInterval.CreateSlider(mTransitionSliderPrefab, fSliderPositionArcLength);
                        if (iCurrentZone < 0)
                        {
                            bUnderground = true;
                        }
                        else
                        {
                            bViaduct = true;
                        }
                    }

                }

                // update the arc length
                fArcLength += DELTA_t;
            }

            // Finish the last interval...
            xLastInterval.mfEndArcLength = fArcLength;
            // The last interval always ends at the accumulated arc length, so the list is never
            // empty after a rebuild.
            mlTrackIntervals.Add(xLastInterval);
        }


        // Create the mesh using the transition sliders...
        mlCrossSectionTypesPerSegment = new List<CrossSectionType>();
        mlSqueezeWagonFlagsPerSegment = new List<bool>();

        // Second pass over the same sections, now creating the mesh sections from the intervals.
        vLastPointOnCurve = CurvePoint(0);
        fArcLength = 0;
        Vector3 vStartPointOnCurve = CurvePoint(0);
        float fLastAltitude = vStartPointOnCurve.y;
        int iCurrentInterval = 0;
        // Sections walk the intervals in order; iCurrentInterval advances whenever the arc length
        // passes the current interval's end.
        TrackInterval xCurrentInterval = mlTrackIntervals[0];

        // We track whether we're in an obstacle
        int iObstacleSection = 0;
        // Index of the next obstacle section in Architect's list. The list is walked in its own
        // order, each entry matched in turn against increasing arc length.
        bool bInObstacle = false;

        // Vars for curvature/slope selection - warning signs management
        bool bCurveOnWatch = false;
        bool bSlopeOnWatch = false;
        float fMaximumSlopeOnWatch = 0;
        float fMaximumCurve = 0;
        mlSlopeLeftWarningPoints = new List<Vector3>();
        mlSlopeRightWarningPoints = new List<Vector3>();
        mlCurveWarningPoints = new List<Vector3>();
        float fArcLengthCorrespondingToRelevantSlope = 0;
        float fArcLengthCorrespondingToRelevantCurve = 0;
        bool bRelevantSlopeWasToTheRight = false;

        // One cross-section per step from arc length 0 to the end inclusive, so iNumberOfSegments
        // + 1 sections in all.
        for (int i = 0; i <= iNumberOfSegments; i++)
        {

            Vector3 vWidth = CurveDirection(fArcLength) * TRACK_HALF_WIDTH;
            Vector3 vTrackNormal = RightHandNormal(fArcLength) * TRACK_HALF_WIDTH;
            Vector3 vPointOnCurve = CurvePoint(fArcLength);
            bool bForceDefaultTrackCost = false;

            // Height over terrain and over MSL at this position, both raised by the structure
            // correction.
            float fRailAltitudeOverTerrain = mCurve01_TrackOverTerrain.Evaluate(fArcLength / mfTotalArcLength);
            float fRailAltitudeOverMSL = fRailAltitudeOverTerrain + mCurve01_TerrainOverMSL.Evaluate(fArcLength / mfTotalArcLength);
            float fCorrectionDueToStructures = mCurve01_CorrectionsDueToStructures.Evaluate(fArcLength / mfTotalArcLength);
            fRailAltitudeOverTerrain += fCorrectionDueToStructures;
            fRailAltitudeOverMSL += fCorrectionDueToStructures;

            while (fArcLength > xCurrentInterval.mfEndArcLength)
            {
                iCurrentInterval++;
                xCurrentInterval = mlTrackIntervals[iCurrentInterval];
            }

            // The per-section lists record the interval's type before any structure override
            // below. A Tunnel section squeezes the wagons.
            CrossSectionType crossSectionType = xCurrentInterval.GetCrossSectionType();
            mlCrossSectionTypesPerSegment.Add(crossSectionType);
            mlSqueezeWagonFlagsPerSegment.Add(crossSectionType == CrossSectionType.Tunnel);


            // Check if we're inside an obstacle section...
            if ((iFlagField & DO_APPLY_STRUCTURES) != 0 && iObstacleSection < Singleton<Architect>.Instance.ObstacleSections.Count)
            {
                if (!bInObstacle)
                {
                    // We're not until an obstacle starts
                    ObstacleSection xObstacleSection = Singleton<Architect>.Instance.ObstacleSections[iObstacleSection];
                    if (fArcLength + fSectionLength > xObstacleSection.mfArcLengthStart)
                    {
                        // an obstacle start has been reached
                        if (xObstacleSection.mPlan != null)
                        {
                            if (xObstacleSection.mPlan.mOutputCrossSectionType != CrossSectionType.All)
                            {
                                // A plan output of All keeps the interval's own type.
                                crossSectionType = xObstacleSection.mPlan.mOutputCrossSectionType;
                            }
                            // A plan can force squeezing into this section's flag, the one added
                            // to the list just above.
                            mlSqueezeWagonFlagsPerSegment[mlSqueezeWagonFlagsPerSegment.Count - 1] |= xObstacleSection.mPlan.mbSqueezeTrain;
                        }
                        bInObstacle = true;
                    }
                }
                else
                {

                    ObstacleSection xObstacleSection = Singleton<Architect>.Instance.ObstacleSections[iObstacleSection];
                    // We're inside until the end of this obstacle
                    if (xObstacleSection.mPlan != null)
                    {
                        if (xObstacleSection.mPlan.mOutputCrossSectionType != CrossSectionType.All)
                        {
                            crossSectionType = xObstacleSection.mPlan.mOutputCrossSectionType;
                            // Inside an obstacle the plan may also force the default track cost
                            // when this section is linked.
                            bForceDefaultTrackCost = xObstacleSection.mPlan.mbForceDefaultTrackCost;
                        }
                    }

                    if (fArcLength > xObstacleSection.mfArcLengthEnd)
                    {
                        // end of obstacle
                        bInObstacle = false;
                        iObstacleSection++;
                    }
                }
            }


            // Create the section according to its type
            CrossSection newCrossSection = null;
            if (bPreviewMode)
            {
                // Preview sections draw only into the ghost mesh.
                newCrossSection = new CrossSection(crossSectionType, customMeshGhostTrack, vPointOnCurve, fRailAltitudeOverTerrain, fRailAltitudeOverMSL, vWidth, vTrackNormal, i);
            }
            else
            {
                newCrossSection = new CrossSection(crossSectionType, customMeshTrack, customMeshBlindLandscape, customMeshGhostTrack, customMeshTrackHideableSlope, customMeshLandscapeTrackStrip, customMeshLandscapeVerticalCut, customMeshVerticalDeformationCollider, vPointOnCurve, fRailAltitudeOverTerrain, fRailAltitudeOverMSL, vWidth, vTrackNormal, i, 1.0f);
            }
            aCrossSection.Add(newCrossSection);

            // Checking for obstacles... pick boolean flags
            float fSlope = Mathf.Abs(fRailAltitudeOverMSL - fLastRailAltitudeOverMSL) / fSectionLength;
            Vector3 vDirection = CurveDirection(fArcLength);
            float fCurvature = Vector3.Angle(vLastDirection, vDirection) / fSectionLength;

            float fSlopeRedness = mSlopeToRedness.Evaluate(fSlope);
            float fCurvatureBlueness = mCurvatureToBlueness.Evaluate(fCurvature);

            // If in a dig/hide all mode with no digging done yet => do not color slopes
            if ((Singleton<IngameInterface>.Instance.InputMode == InputMode.HideAll)
                || (Singleton<IngameInterface>.Instance.InputMode == InputMode.Dig)
                || (Singleton<IngameInterface>.Instance.InputMode == InputMode.Calculating))
            {
                if (Singleton<IngameInterface>.Instance.IsVirgin(InputMode.Dig))
                {
                    fSlopeRedness = 0;
                }
            }


            // ### SLOPE Warning signs
            bool bSlopeWasInWatch = bSlopeOnWatch;
            // A slope stretch is watched while it stays above the prewarning value, keeping its
            // peak and where it occurs. When the stretch ends, or the track ends, one sign goes at
            // the peak if it exceeded the warning value. Slopes 0.15, 0.35, 0.2, 0.05 give one
            // sign at the 0.35 section.
            bSlopeOnWatch = (fSlope > SLOPE_PREWARNING_TRESHOLD);
            if (!bSlopeWasInWatch && bSlopeOnWatch)
            {
                // Corner case: new slope in watch!
                fMaximumSlopeOnWatch = fSlope;
                fArcLengthCorrespondingToRelevantSlope = fArcLength;
                // The sign's side depends on whether the curve's terrain height fell since the
                // previous section.
                bRelevantSlopeWasToTheRight = (fLastAltitude > vPointOnCurve.y);

            }
            else if (bSlopeOnWatch && fSlope > fMaximumSlopeOnWatch)
            {
                // running slope in watch!
                fMaximumSlopeOnWatch = fSlope;
                fArcLengthCorrespondingToRelevantSlope = fArcLength;
                bRelevantSlopeWasToTheRight = (fLastAltitude > vPointOnCurve.y);
            }
            else if (bSlopeWasInWatch)
            {
                // Slope OFF watch => did the slope go too far?
                if (!bSlopeOnWatch || i == iNumberOfSegments) // .. before a lower slope, .. or at the end of the track
                {
                    if (fMaximumSlopeOnWatch > SLOPE_WARNING_TRESHOLD)
                    {
                        // Slope too dangerous => place a warning /!\ sign
                        if (bRelevantSlopeWasToTheRight)
                        {
                            mlSlopeRightWarningPoints.Add(CurvePoint(fArcLengthCorrespondingToRelevantSlope));
                        }
                        else
                        {
                            mlSlopeLeftWarningPoints.Add(CurvePoint(fArcLengthCorrespondingToRelevantSlope));
                        }
                    }
                }
            }


            // ### CURVE Warning signs
            bool bCurveWasInWatch = bCurveOnWatch;
            // Curvature warnings follow the same watch logic as slopes, with their own thresholds.
            bCurveOnWatch = (fCurvature > CURVE_PREWARNING_TRESHOLD);
            if (!bCurveWasInWatch && bCurveOnWatch)
            {
                // Corner case: new curve in watch!
                fMaximumCurve = fCurvature;
                fArcLengthCorrespondingToRelevantCurve = fArcLength;
            }
            else if (bCurveOnWatch && fCurvature > fMaximumCurve)
            {
                // running curve in watch!
                fMaximumCurve = fCurvature;
                fArcLengthCorrespondingToRelevantCurve = fArcLength;
            }
            else if (bCurveWasInWatch)
            {
                // curve OFF watch
                if (!bCurveOnWatch || i == iNumberOfSegments) // .. before a lower curvature, .. or at the end of the track
                {
                    if (fMaximumCurve > CURVE_WARNING_TRESHOLD)
                    {
                        // Curve too dangerous => place a warning /!\ sign
                        mlCurveWarningPoints.Add(CurvePoint(fArcLengthCorrespondingToRelevantCurve));
                    }
                }
            }


            // Compute  maximal possible speed of the train given the slope and curvature
            if (i == 0)
            {
                // First point...
                mCurveArcLength_SpeedLimit.AddKey(fArcLength, STATION_SPEED);
            }
            else if (i == iNumberOfSegments)
            {
                // Last point...
                mCurveArcLength_SpeedLimit.AddKey(fArcLength, STATION_SPEED);
            }
            else
            {
                // ... neither the first or last
                float fSpeedLimit = Mathf.Min(mSlopeToSpeed.Evaluate(fSlope), mCurvatureToSpeed.Evaluate(fCurvature));
                mCurveArcLength_SpeedLimit.AddKey(fArcLength, fSpeedLimit);
            }

            // The colour mixes red for slope and blue for curvature: redness 1 alone gives (1, 0,
            // 0), blueness 1 alone gives (0, 0, 1), and both give (0.5, 0, 0.5).
            Color cSectionColor = new Color(1 - fCurvatureBlueness * (1.0f - fSlopeRedness * 0.5f),
                                            1 - Mathf.Max(fSlopeRedness, fCurvatureBlueness),
                                            1 - fSlopeRedness * (1.0f - fCurvatureBlueness * 0.5f));

            newCrossSection.SetColor(cSectionColor);

            // Add points for filling the precieced hole if needed
            if ((iFlagField & DO_CUT_LANDSCAPE_IN_TWO) != 0)
            {
                // The track's left edge (point minus the right-hand normal) becomes the boundary
                // of the landscape cut polygon.
                laPolygonToCut.Add(vPointOnCurve - vTrackNormal);
            }

            // Prepare next section
            fArcLength += fSectionLength;
            // State for the next section's slope, curvature and slope-side tests.
            fLastRailAltitudeOverMSL = fRailAltitudeOverMSL;
            vLastDirection = vDirection;
            vLastPointOnCurve = vPointOnCurve;
            fLastAltitude = vPointOnCurve.y;

            // Linking mesh sections
            if (lastSection != null)
            {
                // In preview the first link is skipped because no stub section comes before it.
                if (bPreviewMode)
                {
                    if (i > 0)
                    {
                        lastSection.LinkAsGhostTo(newCrossSection);
                    }
                }
                else
                {
                    // At i == 0 the last pre-start stub is linked to the first curve section as
                    // OnlyCut. Later links also add up fill and cost.
                    if (i == 0)
                    {
                        lastSection.LinkTo(newCrossSection, CrossSectionType.OnlyCut);
                    }
                    else
                    {
                        lastSection.LinkTo(newCrossSection, bForceDefaultTrackCost);
                        fAmountOfMaterialMovedFromLandscape += lastSection.GeneratedFill;
                        float fPreviousConstructionCost = fConstructionCost;
                        fConstructionCost += lastSection.Cost;

                        // A cost sign is added each time the rounded running cost steps up: going
                        // from 2.4 to 2.6 adds one at this section.
                        if (Mathf.RoundToInt(fPreviousConstructionCost) < Mathf.RoundToInt(fConstructionCost))
                        {
                            mvCostsSigns.Add(vPointOnCurve);
                        }

                        // The cost key uses the already advanced arc length, so it holds the cost
                        // up to the end of this link.
                        mCurve01_CumulatedTrackCost.AddKey(fArcLength / mfTotalArcLength, fConstructionCost);
                    }
                }
            }
            lastSection = newCrossSection;

            const int ITERATION_TO_LINK_COLLIDERS = 10;
            // Every tenth section, the deformation collider of the section ten places back in
            // aCrossSection is linked to this one. The list includes the pre-start stubs, so they
            // count in that offset.
            if (i > 0 && i % ITERATION_TO_LINK_COLLIDERS == 0 && !bPreviewMode)
            {
                aCrossSection[aCrossSection.Count - 1 - ITERATION_TO_LINK_COLLIDERS].LinkDeformationColliderTo(newCrossSection);
            }
        }

        if (!bPreviewMode)
        {
            // ********** Last waypoint <- Postend point ************************************
            Vector3 vEndPointOnCurve = CurvePoint(mfTotalArcLength);
            // Post-end stub: ceil(distance / 0.1) equal sections from the curve end, starting one
            // step out and ending exactly on the post-end point. A distance of 0.25 gives 3
            // sections of about 0.083.
            Vector3 vPostEndPoint = mPostEndWaypoint.transform.position;
            float fDistance = (vPostEndPoint - vEndPointOnCurve).magnitude;

            Vector3 vWidth = (vPostEndPoint - vEndPointOnCurve).normalized * TRACK_HALF_WIDTH;
            Vector3 vTrackNormal = RightHandNormal(mfTotalArcLength) * TRACK_HALF_WIDTH;
            Vector3 vAlongDirection = vWidth.normalized;

            float fSectionWidth = 0.1f;
            for (int i = Mathf.CeilToInt(fDistance / fSectionWidth), j = 1; j <= i; j++)
            {
                float f = (fDistance * j) / i;
                Vector3 vPos = vEndPointOnCurve + f * vAlongDirection;

                CrossSection section = new CrossSection(CrossSectionType.OnlyCut, customMeshTrack, customMeshBlindLandscape, customMeshGhostTrack, customMeshTrackHideableSlope, customMeshLandscapeTrackStrip, customMeshLandscapeVerticalCut, customMeshVerticalDeformationCollider, vPos, 0, vPos.y - MSL, vWidth, vTrackNormal, 0, 1.0f);
                lastSection.LinkTo(section, CrossSectionType.OnlyCut);
                lastSection = section;
            }
        }

        // Linear tangents keep the cost curve from overshooting between keys.
        MakeCurvePiecewiseLinear(ref mCurve01_CumulatedTrackCost);
        Singleton<SimpleEvaluator>.Instance.ConstructionCost = fConstructionCost;
        Singleton<SimpleEvaluator>.Instance.GeneratedFill = fAmountOfMaterialMovedFromLandscape;

        // Mesh objects
        if (!bPreviewMode)
        {
            // Mesh objects are created once and then reused. A preview build refreshes only the
            // ghost mesh, so the others keep the last full build.
            InitializeMeshObject(ref mTrack, "Track", "Track", customMeshTrack, mTrackMaterial, false);
            InitializeMeshObject(ref mTrackMask, "TrackMask", "Default", customMeshBlindLandscape, mTrackMaskMaterial, false);
            InitializeMeshObject(ref mTrackHideableSlope, "TrackHideableSlope", "Default", customMeshTrackHideableSlope, mTrackMaterial, false);
            InitializeMeshObject(ref mLandscapeTrackStrip, "LandscapeTrackStrip", "Default", customMeshLandscapeTrackStrip, mLandscapeMaterial, false);
            InitializeMeshObject(ref mLandscapeVerticalCut, "LandscapeVerticalCut", "Terrain", customMeshLandscapeVerticalCut, mUndergroundMaterial, false);
            InitializeMeshObject(ref mVerticalDeformationCollider, "DeformationCollider", "Track", customMeshVerticalDeformationCollider, null, true);
            InitializeMeshObject(ref mTrackGhost, "TrackGhost", "Ghost", customMeshGhostTrack, mGhostMaterial, false);
        }
        else
        {
            InitializeMeshObject(ref mTrackGhost, "TrackGhost", "Ghost", customMeshGhostTrack, mGhostMaterial, false);
            mTrackGhost.renderer.enabled = true;
        }
        // Reaches the deformation collider object, which exists only once a full build has run.
        mVerticalDeformationCollider.renderer.enabled = false;


        // Compute the SimpleEvaluator
        Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.NarrowCurve, (mlCurveWarningPoints.Count > 0));

        // Modify the landscape
        if ((iFlagField & DO_CUT_LANDSCAPE_IN_TWO) != 0 && !bPreviewMode)
        {

            // The left-edge polyline is closed into a polygon reaching to x = 100. At each end it
            // steps 2 * TRACK_HALF_WIDTH toward -x; from the last point it runs out to z = -100,
            // and from the first point to z = 100.
            CustomMeshInterlinked landscapeToDecompose = new CustomMeshInterlinked(mLandscapeMesh);

            // Extend polygon further over the boundaries of the scene
            Vector3 vFirstPoint = laPolygonToCut[0];
            Vector3 vLastPoint = laPolygonToCut[laPolygonToCut.Count - 1];

            laPolygonToCut.Add(vLastPoint - 2 * TRACK_HALF_WIDTH * Vector3.right);
            laPolygonToCut.Add(new Vector3(vLastPoint.x - 2 * TRACK_HALF_WIDTH, 0, -100));
            laPolygonToCut.Add(new Vector3(100, 0, -100));
            laPolygonToCut.Add(new Vector3(100, 0, 100));
            laPolygonToCut.Add(new Vector3(vFirstPoint.x - 2 * TRACK_HALF_WIDTH, 0, 100));
            laPolygonToCut.Add(vFirstPoint - 2 * TRACK_HALF_WIDTH * Vector3.right);

            // The polygon is fitted to the landscape's bounding box before the mesh is split along
            // it. Objects under mRootLandscapeObjects receive the same polygon by message.
            XZPolygon adjustedPolygon = landscapeToDecompose.FitIntoBoundingBox(new XZPolygon(laPolygonToCut));

            landscapeToDecompose.PunchOutAndInitialize(this, adjustedPolygon, true, mLandscape_West, "Landscape_West", "Terrain", landscapeToDecompose, mLandscapeMaterial, true);

            Singleton<IngameInterface>.Instance.mRootLandscapeObjects.BroadcastMessage("OnNewLandscapePolygonComputed", adjustedPolygon);
        }

        // Compute the ride time

        mfTotalRideTimeInMinutes = 0;
        mfMaxSpeed = 0;
        // A value of -1 marks that no key has been seen yet, so the first key adds no time.
        Keyframe previousKeyFrame = new Keyframe();
        previousKeyFrame.value = -1;

        mCurveArcLength_ActualSpeed = new AnimationCurve();
        // Each section's reached speed is its limit, capped by every other limit plus ACCELERATION
        // times the distance to it, so speed changes by at most 200 per unit of arc length.
        // Station speed 50 at 0 and a limit of 300 at 0.1 give min(300, 50 + 0.1 * 200) = 70. This
        // compares every pair of keys, so it grows with the square of the section count.
        foreach (Keyframe keyframeNow in mCurveArcLength_SpeedLimit.keys)
        {
            float fSpeedNow = keyframeNow.value;
            foreach (Keyframe keyframeOther in mCurveArcLength_SpeedLimit.keys)
            {
                float fDistance = Mathf.Abs(keyframeOther.time - keyframeNow.time);
                float fSpeedHypothesis = keyframeOther.value + fDistance * ACCELERATION;
                fSpeedNow = Mathf.Min(fSpeedNow, fSpeedHypothesis);

            }

            mfMaxSpeed = Mathf.Max(mfMaxSpeed, fSpeedNow);
            mCurveArcLength_ActualSpeed.AddKey(keyframeNow.time, fSpeedNow);

            if (previousKeyFrame.value != -1)
            {
                // The time for a stretch is its converted length divided by the speed at its end:
                // 0.025 at speed 50 gives 32 * 60 * 0.025 / 50 = 0.96 minutes.
                mfTotalRideTimeInMinutes += SCENE_UNITS_TO_KM * 60 * (keyframeNow.time - previousKeyFrame.time) / fSpeedNow;
            }
            previousKeyFrame = keyframeNow;
        }

        // Display Eval
        float fTrackLength = SCENE_UNITS_TO_KM * mfTotalArcLength;
        // Average speed is the converted length per hour: 60 times the length divided by the
        // minutes.
        mfAverageSpeed = 60 * fTrackLength / mfTotalRideTimeInMinutes;
        Singleton<SimpleEvaluator>.Instance.RideTime = mfTotalRideTimeInMinutes;
        Singleton<SimpleEvaluator>.Instance.MaxSpeed = mfMaxSpeed;
        Singleton<SimpleEvaluator>.Instance.AverageSpeed = mfAverageSpeed;
        Singleton<SimpleEvaluator>.Instance.TrackLength = fTrackLength;


        // ################### Post processing of squeezed wagons -> mark h-1 and h+1 as squeezed wagons too
        for (int iI = 0; iI < 5; iI++)
        {
            // The ascending pass copies each flag one section backward and the descending pass one
            // section forward. Five rounds widen every squeezed run by five sections on each side,
            // so a single flag at index 10 ends up covering 5 to 15.
            for (int iStep = 0; iStep < mlSqueezeWagonFlagsPerSegment.Count - 1; iStep++)
            {
                if (mlSqueezeWagonFlagsPerSegment[iStep + 1])
                { mlSqueezeWagonFlagsPerSegment[iStep] = true; }
            }

            for (int iStep = mlSqueezeWagonFlagsPerSegment.Count - 1; iStep > 0; iStep--)
            {
                if (mlSqueezeWagonFlagsPerSegment[iStep - 1])
                { mlSqueezeWagonFlagsPerSegment[iStep] = true; }
            }
        }

        // Djinn warning
        if (bUnderground)
        {
            // Tunnel-side sliders take priority over viaduct-side ones for the Djinn message.
            Singleton<Djinn>.Instance.OnTunnelSliderCreated();
        }
        else if (bViaduct)
        {
            Singleton<Djinn>.Instance.OnViaductSliderCreated();
        }
        else
        {
            Singleton<Djinn>.Instance.OnNoSliderCreated();
        }
    }


    //##################################################################################################################
    public bool WagonsShouldSqueeze(float fArcLength)
    {
        // Maps arc length to the nearest section flag; with 161 flags, half the track picks index
        // 80. The flags come from the last build, preview or full, so their count follows that
        // build.
        int iWhich = Mathf.RoundToInt((mlSqueezeWagonFlagsPerSegment.Count - 1) * fArcLength / mfTotalArcLength);
        return mlSqueezeWagonFlagsPerSegment[iWhich];
    }

    //##################################################################################################################
    private void InitializeMeshObject(ref GameObject meshObject, string strName, string strLayer, CustomMesh customMesh, Material material, bool bCollider)
    {

        // The child object and its layer are created only on first use; later calls replace its
        // mesh and, when asked, add a mesh collider.
        if (meshObject == null)
        {
            meshObject = new GameObject(strName);
            meshObject.transform.parent = transform;
            meshObject.transform.localPosition = Vector3.zero;
            meshObject.transform.localScale = Vector3.one;

            meshObject.layer = LayerMask.NameToLayer(strLayer);
        }

        customMesh.AttachMeshTo(meshObject, material);

        if (bCollider)
            customMesh.AddMeshCollider(meshObject);
    }
    //##################################################################################################################
    public void CheckForObstacles()
    {

        // watch for obstacles above seas, and adjust CrossSectionType accordingly
        bool bCrossesSea = false;
        bool bTooSharpAngleRiver = false;
        bool bTooSharpAngleRoad = false;

        // Angle warnings are rebuilt from scratch on every check.
        mlAngleWarningPoints = new List<Vector3>();

        // Steps along the curve with the same section length as a full build, so segment indices
        // line up with mlCrossSectionTypesPerSegment from the last full build.
        int iNumberOfSegments = Mathf.RoundToInt(mfTotalArcLength / IDEAL_SEGMENT_LENGTH);
        float fDeltaAlongTrack = mfTotalArcLength / iNumberOfSegments;

        // Obstacle sections are rebuilt from scratch on every call.
        Singleton<Architect>.Instance.CleanUpObstacleSections();
        ObstacleSection newObstacleSection = null;
        ObstacleType lastObstacle = ObstacleType.None;
        // Carries the obstacle type at the end of the previous step into the next
        // UpdateObstacleType call, so a step lying wholly inside an obstacle keeps its type.
        ObstacleType gateObstacle = ObstacleType.None;

        float fArcLength = 0;
        Vector3 vLastPointOnCurve = Vector3.zero;
        Vector3 vCurvePointNormal = Vector3.zero;
        for (int i = 0; i <= iNumberOfSegments; i++)
        {
            Vector3 vWidth = CurveDirection(fArcLength) * TRACK_HALF_WIDTH;
            Vector3 vTrackNormal = RightHandNormal(fArcLength) * TRACK_HALF_WIDTH;
            Vector3 vPointOnCurve = CurvePoint(fArcLength);
            vCurvePointNormal = Vector3.zero;
            ObstacleType lastObstacleTemp = lastObstacle;
            // From the second point on, the chord between consecutive curve points is tested for
            // colliders.
            if (i > 0)
            {
                UpdateObstacleType(ref gateObstacle, out lastObstacle, vLastPointOnCurve, vPointOnCurve, out vCurvePointNormal);
            }

            // A change from no obstacle to one opens a section one step back, at the start of the
            // chord that entered it.
            if (lastObstacleTemp == ObstacleType.None && lastObstacle != ObstacleType.None)
            {
                // Transition none -> something
                newObstacleSection = new ObstacleSection();
                newObstacleSection.mfArcLengthStart = fArcLength - fDeltaAlongTrack;
                newObstacleSection.mObstacleType = lastObstacle;
                newObstacleSection.mvObstacleNormal = vCurvePointNormal;
                newObstacleSection.miCenterSegmentIndex = i;
                bCrossesSea |= lastObstacle == ObstacleType.OverSea;
            }
            else if (lastObstacleTemp != ObstacleType.None && lastObstacle == ObstacleType.None)
            {
                // Transition something -> none
                newObstacleSection.mfArcLengthEnd = fArcLength - fDeltaAlongTrack;
                // A change back to no obstacle closes the section. Its centre is at the midpoint
                // arc length: on the raised track if the track is above terrain there, otherwise
                // on the curve, lifted by 0.1.
                float fArcLengthCentral = (newObstacleSection.mfArcLengthStart + newObstacleSection.mfArcLengthEnd) * 0.5f;

                float fRailAltitudeOverTerrain = mCurve01_TrackOverTerrain.Evaluate(fArcLengthCentral / mfTotalArcLength);
                if (fRailAltitudeOverTerrain > 0)
                {
                    newObstacleSection.mvCenter = TrackPoint(fArcLengthCentral);
                }
                else
                {
                    newObstacleSection.mvCenter = CurvePoint(fArcLengthCentral);
                }
                newObstacleSection.mvCenter += Vector3.up * 0.1f;

                // The central segment index averages the entry and exit indices. Its type comes
                // from the last build, or Invalid if that build had fewer sections.
                int iCentralSegment = (newObstacleSection.miCenterSegmentIndex + i) / 2;
                newObstacleSection.mOriginalCrossSectionType = iCentralSegment < mlCrossSectionTypesPerSegment.Count ? mlCrossSectionTypesPerSegment[iCentralSegment] : CrossSectionType.Invalid;
                newObstacleSection.mfElevationOverTerrain = fRailAltitudeOverTerrain;

                // Average segment information
                newObstacleSection.miCenterSegmentIndex = iCentralSegment;
                newObstacleSection.mvObstacleNormal = (newObstacleSection.mvObstacleNormal + vCurvePointNormal) * 0.5f;

                // determine angle of obstacle
                float fAngle = Vector3.Angle(newObstacleSection.mvObstacleNormal, vTrackNormal);
                fAngle = Mathf.Min(fAngle, 180 - fAngle);

                switch (lastObstacleTemp)
                {
                    case ObstacleType.OverRoad: if (fAngle < MIN_INTERSECTION_ROAD) { bTooSharpAngleRoad = true; newObstacleSection.mbSmallAngleWarning = true; mlAngleWarningPoints.Add(newObstacleSection.mvCenter); } break;
                    case ObstacleType.OverRiver: if (fAngle < MIN_INTERSECTION_RIVER) { bTooSharpAngleRiver = true; newObstacleSection.mbSmallAngleWarning = true; mlAngleWarningPoints.Add(newObstacleSection.mvCenter); } break;

                    default: break;
                }

                // The default structure plan follows the terrain-derived type; any type other than
                // viaduct, trench or tunnel falls back to the dam plan.
                switch (newObstacleSection.mOriginalCrossSectionType)
                {
                    case CrossSectionType.Viaduct:
                        newObstacleSection.miDefaultStructureIndex = Singleton<Architect>.Instance.miDefaultPlanViaduc;
                        break;
                    case CrossSectionType.Dam:
                        newObstacleSection.miDefaultStructureIndex = Singleton<Architect>.Instance.miDefaultPlanDam;
                        break;
                    case CrossSectionType.Trench:
                        newObstacleSection.miDefaultStructureIndex = Singleton<Architect>.Instance.miDefaultPlanTrench;
                        break;
                    case CrossSectionType.Tunnel:
                        newObstacleSection.miDefaultStructureIndex = Singleton<Architect>.Instance.miDefaultPlanTunnel;
                        break;
                    default:
                        newObstacleSection.miDefaultStructureIndex = Singleton<Architect>.Instance.miDefaultPlanDam;
                        break;
                }

                Singleton<Architect>.Instance.ObstacleSections.Add(newObstacleSection);
            }
            vLastPointOnCurve = vPointOnCurve;
            fArcLength += fDeltaAlongTrack;
        }
        Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.CrossesSea, bCrossesSea);
        Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.SmallAngleRoad, bTooSharpAngleRoad);
        Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.SmallAngleRiver, bTooSharpAngleRiver);
        Singleton<Architect>.Instance.CountStructures();
    }

    //##################################################################################################################
    public void UpdateObstacleSectionsAfterElevationChange()
    {
        // After a vertical drag, re-reads each section's type at its stored central segment from
        // the new build, picks the matching default plan and refreshes its height over terrain at
        // the centre. The sections themselves are not re-detected.
        foreach (ObstacleSection xObstacle in Singleton<Architect>.Instance.ObstacleSections)
        {
            int iCentralSegment = xObstacle.miCenterSegmentIndex;
            xObstacle.mOriginalCrossSectionType = iCentralSegment >= 0 && iCentralSegment < mlCrossSectionTypesPerSegment.Count ? mlCrossSectionTypesPerSegment[iCentralSegment] : CrossSectionType.Invalid;

            switch (xObstacle.mOriginalCrossSectionType)
            {
                case CrossSectionType.Viaduct:
                    xObstacle.miDefaultStructureIndex = Singleton<Architect>.Instance.miDefaultPlanViaduc;
                    break;
                case CrossSectionType.Dam:
                    xObstacle.miDefaultStructureIndex = Singleton<Architect>.Instance.miDefaultPlanDam;
                    break;
                case CrossSectionType.Trench:
                    xObstacle.miDefaultStructureIndex = Singleton<Architect>.Instance.miDefaultPlanTrench;
                    break;
                case CrossSectionType.Tunnel:
                    xObstacle.miDefaultStructureIndex = Singleton<Architect>.Instance.miDefaultPlanTunnel;
                    break;
                default:
                    xObstacle.miDefaultStructureIndex = Singleton<Architect>.Instance.miDefaultPlanDam;
                    break;
            }

            xObstacle.mfElevationOverTerrain = mCurve01_TrackOverTerrain.Evaluate(xObstacle.ArcLengthCenter / mfTotalArcLength);
        }
    }


    //##################################################################################################################
    private void UpdateObstacleType(ref ObstacleType obstacleType, out ObstacleType obstacleTypeSegmentAB, Vector3 vPointA, Vector3 vPointB, out Vector3 vNormal)
    {
        // Casts rays both ways along the chord from A to B on the LandscapeColliders layer:
        // forward hits are surfaces entered, backward hits are surfaces left. obstacleType carries
        // the previous chord's end type in and this chord's end type out; obstacleTypeSegmentAB is
        // the type of this chord.
        ObstacleType myObstacleType = obstacleType;
        ObstacleType obstacleType_PointB = myObstacleType;
        obstacleTypeSegmentAB = myObstacleType;

        float fMax = float.NegativeInfinity;
        string strThisObstacle = string.Empty;

        int layer = 1 << LayerMask.NameToLayer("LandscapeColliders");

        // check for obstacles
        Vector3 vDirection = vPointB - vPointA;
        float fDistance = vDirection.magnitude;

        RaycastHit[] aHitsA = Physics.RaycastAll(vPointA, vDirection, fDistance, layer);
        RaycastHit[] aHitsB = Physics.RaycastAll(vPointB, -vDirection, fDistance, layer);

        Vector3 vHitNormalB = Vector3.zero;
        Vector3 vHitNormalA = Vector3.zero;

        // Nothing crossed: the chord keeps the carried type and has no normal.
        if (aHitsA.Length == 0 && aHitsB.Length == 0)
        {
            obstacleType = obstacleType_PointB;
            vNormal = Vector3.zero;
            return;
        }

        foreach (RaycastHit xHit in aHitsA)
        {
            // All hit points lie on the same line, so their dot product with the direction sorts
            // them along the ray; the largest is the last surface entered on this chord.
            float fHitDistance = Vector3.Dot(vDirection, xHit.point);

            if (fHitDistance > fMax)
            {
                fMax = fHitDistance;
                strThisObstacle = xHit.collider.tag;

                switch (xHit.collider.tag)
                {
                    case "Sea": obstacleType_PointB = ObstacleType.OverSea; break;
                    case "River": obstacleType_PointB = ObstacleType.OverRiver; break;
                    case "Road": obstacleType_PointB = ObstacleType.OverRoad; break;
                    case "City": obstacleType_PointB = ObstacleType.OverCity; break;
                    case "WaterFlow": obstacleType_PointB = ObstacleType.OverWaterFlow; break;
                    case "DeerPath": obstacleType_PointB = ObstacleType.OverDeerPath; break;
                    // An unknown tag is logged and leaves the type as it was.
                    default: Debug.LogError("Unhandled collider tag " + xHit.collider.tag); break;
                }
                obstacleTypeSegmentAB = obstacleType_PointB;

                vHitNormalB = xHit.normal;

            }

        }

        foreach (RaycastHit xHit in aHitsB)
        {
            float fHitDistance = Vector3.Dot(vDirection, xHit.point);

            if (fHitDistance > fMax)
            {
                // A backward hit counts as leaving only if it lies beyond the last entry and, when
                // an entry was seen, has the same tag. Point B is then outside any obstacle, while
                // the chord keeps the type it entered or carried.
                if (strThisObstacle == string.Empty || strThisObstacle == xHit.collider.tag)
                {
                    fMax = fHitDistance;

                    obstacleType_PointB = ObstacleType.None;
                    vHitNormalA = xHit.normal;
                }
            }

        }

        obstacleType = obstacleType_PointB;
        // The normal combines the entry and exit surface normals: entry (-1,0,0) and exit (1,0,0)
        // give (-2,0,0), normalized to (-1,0,0). With only one hit it is that hit's normal.
        vNormal = vHitNormalB - vHitNormalA;
        if (vNormal != Vector3.zero)
        {
            vNormal.Normalize();
        }

    }

    //##################################################################################################################
    public void DeleteElevationCorrections()
    {
        // Resets the corrections to zero with one key per track elevation key, so both curves keep
        // the same key times.
        mCurve01_CorrectionsDueToStructures = new AnimationCurve();
        for (int i = 0; i < mCurve01_TrackOverTerrain.length; i++)
        {
            mCurve01_CorrectionsDueToStructures.AddKey(mCurve01_TrackOverTerrain[i].time, 0);
        }
    }

    //##################################################################################################################
    public void CorrectElevationAccordingToStructures()
    {
        // Clear up
        DeleteElevationCorrections();

        // Recompute corrections
        foreach (ObstacleSection xObstacleSection in Singleton<Architect>.Instance.ObstacleSections)
        {
            // Only sections with a chosen plan contribute; overlapping corrections are merged
            // inside ClampElevationOverObstacle.
            if (xObstacleSection.mPlan != null)
            {
                ClampElevationOverObstacle(xObstacleSection, xObstacleSection.mPlan.mfMinElevation, xObstacleSection.mPlan.mfMaxElevation);
            }
        }

        // Full rebuild with structures applied, but without a landscape cut.
        BuildTrack(DO_RECOMPUTE_TRACK_INTERVALS | DO_APPLY_STRUCTURES);
    }

    //##################################################################################################################
    private void ClampElevationOverObstacle(ObstacleSection obstacleSection, float fMinElevationOverTerrain, float fMaxElevationOverTerrain)
    {
        // Computes how far the track at the obstacle centre must move to lie between the plan's
        // minimum and maximum height over terrain. The shift is applied over the obstacle span and
        // tapered off beyond it with a cosine. Example: 0.02 over terrain with a plan range of 0.1
        // to 0.3 gives a shift of +0.08.
        float fMin = obstacleSection.mfArcLengthStart / mfTotalArcLength;
        float fMax = obstacleSection.mfArcLengthEnd / mfTotalArcLength;
        float fCenter = obstacleSection.ArcLengthCenter / mfTotalArcLength;

        float fElevationOverTerrain = mCurve01_TrackOverTerrain.Evaluate(fCenter);
        float fTerrainOverMSL = mCurve01_TerrainOverMSL.Evaluate(fCenter);
        float fElevationOverMSL = fElevationOverTerrain + fTerrainOverMSL;

        float fMinElevationOverTerrainSpot = fMinElevationOverTerrain + fTerrainOverMSL;
        float fMaxElevationOverTerrainSpot = fMaxElevationOverTerrain + fTerrainOverMSL;
        float fDeltaElevationToApply = Mathf.Clamp(fElevationOverMSL, fMinElevationOverTerrainSpot, fMaxElevationOverTerrainSpot) - fElevationOverMSL;

        if (fDeltaElevationToApply != 0) // the track elevation is to be changed
        {
            // Correspoding additional track height should not be extrapolated in a quadratic manner...
            float fTransitionWidth = 0.4f;
            // The 0.4 arc-length taper is converted to normalized position. A key 0.2 beyond the
            // span gets BubbleFunction(0.5) = 0.5, so half the shift.
            float fDistanceAsArcParameter = fTransitionWidth / mfTotalArcLength;

            bool bHasActuallyBeenChanged = false;
            for (int i = 0; i < mCurve01_CorrectionsDueToStructures.length; i++)
            {
                Keyframe keyCorrection = mCurve01_CorrectionsDueToStructures[i];
                float fPointOnCurve = keyCorrection.time;

                if (fPointOnCurve > fMin - fDistanceAsArcParameter && fPointOnCurve < fMax + fDistanceAsArcParameter)
                {
                    float fCorrectionFactor = 1;
                    if (fPointOnCurve < fMin)
                    {
                        fCorrectionFactor = BubbleFunction((fMin - fPointOnCurve) / fDistanceAsArcParameter);
                    }
                    else if (fPointOnCurve > fMax)
                    {
                        fCorrectionFactor = BubbleFunction((fPointOnCurve - fMax) / fDistanceAsArcParameter);
                    }

                    float fNewElevationCorrection = fCorrectionFactor * fDeltaElevationToApply;
                    // Corrections from different obstacles combine. With the same sign the larger
                    // magnitude wins, so an existing 0.1 and a new 0.05 stay 0.1; otherwise they
                    // add, so 0.1 and -0.05 give 0.05.
                    if (keyCorrection.value > 0 && fNewElevationCorrection > 0)
                    {
                        keyCorrection.value = Mathf.Max(keyCorrection.value, fNewElevationCorrection);
                    }
                    else if (keyCorrection.value < 0 && fNewElevationCorrection < 0)
                    {
                        keyCorrection.value = Mathf.Min(keyCorrection.value, fNewElevationCorrection);
                    }
                    else
                    {
                        keyCorrection.value += fNewElevationCorrection;
                    }

                    mCurve01_CorrectionsDueToStructures.MoveKey(i, keyCorrection);
                    bHasActuallyBeenChanged = true;
                }
            }

            if (bHasActuallyBeenChanged)
            {
                // Update slope
                MakeCurvePiecewiseLinear(ref mCurve01_CorrectionsDueToStructures);
            }
        }
    }

    //##################################################################################################################
    private Vector3 CurvePointRaw(float fProgress)
    {
        // Evaluates one segment's cubic Bezier, with the parameter in [0, 1] spread over mN - 1
        // segments. With 5 waypoints, 0.6 gives 2.4: segment 2 at local t = 0.4, blending maW[2],
        // maP1[2], maP2[2] and maW[3].
        fProgress = Mathf.Clamp01(fProgress);
        int i = Mathf.FloorToInt(fProgress * (mN - 1));
        // At exactly 1 the index would be mN - 1, which has no control points, so the last
        // waypoint is returned directly.
        if (i == mN - 1) { return maW[mN - 1]; }

        float t = (fProgress * (mN - 1)) - i;
        float u = 1 - t;
        Vector3 P0 = maW[i];
        Vector3 P1 = maP1[i];
        Vector3 P2 = maP2[i];
        Vector3 P3 = maW[i + 1];

        Vector3 P = P0 * u * u * u + 3 * P1 * u * u * t + 3 * P2 * u * t * t + P3 * t * t * t;

        return P;
    }

    //##################################################################################################################
    private float BubbleFunction(float fX)
    {
        // Raised cosine: 1 at 0, 0.5 at plus or minus 0.5, and 0 at and beyond plus or minus 1,
        // because the argument is clamped to plus or minus pi.
        float fUX = Mathf.Clamp(fX * Mathf.PI, -Mathf.PI, Mathf.PI);
        return 0.5f * (1 + Mathf.Cos(fUX));
    }

    //##################################################################################################################
    public Vector3 CurvePoint(float fArcLength)
    {
        // Arc length is clamped to the track, turned into the raw parameter through the arc-length
        // table, then evaluated, so equal arc-length steps give evenly spaced points.
        fArcLength = Mathf.Clamp(fArcLength, 0, mfTotalArcLength);
        return CurvePointRaw(mCurveArcLength_RawParameter.Evaluate(fArcLength));
    }

    //##################################################################################################################
    public Vector3 TrackPoint(float fArcLength)
    {
        // Plan position from the curve; height from the terrain profile plus track elevation plus
        // structure correction, shifted back by MSL to world y.
        float fElevation = mCurve01_TrackOverTerrain.Evaluate(fArcLength / mfTotalArcLength) + mCurve01_TerrainOverMSL.Evaluate(fArcLength / mfTotalArcLength);
        fElevation += mCurve01_CorrectionsDueToStructures.Evaluate(fArcLength / mfTotalArcLength);
        Vector3 vPointOnCurve = CurvePoint(fArcLength);
        vPointOnCurve.y = fElevation + MSL;

        return vPointOnCurve;
    }

    //##################################################################################################################
    public Vector3 CurveDirection(float fArcLength)
    {
        // Central difference over a window of 1% of the track length, flattened to XZ. Near the
        // ends, clamping in CurvePoint makes the window one-sided.
        Vector3 V1 = CurvePoint(fArcLength - 0.005f * mfTotalArcLength);
        Vector3 V2 = CurvePoint(fArcLength + 0.005f * mfTotalArcLength);
        return new Vector3(V2.x - V1.x, 0, V2.z - V1.z).normalized;
    }

    //##################################################################################################################
    public Vector3 CurveDirection3D(float fArcLength)
    {
        Vector3 V1 = CurvePoint(fArcLength - 0.005f * mfTotalArcLength);
        Vector3 V2 = CurvePoint(fArcLength + 0.005f * mfTotalArcLength);
        return (V2 - V1).normalized;
    }

    //##################################################################################################################
    public float CurveSlope(float fArcLength)
    {
        // Raw height difference across the same window, not divided by its length.
        Vector3 V1 = CurvePoint(fArcLength - 0.005f * mfTotalArcLength);
        Vector3 V2 = CurvePoint(fArcLength + 0.005f * mfTotalArcLength);

        return V2.y - V1.y;
    }

    //##################################################################################################################
    public float TrackSlope(float fArcLength)
    {
        // Same window, measured on the elevated track rather than the terrain-following curve.
        float fElevation1 = TrackPoint(fArcLength - mfTotalArcLength * 0.005f).y;
        float fElevation2 = TrackPoint(fArcLength + mfTotalArcLength * 0.005f).y;
        return fElevation2 - fElevation1;
    }

    //##################################################################################################################
    public Vector3 RightHandNormal(float fArcLength)
    {
        Vector3 V1 = CurvePoint(fArcLength - 0.005f * mfTotalArcLength);
        Vector3 V2 = CurvePoint(fArcLength + 0.005f * mfTotalArcLength);
        // Turns the XZ direction a quarter turn: travelling along +z gives +x, the right-hand side
        // in Unity's axes.
        Vector3 R = new Vector3(V2.z - V1.z, 0, V1.x - V2.x).normalized;
        return R;
    }

    //##################################################################################################################
    public Vector3 UpwardsNormal3D(float fArcLength)
    {
        Vector3 vPoint = CurvePoint(fArcLength);
        // Terrain normal from a downward ray of up to 1000 units on the Terrain layer; straight up
        // when nothing is hit.
        Ray downwards = new Ray(vPoint, -Vector3.up);
        RaycastHit hit = new RaycastHit();

        LayerMask layer = 1 << LayerMask.NameToLayer("Terrain");
        if (Physics.Raycast(downwards, out hit, 1000, layer))
        {
            return hit.normal;
        }
        else
        {
            return Vector3.up;
        }
    }

    //##################################################################################################################
    public Vector3 RightHandNormal3D(float fArcLength)
    {
        Vector3 vUpwards = UpwardsNormal3D(fArcLength);
        Vector3 vFront = CurveDirection3D(fArcLength);

        // In Unity's left-handed axes the cross of up with forward points right: (0,1,0) and
        // (0,0,1) give (1,0,0). The result is not normalized when the two are not perpendicular.
        return Vector3.Cross(vUpwards, vFront);
    }

    //##################################################################################################################
    public float ArcLengthCorrespondingToWaypoint(int iIndex)
    {
        // Waypoint i sits at raw parameter i / (mN - 1); the inverse table turns that into arc
        // length.
        return mRawParameterToArcLength.Evaluate((float)iIndex / (mN - 1));
    }

    //##################################################################################################################
    public float TotalArcLength { get { return mfTotalArcLength; } }

    //##################################################################################################################
    public float TrainSpeed(float fArcLength)
    {
        // Reads the reached-speed curve from the last BuildTrack, keyed by arc length.
        return mCurveArcLength_ActualSpeed.Evaluate(fArcLength);
    }

    //##################################################################################################################
    public float Elevation(float fArcLength)
    {
        // Height over terrain only, without the structure correction that TrackPoint adds.
        return mCurve01_TrackOverTerrain.Evaluate(fArcLength / mfTotalArcLength);
    }



    //##################################################################################################################
    public void OnDraggingStarted(Vector3 vClickedPoint, bool bVertically)
    {
        // Finds the grabbed position along the track and clears angle warnings. The bubble radius
        // is 1 with Shift held and 3 otherwise.
        float fDraggedPointArcLength = ArcLengthOfNearestPointTo(vClickedPoint);
        mlAngleWarningPoints = new List<Vector3>();

        float fBubbleRadius = BUBBLE_RADIUS;
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            mbShiftDrag = true;
            fBubbleRadius = SHIFT_BUBBLE_RADIUS;
        }
        else
        {
            mbShiftDrag = false;
        }

        if (bVertically)
        {
            // Compute bubble funcion for weighting elevations
            mCurve01_Weight = new AnimationCurve();
            // Vertical drags weight the elevation keys: a sample 1.5 from the grabbed point with
            // radius 3 gets BubbleFunction(0.5) = 0.5.
            for (float t = 0; t <= 1; t += 0.01f)
            {
                float fDistanceToDraggedPoint = Mathf.Abs(t * mfTotalArcLength - fDraggedPointArcLength);
                float fWeight = BubbleFunction(fDistanceToDraggedPoint / fBubbleRadius);

                // Control of piecewise start and end
                float fShortestDistanceToEndpoint = Mathf.Min(t * mfTotalArcLength, (1 - t) * mfTotalArcLength);
                // Within END_STIFFNESS of an end the weight is also capped at distance /
                // END_STIFFNESS, so a sample 0.5 from the start is capped at 0.5 and the end
                // itself at 0.
                if (fShortestDistanceToEndpoint <= END_STIFFNESS)
                {
                    fWeight = Mathf.Min(fWeight, fShortestDistanceToEndpoint / END_STIFFNESS);
                }

                mCurve01_Weight.AddKey(t, fWeight);
            }

            mvLastCursorPoint = vClickedPoint;
            mfLastY = vClickedPoint.y;

            Singleton<Architect>.Instance.OnVerticalDraggingStarted();
        }
        else
        {
            // When the track length is over its maximum length it is reverted to its original form, so we have to tell
            // the first time we drag
            if (mfTotalArcLength < MAX_TRACK_LENGTH)
            {
                // A snapshot is taken only while the track is within MAX_TRACK_LENGTH, so a revert
                // in OnDraggingFinished goes back to the last shape within the limit.
                MemorizeOldWaypoints();
            }

            // Compute bubble funcion for weighting waypoint positions
            UpdateWaypointsInfo();
            // Horizontal drags weight each waypoint by its stored arc location, with the same
            // bubble and end stiffening. OnDragging and SmoothCurve read these weights.
            for (int i = 0; i < maWaypoints.Length; i++)
            {
                Waypoint point = maWaypoints[i];
                float fDistanceToDraggedPoint = Mathf.Abs(point.mfArcLengthLocation - fDraggedPointArcLength);
                float fWeight = BubbleFunction(fDistanceToDraggedPoint / fBubbleRadius);

                // Control of piecewise start and end
                float fShortestDistanceToEndpoint = Mathf.Min(point.mfArcLengthLocation, mfTotalArcLength - point.mfArcLengthLocation);
                if (fShortestDistanceToEndpoint <= END_STIFFNESS)
                {
                    fWeight = Mathf.Min(fWeight, fShortestDistanceToEndpoint / END_STIFFNESS);
                }

                point.DEBUG_MESSAGE = "fDistance= Abs(" + point.mfArcLengthLocation + "-" + fDraggedPointArcLength + ") = " + fDistanceToDraggedPoint;

                point.mfCurrentDragWeight = fWeight;
            }
            mvLastCursorPoint = vClickedPoint;

            Singleton<Architect>.Instance.OnDraggingStarted();
        }

        // regardless of direction...
        Character.Unselect();
    }

    //##################################################################################################################
    public void OnDragging()
    {
        // Cursor on the terrain; the last good hit is reused when the ray misses.
        Vector3 vCursorPoint = PointUnderCursor();

        Vector3 vDelta = vCursorPoint - mvLastCursorPoint;
        // Only the horizontal part of the cursor motion moves waypoints.
        vDelta.y = 0;

        for (int i = 0; i < maWaypoints.Length; i++)
        {
            // Each waypoint moves by its weight times the motion, is glued to the ground and is
            // kept only if ConstrainPoint allows it.
            Vector3 vPosition = Gravity.GlueToGround(maWaypoints[i].transform.position + maWaypoints[i].mfCurrentDragWeight * vDelta);
            if (ConstrainPoint(maWaypoints[i].transform.position, vPosition))
            {
                maWaypoints[i].transform.position = vPosition;
            }
        }
        mvLastCursorPoint = vCursorPoint;

        // Smoothing grows with drag speed: a motion of 0.02 gives 20 * 0.02 = 0.4. Then elevation
        // near the cursor is lowered, the curve recomputed and a preview built.
        SmoothCurve(DRAG_SMOOTHING_FACTOR * vDelta.magnitude, true);
        AdjustElevation(vCursorPoint, vDelta.magnitude);
        ComputeCurve();

        if (OPTIMIZE_MESH_COMPUTATION)
        {
            BuildTrack(DO_RECOMPUTE_TRACK_INTERVALS | DO_ONLY_BUILD_PREVIEW);
        }
        else
        {
            BuildTrack(DO_RECOMPUTE_TRACK_INTERVALS);
        }


        Character.UpdatePopulationHappyness();
    }

    //##################################################################################################################
    public void OnDraggingVertically()
    {
        // Raises or lowers every elevation key by the change in cursor height times its weight; a
        // cursor rise of 0.1 lifts a key with weight 0.5 by 0.05. Each key is paired by index with
        // its terrain key for ConstrainElevation.
        Vector3 vCursorPoint = VerticalCursorPointOver(mvLastCursorPoint);
        float fActualElevation = vCursorPoint.y;
        float fDeltaElevation = fActualElevation - mfLastY;

        for (int i = 0; i < mCurve01_TrackOverTerrain.keys.Length; i++)
        {
            Keyframe key = mCurve01_TrackOverTerrain.keys[i];
            float fNewElevationOverTerrain = key.value + fDeltaElevation * mCurve01_Weight.Evaluate(key.time);
            if (ConstrainElevation(mCurve01_TerrainOverMSL[i].value, fNewElevationOverTerrain))
            {
                mCurve01_TrackOverTerrain.MoveKey(i, new Keyframe(key.time, fNewElevationOverTerrain));
            }
        }

        mfLastY = fActualElevation;
        mvLastCursorPoint = vCursorPoint;

        // Elevation is smoothed with the drag weights, then the curve is recomputed before the
        // preview build.
        SmoothElevation(VERTICAL_SMOOTHING_ITERATIONS, true);
        ComputeCurve();

        if (OPTIMIZE_MESH_COMPUTATION)
        {
            BuildTrack(DO_RECOMPUTE_TRACK_INTERVALS | DO_ONLY_BUILD_PREVIEW);
        }
        else
        {
            BuildTrack(DO_RECOMPUTE_TRACK_INTERVALS);
        }


        Character.UpdatePopulationHappyness();
    }

    //##################################################################################################################
    public void OnDraggingFinished(bool bVertically)
    {
        // Tutorial flags and counters record each finished drag by direction; Shift use is
        // recorded below.
        if (bVertically)
        {
            mbKnowsHowToMoveTrackVertically = true;
        }
        else
        {
            mbKnowsHowToMoveTrack = true;
        }


        if (bVertically)
        {
            miMovedTrackVertically++;
        }
        else
        {
            miMovedTrackHorizontally++;
        }


        // A drag that made the track too long is undone by restoring the snapshot taken when it
        // started.
        if (mfTotalArcLength > MAX_TRACK_LENGTH)
        {
            RestoreOldWaypoints();
            ComputeCurve();
        }

        if (mbShiftDrag)
        {
            if (bVertically)
            {
                mbKnowsHowToMoveTrackVerticallyWithShift = true;
            }
            else
            {
                mbKnowsHowToMoveTrackWithShift = true;
            }
        }

        // Waypoints are resampled evenly after every drag, which also recomputes the curve. Then
        // both elevation curves get linear tangents and a full build runs.
        RepositionWaypoints();


        MakeCurvePiecewiseLinear(ref mCurve01_TrackOverTerrain);
        MakeCurvePiecewiseLinear(ref mCurve01_TerrainOverMSL);

        BuildTrack(DO_RECOMPUTE_TRACK_INTERVALS);

        Character.UpdatePopulationHappyness();

        if (bVertically)
        {
            Singleton<Architect>.Instance.OnVerticalDraggingFinished();
            // Vertical drags only refresh obstacle heights and types; horizontal drags also move
            // the treasure.
            Singleton<Railroad>.Instance.UpdateObstacleSectionsAfterElevationChange();
        }
        else
        {
            BuryRandomTreasure();
            Singleton<Architect>.Instance.OnDraggingFinished();
        }
        ShowOrHideMeshesAccordingToMode();

        if (Singleton<Djinn>.Instance.meState == Djinn.DjinState.TutorialA3)
        {
            Singleton<Djinn>.Instance.meState = Djinn.DjinState.TutorialA4;
        }

        // Auto intersection test
        Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.SelfIntersection, CurveIsAutoIntersecting());
    }

    //##################################################################################################################
    private void AdjustElevation(Vector3 vCursorPoint, float fDragMagnitude)
    {
        // Scales each elevation key down by weight times drag distance: a key at 0.1 with weight 1
        // and a motion of 0.05 becomes 0.1 - 0.1 * 0.05 = 0.095. Keys beyond the bubble radius
        // have weight 0 and stay.
        float fDraggedPointArcLength = ArcLengthOfNearestPointTo(vCursorPoint);
        float fBubbleRadius = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) ? SHIFT_BUBBLE_RADIUS : BUBBLE_RADIUS;
        for (int i = 0; i < mCurve01_TrackOverTerrain.keys.Length; i++)
        {
            Keyframe key = mCurve01_TrackOverTerrain.keys[i];
            float fElevationOverTerrain = key.value;
            float fDistanceToDraggedPoint = Mathf.Abs(key.time * mfTotalArcLength - fDraggedPointArcLength);
            float fWeight = BubbleFunction(fDistanceToDraggedPoint / fBubbleRadius);
            mCurve01_TrackOverTerrain.MoveKey(i, new Keyframe(key.time, key.value - fElevationOverTerrain * fWeight * fDragMagnitude));
        }
    }
    //##################################################################################################################
    private Vector3 PointUnderCursor()
    {
        Ray cursorRay = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit = new RaycastHit();

        LayerMask layer = 1 << LayerMask.NameToLayer("Terrain");
        if (Physics.Raycast(cursorRay, out hit, 1000, layer))
        {
            mvLastPointUnderCursor = hit.point;
            return hit.point;
        }
        return mvLastPointUnderCursor;
    }
    //##################################################################################################################
    private Vector3 VerticalCursorPointOver(Vector3 vBasePoint)
    {
        // Intersects the cursor ray with a vertical plane through vBasePoint that faces the camera
        // horizontally, so moving the mouse up and down changes the hit height. Returns the zero
        // vector when the ray misses the plane.
        Ray cursorRay = Camera.main.ScreenPointToRay(Input.mousePosition);


        var vToCamera = new Vector3(Camera.main.transform.position.x - vBasePoint.x,
                                    0,
                                    Camera.main.transform.position.z - vBasePoint.z);
        Plane plane = new Plane(vToCamera.normalized, vBasePoint);

        float fDistance;
        if (plane.Raycast(cursorRay, out fDistance))
        {
            return cursorRay.GetPoint(fDistance);
        }

        return Vector3.zero;
    }

    //##################################################################################################################
    public bool KnowsHowToMoveTrack { set { mbKnowsHowToMoveTrack = value; } get { return mbKnowsHowToMoveTrack; } }

    //##################################################################################################################
    public bool KnowsHowToMoveTrackWithShift { set { mbKnowsHowToMoveTrackWithShift = value; } get { return mbKnowsHowToMoveTrackWithShift; } }

    //##################################################################################################################
    public bool KnowsHowToMoveTrackVertically { set { mbKnowsHowToMoveTrackVertically = value; } get { return mbKnowsHowToMoveTrackVertically; } }

    //##################################################################################################################
    public bool KnowsHowToMoveTrackVerticallyWithShift { set { mbKnowsHowToMoveTrackVerticallyWithShift = value; } get { return mbKnowsHowToMoveTrackVerticallyWithShift; } }

    //##################################################################################################################
    public int MovedTrackHorizontally { get { return miMovedTrackHorizontally; } }

    //##################################################################################################################
    public int MovedTrackVertically { get { return miMovedTrackVertically; } }


    //##################################################################################################################
    public float ArcLengthOfNearestPointTo(Vector3 vPosition)
    {
        // Estimates arc length by projecting the position onto the waypoint polyline near its
        // closest waypoint in XZ. Needs at least two waypoints.
        vPosition.y = 0;

        float fBestDistance = Mathf.Infinity;
        int iWaypointClosestIndex = -1;
        for (int i = 0; i < maWaypoints.Length; i++)
        {
            Vector3 vWaypointPosition = maWaypoints[i].transform.position;
            vWaypointPosition.y = 0;
            float fDistance = (vPosition - vWaypointPosition).magnitude;
            if (fBestDistance > fDistance)
            {
                fBestDistance = fDistance;
                iWaypointClosestIndex = i;
            }
        }

        Vector3 vClosestWaypointPosition = maWaypoints[iWaypointClosestIndex].transform.position;
        vClosestWaypointPosition.y = 0;

        bool bForwardDirection = false;
        Vector3 vDirection;
        // At the first waypoint, a position behind it (away from the second waypoint) maps to that
        // waypoint's own arc length.
        if (iWaypointClosestIndex == 0)
        {
            vDirection = maWaypoints[1].transform.position;
            vDirection.y = 0;
            if (Vector3.Dot(vPosition - vClosestWaypointPosition, vDirection - vClosestWaypointPosition) <= 0)
            {
                return ArcLengthCorrespondingToWaypoint(iWaypointClosestIndex);
            }
            else
            {
                bForwardDirection = true;
            }
        }
        else if (iWaypointClosestIndex == maWaypoints.Length - 1)
        {
            // At the last waypoint the projection is taken toward the previous waypoint, and a
            // position beyond the end maps to the end's arc length.
            vDirection = maWaypoints[maWaypoints.Length - 2].transform.position;
            vDirection.y = 0;
            if (Vector3.Dot(vPosition - vClosestWaypointPosition, vDirection - vClosestWaypointPosition) <= 0)
            {
                return ArcLengthCorrespondingToWaypoint(iWaypointClosestIndex);
            }
            else
            {
                bForwardDirection = false;
            }
        }
        else
        {
            Vector3 vWaypointBefore = maWaypoints[iWaypointClosestIndex - 1].transform.position;
            Vector3 vWaypointAfter = maWaypoints[iWaypointClosestIndex + 1].transform.position;
            vWaypointBefore.y = 0;
            vWaypointAfter.y = 0;

            // For inner waypoints, the sign along the line from the previous to the next waypoint
            // decides which neighbour to project toward.
            if (Vector3.Dot(vPosition - vClosestWaypointPosition, vWaypointAfter - vWaypointBefore) > 0)
            {
                bForwardDirection = true;
                vDirection = vWaypointAfter;
            }
            else
            {
                bForwardDirection = false;
                vDirection = vWaypointBefore;
            }
        }

        // Example: closest waypoint at arc length 1.5, position 0.2 toward the next waypoint gives
        // 1.7; 0.2 toward the previous one gives 1.3.
        float fAlongTrackDistance = Vector3.Dot(vPosition - vClosestWaypointPosition, (vDirection - vClosestWaypointPosition).normalized);

        float fDirectionFactor = bForwardDirection ? 1 : -1;
        float fArcLengthCorrespondingToWaypoint = ArcLengthCorrespondingToWaypoint(iWaypointClosestIndex);

        return fArcLengthCorrespondingToWaypoint + fDirectionFactor * fAlongTrackDistance;
    }

    //##################################################################################################################
    public float RailDistanceTo(Vector3 vPosition)
    {
        // Horizontal distance to the curve at the estimated arc length; heights are ignored.
        float fClosestPointArcLength = ArcLengthOfNearestPointTo(vPosition);
        Vector3 vClosestPoint = CurvePoint(fClosestPointArcLength);
        vClosestPoint.y = 0;
        vPosition.y = 0;
        return (vClosestPoint - vPosition).magnitude;
    }

    //##################################################################################################################
    public static void MakeCurvePiecewiseLinear(ref AnimationCurve curve)
    {
        // Sets each key's in and out tangents to the slopes of the neighbouring segments, so the
        // curve is a straight line between keys. Keys (0,0), (0.5,1) and (1,1) give the middle key
        // an in tangent of 2 and an out tangent of 0. The outer tangents of the end keys are 0.
        for (int i = 0; i < curve.keys.Length; i++)
        {
            Keyframe key = curve.keys[i];
            float fInTangent = 0;
            if (i > 0)
            {
                Keyframe keyPrev = curve.keys[i - 1];
                fInTangent = (key.value - keyPrev.value) / (key.time - keyPrev.time);
            }
            float fOutTangent = 0;
            if (i < curve.length - 1)
            {
                Keyframe keyNext = curve.keys[i + 1];
                fOutTangent = (keyNext.value - key.value) / (keyNext.time - key.time);
            }
            key.inTangent = fInTangent;
            key.outTangent = fOutTangent;
            curve.MoveKey(i, key);
        }
    }

    //##################################################################################################################
    public void ShowOrHideMeshesAccordingToMode()
    {
        // Move, Structures and HideAll show the whole landscape and hide the cut pieces, and
        // HideAll hides the track too. Dig shows the cut view: the western piece, the track strip
        // and the vertical cut, with the full landscape's renderer off but its collider on. Other
        // modes change nothing. The track objects must already exist from a full BuildTrack.
        switch (Singleton<IngameInterface>.Instance.InputMode)
        {
            case InputMode.Move:
                mTrack.renderer.enabled = true;
                mTrack.collider.enabled = true;
                mTrackMask.renderer.enabled = true;
                mTrackGhost.renderer.enabled = true;
                mTrackHideableSlope.renderer.enabled = true;
                // The cut landscape object is absent until the first cut has finished, hence the
                // null checks in each mode.
                if (mLandscape_West != null)
                {
                    mLandscape_West.renderer.enabled = false;
                    mLandscape_West.collider.enabled = false;
                }
                mLandscapeTrackStrip.renderer.enabled = false;
                mLandscapeVerticalCut.renderer.enabled = false;
                mLandscapeVerticalCut.collider.enabled = false;
                mLandscapeMesh.renderer.enabled = true;
                mLandscapeMesh.collider.enabled = true;
                mLandscapeFrame.renderer.enabled = true;

				foreach (GameObject xHideable in maHideThoseInCutView)
				{
					xHideable.SetActive(true);
				}

                break;
            case InputMode.Dig:
                mTrack.renderer.enabled = true;
                mTrack.collider.enabled = true;
                mTrackMask.renderer.enabled = false;
                mTrackGhost.renderer.enabled = false;
                mTrackHideableSlope.renderer.enabled = false;
                if (mLandscape_West != null)
                {
                    mLandscape_West.renderer.enabled = true;
                    mLandscape_West.collider.enabled = true;
                }
                mLandscapeTrackStrip.renderer.enabled = true;
                mLandscapeVerticalCut.renderer.enabled = true;
                mLandscapeVerticalCut.collider.enabled = true;
                mLandscapeMesh.renderer.enabled = false;
                mLandscapeMesh.collider.enabled = true;
                mLandscapeFrame.renderer.enabled = false;

				foreach (GameObject xHideable in maHideThoseInCutView)
				{
					xHideable.SetActive(false);
				}
                break;
            case InputMode.Structures:
                mTrack.renderer.enabled = true;
                mTrack.collider.enabled = true;
                mTrackMask.renderer.enabled = true;
                mTrackGhost.renderer.enabled = true;
                mTrackHideableSlope.renderer.enabled = true;
                if (mLandscape_West != null)
                {
                    mLandscape_West.renderer.enabled = false;
                    mLandscape_West.collider.enabled = false;
                }
                mLandscapeTrackStrip.renderer.enabled = false;
                mLandscapeVerticalCut.renderer.enabled = false;
                mLandscapeVerticalCut.collider.enabled = false;
                mLandscapeMesh.renderer.enabled = true;
                mLandscapeMesh.collider.enabled = true;
                mLandscapeFrame.renderer.enabled = true;

				foreach (GameObject xHideable in maHideThoseInCutView)
				{
					xHideable.SetActive(true);
				}
                break;
            case InputMode.HideAll:
                mTrack.renderer.enabled = false;
                mTrack.collider.enabled = false;
                mTrackMask.renderer.enabled = false;
                mTrackGhost.renderer.enabled = false;
                mTrackHideableSlope.renderer.enabled = false;
                if (mLandscape_West != null)
                {
                    mLandscape_West.renderer.enabled = false;
                    mLandscape_West.collider.enabled = false;
                }
                mLandscapeTrackStrip.renderer.enabled = false;
                mLandscapeVerticalCut.renderer.enabled = false;
                mLandscapeVerticalCut.collider.enabled = false;
                mLandscapeMesh.renderer.enabled = true;
                mLandscapeMesh.collider.enabled = true;
                mLandscapeFrame.renderer.enabled = true;

				foreach (GameObject xHideable in maHideThoseInCutView)
				{
					xHideable.SetActive(true);
				}
                break;
        }
    }

    //##################################################################################################################
    public void ResetMode(InputMode mode)
    {

        // Move resets everything: structures and digging first, each marked untouched, then the
        // memorized original waypoints come back and obstacles and track are rebuilt. Each nested
        // reset also runs its own build.
        switch (mode)
        {
            case InputMode.Move:
                ResetMode(InputMode.Structures);
                Singleton<IngameInterface>.Instance.MakeVirgin(InputMode.Structures);
                ResetMode(InputMode.Dig);
                Singleton<IngameInterface>.Instance.MakeVirgin(InputMode.Dig);
                RestoreOriginalWaypoints();
                ComputeCurve();
                CheckForObstacles();
                BuildTrack(DO_RECOMPUTE_TRACK_INTERVALS | DO_APPLY_STRUCTURES);
                Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.SelfIntersection, CurveIsAutoIntersecting());
                break;
            case InputMode.Dig:
                // Bring elevation down to relative zero
                for (int i = 0; i < mCurve01_TrackOverTerrain.keys.Length; i++)
                {
                    // The Dig reset puts the track flush on the terrain.
                    mCurve01_TrackOverTerrain.MoveKey(i, new Keyframe(mCurve01_TrackOverTerrain.keys[i].time, 0));
                }
                MakeCurvePiecewiseLinear(ref mCurve01_TrackOverTerrain);
                ComputeCurve();
                BuildTrack(DO_RECOMPUTE_TRACK_INTERVALS);
                break;
            case InputMode.Structures:
                // The Structures reset clears obstacle sections and elevation corrections, then
                // finds obstacles again before rebuilding.
                Singleton<Architect>.Instance.CleanUpObstacleSections();
                DeleteElevationCorrections();
                CheckForObstacles();
                BuildTrack(DO_RECOMPUTE_TRACK_INTERVALS);
                break;
        }
        Character.UpdatePopulationHappyness();
    }

    //##################################################################################################################
    public void OnPunchOutDone(GameObject landscape)
    {
        // Stores the cut landscape piece, ends the calculating state and refreshes visibility so
        // Dig mode can show the piece.
        mLandscape_West = landscape;

        Singleton<IngameInterface>.Instance.OnCalculatingFinished();

        ShowOrHideMeshesAccordingToMode();
    }

    //##################################################################################################################
    public void BuryRandomTreasure()
    {

        // Random.Range with ints excludes the upper bound, so exactly one index is chosen; that
        // projector is enabled and moved to a random point in the treasure box, and the rest are
        // disabled. With no projectors nothing happens.
        int iRandomTreasure = UnityEngine.Random.Range(0, maTreasureProjectors.Length);
        for (int i = 0; i < maTreasureProjectors.Length; i++)
        {
            if (i == iRandomTreasure)
            {
                maTreasureProjectors[i].enabled = true;
                maTreasureProjectors[i].transform.position = new Vector3(
                    TREASURE_X,
                    Mathf.Lerp(TREASURE_MIN_Y, TREASURE_MAX_Y, UnityEngine.Random.value),
                    Mathf.Lerp(TREASURE_MIN_Z, TREASURE_MAX_Z, UnityEngine.Random.value)
                );
            }
            else
            {
                maTreasureProjectors[i].enabled = false;
            }
        }
    }

    //##################################################################################################################
    private bool ConstrainPoint(Vector3 actualPoint, Vector3 newPoint)
    {
        // Rejects a move if a line cast along it, or a sphere cast of mfWaypointsRadius reaching
        // mfDistanceMargin from the current point in the move's direction, touches a collider
        // tagged Sea. Otherwise the move is allowed when the new point lies inside mBounds. The
        // sphere cast reaches the full margin even for small moves.
        LayerMask layer = 1 << LayerMask.NameToLayer("LandscapeColliders");
        Vector3 vDirection = newPoint - actualPoint;

        RaycastHit hit = new RaycastHit();
        if (Physics.Linecast(actualPoint, newPoint, out hit, layer))
        {
            if (hit.collider.tag == "Sea")
            {
                return false;
            }
        }

        if (Physics.SphereCast(actualPoint, mfWaypointsRadius, vDirection, out hit, mfDistanceMargin, layer))
        {
            if (hit.collider.tag == "Sea")
            {
                return false;
            }
        }

        return mBounds.Contains(newPoint);
    }

    //##################################################################################################################
    private bool ConstrainElevation(float fTerrainOverMSL, float newTrackOverTerrain)
    {
        // Rejects heights at or above mfMaxElevation over terrain, and absolute heights at or
        // below mfMinElevation over MSL; with a maximum of 1.0, a new value of 1.2 over terrain is
        // refused.
        if (newTrackOverTerrain >= mfMaxElevation)
        {
            Debug.Log("Elevation " + newTrackOverTerrain + " >= " + mfMaxElevation);
            return false;
        }

        if (newTrackOverTerrain + fTerrainOverMSL <= mfMinElevation)
        {
            Debug.Log("Elevation " + newTrackOverTerrain + "+" + fTerrainOverMSL + " < " + mfMinElevation);
            return false;
        }

        return true;
    }

    //##################################################################################################################
    public void OnGUI()
    {

        GUI.depth = Globals.GUI_DEPTH_LANDSCAPE_WARNINGS;

        // Signs appear only once at least one interface button is unlocked.
        if (Singleton<IngameInterface>.Instance.UnlockedButtons > 0)
        {

            // Curve warnings
            foreach (Vector3 vPoint in mlCurveWarningPoints)
            {
                DisplayWarningOver(vPoint, mWarningSignCurve, "#tooltip.curve");
            }

            // Slope warnings
            if ((Singleton<IngameInterface>.Instance.InputMode != InputMode.Dig)
                ||
                ((Singleton<IngameInterface>.Instance.InputMode == InputMode.Dig) && !Singleton<IngameInterface>.Instance.IsVirgin(InputMode.Dig)))
            {
                // Slope signs stay hidden in Dig mode until the player has dug.
                foreach (Vector3 vPoint in mlSlopeLeftWarningPoints)
                {
                    DisplayWarningOver(vPoint, mWarningSignSlopeLeft, "#tooltip.slope");
                }
                foreach (Vector3 vPoint in mlSlopeRightWarningPoints)
                {
                    DisplayWarningOver(vPoint, mWarningSignSlopeRight, "#tooltip.slope");
                }
            }

            // Angle warnings
            foreach (Vector3 vPoint in mlAngleWarningPoints)
            {
                DisplayWarningOver(vPoint, mWarningSignAngle, "#tooltip.angle");
            }

            // If any warning button is displayed...
            if (mstrTooltip != string.Empty)
            {
                // The tooltip captured in the previous Repaint is shown on this pass, so hovering
                // shows up one GUI pass later. Its text is a localization key.
                Singleton<IngameInterface>.Instance.DisplayTooltip(Localized.Text(mstrTooltip, "blue"));
            }

            // Button tooltips
            if (Event.current.type == EventType.Repaint)
            {
                mstrTooltip = GUI.tooltip;
            }
        }


    }

    //##################################################################################################################
    public void Update()
    {

        // Refreshes evaluator problems every frame by mode. Move never reports steep slopes, while
        // Dig and Structures report them when any slope sign exists. Undefined structures are
        // reported in Move and Dig only after structures mode has been touched.
        switch (Singleton<IngameInterface>.Instance.InputMode)
        {
            case InputMode.Move:
                Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.SteepSlope, false);
                Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.StructuresUndefined, !Singleton<IngameInterface>.Instance.IsVirgin(InputMode.Structures) && Singleton<Architect>.Instance.EmptyStructures > 0);
                Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.StructuresWrong, (Singleton<Architect>.Instance.BadStructures > 0));

                break;
            case InputMode.Dig:
                Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.SteepSlope, (mlSlopeLeftWarningPoints.Count + mlSlopeRightWarningPoints.Count > 0));
                Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.StructuresUndefined, !Singleton<IngameInterface>.Instance.IsVirgin(InputMode.Structures) && Singleton<Architect>.Instance.EmptyStructures > 0);
                Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.StructuresWrong, (Singleton<Architect>.Instance.BadStructures > 0));

                break;
            case InputMode.Structures:
                Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.SteepSlope, (mlSlopeLeftWarningPoints.Count + mlSlopeRightWarningPoints.Count > 0));
                Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.StructuresUndefined, (Singleton<Architect>.Instance.EmptyStructures > 0));
                Singleton<SimpleEvaluator>.Instance.SetProblem(SimpleEvaluator.ProblemType.StructuresWrong, (Singleton<Architect>.Instance.BadStructures > 0));
                break;
        }


    }

    //##################################################################################################################
    private void DisplayWarningOver(Vector3 vPoint, Texture2D warningSign, string strTooltipLocID)
    {
        // GUI y grows downward, so the screen y is flipped. The sign is centred horizontally and
        // drawn with its bottom 10 pixels above the point, and its tooltip string is the
        // localization key that OnGUI passes on.
        Vector3 vScreenSpacePoint = Camera.main.WorldToScreenPoint(vPoint);
        vScreenSpacePoint.y = Screen.height - vScreenSpacePoint.y - 10;
        Rect areaForWarningSignSlope = new Rect(vScreenSpacePoint.x - warningSign.width / 2, vScreenSpacePoint.y - warningSign.height, warningSign.width, warningSign.height);
        GUI.Label(areaForWarningSignSlope, new GUIContent(warningSign, strTooltipLocID));
    }

}
