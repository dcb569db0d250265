// How well a structure plan fits an obstacle section (Undefined: no structure chosen yet).
public enum Adequacy
{
    Undefined,
    Impossible,
    Wrong,
    Fine,
    Overkill,
    WhereIsTheProblem,
    TrackTooLow,
    TrackTooHigh
}
