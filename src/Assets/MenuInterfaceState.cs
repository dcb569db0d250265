/// <summary>
/// The screens the menu interface can be in, one per value.
/// </summary>
public enum MenuInterfaceState
{
    StartScreen,
    Legal,
    Credits,
    ScreenNotYetImplemented
}
