using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The tutorial and notes, the scan, photo mode, lasting progress and the music, run from the start
[Collection("Game")]
public class StoryTests : GameTest
{
    // The title screen, then Cross into the main game scene with this save, until the game is ready to play
    static void StartGame(params string[] save)
    {
        FromTitle(save);
        // a new game's story intro waits for Cross
        Until(() => StartGameManager.Instance.introScreen.alpha == 1f || !SystemManager.isInit, 1500);
        // Only a new game is still initialising here.
        if (SystemManager.isInit)
        {
            Run("wait 30; press Cross");
        }
        Until(() => !SystemManager.isInit && WalkControl.Instance.readyToWalk, 1500);
        Talk(); // the robot's thoughts on waking
        Put(WalkControl.Instance.hips.transform.position, -WalkControl.Instance.gravDir);
    }

    // the robot's word bubbles, each waiting for Cross
    static void Talk()
    {
        for (int i = 0; i < 20 && RobotThoughts.waitForDialog; i++)
        {
            Run("wait 30; press Cross; wait 1");
        }
        Assert.False(RobotThoughts.waitForDialog);
    }

    // the tutorial note on screen shows this tag's text
    static void Note(string tag, int frames = 400)
    {
        UIAnimator popup = NotificationUIManager.Instance.notificationPopup;
        // The tag's text is matched from its second character on; by default within 400 frames.
        Until(() => popup.isEnabled && popup.GetComponentInChildren<Text>().text.EndsWith(Localization.GetString(tag).Substring(1)), frames);
    }

    static void Launch()
    {
        // 200 frames of R2 take the robot off the ground.
        Run("axis R2 1; wait 200; axis R2 0; wait 5");
        Assert.Null(WalkControl.Instance.landedPlanet);
    }

    // the robot, upright and at rest, carried to this point over the first planet's centre
    static void MoveRobot(Vector3 over)
    {
        // The offset is taken from the planet's centre, and its direction becomes up.
        Put(SystemManager.Instance.initPlanet.transform.position + over, over.normalized);
    }

    [Fact]
    public void TutorialStepsAdvanceOnTheirInputsAndAFullStopNoteFreezesTheGame()
    {
        // Connected by the test so it can be lost below.
        Rewired.Joystick pad = Rewired.ReInput.ConnectJoystick("Pad");
        StartGame("uiScale:100");
        Assert.False(NotificationUIManager.Instance.tutorialCompleted);
        Note("tut_walk", 600);
        Run("press Menu; wait 1");
        // Menu does nothing before the tutorial is done.
        Assert.False(CinemaCamera.cinemaMode); // no photo mode before the tutorial is done

        // the pad lost: a full-stop note holds the game (the walk step gets no time) until Cross
        Rewired.ReInput.DisconnectJoystick(pad);
        Assert.True(NotificationUIManager.fullscreenNotificationActive);
        // The stick is held for 150 frames while the game is frozen.
        Assert.Contains("FullscreenText: " + Shown("note_controller"), Run("axis yaxis 1; wait 150; screen"));
        Assert.Equal(0f, Time.timeScale);
        // One frame on, the walk note still shows: the frozen game gave the walk step no time.
        Note("tut_walk", 1);
        Run("press Cross; wait 1");
        Assert.False(NotificationUIManager.fullscreenNotificationActive);
        Assert.DoesNotContain("FullscreenText", Run("screen"));
        Assert.Equal(1f, Time.timeScale);

        Run("wait 60");
        Assert.True(NotificationUIManager.Instance.notificationPopup.isEnabled);
        // The stick from before is still held; 130 frames of walking finish the step.
        Run("wait 70; axis yaxis 0");
        Note("tut_explore");
        Run("axis yaxis -1; wait 130; axis yaxis 0");
        Note("tut_turn");
        Run("axis waxis 1; wait 65; axis waxis 0");
        Note("tut_zoom_in");
        Run("hold L1; wait 60; release L1");
        // L1 alone does not move past the zoom-in step.
        Note("tut_zoom_in", 1);
        Run("hold R1; wait 35; release R1");
        Note("tut_zoom_out");
        Run("hold L1; wait 35; release L1");
        Note("tut_collect_fuel");
        Run("wait 2");
        FuelCell[] cells = SystemManager.Instance.initPlanet.GetComponentsInChildren<FuelCell>();
        Assert.Equal(3, cells.Length);
        // Not enough fuel until a cell is collected.
        Assert.False(ResourceManager.Instance.SufficientFuel(false));
        cells[0].transform.position = WalkControl.Instance.head.transform.position;
        Note("tut_launch");
        Talk(); // enough fuel, it says
        Launch();
        Note("tut_space");
        Run("press L3");
        Note("tut_look");
        Run("axis zaxis 1; wait 65; axis zaxis 0");
        Note("tut_scan");
        Run("press R3");
        Note("tut_fly");
        Run("axis R2 1; wait 95; axis R2 0");
        Note("tut_land");
        // Reaching the wormhole completes the last step.
        MoveRobot(UnityEngine.Object.FindObjectOfType<Wormhole>().transform.position - SystemManager.Instance.initPlanet.transform.position);
        Until(() => NotificationUIManager.Instance.tutorialCompleted, 200);
        Assert.True(SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.TutorialComplete));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ScanTurnsTheCameraToTheWormholeAndATrailFliesThere()
    {
        StartGame("ReturnGame:1", "TutorialComplete:1", "uiScale:100");
        Launch();
        Transform wormhole = UnityEngine.Object.FindObjectOfType<Wormhole>().transform;
        Transform cam = Camera.main.transform;
        Run("press R3; wait 2");
        Assert.True(WorldSpaceUIManager.scanActive);
        WaypointTrail trail = UnityEngine.Object.FindObjectOfType<WaypointTrail>();
        Assert.Same(wormhole, trail.target);

        // boost held: the robot flies the way the camera turns, into the wormhole, to a new system where the scan
        // points at the nearest planet not yet visited
        Run("axis R2 1");
        // The trail is gone within 150 frames once its target is reached.
        Until(() => trail == null, 150); // reached, well before its 5 s run out
        Until(() => Vector3.Angle(cam.forward, wormhole.position - cam.position) < 1f, 100);
        Until(() => SystemManager.isWarping, 1500);
        Run("axis R2 0");
        Until(() => !SystemManager.isWarping, 2000);
        Vector3 from = SteadyCam.Instance.transform.position;
        // The nearest unvisited planet, measured from the camera.
        Transform nearest = UnityEngine.Object.FindObjectsOfType<PlanetoidSetup>().Where(p => !p.visited)
            .OrderBy(p => Vector3.Distance(p.transform.position, from)).First().transform;
        Run("press R3; wait 2");
        Assert.Same(nearest, UnityEngine.Object.FindObjectOfType<WaypointTrail>().target);
        Until(() => Vector3.Angle(cam.forward, nearest.position - cam.position) < 2f, 200);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PhotoModeFreesTheCameraWithZoomDollyAndFiltersAndCircleLeaves()
    {
        StartGame("ReturnGame:1", "TutorialComplete:1", "uiScale:100");
        Camera cam = Camera.main;
        CinemaCamera cinema = cam.GetComponent<CinemaCamera>();
        Run("press Menu; wait 1");
        Assert.True(CinemaCamera.cinemaMode);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(SteadyCam.Instance.enabled);
        Assert.Contains("FilterDisplay: " + Localization.GetString("filter_none"), Run("wait 15; screen"));

        // the stick moves the free camera sideways, R1 dollies it forward, the pad's Up zooms in
        Vector3 at = cam.transform.position;
        Run("axis xaxis 1; wait 30; axis xaxis 0; wait 1");
        // 30 frames of stick move the camera about 5 units sideways.
        Assert.InRange(Vector3.Dot(cam.transform.position - at, cam.transform.right), 4.5f, 5.5f);
        at = cam.transform.position;
        Run("hold R1; wait 60; release R1; wait 1");
        Assert.InRange(Vector3.Dot(cam.transform.position - at, cam.transform.forward), 1f, 6f);
        Run("hold Up; wait 60; release Up");
        // Up narrows the field of view from 60 to between 40 and 50.
        Assert.InRange(cam.fieldOfView, 40f, 50f);
        Run("press Right; wait 1");
        Assert.Equal(1, cinema.currentFilterIndex);
        Assert.Same(cinema.filters[1].shader, cinema.filter.shader);
        Assert.Contains("FilterDisplay: " + Localization.GetString("filter_sketch"), Run("screen"));

        // Circle: back to the game's camera, its time, field of view and first filter
        Run("press Circle; wait 1");
        Assert.False(CinemaCamera.cinemaMode);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(SteadyCam.Instance.enabled);
        Assert.Same(cinema.filters[0].shader, cinema.filter.shader);
        Assert.DoesNotContain("FilterDisplay", Run("wait 60; screen"));
        // Leaving photo mode puts the field of view back to about 60.
        Assert.InRange(cam.fieldOfView, 59f, 60f);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ProgressIsSavedOnDiskAndInTheSteamCloudAndReadBackAtTheNextStart()
    {
        string file = Path.Combine(Engine.DataPath, "SaveData.txt");
        StartGame("ReturnGame:1", "TutorialComplete:1", "uiScale:100", "PlanetsVisited:4");
        Launch(); // a take-off saves the stats
        string[] disk = File.ReadAllLines(file);
        Assert.Contains("PlanetsVisited:4", disk);
        Assert.Contains("ReturnGame:1", disk);
        byte[] cloud = new byte[Steamworks.SteamRemoteStorage.GetFileSize("savedata.txt")];
        Steamworks.SteamRemoteStorage.FileRead("savedata.txt", cloud, cloud.Length);
        // The cloud copy holds the disk lines, each followed by "|", in UTF-16. So "A:1" and "B:2"
        // become "A:1|B:2|".
        Assert.Equal(string.Concat(disk.Select(l => l + "|")), System.Text.Encoding.Unicode.GetString(cloud));

        // a dive into the sun: its milestone reaches Steam as an achievement
        bool achieved;
        // The read must succeed and show the achievement not yet earned.
        Assert.True(Steamworks.SteamUserStats.GetAchievement("M_SunDive", out achieved) && !achieved);
        MoveRobot(SystemManager.Instance.sun.transform.position - SystemManager.Instance.initPlanet.transform.position);
        Until(() => Steamworks.SteamUserStats.GetAchievement("M_SunDive", out achieved) && achieved, 400);
        Assert.Empty(Engine.Exceptions);

        // the next start: Steam runs, so its cloud copy is read rather than the file on disk
        Engine.Reset();
        // Cleared because the title's Cross assigns the player.
        WalkControl.player = null;
        // This save has no PlanetsVisited entry, so the 4 read back comes from the cloud.
        StartGame("uiScale:100");
        Assert.Equal(4, SaveGameManager.Instance.GetSaveDataInt("PlanetsVisited"));
        Assert.True(NotificationUIManager.Instance.tutorialCompleted);
        Assert.Equal(0f, StartGameManager.Instance.introScreen.alpha);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void MusicFollowsSpaceBoostLandingCombatStoryAndWarpWithTheMixersEffects()
    {
        StartGame("ReturnGame:1", "TutorialComplete:1", "uiScale:100");
        MusicManager music = MusicManager.Instance;
        float level;
        Assert.True(music.planetMusic.isPlaying); // the first planet's track, from the start
        Launch();
        Assert.True(music.spaceMusic.isPlaying);
        Run("wait 120");
        // Space music settles at 0.6, and the flight layer stays silent until boosting.
        Assert.Equal(0.6f, music.spaceMusic.volume);
        Assert.Equal(0f, music.spaceMusicFlight.volume);
        Run("axis R2 1; wait 70");
        Assert.Equal(0.6f, music.spaceMusicFlight.volume);
        Run("axis R2 0; wait 40");
        Assert.Equal(0f, music.spaceMusicFlight.volume);

        // out of the first planet's atmosphere and back in: the landing fades the space music out
        MoveRobot(Vector3.up * 100f);
        Run("wait 150");
        MoveRobot(Vector3.up * 15f);
        Run("wait 150");
        Assert.NotNull(WalkControl.Instance.landedPlanet);
        Assert.Equal(0f, music.spaceMusic.volume);

        // a conflict on the planet and its win; the story's pages mute the music mixer for the backstory
        music.EnterCombat();
        music.StartCombat();
        Run("wait 70");
        Assert.Equal(0f, music.planetMusic.volume);
        Assert.Equal(0.75f, music.combatActiveMusic.volume);
        music.ExitCombat(true);
        Run("wait 130");
        Assert.Equal(0.4f, music.planetMusic.volume);
        Assert.False(music.combatPassiveMusic.isPlaying);
        music.PlayStoryMusic();
        Run("wait 40");
        Assert.True(music.backstoryMusic.isPlaying);
        // -80 dB mutes the music mixer.
        Assert.True(music.mainMixer.GetFloat("MusicVolume", out level) && level == -80f);
        music.StopStoryMusic();
        Run("wait 40");
        Assert.False(music.backstoryMusic.isPlaying);
        Assert.True(music.mainMixer.GetFloat("MusicVolume", out level) && level == 0f);

        // the pause menu muffles the music through the mixer's low pass, Circle lifts it
        Run("press Option; wait 40");
        // The pause menu sets the low pass to 500; 22000 lets the music through again.
        Assert.True(music.mainMixer.GetFloat("LowPass", out level) && level == 500f);
        Run("press Circle; wait 40");
        Assert.True(music.mainMixer.GetFloat("LowPass", out level) && level == 22000f);

        // off again and into the wormhole: the warp's music comes up
        Run("wait 60");
        Launch();
        MoveRobot(UnityEngine.Object.FindObjectOfType<Wormhole>().transform.position - SystemManager.Instance.initPlanet.transform.position);
        Run("wait 70");
        Assert.True(SystemManager.isWarping);
        Assert.Equal(0.6f, music.spaceMusicWarp.volume);
        Assert.Empty(Engine.Exceptions);
    }
}
