// The start menu, loading and leaving, the text table and the singletons, played through the program's own commands.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test begins with Play.StartMenu or Play.Game, and both call Host.Reset first. Host and the
/// singletons are static, so the assembly attribute in Play.cs runs the tests one after another.
/// </summary>
public class StartMenuTests
{
    static float FirstX(string strImage)
    {
        // First throws if no control has this text, image or style. Value throws if the control
        // was drawn without a rect.
        return Play.Find(strImage).First().Rect.Value.x;
    }

    // Runs the program's Main on the given input lines and returns what it printed.
    static string RunProgram(params string[] aLines)
    {
        // The console's reader and writer are restored in finally, so the runner and later tests
        // get them back even when Main throws.
        TextReader inOld = Console.In;
        TextWriter outOld = Console.Out;
        StringWriter output = new StringWriter();
        try
        {
            // The closing newline makes the last command a full line too. After it, the reader's
            // ReadLine yields null.
            Console.SetIn(new StringReader(string.Join("\n", aLines) + "\n"));
            Console.SetOut(output);
            Program.Main();
        }
        finally
        {
            Console.SetIn(inOld);
            Console.SetOut(outOld);
        }
        return output.ToString();
    }

    [Fact]
    public void StartScreenShowsLogosButtonsVersionAndScrollingLandscape()
    {
        Play.StartMenu();
        Assert.True(Play.Shows("mLogos"));
        Assert.Contains(Host.Screen, c => c.Kind == "Label" && c.Text == "v0.01.00");
        foreach (string strButton in new[] { "Quitter", "Jouer", "Mentions légales", "Crédits" })
        {
            Assert.Contains(Host.Screen, c => c.Kind == "Button" && c.Text == strButton);
        }
        // Each layer is read before and after one frame. Both backgrounds and the foreground must
        // move, while mTrain keeps its x.
        string[] aLayers = { "mBackground2", "mBackground1", "mTrain", "mForeground" };
        float[] aBefore = aLayers.Select(FirstX).ToArray();
        Play.Do("frames 1");
        Assert.NotEqual(aBefore[0], FirstX(aLayers[0]));
        Assert.NotEqual(aBefore[1], FirstX(aLayers[1]));
        Assert.Equal(aBefore[2], FirstX(aLayers[2]));
        Assert.NotEqual(aBefore[3], FirstX(aLayers[3]));
    }

    [Theory]
    [InlineData("Mentions légales", "MENTIONS LÉGALES")]
    [InlineData("Crédits", "CRÉDITS")]
    public void TextScreenShowsVersionAndBackReturns(string strButton, string strTitle)
    {
        Play.StartMenu();
        Play.Do("click " + strButton, "frames 1");
        // Single needs exactly one control holding the title. That text must carry the version and
        // no "#version" left in it.
        DrawnControl text = Play.Find(strTitle).Single();
        Assert.Contains("v0.01.00", text.Text);
        Assert.DoesNotContain("#version", text.Text);
        // Jouer gone shows that the menu's buttons are hidden behind the text screen.
        Assert.False(Play.Shows("Jouer"));
        Play.Do("click BackButton", "frames 1");
        Assert.True(Play.Shows("Jouer"));
        Assert.False(Play.Shows(strTitle));
    }

    [Fact]
    public void PlayShowsLoadingLoadsGame04AndKeepsTheSingletons()
    {
        Play.StartMenu();
        Localized localized = Localized.Instance;
        LoadingInterface loading = LoadingInterface.Instance;
        GameObject localizedCopy = null, loadingCopy = null;
        Host.RegisterLevel(Levels.GAME, () =>
        {
            // The kept objects renamed for the build, so that Find gets the level's own copies.
            localized.name = loading.name = "kept";
            Levels.BuildGame04();
            // With the kept objects renamed, Find can only return objects that this build made.
            // Both copies must exist for their later destruction to be checked.
            localizedCopy = GameObject.Find("Localized");
            loadingCopy = GameObject.Find("LoadingInterface");
            // The real names are given back before any frame runs, so later lookups by name reach
            // the kept objects.
            localized.name = "Localized";
            loading.name = "LoadingInterface";
        });

        Play.Do("click Jouer", "frames 1");
        // On the first frame after the click, a 1280 by 800 black image and the loading text show
        // while GAME is already the loaded level. The next frame shows the level instead.
        Assert.Contains(Host.Screen, c => c.Image == "mBlack" && c.Rect == new Rect(0, 0, 1280, 800));
        Assert.True(Play.Shows("Chargement..."));
        Assert.Equal(Levels.GAME, Host.LoadedLevelName);
        Play.Do("frames 1");
        Assert.False(Play.Shows("Chargement..."));
        Assert.True(Play.Shows("Menu principal"));
        Assert.NotNull(localizedCopy);
        Assert.NotNull(loadingCopy);
        Play.Do("frames 1");
        // A frame later the level's copies are destroyed, and Unity's overloaded == makes them
        // equal null. The kept objects still test true and are still the instances.
        Assert.True(localizedCopy == null && loadingCopy == null);
        Assert.True(localized && loading);
        Assert.Same(localized, Localized.Instance);
        Assert.Same(loading, LoadingInterface.Instance);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        Play.StartMenu();
        // Three commands go to Main: the click, five frames, and a screen listing. The output ends
        // with the quit line and lists no button.
        string strOutput = RunProgram("click Quitter", "frames 5", "screen");
        Assert.True(Host.QuitRequested);
        Assert.EndsWith("Application.Quit", strOutput.Trim());
        Assert.DoesNotContain("Button text=", strOutput);
    }

    [Theory]
    [InlineData("#menu.play", "blue", "Jouer", false)]
    [InlineData("#no.such.key", "blue", "<Entry not found: #no.such.key>", true)]
    [InlineData("no key [here]<n>next", "red", "no key <b><color=red>here</color></b>\nnext", false)]
    public void LocalizedText(string strKey, string strColor, string strExpected, bool bWarns)
    {
        Play.StartMenu();
        // StartsWith allows text after the expected part. For example, "no key [here]<n>next" in
        // red turns [here] into bold red and <n> into a newline.
        Assert.StartsWith(strExpected, Localized.Text(strKey, strColor));
        // The check runs for every case. A warning holding the bracketed key must appear for the
        // missing key and for no other case.
        Assert.Equal(bWarns, Host.Warnings.Any(w => w.Contains("[" + strKey.Trim() + "]")));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LeaveShowsLoadingBacksToStartMenuAndPlayWorksAgain(bool bSkipIntroduction)
    {
        Play.Game();
        if (bSkipIntroduction)
        {
            // When the introduction is skipped, "Déplacer" must show before leaving, so both the
            // introduction and the normal game are left.
            Play.Do("mouse 917 262", "down 0", "frames 1", "up 0", "frames 10");
            Assert.True(Play.Shows("Déplacer"));
        }
        Play.Do("click Menu principal", "frames 1");
        Assert.True(Play.Shows("Chargement..."));
        // Leaving mirrors entering: START_MENU is already loaded while the loading text shows, and
        // one frame later the menu is back.
        Assert.Equal(Levels.START_MENU, Host.LoadedLevelName);
        Play.Do("frames 1");
        Assert.False(Play.Shows("Chargement..."));
        Assert.True(Play.Shows("Jouer"));

        // A second entry into the game must set the camera singletons again. A drag between two
        // world points must bring up "Annuler le tracé", with no error logged on the whole path.
        Play.Do("click Jouer", "frames 60", "mouse 917 262", "down 0", "frames 1", "up 0", "frames 10");
        Assert.Equal(Levels.GAME, Host.LoadedLevelName);
        Assert.True(PivotCamera.ActiveCamera != null && Camera.main != null);
        Play.Do("mouseat 0 0.1 0", "down 0", "frames 1", "mouseat 0.6 0.1 0", "frames 2", "up 0", "frames 5");
        Assert.True(Play.Shows("Annuler le tracé"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void FirstInstanceStaysDuplicateObjectDestroyedInstanceFindsIt()
    {
        Play.StartMenu();
        // Three throwaway levels test Version's singleton rules: two objects in one level, one
        // object created and then read through Instance, and none at all.
        Version first = null, duplicate = null, created = null, found = null, missing = null;
        Host.RegisterLevel("Duplicates", () =>
        {
            first = new GameObject("First").AddComponent<Version>();
            duplicate = new GameObject("Duplicate").AddComponent<Version>();
        });
        // Before any Awake of the level, Instance finds the object; with none, it logs an error.
        Host.RegisterLevel("Lookup", () => { created = new GameObject("V").AddComponent<Version>(); found = Version.Instance; });
        Host.RegisterLevel("Empty", () => missing = Version.Instance);

        Host.LoadLevel("Duplicates");
        Play.Do("frames 1");
        // After one frame the second object and its GameObject equal null under Unity's ==, while
        // the first lives on as the Instance.
        Assert.True(first && duplicate == null && duplicate.gameObject == null);
        Assert.Same(first, Version.Instance);
        Host.LoadLevel("Lookup");
        Assert.Same(created, found);
        Host.LoadLevel("Empty");
        Assert.Null(missing);
        // With no Version in the level, Instance is null and the error names the type.
        Assert.Contains(Host.Errors, e => e.Contains("Can't find instance of Version."));
    }
}
