// Drives the game as the program does: the levels from example/'s builders, the player's input as its commands.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
    public static void StartMenu()
    {
        Host.Reset();
        Levels.Register();
        Host.LoadLevel(Levels.START_MENU);
        Host.Frame();
    }

    // From the program's start to Game04, the djinn's introduction showing its first text.
    public static void Game()
    {
        StartMenu();
        Do("click Jouer", "frames 60");
    }

    public static void Do(params string[] aCommands)
    {
        foreach (string strCommand in aCommands)
        {
            Program.Execute(strCommand);
        }
    }

    public static IEnumerable<DrawnControl> Find(string strText)
    {
        // Text matches when it contains the string, while image and style must be equal. So
        // Shows("Jouer") also matches longer texts that contain it.
        return Host.Screen.Where(c => (c.Text != null && c.Text.Contains(strText)) || c.Image == strText || c.Style == strText);
    }

    public static bool Shows(string strText)
    {
        return Find(strText).Any();
    }
}
