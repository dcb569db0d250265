/*
 * Places a draggable marker at the boundary between two consecutive track intervals and lets the
 * mouse slide that boundary along the track. Place stores the boundary arc length and the interval
 * pair, then positions the marker. Each frame, Update starts a drag when a click hits this
 * marker's collider. While dragging, it turns mouse movement into a new arc length, writes it into
 * both intervals and rebuilds the track.
 */
using UnityEngine;

public class CurveSlider : MonoBehaviour 
{
	float mfArcLength;
	int miIndex;
	TrackInterval mIntervalBefore, mIntervalAfter;
	
	Vector3 mvDraggingStartPosition;
	float mfDraggingStartArclength;
	float mfOffset;
	
	/// <summary>
	/// Shared by every slider: null means no drag is active, so one click claims the drag for a
	/// single instance until the mouse is released.
	/// </summary>
	static CurveSlider mDraggedSlider = null;
	
	/// <summary>
	/// Called when a new curve was built.
	/// </summary>
	/// <param name='fArcLength'>
	/// Arc length.
	/// </param>
	/// <param name='intervalBefore'>
	/// First interval describing the curve.
	/// </param>
	/// <param name='fOffset'>
	/// Offset added to the arc length when placing the slider.
	/// </param>
	public void Place(float fArcLength, TrackInterval intervalBefore, float fOffset)
	{
		mfArcLength = fArcLength;
		mIntervalBefore = intervalBefore;
		mIntervalAfter = intervalBefore.mSuccessor;
		mfOffset = fOffset;	
		Reposition();
	}
	/// <summary>
	/// Reposition this instance in world space.
	/// </summary>
	void Reposition()
	{
		if (mIntervalBefore.miZone > 0)
		{
			transform.position = Singleton<Railroad>.Instance.CurvePoint(mfArcLength + mfOffset);
		}
		else
		{
			transform.position = Singleton<Railroad>.Instance.TrackPoint(mfArcLength + mfOffset);
		}
		
		// Orientation samples the normal at the arc length without the offset, so it may come from
		// a different point than the position.
		transform.LookAt(transform.position + Singleton<Railroad>.Instance.RightHandNormal(mfArcLength));

	}
	// Update is called once per frame
	public void Update () 
	{
		if (mDraggedSlider == null)
		{
			// Can I be dragged ?
			if (Input.GetMouseButtonDown(0))
			{
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit; 
				if (collider.Raycast(ray, out hit, float.PositiveInfinity))
				{
					mDraggedSlider = this;
					mvDraggingStartPosition = transform.position;
					// The drag starts from the before-interval's end, which drag updates keep
					// equal to mfArcLength.
					mfDraggingStartArclength = mIntervalBefore.mfEndArcLength;
					Singleton<IngameInterface>.Instance.CurrentInputStatus = IngameInterface.InputStatus.DraggingSlider;
				}
			}
		}
		else if (mDraggedSlider == this)
		{
			if (Input.GetMouseButtonUp(0))
			{
				mDraggedSlider = null;
				Singleton<IngameInterface>.Instance.CurrentInputStatus = IngameInterface.InputStatus.Default; 

				Singleton<Railroad>.Instance.BuildTrack(0);
			}
			else
			{
				Plane dragPlane = 
					new Plane(Camera.main.transform.forward, mvDraggingStartPosition);
				Ray mouseRay =
					Camera.main.ScreenPointToRay(Input.mousePosition);
				
				float fRayDistance;
				if (dragPlane.Raycast(mouseRay, 
				                      out fRayDistance))
				{
					Vector3 vMouseIntersection = 
						mouseRay.GetPoint(fRayDistance);
					
					Debug.DrawLine(mvDraggingStartPosition, vMouseIntersection, Color.cyan, 1.0f);
					
					// Signed distance along the camera's right axis, so moving the mouse 2 units
					// right adds 2 to the arc length.
					float fDifference = Vector3.Dot(Camera.main.transform.right,
					                                (vMouseIntersection - mvDraggingStartPosition) );
					
					mfArcLength = mfDraggingStartArclength + fDifference;
					
					// The 0.001 margins keep both intervals at nonzero length: if before starts at
					// 10 and after ends at 20, the range is 10.001 to 19.999.
					mfArcLength = Mathf.Clamp(mfArcLength, 
					                          mIntervalBefore.mfStartArcLength + 0.001f,
					                          mIntervalAfter.mfEndArcLength - 0.001f);
					
					Reposition();
					// Both intervals share this boundary, so these two writes must stay paired.
					mIntervalBefore.mfEndArcLength = mfArcLength;
					mIntervalAfter.mfStartArcLength = mfArcLength;
					Singleton<Railroad>.Instance.BuildTrack(0);
				}
				
			}
		}
	}
}
