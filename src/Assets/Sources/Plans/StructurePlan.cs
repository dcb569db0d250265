using UnityEngine;

public class StructurePlan : MonoBehaviour {
    
    // Minimum elevation of a track spanning the obstacle (in meters). Use a negative value for "no minimum".
    public float mfMinElevation = -10000.0f;

    // Maximum elevation of a track spanning the obstacle (in meters). Use a higher value for "no maximum".
    public float mfMaxElevation = 10000.0f;

    public int miCost = 0;
    
    public bool mbVariableCost = false;

    public bool mbForceDefaultTrackCost = false;

    public bool mbSqueezeTrain = false;

    public string mlocRoot = "#machin";

    public Texture2D mImage;
    public Texture2D mThumbnail;
    public Texture2D mBigThumbnail;
    
    public CrossSectionType mOutputCrossSectionType = CrossSectionType.All;

    public Adequacy[] maAdequaciesForObstacleTypes = new Adequacy[6];

    public EngineeringStructure mStructurePrefab;
    
    public Adequacy IsAdequateFor(ObstacleSection obstacleSection) {
        switch (maAdequaciesForObstacleTypes[(int)obstacleSection.mObstacleType]) {
        case Adequacy.Fine:
        case Adequacy.Overkill:
        case Adequacy.WhereIsTheProblem:            
            if (obstacleSection.mfElevationOverTerrain < mfMinElevation) {
                return Adequacy.TrackTooLow;
            }
            if (obstacleSection.mfElevationOverTerrain > mfMaxElevation) {
                return Adequacy.TrackTooHigh;
            }
            break;
        }

        return maAdequaciesForObstacleTypes[(int)obstacleSection.mObstacleType];
    }
    
    private bool IsAllowed(CrossSectionType allowedType, ObstacleSection obstacleSection) {
        return allowedType == CrossSectionType.All || allowedType == obstacleSection.mOriginalCrossSectionType;
    }

}
