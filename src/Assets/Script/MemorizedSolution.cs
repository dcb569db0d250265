// A structure chosen for an obstacle, remembered by the Architect while the track is dragged.
public class MemorizedSolution
{
    public int miPlanIndex;
    public float mfArcLengthCenter;

    public MemorizedSolution(int iPlanIndex, float fArcLengthCenter)
    {
        miPlanIndex = iPlanIndex;
        mfArcLengthCenter = fArcLengthCenter;
    }
}
