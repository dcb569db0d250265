using UnityEngine;

// What the track crosses; the values 0..5 index the per-obstacle-type arrays.
public enum ObstacleType
{
    None = -1,
    OverRoad = 0,
    OverCity = 1,
    OverDeerPath = 2,
    OverWaterFlow = 3,
    OverRiver = 4,
    OverSea = 5
}

// A stretch of the track over an obstacle, and the structure chosen for it.
public class ObstacleSection
{
    public float mfArcLengthStart;
    public float mfArcLengthEnd;
    public ObstacleType mObstacleType = ObstacleType.None;
    public Vector3 mvObstacleNormal;
    public int miCenterSegmentIndex;
    public Vector3 mvCenter;
    public CrossSectionType mOriginalCrossSectionType = CrossSectionType.Invalid;
    public float mfElevationOverTerrain;
    public bool mbSmallAngleWarning;
    public int miDefaultStructureIndex;

    public int miPlanIndex = -1; // -1 while no structure is chosen
    public StructurePlan mPlan;
    public Adequacy mAdequacy = Adequacy.Undefined;
    public EngineeringStructure mStructureModel;

    public float ArcLengthCenter
    {
        get { return (mfArcLengthStart + mfArcLengthEnd) * 0.5f; }
    }

    // No structure chosen and the default one does the job: no need to bother the player with a bubble.
    public bool DefaultStructureIsPerfectDontDisplayBubble()
    {
        if (miPlanIndex != -1)
            return false;

        StructurePlan[] aPlans = Singleton<Architect>.Instance.maStructurePlans;
        return miDefaultStructureIndex >= 0 && miDefaultStructureIndex < aPlans.Length
            && aPlans[miDefaultStructureIndex].IsAdequateFor(this) == Adequacy.Fine;
    }
}
