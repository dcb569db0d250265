/*
 * Moves the test train back and forth along the railroad while the interface is in testing mode,
 * and hides it otherwise. Update reads the railroad's speed at the current arc-length position to
 * advance mfPosition. It bounces between two limits kept MIN_END_DISTANCE from the track ends and
 * passes the clamped position to every wheel. OnGUI draws the current speed above the tooltip
 * point.
 */
using UnityEngine;

public class Train : Singleton<Train> {
    private const float MIN_END_DISTANCE = 0.5f;
    private const float SPEED_FACTOR = 0.00003f;
    private const float SPEED_DISPLAY_FACTOR = 1.0f;

    public TrainWheel[] maWheels;
    
    public GameObject mTooltipPoint;
    
    private float mfPosition;
    
    public bool mbHidden = false;
    
    private bool mbFinishedTestRun = false;
    
    private bool mbGoingForward = true;
    
    // Distance-temporal function: The railroad is traveled at distance-dependent speed.
    
    void Start() {
        foreach (TrainWheel trainWheel in maWheels) {
            // Records each wheel's starting z distance from the train into the wheel's mfOffset,
            // before anything has moved.
            trainWheel.mfOffset = trainWheel.transform.position.z - transform.position.z;
        }
        
        Hide();
        
        // Starts at MIN_END_DISTANCE, the near bounce limit.
        mfPosition = 0.5f;
    }
    
    void Update() {
        // Entering testing mode shows the wheels and restarts at the near end; leaving it hides
        // them. While hidden, nothing moves.
        if (mbHidden) {
            if (Singleton<IngameInterface>.Instance.IsTesting) {
                Show();
            } else {
                return;
            }
        } else if (! Singleton<IngameInterface>.Instance.IsTesting) {
            Hide();
            return;
        }
            
        // Calculate the position along the track
        if (mbGoingForward) {
            // One step per frame: a local speed of 100 moves the train 0.003 along the track each
            // frame.
            mfPosition += SPEED_FACTOR * Singleton<Railroad>.Instance.TrainSpeed(mfPosition);
            if (mfPosition >= Singleton<Railroad>.Instance.TotalArcLength - MIN_END_DISTANCE) {
                mfPosition = Singleton<Railroad>.Instance.TotalArcLength - MIN_END_DISTANCE;
                mbGoingForward = false;
                // The first arrival at the far end marks the test run finished; Hide and Show do
                // not clear this flag.
                mbFinishedTestRun = true;
            }
        } else {
            mfPosition -= SPEED_FACTOR * Singleton<Railroad>.Instance.TrainSpeed(mfPosition);
            if (mfPosition <= MIN_END_DISTANCE) {
                mfPosition = MIN_END_DISTANCE;
                mbGoingForward = true;
            }
        }

        // Clamps to the same limits, so the position handed to the wheels stays within the bounce
        // range.
        PositionOnTrack(Mathf.Clamp(mfPosition, MIN_END_DISTANCE, Singleton<Railroad>.Instance.TotalArcLength - MIN_END_DISTANCE));
    }
    
    void PositionOnTrack(float fArcLength) {
        // All wheels with no wagon go first
        foreach (TrainWheel trainWheel in maWheels) {
            // Wheels without a wagon are placed before those carrying one; keep this two-pass
            // order when changing how wheels are positioned.
            if (trainWheel.mWagon == null) {
                trainWheel.PositionOnTrack(fArcLength);
            }
        }
        
        // Then all wheels with a wagon
        foreach (TrainWheel trainWheel in maWheels) {
            if (trainWheel.mWagon != null) {
                trainWheel.PositionOnTrack(fArcLength);
            }
        }
        
    }
    
    public bool HasFinishedTestRun {
        get { return mbFinishedTestRun; }
    }
    
    public void Hide() {
        foreach (TrainWheel trainWheel in maWheels) {
            trainWheel.gameObject.SetActive(false);
        }
        mbHidden = true;
    }

    public void Show() {
        foreach (TrainWheel trainWheel in maWheels) {
            trainWheel.gameObject.SetActive(true);
        }
        // Restarts at the near end but keeps the current direction of travel.
        mfPosition = 0.5f;
        mbHidden = false;
    }

    public void OnGUI() {
        if (mbHidden) {
            return;
        }

        Vector3 pos = Camera.main.WorldToScreenPoint(mTooltipPoint.transform.position);
        // WorldToScreenPoint counts y from the bottom of the screen, while GUI coordinates count
        // from the top.
        pos.y = Screen.height - pos.y;
        int iSpeed = Mathf.RoundToInt(SPEED_DISPLAY_FACTOR * Singleton<Railroad>.Instance.TrainSpeed(mfPosition));
        // A 100 by 100 area centred horizontally on the tooltip point and ending at it; the
        // flexible spaces push the label to its bottom centre.
        GUILayout.BeginArea(new Rect(pos.x - 50, pos.y - 100, 100, 100));
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.Label(iSpeed + " km/h", Singleton<IngameInterface>.Instance.mSkin.FindStyle("SpeedLabel"));
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.EndArea();
    }
}
