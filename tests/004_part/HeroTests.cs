using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// From the game's start: hero opportunities, collectibles, monster combat, the sun
[Collection("Game")]
public class HeroTests : GameTest
{
    // A returning game, landed on the first planet and ready to walk
    static void Landed()
    {
        // Both first-system flags are set so the game starts past the tutorial and the first
        // system, with the UI at full scale.
        FromTitle("ReturnGame:1", "TutorialComplete:1", "uiScale:100", "FirstSystemCompleted:1");
        // This waits for the system to finish setting up as well as for the robot to stand ready.
        // A landing remark can still be pending, so Talk follows.
        Until(() => !SystemManager.isInit && WalkControl.Instance.readyToWalk, 2000);
        Talk();
        Put(WalkControl.Instance.hips.transform.position, -WalkControl.Instance.gravDir);
    }

    // Cross through the robot's thoughts and full-stop notes until it is free again
    static void Talk()
    {
        // The loop is bounded at 40 presses of 20 steps each, so dialog that never ends fails the
        // assert below instead of hanging the test.
        for (int i = 0; i < 40 && Busy(); i++) Run("press Cross; wait 20");
        Assert.False(Busy());
    }

    static bool Busy()
    {
        // Either state holds the robot for Cross, and while it lasts, input meant for walking or
        // flying goes unanswered.
        return RobotThoughts.waitForDialog || NotificationUIManager.fullscreenNotificationActive;
    }

    // Off the first planet and through its wormhole: a new system of propped planets
    static void Warped()
    {
        Landed();
        Warp();
    }

    static void Warp()
    {
        // This is the same boost LandOn uses to leave a planet: R2 held for 200, then 60 to
        // settle.
        Run("axis R2 1; wait 200; axis R2 0; wait 60");
        Put(UnityEngine.Object.FindObjectOfType<Wormhole>().transform.position, Vector3.up);
        // The first wait makes sure the warp has begun, so the second cannot pass at once just
        // because warping had not started yet.
        Until(() => SystemManager.isWarping, 10);
        Until(() => !SystemManager.isWarping, 3000);
    }

    static string[] Steam(string file)
    {
        string path = Path.Combine(Steamworks.SteamLocal.Folder, file);
        // A file not written yet reads as no lines, so DoesNotContain passes before the first
        // achievement and Contains fails plainly.
        return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
    }

    // Flown down onto the planet (near, so that it shows its props, then into its atmosphere, as the stick would steer
    // the robot) until the robot can walk
    static PlanetoidSetup LandOn(int index)
    {
        WalkControl robot = WalkControl.Instance;
        // This only boosts off when landed; a robot already in flight needs no take-off.
        if (robot.landedPlanet != null) Run("axis R2 1; wait 200; axis R2 0; wait 60");
        PlanetoidSetup planet = PlanetGenerator.Instance.activePlanets[index].GetComponent<PlanetoidSetup>();
        // The approach is along the line from the planet's centre to the robot, so it comes in on
        // the side facing the robot.
        Vector3 up = (robot.hips.transform.position - planet.transform.position).normalized;
        // With a scale of 100, this is 150 from the centre, and the 0.74 below brings it to 74.
        Put(planet.transform.position + up * planet.transform.localScale.x * 1.5f, up);
        Run("wait 2");
        Put(planet.transform.position + up * planet.transform.localScale.x * 0.74f, up);
        // Every body part gets the same fall speed, 10 towards the centre, so the robot drops in
        // as one rather than floating at the drop point.
        foreach (Rigidbody rb in robot.GetComponentsInChildren<Rigidbody>()) rb.velocity = -up * 10f;
        // Landing is checked before readiness, since the robot is only ready to walk some time
        // after touching down.
        Until(() => robot.landedPlanet == planet.gameObject, 600);
        Until(() => robot.readyToWalk, 600);
        Talk();
        return planet;
    }

    // The robot flying into the sun is flung out (M_SunDive); a comet reaching the sun burns up
    [Fact]
    public void TheSunFlingsTheRobotOutAndBurnsUpComets()
    {
        Warped();
        WalkControl robot = WalkControl.Instance;
        SunControl sun = SunControl.Instance;
        Vector3 center = sun.transform.position;
        // The radius is half the scale, so a sun of scale 200 has a radius of 100 and the robot is
        // put 98 from its centre.
        float radius = sun.transform.localScale.x / 2f;
        // flown to the sun's edge, as the stick would steer it there
        Vector3 outward = (robot.hips.transform.position - center).normalized;
        Put(center + outward * (radius - 2f), outward);
        Run("wait 5");
        Assert.False(robot.canBoost);
        Assert.True(sun.sunSpray.isPlaying);
        Run("wait 60");
        Assert.True(robot.hips.GetComponent<Rigidbody>().isKinematic);
        Until(() => Vector3.Distance(robot.hips.transform.position, center) > radius + 20f, 200);
        // The achievement is not yet written once the robot is clear of the sun. It only appears
        // when boosting returns, and this asserts that order.
        Assert.DoesNotContain("M_SunDive", Steam("achievements.txt"));
        Until(() => robot.canBoost, 200);
        Assert.Contains("M_SunDive", Steam("achievements.txt"));

        // the comets fall round the sun: one that reaches it bursts in its spray
        Satelite[] comets = UnityEngine.Object.FindObjectsOfType<Satelite>();
        // Destroyed comets stay in the array and compare equal to null under Unity's overloaded
        // ==, so they are skipped.
        Func<Satelite> inSun = () => comets.FirstOrDefault(c => c != null && Vector3.Distance(c.transform.position, center) < radius);
        Until(() => inSun() != null, 1500);
        Satelite comet = inSun();
        Run("wait 1");
        Assert.True(Vector3.Distance(comet.transform.position, sun.sunSpray.transform.position) < 5f);
        // The comet must be destroyed within 30 of reaching the spray; this is Unity's destroyed
        // check, not a C# null.
        Until(() => comet == null, 30);
        Assert.Empty(Engine.Exceptions);
    }

    // The monster, turned about its planet to beyond the robot's sensor as its walk round the planet would bring it,
    // walks up to the robot
    static void Approach(Monster monster)
    {
        Transform hips = WalkControl.Instance.hips.transform, body = monster.transform.Find("UpperBody");
        Vector3 c = monster.homePlanet.transform.position;
        // This is a turn about the planet's centre that takes the monster's upper body to the
        // point 20 in front of the robot's hips.
        Quaternion q = Quaternion.FromToRotation(body.position - c, hips.position + hips.forward * 20f - c);
        monster.transform.position = c + q * (monster.transform.position - c);
        monster.transform.rotation = q * monster.transform.rotation;
        // Position, rotation and gravity all turn by the same q. If gravity were left as it was,
        // the monster would be pulled sideways off its new spot.
        monster.gravDir = q * monster.gravDir;
        Until(() => ConflictManager.Instance.conflictActive, 1500);
    }

    // Cross through the intro's thoughts and notes until the lasers lock, then the first challenge shows
    static void ToDuel()
    {
        // Cross is only pressed while dialog or a notification holds the game, so no stray press
        // reaches the duel once it starts.
        for (int i = 0; i < 150 && !ConflictManager.Instance.conflictInitiated; i++) Run(Busy() ? "press Cross; wait 10" : "wait 10");
        Assert.True(ConflictManager.Instance.conflictInitiated);
        Run("wait 65");
    }

    // The button an on-screen prompt shows (its sprite is named after the pad's button)
    static string Button(Image prompt)
    {
        // The name after the first underscore is the button, so a sprite named X_Cross gives
        // "Cross". A name without an underscore is returned whole.
        return prompt.sprite.name.Substring(prompt.sprite.name.IndexOf('_') + 1);
    }

    static int Stat(StatsManager.StatType stat)
    {
        // The stat's enum name is its save key.
        return SaveGameManager.Instance.GetSaveDataInt(stat.ToString());
    }

    // The monster reaching the robot starts the conflict; a lost duel boots the robot off, a won one destroys it
    [Fact]
    public void MonsterCombatIsWonOrLostInTheLaserDuel()
    {
        Warped();
        LandOn(0);
        PlanetoidSetup planet = LandOn(1);
        Assert.True(planet.bossPlanet);
        Monster monster = planet.GetComponentInChildren<Monster>();
        ConflictManager duel = ConflictManager.Instance;
        // leaned over (its head more than 45 degrees from its up), it is stood up again on its planet's surface
        Transform hips = monster.transform.Find("LowerBody");
        // The monster is tipped 90 degrees about its lower body's right axis, well past the 45
        // that sets off the reset.
        Quaternion lean = Quaternion.AngleAxis(90f, hips.right);
        foreach (Transform part in monster.transform)
        {
            // Each child part turns about the lower body, so the whole monster leans as one.
            part.position = hips.position + lean * (part.position - hips.position);
            part.rotation = lean * part.rotation;
        }
        Until(() => Engine.Logged.Contains("Reset the monster"), 300);
        Assert.DoesNotContain("Error: Raycast to reset the monster has failed somehow...", Engine.Logged);
        RaycastHit ground;
        Assert.True(Physics.Raycast(hips.position, monster.gravDir, out ground, 20f, MonsterGenerator.Instance.planetLayer));
        Assert.Same(planet.gameObject, ground.collider.gameObject);
        // The ground is two strides below the hips, give or take 0.5: with a stride of 3, that is
        // 5.5 to 6.5.
        Assert.InRange(ground.distance, monster.strideLength * 2f - 0.5f, monster.strideLength * 2f + 0.5f);
        Approach(monster);
        Assert.True(duel.conflictActive);
        Assert.Same(monster, duel.currentEnemy);
        Assert.True(monster.isAttacking);
        ToDuel();
        Assert.True(monster.isIntroduced);
        // A conflict side of -1 shows the challenger on the left display.
        Transform title = duel.conflictSide == -1 ? duel.challengerDisplayLeft : duel.challengerDisplayRight;
        Assert.Equal(monster.monsterName, title.GetComponentInChildren<Text>().text);

        // no answer: the challenge times out and the monster's laser pushes through
        Until(() => !duel.conflictActive, 600);
        // A challenge left to time out counts as a lost conflict.
        Assert.Equal(1, Stat(StatsManager.StatType.ConflictsLost));
        Assert.Null(WalkControl.Instance.landedPlanet);
        Assert.False(monster.gameObject.activeSelf);
        Run("wait 120");
        Talk();

        // back on the planet the monster comes again: the buttons shown, then mashing, win the duel
        LandOn(1);
        Assert.True(monster.gameObject.activeSelf);
        // The crater count is taken before the duel, since a destroyed monster adds exactly one.
        int craters = planet.GetComponentsInChildren<Crater>().Length;
        Approach(monster);
        ToDuel();
        // ToArray fixes the set of shown prompts before any press, since a press can hide a prompt
        // while the lazy query is still being read.
        foreach (Image prompt in duel.challengeButtonDisplay.Where(b => b.gameObject.activeSelf).ToArray())
        {
            Run("press " + Button(prompt) + "; wait 2");
        }
        // Mashing is bounded at 60 presses; conflictInitiated clears once the duel is won.
        for (int i = 0; i < 60 && duel.conflictInitiated; i++) Run("press " + Button(duel.mashButtonIcon) + "; wait 2");
        Until(() => !duel.conflictActive, 600);
        Assert.Equal(1, Stat(StatsManager.StatType.MonstersDestroyed));
        Assert.Contains("M_DestroyMonster=1", Steam("stats.txt"));
        Assert.True(planet.monsterDefeated);
        Assert.False(monster.transform.Find("UpperBody").gameObject.activeSelf);
        Assert.Equal(craters + 1, planet.GetComponentsInChildren<Crater>().Length);
        // the defeated monster's story segment, shown as a new story
        Assert.Equal(1, SaveGameManager.Instance.GetSaveDataInt(SaveGameManager.SaveData.StorySegmentsCollected));
        Assert.Equal(CollectionManager.CollectionType.Story, CollectionManager.Instance.newCollectionAwarded);
        Assert.Empty(Engine.Exceptions);
    }

    // A stomp on a part locator digs up a new robot part, and CollectionManager shows it
    [Fact]
    public void AStompOnAPartLocatorRevealsANewPart()
    {
        Warped();
        PlanetoidSetup planet = LandOn(0);
        WalkControl robot = WalkControl.Instance;
        PartLocator locator = planet.GetComponentInChildren<PartLocator>();
        // walked up to it: the locator where the foot that "Right" stomps comes down
        Run("press Right");
        Until(() => UnityEngine.Object.FindObjectOfType<Shockwave>() != null, 60);
        // The locator is moved to where the stomp's shockwave appeared, which stands in for
        // walking to it.
        locator.transform.position = UnityEngine.Object.FindObjectOfType<Shockwave>().transform.position;
        Run("wait 20");
        Assert.Equal(1, Stat(StatsManager.StatType.PartsUnlocked));
        // The locator's first child is hidden once its part is dug up.
        Assert.False(locator.transform.GetChild(0).gameObject.activeSelf);
        CollectionManager collection = CollectionManager.Instance;
        Assert.Contains(collection.partTypeDisplay.text, collection.newPartStrings.Select(s => Localization.GetString(s.tag)));
        // the robot's first part: it remarks on it, then the notification shows
        Talk();
        Assert.Equal(CollectionManager.CollectionType.Part, collection.newCollectionAwarded);
        Assert.True(collection.notificationUI.GetComponent<UIAnimator>().isEnabled);
        Assert.NotNull(GameObject.Find("NewPartReveal"));
        // The reveal lasts as long as the locator; both are gone within 400.
        Until(() => locator == null, 400);
        Assert.Null(GameObject.Find("NewPartReveal"));
        Assert.Empty(Engine.Exceptions);
    }

    // The opportunity moved up to the robot until the robot is inside its trigger and clear of its solid core (by a
    // margin, as the hips carried by the feet sway)
    static void Beside(HeroOpportunity opportunity)
    {
        Transform hips = WalkControl.Instance.hips.transform;
        float scale = opportunity.transform.lossyScale.x;
        SphereCollider[] spheres = opportunity.GetComponents<SphereCollider>();
        // The reach is the trigger's radius times the scale, and the core is the solid radii
        // summed times the scale. With a trigger radius of 2 at scale 3, the reach is 6.
        float reach = spheres.First(c => c.isTrigger).radius * scale, core = spheres.Where(c => !c.isTrigger).Sum(c => c.radius) * scale;
        // Spots from 3 in front of the hips back to the hips are tried in 0.05 steps, 60 in all.
        // The first one where the robot touches within reach - 0.2 but nothing within core + 0.2
        // is taken.
        for (float t = 3f; t > 0f; t -= 0.05f)
        {
            Vector3 at = hips.position + hips.forward * t;
            if (Physics.OverlapSphere(at, reach - 0.2f).Any(c => !c.isTrigger && c.GetComponentInParent<WalkControl>())
                && !Physics.OverlapSphere(at, core + 0.2f).Any(c => !c.isTrigger && c.GetComponentInParent<WalkControl>()))
            {
                opportunity.transform.position = at;
                Run("wait 2");
                return;
            }
        }
        Assert.Fail("no place beside the robot");
    }

    // What the robot says (its bubble typed out), then the pause before it remarks on anything else
    static string Says()
    {
        // The bubble is read after 80, once it has typed out.
        Run("wait 80");
        string said = RobotThoughts.Instance.currentWordBubble.text.text;
        Run("wait 240");
        return said;
    }

    static void Intro(HeroOpportunity opportunity)
    {
        // The intro must not have played yet, or nothing would be left to test.
        Assert.False(opportunity.introPlayed);
        opportunity.transform.position -= WalkControl.Instance.gravDir * 30f; // out of reach, had it been set up by the robot
        Run("wait 2");
        Beside(opportunity);
        Assert.True(opportunity.introPlayed);
        opportunity.transform.position -= WalkControl.Instance.gravDir * 30f; // the robot walks on
        Assert.Equal(Localization.GetString(opportunity.introThought.tag), Says());
    }

    static void Done(HeroOpportunity opportunity, string milestone)
    {
        // A null milestone skips the achievement check; the building fire is the only opportunity
        // given none.
        if (milestone != null) Assert.Contains(milestone, Steam("achievements.txt"));
        Assert.Equal(Localization.GetString(opportunity.completedThought.tag), Says());
    }

    // The four hero opportunities are set up on a planet, play their intro as the robot enters and end Completed
    [Fact]
    public void HeroOpportunitiesPlayTheirIntroAndEndCompleted()
    {
        // the forest fire is set up with the new system's planets (their forests' bubbles are gone after), the other
        // three by the same PlanetoidSetup.TrySpawnHeroOpportunity on the planet landed on
        Landed();
        GameObject[] prefabs = PlanetGenerator.Instance.heroOpportunityPrefabs;
        // The warp generates the new system's planets from this one prefab alone.
        PlanetGenerator.Instance.heroOpportunityPrefabs = new[] { prefabs[2] };
        // a layout in which the planet holds a cloud, a forest fire and a building clear of the robot's landing (on
        // some the robot, bumped by the boulders, knocks down the burning building before its turn)
        UnityEngine.Random.InitState(5);
        Warp();
        PlanetoidSetup planet = LandOn(0);
        WalkControl robot = WalkControl.Instance;
        planet.GetComponentInChildren<PlanetCloud>().cloudSize = 20f; // the cloud the storm takes, one big enough for it
        foreach (GameObject prefab in new[] { prefabs[0], prefabs[1], prefabs[3] })
        {
            PlanetGenerator.Instance.heroOpportunityPrefabs = new[] { prefab };
            // The method is non-public, so it is called through reflection; it takes no arguments,
            // hence null.
            typeof(PlanetoidSetup).GetMethod("TrySpawnHeroOpportunity", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(planet, null);
        }
        Run("wait 300"); // past the landing remark's pause

        // the boulder pile: the robot walks into it, the boulders tumble; its heap rises from ground that stands higher
        // round it (its origin 0.9 under the ground there)
        HO_BoulderPile pile = planet.GetComponentInChildren<HO_BoulderPile>();
        Intro(pile);
        RaycastHit ground;
        // The ground is sought 6 ahead of the robot, straight down along gravity on the planet
        // layer.
        Assert.True(Physics.Raycast(robot.hips.transform.position + robot.hips.transform.forward * 6f, robot.gravDir, out ground, 20f, robot.planetLayer));
        pile.transform.position = ground.point + robot.gravDir * 0.9f;
        pile.transform.up = -robot.gravDir;
        // The robot is steered into the pile up to 40 times until its centre collider is
        // destroyed.
        for (int i = 0; i < 40 && pile.centerCollider != null; i++) Steer(pile.transform.position, 10);
        Assert.True(pile.centerCollider == null);
        Run("wait 60");
        Done(pile, "M_RockPileCleared");

        // the lightning storm: the robot bursts its cloud
        HO_LightningStorm storm = planet.GetComponentInChildren<HO_LightningStorm>();
        PlanetCloud cloud = storm.attachedCloud;
        Intro(storm);
        // The storm is put on the robot, which bursts its cloud.
        storm.transform.position = robot.hips.transform.position;
        Run("wait 40");
        Assert.True(cloud == null);
        Done(storm, "M_StormCleared");

        // the building fire: a stomp's shockwave brings the burning building down
        HO_BuildingFire fire = planet.GetComponentInChildren<HO_BuildingFire>();
        BuildingBase building = fire.GetComponentInParent<BuildingBase>();
        // The destroyed-building count is taken before the stomp, so the neighbours knocked down
        // with it show as a rise.
        int fallen = planet.buildingsDestroyed;
        Intro(fire);
        Run("press Right");
        Until(() => UnityEngine.Object.FindObjectOfType<Shockwave>() != null, 60);
        fire.transform.position = UnityEngine.Object.FindObjectOfType<Shockwave>().transform.position;
        Run("wait 5");
        Assert.True(fire == null);
        Done(fire, null);
        Assert.True(building == null);
        Assert.True(planet.buildingsDestroyed > fallen); // with its neighbours in the shockwave's reach

        // the forest fire: the trees of its forest caught fire as the planet came near; the burning trees uprooted (the
        // stomp's message), it ends
        HO_ForestFire forest = planet.GetComponentInChildren<HO_ForestFire>();
        // The tree is taken before the messages below, as the burning trees are gone after them.
        Tree tree = planet.GetComponentInChildren<BurningTree>().GetComponentInParent<Tree>();
        if (!forest.introPlayed) Intro(forest); // unless the robot came down in its forest and remarked on it then
        foreach (BurningTree burning in planet.GetComponentsInChildren<BurningTree>())
        {
            // This sends each burning tree's parent the message a stomp's shockwave would send, as
            // if from the first foot.
            burning.transform.parent.SendMessage("Shockwave", new Shockwave.ShockwaveType(robot.feet[0]));
        }
        Until(() => tree == null, 200);
        Done(forest, "M_ForestFireCleared");
        Assert.Empty(Engine.Exceptions);
    }
}
