/// <summary>
/// The three roles a PivotCamera is given when Levels builds the Game04 camera rigs.
/// </summary>
public enum PivotCameraType
{
    MasterCamera,
    Landscape,
    Cliff
}
