// Does Unity's part for the game: registers and builds the two levels, loads "StartMenu", runs the frames and
// takes the player's input as commands on standard input, one a line (see README.md).
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        // Subscribed before any load, so the start menu's loading is reported too.
        Host.LevelLoaded += strLevel => Console.WriteLine("level loaded: " + strLevel);
        Levels.Register();
        Host.LoadLevel(Levels.START_MENU);
        // One frame runs before any input is read.
        Host.Frame();

        string strLine;
        // The loop ends on a quit request, end of input or a line reading "quit"; the quit request
        // is checked before each read, so it takes effect only between commands.
        while (!Host.QuitRequested && (strLine = Console.ReadLine()) != null && strLine.Trim() != "quit")
        {
            try
            {
                Execute(strLine.Trim());
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                // A bad number, missing argument or unknown key name is echoed back and the loop
                // goes on; other exceptions are not caught here.
                Console.WriteLine("? " + strLine + " (" + e.Message + ")");
            }
        }
        if (Host.QuitRequested)
        {
            Console.WriteLine("Application.Quit");
        }
    }

    static float F(string s)
    {
        // Invariant culture, so "0.5" parses with a dot whatever the system locale.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    public static void Execute(string strCommand)
    {
        // At most two parts, the command word and the rest; a first word starting with "#" makes
        // the line a comment.
        string[] aWords = strCommand.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (aWords.Length == 0 || aWords[0].StartsWith("#"))
        {
            return;
        }
        string strArgument = aWords.Length > 1 ? aWords[1] : string.Empty;
        // "mouseat 1 0 2" gives {"1", "0", "2"}; a missing argument throws
        // IndexOutOfRangeException, caught in Main.
        string[] aArguments = strArgument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        switch (aWords[0])
        {
            case "frames":
                // A missing count parses "" and throws FormatException.
                Host.Frames(int.Parse(strArgument));
                break;
            case "screen":
                foreach (DrawnControl control in Host.Screen)
                {
                    Console.WriteLine(control);
                }
                Console.WriteLine("cursor: " + (Host.CursorName ?? "default"));
                break;
            case "click":
                if (!Host.Click(strArgument))
                {
                    Console.WriteLine("no control \"" + strArgument + "\" on screen");
                }
                break;
            case "mouse":
                Host.SetMousePosition(new Vector3(F(aArguments[0]), F(aArguments[1]), 0));
                break;
            case "mouseat":
                // Projects a world point through Camera.main, in Game04 the camera tagged
                // MainCamera.
                Vector3 vScreen = Camera.main.WorldToScreenPoint(new Vector3(F(aArguments[0]), F(aArguments[1]), F(aArguments[2])));
                Host.SetMousePosition(new Vector3(vScreen.x, vScreen.y, 0));
                break;
            case "down":
            case "up":
                Host.MouseButton(int.Parse(strArgument), aWords[0] == "down");
                break;
            case "keydown":
            case "keyup":
                // Enum.Parse here is case-sensitive, so the name must match a KeyCode member
                // exactly, e.g. "LeftShift"; an unknown name throws ArgumentException.
                Host.Key((KeyCode)Enum.Parse(typeof(KeyCode), strArgument), aWords[0] == "keydown");
                break;
            case "wheel":
                Host.Wheel(F(strArgument));
                break;
            default:
                Console.WriteLine("? " + strCommand);
                break;
        }
    }
}
