using System.Linq;
using Rewired;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The robot on a planet, from the game's start on scripted controller input
[Collection("Game")]
public class PlanetTests : GameTest
{
    /// <summary>
    /// The first player, whose axes and buttons every scripted input here goes through.
    /// </summary>
    static Player Pad { get { return ReInput.players.GetPlayer(0); } }

    // the game from the title screen, as a returning player (no UI scale screen, no story intro; the tutorial still
    // runs), until the robot stands on the first planet
    static WalkControl Boot()
    {
        FromTitle("uiScale:100", "ReturnGame:1");
        // Instance is checked first because it is still null while the scene loads.
        Until(() => WalkControl.Instance != null && WalkControl.Instance.readyToWalk, 2000);
        // Settled upright and at rest where it stands, its up against gravity, so each test starts
        // from the same pose.
        Put(WalkControl.Instance.hips.transform.position, -WalkControl.Instance.gravDir);
        return WalkControl.Instance;
    }

    /// <summary>
    /// The axis is put back to 0 afterwards, so later steps never see it still held.
    /// </summary>
    static void Hold(string axis, int frames)
    {
        Pad.SetAxis(axis, 1f);
        Engine.Run(frames);
        Pad.SetAxis(axis, 0f);
    }

    static string Note()
    {
        // GameObject.Find only finds the text while its object is active.
        return GameObject.Find("NotificationText").GetComponent<Text>().text;
    }

    // what the robot's word bubble shows (the start's thought lists hold their own name as the tag)
    static string Said()
    {
        WordBubble bubble = UnityEngine.Object.FindObjectOfType<WordBubble>();
        // An empty string when no bubble is up, so the waits on it keep polling.
        return bubble == null ? "" : bubble.text.text;
    }

    static void Dismiss()
    {
        // At most 20 presses, 30 frames apart (600 frames). The assert fails the test if a bubble
        // still waits.
        for (int i = 0; i < 20 && RobotThoughts.waitForDialog; i++)
        {
            Pad.PressButton("Cross");
            Engine.Run(30);
        }
        Assert.False(RobotThoughts.waitForDialog);
    }

    static int Stat(StatsManager.StatType stat)
    {
        // The save keeps each stat under its enum name.
        return SaveGameManager.Instance.GetSaveDataInt(stat.ToString());
    }

    static int Craters(PlanetoidSetup planet)
    {
        return planet.GetComponentsInChildren<Crater>().Length;
    }

    static Color Highlight(WalkControl robot)
    {
        // "_Color2" carries the planet's colour once the robot has landed, and "_Color1" carries
        // its shadow colour.
        return robot.GetComponent<PlayerColour>().materials[0].GetColor("_Color2");
    }

    // off the first planet, flown through its wormhole (the scan turns the camera to it, the boost flies the way it
    // looks) to a new system, and into the atmosphere of its nearest planet: the robot is put there whole, as the
    // stick would steer it (the placeholders don't fly)
    static PlanetoidSetup LandOnNewPlanet(WalkControl robot)
    {
        // Enough for a launch; the launch leaves the level at 6/9, as the tests check.
        ResourceManager.Instance.AddFuel(9f);
        Pad.SetAxis("R2", 1f);
        // R2 stays held for 60 frames after take-off, to climb clear of the planet.
        Until(() => robot.landedPlanet == null, 200);
        Engine.Run(60);
        Pad.SetAxis("R2", 0f);
        Pad.PressButton("R3");
        // 120 frames for the scan to turn the camera to the wormhole before boosting.
        Engine.Run(120);
        Pad.SetAxis("R2", 1f);
        Until(() => SystemManager.isWarping, 1500);
        Pad.SetAxis("R2", 0f);
        // The warp can take up to 3000 frames; R2 is already released so the new system is not
        // boosted through.
        Until(() => !SystemManager.isWarping, 3000);
        // Every body within 5 units of the hips: the robot arrived in one piece.
        Assert.All(robot.GetComponentsInChildren<Rigidbody>(), rb => Assert.True(Vector3.Distance(rb.position, robot.hips.transform.position) < 5f)); // whole
        PlanetoidSetup planet = null;
        foreach (PlanetoidSetup p in UnityEngine.Object.FindObjectsOfType<PlanetoidSetup>())
        {
            // The first planet seeds the search, and any nearer one replaces it.
            if (planet == null || Vector3.Distance(p.transform.position, robot.hips.transform.position) < Vector3.Distance(planet.transform.position, robot.hips.transform.position))
            {
                planet = p;
            }
        }
        Vector3 up = (robot.hips.transform.position - planet.transform.position).normalized;
        FlyDownTo(planet, up);
        // Landing on it registers within 5 frames of being put there.
        Until(() => robot.landedPlanet == planet.gameObject, 5);
        Until(() => robot.isLanded, 300);
        Assert.True(Vector3.Distance(robot.feet[0].transform.position, robot.feet[1].transform.position) > 1f); // the feet come down apart
        Until(() => robot.readyToWalk, 300);
        return planet;
    }

    [Fact]
    public void LandingMakesACraterTintsTheRobotCountsTheVisitAndPutsOutFuel()
    {
        WalkControl robot = Boot();
        PlanetoidSetup first = SystemManager.Instance.initPlanet;
        Assert.Equal(first.gameObject, robot.landedPlanet);
        // The one crater is from the robot's landing at the start.
        Assert.Equal(1, Craters(first));
        Until(() => Note().Contains("left stick to walk"), 300);
        // The first planet does not count as a visit.
        Assert.Equal(0, Stat(StatsManager.StatType.PlanetsVisited));

        PlanetoidSetup planet = LandOnNewPlanet(robot);
        // A boss planet gets the second list of thoughts, and any other planet gets the first.
        Until(() => Said() == Localization.GetString(planet.bossPlanet ? "secondPlanetThoughts" : "firstPlanetThoughts"), 100);
        Dismiss();
        Assert.Equal(1, Craters(planet));
        Assert.Equal((Color)planet.planetColour, Highlight(robot));
        Assert.Equal((Color)planet.shadowColour, robot.GetComponent<PlayerColour>().materials[0].GetColor("_Color1"));
        Assert.Equal(1, Stat(StatsManager.StatType.PlanetsVisited));
        int visits;
        SteamUserStats.GetStat("M_PlanetVisited", out visits);
        Assert.Equal(1, visits);

        // the planet puts out fuel cells; one reaching the robot tops up its fuel
        FuelCell[] cells = planet.GetComponentsInChildren<FuelCell>();
        Assert.Equal(3, cells.Length);
        // Still what the launch left: 6/9 to 3 places.
        Assert.Equal(6f / 9f, ResourceManager.Instance.GetFuelLevel(), 3);
        cells[0].transform.position = robot.head.transform.position;
        Engine.Run(5);
        // A destroyed Unity object compares equal to null, so this checks the cell was taken.
        Assert.True(cells[0] == null);
        Assert.Equal(1f, ResourceManager.Instance.GetFuelLevel(), 3);

        // walked about the planet (put where its walk would take it): four of its sides reached, it is explored
        foreach (Vector3 side in new[] { Vector3.up, Vector3.right, Vector3.down, Vector3.left })
        {
            Vector3 up = planet.transform.TransformDirection(side);
            // Planet meshes are spheres of radius 0.5 (see StartTests), so half the x scale is the
            // radius. At scale 40 the robot is put 23 from the centre, 3 above the surface.
            Put(planet.transform.position + up * (planet.transform.localScale.x / 2f + 3f), up);
            Engine.Run(3);
        }
        Until(() => Said() == Localization.GetString("planetExploredEarly"), 300);
    }

    [Fact]
    public void OnFootTheRobotWalksLeapsStompsJumpsOffASapperAndTheCameraFollowsAndZooms()
    {
        WalkControl robot = Boot();
        Vector3 start = robot.feetCenter;
        Vector3 camera = Camera.main.transform.position;
        // A negative y axis walks forward.
        Pad.SetAxis("yaxis", -1f);
        Engine.Run(20);
        Assert.Equal(WalkControl.PlayerState.walking, robot.playerState);
        Engine.Run(100);
        Pad.SetAxis("yaxis", 0f);
        Engine.Run(60);
        float walked = Vector3.Distance(start, robot.feetCenter);
        Assert.True(walked > 2f);
        Assert.True(robot.BothFeetDown());
        // the hips, carried by the feet, stand over them, upright to the planet
        Vector3 feet = (robot.feet[0].transform.position + robot.feet[1].transform.position) / 2f, hips = robot.hips.transform.position;
        // Within 10 degrees of the outward line from the first planet's centre through the feet.
        Assert.InRange(Vector3.Angle(hips - feet, feet - SystemManager.Instance.initPlanet.transform.position), 0f, 10f);
        Assert.InRange(Vector3.Distance(hips, feet), 3f, 3.6f);
        // The camera moved more than half the distance walked, so it followed.
        Assert.True(Vector3.Distance(camera, Camera.main.transform.position) > walked / 2f);

        // L2 with the stick leaps
        start = robot.feetCenter;
        Pad.SetAxis("L2", 1f);
        Pad.SetAxis("yaxis", -1f);
        // Three frames of L2 and the stick are enough to start a leap.
        Engine.Run(3);
        Pad.SetAxis("yaxis", 0f);
        Pad.SetAxis("L2", 0f);
        Engine.Run(60);
        Assert.True(Vector3.Distance(start, robot.feetCenter) > 4f);

        // a stomp sends a shockwave out from the foot
        Pad.PressButton("Left");
        Until(() => UnityEngine.Object.FindObjectOfType<Shockwave>() != null, 60);
        Engine.Run(60);

        // a magnet sapper stuck to a foot weighs the steps down until a jump shakes it off
        GameObject sapper = UnityEngine.Object.Instantiate(PlanetGenerator.Instance.magnetSapperPrefab, robot.feet[0].transform.position, Quaternion.identity);
        Engine.Run(3);
        // After 3 frames the sapper has latched onto the foot.
        Assert.Equal(robot.feet[0].transform, sapper.transform.parent);
        Assert.True(robot.stepImpedence > 0f);
        Pad.PressButton("Up");
        Engine.Run(120);
        Assert.True(sapper == null);
        Assert.Equal(0f, robot.stepImpedence);

        Pad.HoldButton("L1");
        Engine.Run(30);
        Pad.ReleaseButton("L1");
        float zoomedOut = SteadyCam.Instance.zoomDistance;
        // Zoom distance is negative, and L1 makes it more so.
        Assert.True(zoomedOut < -5f);
        Pad.HoldButton("R1");
        Engine.Run(10);
        Pad.ReleaseButton("R1");
        Assert.True(SteadyCam.Instance.zoomDistance > zoomedOut);
    }

    [Fact]
    public void LaunchNeedsFuelUsesTheLaunchFuelAndFlightBoostsWithIt()
    {
        WalkControl robot = Boot();
        PlanetoidSetup planet = SystemManager.Instance.initPlanet;
        Hold("R2", 150);
        Assert.Equal(planet.gameObject, robot.landedPlanet);
        // Without fuel, holding R2 keeps the robot down and the launch timer stays at 0.
        Assert.Equal(0f, robot.launchTimer);
        Until(() => Said() == Localization.GetString("needFuelLines"), 100);
        Dismiss();

        ResourceManager.Instance.AddFuel(9f);
        Pad.SetAxis("R2", 1f);
        Until(() => robot.landedPlanet == null, 200);
        // The launch leaves a second crater beside the landing one.
        Assert.Equal(2, Craters(planet));
        Assert.Equal(6f / 9f, ResourceManager.Instance.GetFuelLevel(), 3);

        // boosting, the robot gathers the stardust into its boost
        Until(() => robot.playerState == WalkControl.PlayerState.boosting, 150);
        Engine.Run(120);
        // The fuel's share is 6/9 of 500, about 333.3. The stardust adds between 50 and
        // stardustBoost on top.
        Assert.InRange(robot.extraBoost - 6f / 9f * 500f, 50f, robot.stardustBoost); // the fuel's share and the dust's, to the last frame
        // The particle rate follows the boost: an extraBoost of 400 gives 2.
        Assert.Equal(robot.extraBoost / 200f, robot.stardustParticles.emissionRate, 2);
        Pad.SetAxis("R2", 0f);

        // a comet (as the asteroid generator puts them round the sun) that the robot flies into fills the fuel
        GameObject comet = UnityEngine.Object.Instantiate(AsteroidGenerator.Instance.cometPrefab, robot.hips.transform.position, Quaternion.identity);
        Engine.Run(3);
        Assert.True(comet == null);
        Assert.Equal(1f, ResourceManager.Instance.GetFuelLevel());
        Assert.Equal(1, Stat(StatsManager.StatType.CometsDestroyed));
        Assert.True(Achieved("M_CometDestroyed"));

        // the storm cloud that the asteroid generator put in the flight path as the boost ended leeches the fuel while it
        // holds the coasting robot, and stops once the robot is clear of it
        Until(() => ResourceManager.Instance.GetFuelLevel() < 1f, 900);
        float held = ResourceManager.Instance.GetFuelLevel(), seconds = 0f;
        for (int i = 0; i < 30; i++)
        {
            Engine.Frame();
            seconds += Time.deltaTime;
        }
        // leechRate is in fuel units per second, and the level is a share of maxFuel. A leechRate
        // of 2 over 0.5 s with maxFuel 10 takes 0.1 off.
        Assert.Equal(held - seconds * ResourceManager.Instance.leechRate / ResourceManager.Instance.maxFuel, ResourceManager.Instance.GetFuelLevel(), 3);
        Engine.Run(180);
        held = ResourceManager.Instance.GetFuelLevel();
        Engine.Run(30);
        // 180 frames later the robot is clear, so 30 more frames change nothing.
        Assert.Equal(held, ResourceManager.Instance.GetFuelLevel());
    }

    // a prop of the planet, or one made from the planet generator's prefab as the planet's setup makes it, put where
    // the robot (or what it sends out) reaches it
    static T Bring<T>(PlanetoidSetup planet, GameObject prefab, GameObject robotPart) where T : Component
    {
        // A prop the planet already has is used first.
        T prop = planet.GetComponentInChildren<T>();
        if (prop == null)
        {
            // With no prefab (as for the building) the planet must already hold one.
            GameObject made = UnityEngine.Object.Instantiate(prefab);
            made.transform.parent = planet.transform;
            prop = made.GetComponentInChildren<T>();
        }
        prop.transform.position = robotPart.transform.position;
        return prop;
    }

    [Fact]
    public void PropsReactToTheRobotAndEachCountsItsStat()
    {
        WalkControl robot = Boot();
        PlanetoidSetup planet = LandOnNewPlanet(robot);
        Dismiss();
        PlanetGenerator props = PlanetGenerator.Instance;

        // the stomp's shockwave uproots trees, fells buildings and wrecks tanks that stand near (a tank by the landing
        // may have been stepped on)
        int tanks = Stat(StatsManager.StatType.TanksDestroyed), buildings = Stat(StatsManager.StatType.BuildingsDestroyed), fallen = planet.buildingsDestroyed;
        Pad.PressButton("Left");
        Until(() => UnityEngine.Object.FindObjectOfType<Shockwave>() != null, 60);
        GameObject shockwave = UnityEngine.Object.FindObjectOfType<Shockwave>().gameObject;
        Tree tree = Bring<Tree>(planet, props.treePrefab, shockwave);
        BuildingDummy building = Bring<BuildingDummy>(planet, null, shockwave);
        Tank tank = Bring<Tank>(planet, props.tankPrefab, shockwave);
        // All three are moved 3 units ahead along the robot's facing.
        foreach (Component prop in new Component[] { tree, building, tank }) prop.transform.position += robot.hips.transform.forward * 3f;
        // With no connected body the anchor is a world point; left at the old spot, the hinge
        // would pull the tree back.
        tree.GetComponent<HingeJoint>().connectedAnchor = tree.transform.position; // planted there, as PlanetoidSetup plants it
        Engine.Run(150);
        Assert.True(tree == null && building == null && tank == null);
        Assert.True(Stat(StatsManager.StatType.TreesDestroyed) >= 1);
        Assert.True(planet.buildingsDestroyed > fallen); // with any neighbour in the wave's reach
        // Each building the planet counts as fallen is counted once in the stats.
        Assert.Equal(planet.buildingsDestroyed - fallen, Stat(StatsManager.StatType.BuildingsDestroyed) - buildings);
        Assert.True(Stat(StatsManager.StatType.TanksDestroyed) > tanks);
        Dismiss();

        // what the robot's body runs into: a drone (it falls to the ground), a crystal, an escape pod (it takes off
        // as the robot comes near and rises into its body; hit, it tumbles down: put on the ground), a dome; a tank's
        // shell; and a boat, by the wave of a deep footstep
        Boat boat = Bring<Boat>(planet, props.boatPrefab, robot.feet[0]);
        // The boat goes 3 units beyond the foot, out from the hips.
        boat.transform.position += (robot.feet[0].transform.position - robot.hips.transform.position).normalized * 3f;
        UnityEngine.Object.Instantiate(robot.wavePrefab, boat.transform.position, Quaternion.identity).GetComponent<WaterWave>().PlayWave();
        Drone drone = Bring<Drone>(planet, props.dronePrefab, robot.upperBody);
        Crystal crystal = Bring<Crystal>(planet, props.crystalPrefab, robot.hips);
        Engine.Run(5);
        Vector3 up = (robot.hips.transform.position - planet.transform.position).normalized;
        EscapePod pod = Bring<EscapePod>(planet, props.escapePodPrefab, robot.hips);
        pod.transform.up = up;
        // 4 units down, along the upright set just above.
        pod.transform.position -= up * 4f; // in the ground under the robot's legs
        DomeBuilding dome = Bring<DomeBuilding>(planet, props.observatoryPrefab, robot.head);
        Engine.Run(5);
        Assert.True(pod.isLaunched); // the robot near, it takes off
        Until(() => pod.crashed, 120);
        Engine.Run(30); // off the ground it rose from, unless it tumbled down into it
        // The pod may already be destroyed by now.
        if (pod != null) pod.transform.position = robot.feet[0].transform.position;
        GameObject shell = UnityEngine.Object.Instantiate(ConflictManager.Instance.tankShellPrefab, robot.upperBody.transform.position, Quaternion.identity);
        shell.GetComponent<TankShell>().planet = planet.transform;
        Engine.Run(120);
        Assert.True(boat == null && drone == null && pod == null && shell == null);
        Assert.Equal(1, Stat(StatsManager.StatType.BoatsDestroyed));
        Assert.Equal(1, Stat(StatsManager.StatType.DronesDestroyed));
        Assert.Equal(1, Stat(StatsManager.StatType.SpaceshipsDestroyed));
        // A crystal that was hit turns its collider off.
        Assert.False(crystal.GetComponent<Collider>().enabled);
        Assert.True(dome.domeBase == null);
        Dismiss();

        // a defense ship near the robot takes off; its missile knocks the robot, who remarks on the first
        PlanetaryShip ship = Bring<PlanetaryShip>(planet, props.defensiveShipPrefab, robot.head);
        ship.transform.position += up * 4f;
        Until(() => ship.readyToEngage, 200);
        // The robot is settled again so the missile meets it at rest.
        Put(robot.hips.transform.position, up);
        // 3 units above the head, facing down at it.
        GameObject missile = UnityEngine.Object.Instantiate(ship.missilePrefab, robot.head.transform.position + up * 3f, Quaternion.LookRotation(-up));
        missile.GetComponent<MissileRocket>().SetTarget(robot.head.transform);
        missile.GetComponent<MissileRocket>().parentShip = ship.transform;
        Until(() => missile == null, 60);
        Assert.True(ship.isLaunched);
        // The first missile hit is kept in the save, and it brings the robot's remark.
        Assert.True(SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstMissileHit));
        Dismiss();

        // a drone's laser shot hits the robot (it blinks) and is spent
        GameObject lazer = UnityEngine.Object.Instantiate(props.dronePrefab.GetComponent<Drone>().lazerPrefab, robot.head.transform.position + up * 3f, Quaternion.identity);
        // Aimed straight down at the robot.
        lazer.transform.forward = -up;
        Until(() => lazer == null, 40);

        // a train track (as a planet with trains has one, round it) breaks where the robot walks through it
        TrainManager.Instance.MakeTrainTrack(planet.gameObject);
        Vector3 track = planet.GetComponentsInChildren<TrainTrackSegment>().OrderBy(t => Vector3.Distance(t.transform.position, robot.feetCenter)).First().transform.position;
        // The log line is the only sign the track broke. The robot is steered toward the segment
        // 20 frames at a time, at most 100 times.
        for (int i = 0; i < 100 && !Engine.Logged.Contains("Destroy this piece of track now that we have walked through it"); i++)
        {
            Steer(track, 20);
        }
        Assert.Contains("Destroy this piece of track now that we have walked through it", Engine.Logged);

        // the moon the robot bumps shatters
        GameObject moon = UnityEngine.Object.Instantiate(props.moonPrefab, robot.head.transform.position, Quaternion.identity);
        moon.GetComponent<Moon>().parentPlanet = planet.transform;
        // Moons hang under alwaysEnabledParent rather than the planet's own transform.
        moon.transform.parent = planet.alwaysEnabledParent.transform;
        Engine.Run(3);
        Assert.True(moon == null);
        Assert.True(Achieved("M_MoonDestroyed"));

        // a volcano erupting under the robot, at rest, throws it off the planet
        Engine.Run(60);
        Dismiss();
        // 1 unit under the hips, upright to the planet.
        GameObject volcano = UnityEngine.Object.Instantiate(props.volcanoPrefab, robot.hips.transform.position - up, Quaternion.identity);
        volcano.transform.up = up;
        volcano.transform.parent = planet.transform;
        Assert.False(Achieved("M_VolcanoLaunch"));
        Until(() => robot.landedPlanet == null, 120);
        Assert.True(Achieved("M_VolcanoLaunch"));

        // a tank by the robot off the planet does not engage it
        GameObject idle = UnityEngine.Object.Instantiate(props.tankPrefab, robot.hips.transform.position, Quaternion.identity);
        idle.transform.parent = planet.transform;
        // Turning the manager off and on shows the props again, so the new tank goes through what
        // a shown tank does.
        planet.GetComponent<PlanetUpdateManager>().enabled = false; // shown again, as the planet shows its props
        planet.GetComponent<PlanetUpdateManager>().enabled = true;
        Engine.Run(2);
        Assert.False(idle.GetComponentInChildren<Tank>().readyToEngage);
    }

    static bool Achieved(string milestone)
    {
        bool achieved;
        SteamUserStats.GetAchievement(milestone, out achieved);
        return achieved;
    }
}
