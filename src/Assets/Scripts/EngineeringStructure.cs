/*
 * Places a structure at an arc length along the Railroad curve and orients it by the chosen
 * method. Initialize reads position and frame vectors from the Railroad singleton and flattens the
 * given normal into a horizontal direction. Fix and Shear face the rail normal, Turn faces that
 * direction, and Shear then slides both child parts sideways toward it.
 */
using UnityEngine;

public class EngineeringStructure : MonoBehaviour
{
	public enum OrientationMethod
	{
		Fix,
		Turn,
		Shear
	}
	
	const float MAX_SHEAR_VALUE = 1.5f;
	
	public OrientationMethod mOrientationMethod;
	public GameObject mShearPartLeft;
	public GameObject mShearPartRight;	
	float mfArcLength;


	
	public void Initialize(float fArcLength, Vector3 vNormal)
	{
		Vector3 vPosition = Singleton<Railroad>.Instance.CurvePoint(fArcLength);
		Vector3 vRail = Singleton<Railroad>.Instance.RightHandNormal(fArcLength);
		Vector3 vTangent = Singleton<Railroad>.Instance.CurveDirection3D(fArcLength).normalized;
		Vector3 vUp = Singleton<Railroad>.Instance.UpwardsNormal3D(fArcLength).normalized;
		// Removes the tangent part of up, so up stands across the track; the result is not
		// renormalized.
		vUp = vUp - vTangent * Vector3.Dot(vTangent, vUp);
		
		// Turns the normal a quarter turn about y, e.g. (1,0,0) becomes (0,0,-1); a vertical or
		// zero normal falls back below.
		Vector3 vNormal2D = new Vector3(vNormal.z, 0f, -vNormal.x);
		if (vNormal2D == Vector3.zero)
		{
			vNormal2D = Singleton<Railroad>.Instance.RightHandNormal3D(fArcLength);
		}
		vNormal2D = vNormal2D - vUp * Vector3.Dot(vNormal2D, vUp);

		transform.position = vPosition;
		switch (mOrientationMethod)
		{
		case OrientationMethod.Fix:
			transform.LookAt(vPosition + vRail, vUp);
			break;
		case OrientationMethod.Turn:
			transform.LookAt(vPosition + vNormal2D, vUp);
			break;
		case OrientationMethod.Shear:		
			transform.LookAt(vPosition + vRail, vUp);
			ShearToDirection(mShearPartLeft, vNormal2D);
			ShearToDirection(mShearPartRight, vNormal2D);			
			break;
		}
		Debug.DrawLine(vPosition, vPosition + vUp, Color.red, 1000f);
	}
	
	void ShearToDirection(GameObject subObject, Vector3 vDirection)
	{
		Vector3 vNewLocalPosition = subObject.transform.localPosition;
		float left = Vector3.Dot(subObject.transform.right , vDirection);
		float forward = Vector3.Dot(subObject.transform.forward , vDirection);
		// Offset x is z times the side-to-forward ratio, clamped to ±1.5, e.g. z=2 with ratio 3
		// gives x=3.
		if (forward != 0f)
			vNewLocalPosition.x = vNewLocalPosition.z * Mathf.Clamp(left / forward, -MAX_SHEAR_VALUE, MAX_SHEAR_VALUE);
		else
			vNewLocalPosition.x = 0f;

		subObject.transform.localPosition = vNewLocalPosition ;
	}
}
