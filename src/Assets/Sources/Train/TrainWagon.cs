/*
 * Flattens a wagon vertically while the railroad reports that wagons should squeeze at its track
 * position, and restores it afterwards. PositionOnTrack only switches between the four states,
 * while Update animates the vertical scale between 1 and SQUEEZE_FACTOR and moves on to Flat or
 * Normal when progress reaches 1.
 */
using UnityEngine;

public class TrainWagon : MonoBehaviour {
    /// <summary>
    /// Vertical scale at full squeeze, as a fraction of normal height.
    /// </summary>
    private float SQUEEZE_FACTOR = 0.2f;
    /// <summary>
    /// Progress gained per second, so a full squeeze or unsqueeze takes 1/4 s.
    /// </summary>
    private float SQUEEZE_SPEED = 4.0f;

    private enum SqueezeState {
        Normal,
        Squeezing,
        Flat,
        Unsqueezing
    }
    
    private float mfSqueezeProgress = 0.0f;
    
    private SqueezeState mSqueezeState = SqueezeState.Normal;
    
    public void PositionOnTrack(float fArcLength) {
        switch (mSqueezeState) {
        case SqueezeState.Normal:
            if (Singleton<Railroad>.Instance.WagonsShouldSqueeze(fArcLength)) {
                mSqueezeState = SqueezeState.Squeezing;
                mfSqueezeProgress = 0.0f;
            }
            break;
        case SqueezeState.Unsqueezing:
            if (Singleton<Railroad>.Instance.WagonsShouldSqueeze(fArcLength)) {
                mSqueezeState = SqueezeState.Squeezing;
                // Reversing mid-animation mirrors the progress so the scale carries on from where
                // it is; e.g. unsqueezing at 0.3 shows Lerp(0.2, 1, 0.3) = 0.44, and squeezing
                // from 0.7 shows Lerp(1, 0.2, 0.7) = 0.44.
                mfSqueezeProgress = 1.0f - mfSqueezeProgress;
            }
            break;
        case SqueezeState.Flat:
            if (! Singleton<Railroad>.Instance.WagonsShouldSqueeze(fArcLength)) {
                // From Flat the wagon is at full squeeze, so unsqueezing starts from progress 0.
                mSqueezeState = SqueezeState.Unsqueezing;
                mfSqueezeProgress = 0.0f;
            }
            break;
        case SqueezeState.Squeezing:
            if (! Singleton<Railroad>.Instance.WagonsShouldSqueeze(fArcLength)) {
                mSqueezeState = SqueezeState.Unsqueezing;
                mfSqueezeProgress = 1.0f - mfSqueezeProgress;
            }
            break;
        }
    }
    
    void Update() {
        switch (mSqueezeState) {
        case SqueezeState.Squeezing:
            // Clamp01 keeps progress at most 1, so the scale never passes SQUEEZE_FACTOR.
            mfSqueezeProgress = Mathf.Clamp01(mfSqueezeProgress + Time.deltaTime * SQUEEZE_SPEED);
            transform.localScale = new Vector3(1.0f, Mathf.Lerp(1.0f, SQUEEZE_FACTOR, mfSqueezeProgress), 1.0f);
            if (mfSqueezeProgress >= 1.0f) {
                mSqueezeState = SqueezeState.Flat;
            }
            break;
        case SqueezeState.Unsqueezing:
            mfSqueezeProgress = Mathf.Clamp01(mfSqueezeProgress + Time.deltaTime * SQUEEZE_SPEED);
            transform.localScale = new Vector3(1.0f, Mathf.Lerp(SQUEEZE_FACTOR, 1.0f, mfSqueezeProgress), 1.0f);
            if (mfSqueezeProgress >= 1.0f) {
                mSqueezeState = SqueezeState.Normal;
            }
            break;
        }
    }
    
}
