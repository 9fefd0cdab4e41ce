using System;
using System.IO;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// What every test of the game does around the game's start: a fresh engine and save folder, and controller commands
// run through GameStart as the start reads them ("; " between commands).
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Engine.Reset();
        // Each test gets its own folder, so no test reads another's save.
        Engine.DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
        // These statics outlive Engine.Reset.
        WalkControl.player = null;
        // Put records the robot's shape again at its first call in each test.
        shape = null;
        // Set as at a fresh launch; the game clears it after its first load.
        SystemManager.quickLoad = true; // a fresh launch: the game clears it after its first load
        SystemManager.isInit = true; // as at launch: left cleared by an earlier game, the title makes its stars slower
    }

    public virtual void Dispose()
    {
        Engine.Reset();
        if (Directory.Exists(Engine.DataPath))
        {
            Directory.Delete(Engine.DataPath, true);
        }
    }

    // Returns what the commands printed (the `screen` command's texts)
    protected static string Run(string commands)
    {
        StringWriter output = new StringWriter();
        // Only "; " splits commands; a bare ";" stays inside one command.
        GameStart.Run(new StringReader(commands.Replace("; ", "\n")), output);
        return output.ToString();
    }

    // A tag's text as a note shows it and the `screen` command prints it
    protected static string Shown(string tag)
    {
        return System.Text.RegularExpressions.Regex.Unescape(Localization.GetString(tag)).Replace("\n", " / ");
    }

    // Runs the command (a frame by default) until it is done
    protected static void Until(Func<bool> done, int frames, string each = "wait 1")
    {
        // This stops as soon as done holds. The check after the loop fails the test if the frames
        // ran out first.
        for (int i = 0; i < frames && !done(); i++)
        {
            Run(each);
        }
        Assert.True(done());
    }

    // The title screen with this save in the platform's save folder, its wait screen faded out, then Cross into the
    // main game scene
    protected static void FromTitle(params string[] save)
    {
        // The save is written before GameStart.Begin reads it.
        Directory.CreateDirectory(Engine.DataPath);
        File.WriteAllLines(Path.Combine(Engine.DataPath, "SaveData.txt"), save);
        GameStart.Begin();
        Run("wait 1");
        TitleScreen title = UnityEngine.Object.FindObjectOfType<TitleScreen>();
        Until(() => title.waitScreen.alpha == 0f, 1000);
        Run("wait 1; press Cross; wait 200");
        Assert.Equal("MainGameScene", SceneManager.GetActiveScene().name);
    }

    static Vector3[] shape;
    static Vector3 shapeUp;

    // Moves the robot, upright to `up`, with its hips at the point and at rest: the parts at their places around the
    // hips as they stood at the first call
    protected static void Put(Vector3 at, Vector3 up)
    {
        Rigidbody[] parts = WalkControl.Instance.GetComponentsInChildren<Rigidbody>();
        Vector3 hips = WalkControl.Instance.hips.transform.position;
        if (shape == null)
        {
            shape = parts.Select(rb => rb.position - hips).ToArray();
            shapeUp = -WalkControl.Instance.gravDir;
        }
        // Turns the recorded shape from its own up to the new up.
        Quaternion q = Quaternion.FromToRotation(shapeUp, up);
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].transform.position = at + q * shape[i];
            // Zeroing every part's velocity leaves the robot at rest.
            parts[i].velocity = Vector3.zero;
        }
    }

    // The stick held toward the point for the frames, as the player steers by the screen: a step goes the stick's way
    // about the way to the camera
    protected static void Steer(Vector3 target, int frames)
    {
        WalkControl robot = WalkControl.Instance;
        Vector3 g = robot.gravDir, toCamera = SteadyCam.Instance.transform.position - robot.feetCenter, toTarget = target - robot.feetCenter;
        // Both directions are flattened onto the ground plane, across gravity.
        toCamera -= Vector3.Dot(toCamera, g) * g;
        toTarget -= Vector3.Dot(toTarget, g) * g;
        // The angle is signed around gravity. At 0 the stick points down (x 0, y -1), toward the
        // camera; at 90° it gives x 1, y 0.
        float angle = Vector3.Angle(toCamera, toTarget) * Mathf.Deg2Rad * Mathf.Sign(Vector3.Dot(Vector3.Cross(toCamera, toTarget), g));
        Player pad = ReInput.players.GetPlayer(0);
        pad.SetAxis("xaxis", Mathf.Sin(angle));
        pad.SetAxis("yaxis", -Mathf.Cos(angle));
        Engine.Run(frames);
        // The stick is released so later frames are not steered.
        pad.SetAxis("xaxis", 0f);
        pad.SetAxis("yaxis", 0f);
    }

    // Flown down to the planet over the point `up` of its centre, as the stick would steer it: put outside the
    // atmosphere, then inside it, where it lands
    protected static void FlyDownTo(PlanetoidSetup planet, Vector3 up)
    {
        // Heights are in planet scale: 2 is outside the atmosphere and 0.7 inside it. Each height
        // gets one frame.
        foreach (float height in new[] { 2f, 0.7f })
        {
            Put(planet.transform.position + up * planet.transform.localScale.x * height, up);
            Engine.Frame();
        }
    }
}
