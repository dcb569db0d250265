/*
 * Describes one stretch of track between start and end indices and arc lengths, linked to its
 * neighbors. Its zone number selects the cross-section type, and it can create and destroy a
 * slider object placed at its end arc length.
 */
using UnityEngine;
using System;

[Serializable]
public class TrackInterval
{
    public int miStartIndex;
    public float mfStartArcLength;
    public int miEndIndex;
    public float mfEndArcLength;
    public int miZone;

    public CurveSlider mSliderAtEnd;

    public TrackInterval mPredecessor;
    public TrackInterval mSuccessor;

    public CrossSectionType GetCrossSectionType()
    {
        // Zones -2 and -1 map to trench, 0 and 1 to dam, 2 and 3 to viaduct; -4, -3 and any other
        // value, such as 5, map to tunnel.
        switch (miZone)
        {
            case -2:
            case -1:
                return CrossSectionType.Trench;
            case 0:
            case 1:
                return CrossSectionType.Dam;
            case 2:
            case 3:
                return CrossSectionType.Viaduct;

            case -4:
            case -3:
            default:
                return CrossSectionType.Tunnel;
        }
    }

    public CurveSlider CreateSlider(CurveSlider sliderPrefab, float fOffset = 0)
    {   
        // Makes a copy of the prefab, parents it under the Railroad singleton's transform and
        // places it at the end arc length plus the offset.
        mSliderAtEnd = (MonoBehaviour.Instantiate(sliderPrefab.gameObject) as GameObject).GetComponent<CurveSlider>();
        mSliderAtEnd.transform.parent = Singleton<Railroad>.Instance.transform;
        mSliderAtEnd.Place(mfEndArcLength, this, fOffset);
        
        return mSliderAtEnd;
    }

    public void DestroySlider()
    {
        // Does nothing when no slider has been created.
        if (mSliderAtEnd != null)
            GameObject.Destroy(mSliderAtEnd.gameObject);
    }
}
