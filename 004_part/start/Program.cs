// The game's start: what Unity itself does for the game and no more. It sets the project's settings, builds each
// scene the game's code loads (Scenes.cs), runs the engine stand-in's frame loop and feeds the controller from
// text commands, one a line, read from a file named on the command line or from standard input:
//   press <action> | hold <action> | release <action> | axis <action> <value> | wait <frames> | screen | quit
// press/hold/release/axis take effect on the next frame; wait runs frames; screen prints the active UI texts.
// The game's log goes to standard output.
using System;
using System.IO;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameStart
{
    public static void Main(string[] args)
    {
        Engine.Log = Console.Out;
        Begin();
        using (TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In)
        {
            Run(input, Console.Out);
        }
    }

    // The project's settings, then the title screen (built at the start of the next frame). The build order is the
    // one the game's code implies: the end credits load index 1, the title; the language screen, first on a first
    // launch, is loaded from the title by name, and its classes are not here.
    public static void Begin()
    {
        Physics.gravity = Vector3.zero; // the planets pull the robot themselves
        SceneManager.scenesInBuild = new[] { "LanguageSelectScreen", "TitleScreen", "MainGameScene" };
        SceneManager.sceneLoader = Scenes.Build;
        SceneManager.LoadScene("TitleScreen");
    }

    public static void Run(TextReader commands, TextWriter output)
    {
        Player player = ReInput.players.GetPlayer(0);
        string line;
        while (!Engine.QuitRequested && (line = commands.ReadLine()) != null)
        {
            string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0 || w[0].StartsWith("#"))
            {
                continue;
            }
            switch (w[0] + (w.Length > 1 ? "" : "."))
            {
                case "press": player.PressButton(w[1]); break;
                case "hold": player.HoldButton(w[1]); break;
                case "release": player.ReleaseButton(w[1]); break;
                case "axis": player.SetAxis(w[1], w.Length > 2 ? float.Parse(w[2], System.Globalization.CultureInfo.InvariantCulture) : 0f); break;
                case "wait": for (int i = int.Parse(w[1]); i > 0 && !Engine.QuitRequested; i--) Engine.Frame(); break;
                case "screen.": PrintScreen(output); break;
                case "quit.": return;
                default: output.WriteLine("? " + line.Trim()); break;
            }
        }
    }

    // The UI texts that are on screen: active, not empty, not under a faded-out canvas group or a panel animated out.
    public static void PrintScreen(TextWriter output)
    {
        output.WriteLine("== screen, frame " + Time.frameCount + ", " + SceneManager.GetActiveScene().name);
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            bool shown = text.isActiveAndEnabled && text.text.Trim() != "";
            foreach (CanvasGroup group in text.GetComponentsInParent<CanvasGroup>())
            {
                shown &= group.alpha > 0f;
            }
            foreach (UIAnimator panel in text.GetComponentsInParent<UIAnimator>())
            {
                shown &= panel.isEnabled;
            }
            if (shown)
            {
                output.WriteLine("  " + text.name + ": " + text.text.Replace("\n", " / "));
            }
        }
    }
}
