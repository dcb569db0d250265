/*
 * Drives a set of camera rigs in which a master camera renders by copying the pose of whichever
 * rig is active, while the other rigs supply poses and handle input. Setting the static
 * ActiveCamera turns off the previous rig's camera and scroll arrow. It then either enables the
 * new rig directly when there is no master, or hands it to the master. The master blends from its
 * current rig to the new one over TRANSITION_TIME seconds in LateUpdate, then follows that rig
 * each frame. In Update, the active landscape rig handles wheel zoom, a timed yaw blend started by
 * Yaw/YawTo and right-button drag scrolling over a named layer; the active cliff rig handles wheel
 * and drag panning.
 */
using UnityEngine;

/// <summary>
/// Every path here uses the camera property, so a Camera component must be present.
/// </summary>
[RequireComponent(typeof(Camera))]
public class PivotCamera : MonoBehaviour
{
    /// <summary>
    /// Left defines the rotation value's high end of the camera,
    /// Right defines the low end and Zero sets the camera to zero rotation
    /// </summary>
    public enum YawStatus
    {
        LEFT,
        RIGHT,
        ZERO
    };

    #region public members
    public PivotCameraType mType;
    public GameObject mCameraPivot; // to move and rotate the camera
    public GameObject mVerticalCameraPivot; // to rotate the camera vertically
    public GameObject mScrollArrow; // placeholder arrow for cameras that can scroll

    /// <summary>
    /// mfTransitionTime scales the yaw blends, while TRANSITION_TIME fixes how long the master
    /// takes to blend between rigs.
    /// </summary>
    public float mfTransitionTime = 1.0f;
    float TRANSITION_TIME = 0.3f;

    // YAW
    [Range(0, 360)]
    public float mfMaximumLeft = 90; // degrees
    [Range(-360, 0)]
    public float mfMaximumRight = -90; // degrees
    /// <summary>
    /// The last direction passed to Yaw; a ZERO request uses it to choose which limit the return is
    /// measured against.
    /// </summary>
    YawStatus meYaw = YawStatus.ZERO;

    /// <summary>
    /// Scrolling clamps the pivot's x and z (landscape) or z only (cliff) to plus or minus this
    /// value.
    /// </summary>
    public float mfScrollLimit = 5.0f;

    // ZOOM
    public float mfZoomValue = 0.5f;
    /// <summary>
    /// Landscape rigs use these as the camera's local z at zoom 0 (min) and zoom 1 (max); cliff
    /// rigs reuse them as the allowed x range of the pivot.
    /// </summary>
    public float mfMaxZoom = -5.0f;
    public float mfMinZoom = -7.0f;
    public float mfZoomSpeed = 4.0f;
    public float mfPinchZoomMultiplier = 5000.0f;

    // SLANTING
    public float mfAngleNear = 40.0f;
    /// <summary>
    /// Pitch of the vertical pivot in degrees: far at zoom 0, near at zoom 1.
    /// </summary>
    public float mfAngleFar = 70.0f;
    #endregion

    #region private members
    /// <summary>
    /// Set by YawTo to false for left/right blends and to true for returns; Yaw(ZERO) starts a
    /// return only while this is false, so repeated ZERO calls do nothing.
    /// </summary>
    private bool mbReset = true;

    private bool mbIsAuxiliary = false;

    /// <summary>
    /// Used only on the master: the rig being followed, and the rig being blended toward (null when
    /// no blend is running).
    /// </summary>
    private PivotCamera mCurrentAuxiliaryCamera = null;
    private PivotCamera mTargetAuxiliaryCamera = null;
    private float mfTransitionProgress = 0;

    /// <summary>
    /// Static, so there is one master and one active rig across all instances; a later
    /// MasterCamera's Awake replaces the earlier one.
    /// </summary>
    private static PivotCamera mMasterCamera = null;
    private static PivotCamera mActiveCamera = null;

    /// <summary>
    /// Their field of view is copied from this camera whenever the master follows or blends.
    /// </summary>
    public Camera[] maParallelCams;

    /// <summary>
    /// True from a right-button press that starts scrolling until that button is released.
    /// </summary>
    bool mbScrolling = false;
    public string mstrScrollLayer = "Terrain";
    Vector3 mvLastMousePosition;

    // Yawning
    float mfStartTime = 0.0f;
    float mfTime = 0.0f;
    float mfCurrent = 0.0f;
    float mfFrom = 0.0f;
    float mfTo = 0.0f;

    // for coaching mark handling
    public bool mbKnowsHowToScroll = false;
    public bool mbKnowsHowToZoom = false;
    #endregion

    /// <summary>
    /// Awake registers the master before any Start runs, so ActiveCamera can route changes to it;
    /// landscape rigs also apply their initial zoom pose here.
    /// </summary>
    private void Awake()
    {
        switch (mType)
        {
            case PivotCameraType.MasterCamera:
                mMasterCamera = this;
                break;
            case PivotCameraType.Landscape:
                AdjustLandscapeCam();
                break;
        }

        if (mScrollArrow != null)
            mScrollArrow.SetActive(false);
    }

    private void Start()
    {
        // FollowCurrentCam reads mCurrentAuxiliaryCamera, so the master needs ActiveCamera to have
        // been set by the time its Start runs.
        if (mType == PivotCameraType.MasterCamera)
        {
            camera.enabled = true;
            FollowCurrentCam();
        }
        else        
        {
            // A non-master rig starts enabled only if it is already the active camera.
            camera.enabled = !mbIsAuxiliary && (mActiveCamera == this);
        }
    }

    public static PivotCamera ActiveCamera
    {
        get { return mActiveCamera; }
        set
        {
            // Assigning the same rig again returns early, so no blend restarts.
            if (mActiveCamera == value)
                return;

            if (mActiveCamera != null)
            {
                mActiveCamera.camera.enabled = false;
                if (mActiveCamera.mScrollArrow != null)
                {
                    mActiveCamera.mScrollArrow.SetActive(false);
                    mActiveCamera.mbScrolling = false;
                }
            }

            mActiveCamera = value;

            if (mActiveCamera != null)
            {
                // With no master, the new rig renders itself; with one, the rig stays disabled and
                // the master takes its pose.
                if (mMasterCamera == null)
                    mActiveCamera.camera.enabled = true;
                else
                    mMasterCamera.OnActiveCameraChanged(mActiveCamera);
            }
        }
    }

    private void OnActiveCameraChanged(PivotCamera newCurrentCam)
    {
        // The first rig becomes current at once; each later one starts a fresh blend from the
        // current rig, with progress reset to 0.
        if (mCurrentAuxiliaryCamera == null)
            mCurrentAuxiliaryCamera = newCurrentCam;
        else
        {
            mfTransitionProgress = 0;
            mTargetAuxiliaryCamera = newCurrentCam;
        }
    }

    private void Update()
    {
        // While the tutorial-introduction flag is set, no zoom, yaw or scroll input is processed.
        if (Singleton<Djinn>.Instance.IsInTutorialIntroduction)
            return;

        switch (mType)
        {
            case PivotCameraType.Landscape:
                if (mActiveCamera == this)
                {
                    ManageLandscapeCam();
                }

                break;

            case PivotCameraType.Cliff:
                if (mActiveCamera == this)
                {
                    ManageCliffCam();
                }

                break;

            case PivotCameraType.MasterCamera:
                break;
        }
    }

    private void LateUpdate()
    {
        // Running in LateUpdate lets the master copy rig poses after every rig's Update has moved
        // them this frame.
        if (mType == PivotCameraType.MasterCamera)
        {
            if (mTargetAuxiliaryCamera != null)
            {
                TransitionCurrentCamToTargetCam();
            }
            else
            {
                FollowCurrentCam();
            }
        }
    }

    public bool KnowsHowToScroll
    {
        get { return mbKnowsHowToScroll; }
        set { mbKnowsHowToScroll = value; }
    }
    public bool KnowsHowToZoom
    {
        get { return mbKnowsHowToZoom; }
        set { mbKnowsHowToZoom = value; }
    }

    private void TransitionCurrentCamToTargetCam()
    {
        // Progress grows by deltaTime/TRANSITION_TIME, so with 0.3 s at 60 fps it rises about
        // 0.056 per frame and reaches 1 after 18 frames.
        mfTransitionProgress = Mathf.Clamp01(mfTransitionProgress + Time.deltaTime / TRANSITION_TIME);
        if (mfTransitionProgress < 1)
        {
            mCameraPivot.transform.position = Vector3.Lerp(mCurrentAuxiliaryCamera.mCameraPivot.transform.position,
                                                           mTargetAuxiliaryCamera.mCameraPivot.transform.position, 
                                                           mfTransitionProgress);
            mCameraPivot.transform.localRotation = Quaternion.Lerp(mCurrentAuxiliaryCamera.mCameraPivot.transform.localRotation,
                                                                   mTargetAuxiliaryCamera.mCameraPivot.transform.localRotation, 
                                                                   mfTransitionProgress);
            mVerticalCameraPivot.transform.localRotation = Quaternion.Lerp(mCurrentAuxiliaryCamera.mVerticalCameraPivot.transform.localRotation,
                                                                           mTargetAuxiliaryCamera.mVerticalCameraPivot.transform.localRotation, 
                                                                           mfTransitionProgress);
            transform.localPosition = Vector3.Lerp(mCurrentAuxiliaryCamera.transform.localPosition,
                                                   mTargetAuxiliaryCamera.transform.localPosition, 
                                                   mfTransitionProgress);
            camera.fieldOfView = Mathf.Lerp(mCurrentAuxiliaryCamera.camera.fieldOfView,
                                            mTargetAuxiliaryCamera.camera.fieldOfView, 
                                            mfTransitionProgress);

            foreach (Camera parallelCam in maParallelCams)
                parallelCam.fieldOfView = camera.fieldOfView;
        }
        else
        {
            // When the blend completes, the target becomes current and the master snaps exactly to
            // its pose.
            mCurrentAuxiliaryCamera = mTargetAuxiliaryCamera;
            mTargetAuxiliaryCamera = null;
            FollowCurrentCam();
        }
    }

    /// <summary>
    /// Copies pivot position, both rotations, local position and field of view, so the master
    /// matches the rig exactly.
    /// </summary>
    private void FollowCurrentCam()
    {
        mCameraPivot.transform.position = mCurrentAuxiliaryCamera.mCameraPivot.transform.position;
        mCameraPivot.transform.localRotation = mCurrentAuxiliaryCamera.mCameraPivot.transform.localRotation;
        mVerticalCameraPivot.transform.localRotation = mCurrentAuxiliaryCamera.mVerticalCameraPivot.transform.localRotation;
        transform.localPosition = mCurrentAuxiliaryCamera.transform.localPosition;
        camera.fieldOfView = mCurrentAuxiliaryCamera.camera.fieldOfView;

        foreach (Camera parallelCam in maParallelCams)
            parallelCam.fieldOfView = camera.fieldOfView;
    }

    /// <summary>
    /// LEFT and RIGHT blend toward their limit with reset false. ZERO blends back from the last
    /// recorded side only when no return has run yet. In every case, meYaw takes the new request.
    /// </summary>
    public void Yaw(YawStatus yaw)
    {
        switch (yaw)
        {
            case YawStatus.LEFT:
                YawTo(mfMaximumLeft, mfMaximumRight, false, 1.0f);
                break;
            case YawStatus.RIGHT:
                YawTo(mfMaximumRight, mfMaximumLeft, false, 1.0f);
                break;
            case YawStatus.ZERO:
                if (mbReset == false)
                {
                    switch (meYaw)
                    {
                        case YawStatus.LEFT:
                            YawTo(0, mfMaximumLeft, true, 0.0f);
                            break;
                        case YawStatus.RIGHT:
                            YawTo(0, mfMaximumRight, true, 0.0f);
                            break;
                        default:
                            break;
                    }
                }
                break;
            default:
                break;
        }
        meYaw = yaw;
    }

    /// <summary>
    /// The duration scales with the share of the swing still left. With a limit of 90, a transition
    /// time of 1 and a current angle of 45, YawTo(90, -90, false, 1) gives 1 - 45/90 = 0.5 s. A
    /// return YawTo(0, 90, true, 0) takes the else branch and also gives 45/90 + 0 = 0.5 s.
    /// </summary>
    public void YawTo(float to, float other, bool reset, float value)
    {
        mbReset = reset;
        mfTo = to;
        // Starting from the current angle lets a new blend pick up wherever an interrupted one
        // stopped.
        mfFrom = mfCurrent;

        if (mfCurrent <= mfTo && mfCurrent >= 0)
        {
            float time = value - (mfCurrent / mfTo);
            mfTime = time * mfTransitionTime;
        }
        else
        {
            float time = ((mfCurrent / other) + value);
            mfTime = time * mfTransitionTime;
        }
        mfStartTime = Time.time;
    }

    private void ManageLandscapeCam()
    {
        float scrollWheelDistance = Input.GetAxis("Mouse ScrollWheel");
        if (scrollWheelDistance != 0)
        {
            // Zoom is kept in the 0..1 range: 0.5 with a wheel delta of 0.1 and speed 4 gives 0.9,
            // and values past 1 clamp to 1.
            mfZoomValue = Mathf.Clamp01(mfZoomValue + scrollWheelDistance * mfZoomSpeed);
            AdjustLandscapeCam();

            mbKnowsHowToZoom = true;
        }

        // Mathf.Lerp clamps its fraction, so once elapsed time exceeds mfTime the angle lands on
        // mfTo and the blend stops; only the y angle changes, keeping the pitch.
        if (mfTo != mfCurrent)
        {
            float elapsedTime = Time.time - mfStartTime;
            float scale = elapsedTime / mfTime;
            mfCurrent = Mathf.Lerp(mfFrom, mfTo, scale);
            mVerticalCameraPivot.transform.localEulerAngles =
                new Vector3(mVerticalCameraPivot.transform.localEulerAngles.x, mfCurrent, 0);
        }

        if (mbScrolling == false)
        {
            if (Input.GetMouseButtonDown(1))
            {
                // enter scroll mode
                Ray ray = camera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit = new RaycastHit();

                // Shifting 1 by the layer index builds a mask that matches only the named layer.
                int scrollLayerMask = 1 << LayerMask.NameToLayer(mstrScrollLayer);

                // Scrolling begins only if the cursor ray hits that layer within 1000 units, and
                // the arrow marks the grabbed point.
                if (Physics.Raycast(ray, out hit, 1000, scrollLayerMask))
                {
                    mbScrolling = true;
                    mScrollArrow.SetActive(true);
                    mScrollArrow.transform.position = hit.point;
                }
            }
        }
        else
        {
            if (Input.GetMouseButtonUp(1))
            {
                // leave scroll mode
                mbScrolling = false;
                mScrollArrow.SetActive(false);
            }
            else
            {
                // scroll mode realized as a horizontal plane
                Plane horizPlane = new Plane(Vector3.up, mScrollArrow.transform.position);

                Ray ray = camera.ScreenPointToRay(Input.mousePosition);
                float rayDist;
                if (horizPlane.Raycast(ray, out rayDist))
                {
                    Vector3 deltaDisplacement = mScrollArrow.transform.position - ray.GetPoint(rayDist);
                    deltaDisplacement.y = 0.0f;
                    Vector3 newPivotPos = mCameraPivot.transform.position + deltaDisplacement;
                    newPivotPos.x = Mathf.Clamp(newPivotPos.x, -mfScrollLimit, mfScrollLimit);
                    newPivotPos.z = Mathf.Clamp(newPivotPos.z, -mfScrollLimit, mfScrollLimit);
                    mCameraPivot.transform.position = newPivotPos;

                    if (deltaDisplacement != Vector3.zero)
                    {
                        mbKnowsHowToScroll = true;
                    }
                }
            }
        }
    }

    private void AdjustLandscapeCam()
    {
        // With the defaults and zoom 0.5, local z is Lerp(-7, -5, 0.5) = -6 and pitch is Lerp(70,
        // 40, 0.5) = 55 degrees.
        transform.localPosition = new Vector3(0, 0, Mathf.Lerp(mfMinZoom, mfMaxZoom, mfZoomValue));
        mVerticalCameraPivot.transform.localEulerAngles = new Vector3(Mathf.Lerp(mfAngleFar, mfAngleNear, mfZoomValue), 0, 0);
    }

    private void ManageCliffCam()
    {
        float scrollWheelDistance = Input.GetAxis("Mouse ScrollWheel");
        if (scrollWheelDistance != 0)
        {
            // Cliff rigs turn the wheel into a pan along world x, clamped to the min/max zoom
            // range.
            Vector3 deltaDisplacement = Vector3.right * scrollWheelDistance * mfZoomSpeed;
            Vector3 newPivotPos = mCameraPivot.transform.position + deltaDisplacement;
            newPivotPos.x = Mathf.Clamp(newPivotPos.x, mfMinZoom, mfMaxZoom);
            mCameraPivot.transform.position = newPivotPos;
        }

        if (mbScrolling == false)
        {
            if (Input.GetMouseButtonDown(1))
            {
                // enter scroll mode
                Ray ray = camera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit = new RaycastHit();

                int scrollLayerMask = 1 << LayerMask.NameToLayer(mstrScrollLayer);

                Vector3 scrollPosition;
                // Unlike the landscape rig, scrolling starts even on a miss, with the arrow placed
                // 10 units along the ray.
                if (Physics.Raycast(ray, out hit, 1000, scrollLayerMask))
                {
                    scrollPosition = hit.point;
                }
                else
                {
                    scrollPosition = ray.GetPoint(10);
                }

                mbScrolling = true;
                mScrollArrow.SetActive(true);
                mScrollArrow.transform.position = scrollPosition;

                // The pan below works from screen-space mouse deltas, so it needs the previous
                // position, which is updated every frame.
                mvLastMousePosition = Input.mousePosition;
            }
        }
        else
        {
            if (Input.GetMouseButtonUp(1))
            {
                // leave scroll mode
                mbScrolling = false;
                mScrollArrow.SetActive(false);
            }
            else
            {
                Vector3 deltaMouse = (Input.mousePosition - mvLastMousePosition);
                // Each pixel moves the pivot 0.01 units: horizontal motion maps to world z and
                // vertical to negative world x, so moving 100 px right adds 1 to z.
                Vector3 deltaDisplacement = Vector3.forward * deltaMouse.x * 0.01f - Vector3.right * deltaMouse.y * 0.01f;
                Vector3 newPivotPos = mCameraPivot.transform.position + deltaDisplacement;
                newPivotPos.x = Mathf.Clamp(newPivotPos.x, mfMinZoom, mfMaxZoom);
                newPivotPos.z = Mathf.Clamp(newPivotPos.z, -mfScrollLimit, mfScrollLimit);
                mCameraPivot.transform.position = newPivotPos;

                mvLastMousePosition = Input.mousePosition;

                if (deltaDisplacement != Vector3.zero)
                {
                    mbKnowsHowToScroll = true;
                }
            }
        }
    }
}
