using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// Warps, the secret system, the enemy homeworld and the ending, from the game's start on scripted controller input.
// The physics only detects: where the robot would fly or step, its parts are set there and the game's triggers and
// collisions take it from that point.
[Collection("Game")]
public class WarpTests : GameTest
{
    // A returning game with this save, from the title screen to the robot ready on the first planet
    static void StartGame(params string[] save)
    {
        // These entries follow the caller's, so every start is a returning game with the tutorial
        // done.
        FromTitle(save.Concat(new[] { "uiScale:100", "ReturnGame:1", "TutorialComplete:1" }).ToArray());
        Until(() => !SystemManager.isInit && WalkControl.Instance.readyToWalk, 2000);
    }

    static bool Achieved(string milestone)
    {
        bool achieved;
        // Only the out value is read; the call's own result is not checked.
        SteamUserStats.GetAchievement(milestone, out achieved);
        return achieved;
    }

    static void PlaceRobot(Vector3 at)
    {
        // Every rigidbody is shifted by the one offset from the hips, so the robot keeps its pose
        // and joint lengths; hips at (0,10,0) sent to (5,0,0) moves every part by (5,-10,0).
        Vector3 d = at - WalkControl.Instance.hips.transform.position;
        foreach (Rigidbody rb in WalkControl.Instance.GetComponentsInChildren<Rigidbody>())
        {
            rb.transform.position += d;
            // Zeroed so the robot arrives at rest and does not carry its flight speed past the
            // spot.
            rb.velocity = Vector3.zero;
        }
    }

    // The robot comes down on a prop: its body strikes it
    static void Stomp(EnemyFactoryProp prop)
    {
        PlaceRobot(prop.transform.position);
        Run("wait 3");
        Assert.True(prop.IsDestroyed());
    }

    // Once the robot has said its piece (Cross), R2 held launches it off its planet
    static void Launch()
    {
        Until(() => !RobotThoughts.waitForDialog, 600, "press Cross; wait 2");
        Run("axis R2 1");
        Until(() => WalkControl.Instance.landedPlanet == null, 600);
        // R2 stays held 60 more before release, to clear the planet.
        Run("wait 60; axis R2 0; wait 1");
    }

    // Flown into a wormhole: the warp runs until its exit
    static void Warp(Wormhole wormhole)
    {
        PlaceRobot(wormhole.transform.position);
        Run("wait 2");
        // The warp must have begun within two waits of reaching the wormhole.
        Assert.True(SystemManager.isWarping);
        Until(() => !SystemManager.isWarping, 6000);
    }

    static Wormhole[] Wormholes(bool toEnemySystem)
    {
        // The tests expect one wormhole of each kind per system, as asserted after the first warp.
        return Object.FindObjectsOfType<Wormhole>().Where(w => w.toEnemySystem == toEnemySystem).ToArray();
    }

    [Fact]
    public void WormholeWarpsToANewSystemOfPlanetsByChapterAndSaves()
    {
        StartGame("FirstSystemCompleted:1", "StorySegmentsCollected:2");
        SystemManager system = SystemManager.Instance;
        PlanetoidSetup home = system.initPlanet;
        Color oldSun = system.sun.GetComponent<Renderer>().material.GetColor("_Color");
        Launch();
        Run("press R3; wait 120; axis R2 1"); // the scan turns the camera to the wormhole, the boost flies the way it looks
        Until(() => SystemManager.isWarping, 1500);
        Run("axis R2 0");
        Until(() => system.warpCamera.enabled && system.warpScreenText.text != "", 300);
        Assert.Equal(Localization.GetString("warp_title_0"), system.warpScreenText.text);
        Until(() => !SystemManager.isWarping, 6000);

        // Assert.True with == null is used because a destroyed Unity object compares equal to null
        // while the C# reference is still set, so Assert.Null would fail on the home planet the
        // warp destroyed.
        Assert.True(home == null);
        PlanetoidSetup[] planets = Object.FindObjectsOfType<PlanetoidSetup>();
        Assert.Equal(4, planets.Length); // two chapters available: two more planets
        Assert.Single(planets, p => p.bossPlanet);
        Assert.All(planets, p => Assert.NotNull(p.GetComponentInChildren<UnityEngine.UI.Text>(true)));
        // defended planets: each has its train and escape pods (one a ten buildings)
        Assert.All(planets, p => Assert.True(p.GetComponentInChildren<TrainCar>(true) != null && p.GetComponentInChildren<EscapePod>(true) != null));
        Assert.DoesNotContain("The track has been broken!", Engine.Logged); // the trains run their whole tracks
        Assert.InRange(system.sun.transform.localScale.x, 300f, 500f);
        Assert.NotEqual(oldSun, system.sun.GetComponent<Renderer>().material.GetColor("_Color"));
        Assert.Single(Wormholes(true));
        Assert.Single(Wormholes(false));
        // Children must be exactly the new asteroids and comets, so none from the system before
        // may remain.
        Assert.Equal(AsteroidGenerator.Instance.asteroidCount + AsteroidGenerator.Instance.cometCount, AsteroidGenerator.Instance.transform.childCount);
        Assert.True(AsteroidGenerator.Instance.stardust.isPlaying);
        Assert.False(system.warpCamera.enabled);
        Assert.Contains("SystemsVisited:1", File.ReadAllLines(Path.Combine(Engine.DataPath, "SaveData.txt")));

        // landed on a defended planet's track (put down as the stick would steer it), the robot takes off through it: its
        // spine breaks the track, and the train runs off where it broke
        PlanetoidSetup planet = planets.First(p => !p.bossPlanet);
        // This is the unit direction from the planet's centre to its first track segment, the spot
        // the robot comes down on.
        FlyDownTo(planet, (planet.GetComponentInChildren<TrainTrackSegment>(true).transform.position - planet.transform.position).normalized);
        Until(() => WalkControl.Instance.readyToWalk, 300);
        Launch();
        Assert.Contains("Destroy this piece of track now that we have walked through it", Engine.Logged);
        Until(() => Engine.Logged.Contains("The track has been broken!"), 3000);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SecondWormholeLeadsToSystemXWhoseCloudsRepaintTheRobot()
    {
        StartGame();
        Launch();
        Warp(Wormholes(false).Single());
        Assert.False(SystemManager.Instance.enemyHomeworldAvailable);
        Warp(Wormholes(true).Single());

        SystemManager system = SystemManager.Instance;
        Assert.Equal(SystemManager.WarpType.SystemX, system.systemType);
        Assert.False(system.sun.activeSelf);
        Assert.Empty(Object.FindObjectsOfType<PlanetoidSetup>());
        Assert.True(Achieved("M_SecretSystemReached"));
        Color[] colours = system.systemX.GetComponent<SystemX>().cloudColours;
        ColourCloud cloud = system.systemX.GetComponentsInChildren<ColourCloud>().Single(c => c.index == 1);
        Assert.Equal(colours[1], cloud.GetComponentInChildren<Renderer>().material.GetColor("_Color"));
        PlaceRobot(cloud.transform.position);
        Run("wait 3");
        Assert.All(WalkControl.Instance.GetComponent<PlayerColour>().materials, m => Assert.Equal(colours[1], m.GetColor("_Color")));
        Assert.Equal(1, SaveGameManager.Instance.GetSaveDataInt(SaveGameManager.SaveData.SavedColourIndex));
        Assert.Empty(Engine.Exceptions); // none as the systems before were cleared
    }

    [Fact]
    public void AfterThreeClonesTheEnemyHomeworldFallsAndTheCreditsReturnToTheTitle()
    {
        StartGame("FirstSystemCompleted:1", "ClonesDefeated:3");
        Assert.True(SystemManager.Instance.enemyHomeworldAvailable);
        Launch();
        Warp(Wormholes(false).Single());
        // a layout in which the homeworld finds its ten targets' spots (EnemyHomeworld.Setup seeks them with no
        // limit; on some layouts its deformers leave no room and the search never ends)
        UnityEngine.Random.InitState(1);
        Warp(Wormholes(true).Single());

        EnemyHomeworld world = SystemManager.Instance.enemyHomeworld;
        Assert.Equal(SystemManager.WarpType.EnemySystem, SystemManager.Instance.systemType);
        Assert.True(world.gameObject.activeInHierarchy);
        Assert.False(SunControl.Instance.gameObject.activeSelf);
        Assert.Equal(10, world.GetComponentsInChildren<Monster>(true).Count(m => m.docile));
        EnemyFactoryProp[] targets = world.GetComponentsInChildren<EnemyFactoryProp>().Where(p => p.criticalHit).ToArray();
        Assert.NotEmpty(targets);
        Assert.Contains(world.GetComponentsInChildren<EnemyFactoryProp>(), p => !p.criticalHit);

        // landed, a critical target stomped throws the robot back off the planet; back down, the rest fall at once
        PlanetoidSetup planet = world.GetComponent<PlanetoidSetup>();
        // The offsets scale with the planet; at scale 100, over is 60 above the centre and the
        // climb-out point is 260 above it.
        Vector3 up = Vector3.up * world.transform.localScale.x;
        Vector3 over = world.transform.position + up * 0.6f;
        PlaceRobot(over);
        // Cross is pressed until any landing dialog is done and the robot stands on the planet.
        Until(() => WalkControl.Instance.readyToWalk && WalkControl.Instance.landedPlanet != null && !RobotThoughts.waitForDialog, 1200, "press Cross; wait 2");
        EnemyFactoryProp pad = world.GetComponentsInChildren<EnemyFactoryProp>().First(p => p.recharger);
        // The level is read before the pad, so the rise proves the pad refuelled the robot.
        float fuel = ResourceManager.Instance.GetFuelLevel();
        PlaceRobot(pad.transform.position); // stood on, a recharge pad refuels the robot
        Run("wait 30");
        Assert.True(ResourceManager.Instance.GetFuelLevel() > fuel);
        Assert.True(pad.chargeGlow.isPlaying);
        // The first critical hit throws the robot off, so each remaining target needs a fresh
        // landing.
        Stomp(targets[0]);
        Assert.Equal(1, world.criticalHits);
        Assert.Null(WalkControl.Instance.landedPlanet);
        foreach (EnemyFactoryProp target in targets.Skip(1))
        {
            PlaceRobot(over + up * 2f); // out of its atmosphere and back, landed again
            Run("wait 10");
            // The robot is put back down only once the planet's exit cooldown has ended.
            Until(() => !planet.exitCooldownActive, 600);
            PlaceRobot(over);
            Until(() => WalkControl.Instance.landedPlanet != null && WalkControl.Instance.readyToWalk, 300);
            Stomp(target);
        }
        Assert.All(targets, t => Assert.True(t.IsDestroyed()));
        Assert.Equal(targets.Length, world.criticalHits);
        Until(() => EndGameManager.endCredits, 2000, "press Cross; wait 1");
        Until(() => Achieved("M_EnemyFactoryDestroyed"), 2000);
        Until(() => SceneManager.GetActiveScene().name == "TitleScreen", 6000);

        // the fall is saved: the next start no longer offers the enemy system
        Assert.Contains("EnemyPlanetDestroyed:1", File.ReadAllLines(Path.Combine(Engine.DataPath, "SaveData.txt")));
        // Cross on the title starts a new game from the saved data.
        Until(() => SceneManager.GetActiveScene().name == "MainGameScene", 2000, "press Cross; wait 10");
        Until(() => !SystemManager.isInit, 2000);
        Assert.False(SystemManager.Instance.enemyHomeworldAvailable);
    }

    [Fact]
    public void FinalChoiceToSelfDestructRollsTheCreditsAndReturnsToTheTitle()
    {
        StartGame("FirstSystemCompleted:1", "StorySegmentsCollected:9", "ArchiveUnlocked0:1", "ArchiveUnlocked1:1", "ArchiveUnlocked2:1",
            "ArchiveUnlocked3:1", "ArchiveUnlocked4:1", "ArchiveUnlocked5:1", "ArchiveUnlocked6:1", "ArchiveUnlocked7:1", "ArchiveUnlocked8:1");
        WalkControl robot = WalkControl.Instance;
        GameObject[] parts = { robot.head, robot.leftArm, robot.rightArm };
        // These are kept in the upper body's local frame, so the later check measures separation
        // from the body wherever the robot has moved.
        Vector3[] held = parts.Select(p => robot.upperBody.transform.InverseTransformPoint(p.transform.position)).ToArray();
        // all chapters unlocked: a monster defeated now makes the robot muse on its life (ConflictManager's last branch)
        Until(() => !RobotThoughts.waitForDialog, 600, "press Cross; wait 2");
        // This plays the musing directly instead of defeating a monster.
        RobotThoughts.Instance.PlayLifeChoices();
        Assert.True(RobotThoughts.waitForDialog);
        Until(() => !RobotThoughts.waitForDialog, 600, "press Cross; wait 2");
        EndGameManager end = EndGameManager.Instance;
        Until(() => end.choicesUI.isEnabled, 200);
        Run("wait 60");
        // The game is paused while the choices are shown, and the choice is not yet recorded.
        Assert.Equal(0f, Time.timeScale);
        Assert.False(Achieved("M_LifeChoice"));

        // Circle picks self-destruct; time resumes and the achievement is granted.
        Run("press Circle; wait 60");
        Assert.False(end.choicesUI.isEnabled);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Achieved("M_LifeChoice"));
        Until(() => EndGameManager.endCredits, 1200, "press Cross; wait 1");
        Until(() => end.credits[0].alpha == 1f, 2000);
        Assert.True(SteadyCam.Instance.GetComponent<DeathCamera>().enabled);
        // The same Unity null rule applies: every joint in every self-destruct set must have been
        // destroyed, not merely cleared.
        Assert.All(WalkControl.Instance.selfDestructJointSets, s => Assert.All(s.joints, j => Assert.True(j == null)));
        // the arms and head, their joints gone, have come away from where the upper body held them
        for (int i = 0; i < parts.Length; i++)
        {
            // The 0.5 is measured in the upper body's local units.
            Assert.True(Vector3.Distance(robot.upperBody.transform.InverseTransformPoint(parts[i].transform.position), held[i]) > 0.5f);
        }
        Until(() => end.credits.Last().alpha == 1f, 2000);
        Until(() => SceneManager.GetActiveScene().name == "TitleScreen", 600, "press Cross; wait 1");
        Assert.Empty(Engine.Exceptions);
    }
}
