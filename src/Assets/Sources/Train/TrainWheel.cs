/*
 * Places a wheel at its offset along the railroad track. If the wheel owns a wagon, it also turns
 * the wagon toward the other wheel and passes the wagon a point slightly further along for its
 * squeeze check.
 */
using UnityEngine;

public class TrainWheel : MonoBehaviour {
    public float mfOffset;
    
    public TrainWagon mWagon;
    
    public GameObject mOtherWheel;
    
    public float mfWagonCenterOffset = 0.1f;
    
    public void PositionOnTrack(float fArcLength) {
        transform.position = Singleton<Railroad>.Instance.TrackPoint(fArcLength + mfOffset);

        if (mWagon != null) {
            mWagon.transform.LookAt(mOtherWheel.transform.position);
                
            mWagon.PositionOnTrack(fArcLength + mfOffset + mfWagonCenterOffset);
        }

    }
}
