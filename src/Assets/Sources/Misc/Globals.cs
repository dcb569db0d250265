// Values shared by the whole game.
public static class Globals
{
    // GUI depths: as in Unity, the lower the depth, the more in front.
    public const int GUI_DEPTH_LOADING = -100;
    public const int GUI_DEPTH_POPUP = -40;
    public const int GUI_DEPTH_DJINN = -30;
    public const int GUI_DEPTH_INGAME_GUI = -20;
    public const int GUI_DEPTH_EVALUATOR = -10;
    public const int GUI_DEPTH_LANDSCAPE_BUBBLES = 0;
    public const int GUI_DEPTH_LANDSCAPE_WARNINGS = 10;

    public const int GUI_DEPTH_MENU_INTERFACE = 0;
    public const int GUI_DEPTH_SCROLLING_LANDSCAPE = 10;
}
