/*
 * Drives the game's managers through Engine's frame loop and checks fuel, stats, milestones,
 * localisation, save files and button pictures. Tests do one of three things: add the components
 * they need with Add and step frames with Engine.Frame or Engine.Run, boot the manager set through
 * BootGame, or start from the title screen with the GameTest helpers FromTitle, Until, Run and
 * Put. In the stats and button tests, Engine.Reset separates two boots inside one test, so the
 * second boot shows what carried over through files and settings.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules the game's managers carry, run on the engine stand-in's frame loop
[Collection("Game")]
public class GameRulesTests : GameTest
{
    public GameRulesTests()
    {
        // currentPlatform is static and keeps its value between tests, so each test starts from PC
        // here; tests needing another platform set it before BootGame.
        PlatformManager.currentPlatform = PlatformManager.Platform.PC;
    }

    static T Add<T>() where T : Component
    {
        // The new object is named after the component type, which makes it easy to recognise in
        // the scene.
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    // a button picture as a scene holds it: its fields are set before it wakes
    static Image ButtonPicture(PlatformManager.GenericButtonType buttonType, PlatformManager.GenericButtonType keyboardVariant)
    {
        GameObject picture = new GameObject("Button");
        // Components added to an inactive object wait for SetActive(true) to run Awake, so the
        // switcher's fields are filled in first.
        picture.SetActive(false);
        Image image = picture.AddComponent<Image>();
        PlatformButtonSwitcher switcher = picture.AddComponent<PlatformButtonSwitcher>();
        switcher.buttonType = buttonType;
        switcher.useKeyboardVariant = true;
        switcher.keyboardVariant = keyboardVariant;
        picture.SetActive(true);
        return image;
    }

    static PlatformManager.ButtonSprites NewButtonSet()
    {
        PlatformManager.ButtonSprites set = new PlatformManager.ButtonSprites();
        // Twelve button sprites, indexed by GenericButtonType cast to int. The eight challenge
        // slots stay null and are only compared by reference.
        set.buttons = new Sprite[12];
        set.challenges = new Sprite[8];
        for (int i = 0; i < set.buttons.Length; i++)
        {
            set.buttons[i] = Sprite.Create(null, new Rect(), Vector2.zero);
        }
        return set;
    }

    // the managers a game scene holds, in the order their Awakes need
    static void BootGame()
    {
        PlatformManager platform = Add<PlatformManager>();
        // One sprite set per platform, indexed by Platform cast to int; under PC the keyboard test
        // reads index 0.
        platform.platformSprites = new PlatformManager.ButtonSprites[] { NewButtonSet(), NewButtonSet(), NewButtonSet() };
        Add<SteamController>();
        Add<SaveGameManager>();
        Add<StatsManager>();
        Add<MilestoneManager>();
        // One frame runs the Awake and Start of the managers just added. Exceptions they throw are
        // gathered in Engine.Exceptions instead of failing the test, hence the explicit check.
        Engine.Frame();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ALaunchNeedsLaunchFuelAndBurnsIt()
    {
        ResourceManager fuel = Add<ResourceManager>();
        // One frame lets ResourceManager initialize before its fuel is touched.
        Engine.Frame();

        // The tank starts empty, and a launch needs at least launchFuel, so being 0.1 short still
        // fails.
        Assert.False(fuel.SufficientFuel(false));
        fuel.AddFuel(fuel.launchFuel - 0.1f);
        Assert.False(fuel.SufficientFuel(false));
        fuel.AddFuel(0.1f);
        Assert.True(fuel.SufficientFuel(true));
        fuel.UseLaunchFuel();
        Assert.False(fuel.SufficientFuel(false));
    }

    [Fact]
    public void AddedFuelStopsAtAFullTankAndLandingHomeRefillsIt()
    {
        ResourceManager fuel = Add<ResourceManager>();
        Engine.Frame();

        // Adding 9 twice is meant to overfill the tank, and the level, a fraction of maxFuel,
        // stops at 1. After one launch it is (maxFuel - launchFuel) / maxFuel, compared to four
        // decimals.
        fuel.AddFuel(9);
        fuel.AddFuel(9);
        Assert.Equal(1f, fuel.GetFuelLevel());
        fuel.UseLaunchFuel();
        Assert.Equal((fuel.maxFuel - fuel.launchFuel) / fuel.maxFuel, fuel.GetFuelLevel(), 4);
        fuel.AutoFillFuel();
        Assert.Equal(1f, fuel.GetFuelLevel());
    }

    [Fact]
    public void StandingOnAFactoryRechargerAddsAUnitOfFuelASecond()
    {
        ResourceManager fuel = Add<ResourceManager>();
        Add<AudioManager>().chargePlatform = ScriptableObject.CreateInstance<MObject>();
        // Layer 8 is named Player and the foot is put on it, so the recharger takes the foot for
        // the player.
        Engine.Layers[8] = "Player";

        GameObject pad = new GameObject("Recharger");
        // Inactive while the recharger's fields are set, so its Awake sees them on activation.
        pad.SetActive(false);
        pad.AddComponent<BoxCollider>();
        pad.AddComponent<Rigidbody>().isKinematic = true;
        EnemyFactoryProp recharger = pad.AddComponent<EnemyFactoryProp>();
        recharger.recharger = true;
        recharger.destroyOnContact = false;
        recharger.chargeGlow = Add<ParticleSystem>();
        pad.SetActive(true);

        GameObject foot = new GameObject("Foot");
        foot.layer = 8;
        // Default box colliders are unit cubes, so a foot 0.9 above the pad overlaps it by 0.1.
        // Gravity is off, so the contact holds for the whole run.
        foot.transform.position = new Vector3(0f, 0.9f, 0f);
        foot.AddComponent<BoxCollider>();
        foot.AddComponent<Rigidbody>().useGravity = false;

        Engine.Run(60);
        // At one unit a second the level tracks elapsed time over maxFuel, to two decimals; for
        // example, 1 second with maxFuel 10 gives 0.1.
        Assert.Equal(Time.time / fuel.maxFuel, fuel.GetFuelLevel(), 2);
        Assert.True(recharger.chargeGlow.isPlaying);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AStormCloudLeechesFuelDownToEmptyAndNoFurther()
    {
        // The game starts from the title with these saved values, the tutorial already marked
        // complete.
        FromTitle("uiScale:100", "ReturnGame:1", "TutorialComplete:1");
        // These steps wait until the robot can walk, dismiss the opening dialog, hold R2 until it
        // leaves the planet and is boosting, then release.
        Until(() => WalkControl.Instance != null && WalkControl.Instance.readyToWalk, 2000);
        Until(() => !RobotThoughts.waitForDialog, 600, "press Cross; wait 2");
        Run("axis R2 1");
        Until(() => WalkControl.Instance.landedPlanet == null, 600);
        Until(() => WalkControl.Instance.playerState == WalkControl.PlayerState.boosting, 300);
        Run("wait 120; axis R2 0; wait 5");

        // the storm cloud put in the flight path as the boost ended, with the robot held in it at rest
        Put(Object.FindObjectOfType<StormCloud>().transform.position, Vector3.up);
        ResourceManager fuel = ResourceManager.Instance;
        // Waiting 60 frames past empty shows the level stays at zero rather than going negative or
        // refilling.
        Until(() => fuel.GetFuelLevel() == 0f, 600);
        Run("wait 60");
        Assert.Equal(0f, fuel.GetFuelLevel());
        Assert.False(fuel.SufficientFuel(false));
    }

    [Fact]
    public void StatsCountIntoTheSaveFileAndSteamCloudAndLastIntoTheNextSession()
    {
        BootGame();
        StatsManager.Instance.IncrementStat(StatsManager.StatType.PlanetsVisited);
        StatsManager.Instance.IncrementStat(StatsManager.StatType.PlanetsVisited);
        StatsManager.Instance.IncrementStat(StatsManager.StatType.TreesDestroyed);
        StatsManager.Instance.SaveStats();

        string saveFile = PlatformManager.Instance.GetPlatformSpecificSaveLocation() + "/SaveData.txt";
        Assert.Contains("PlanetsVisited:2", File.ReadAllLines(saveFile));
        // Entries in the cloud copy end with |, so matching the separator pins the value to
        // exactly 1 and not 10 or 12.
        Assert.Contains("TreesDestroyed:1|", SteamController.Instance.LoadFromSteamCloud("savedata.txt"));

        Engine.Reset();
        BootGame();
        StatsManager.Instance.IncrementStat(StatsManager.StatType.PlanetsVisited);
        // A result of 3 shows the two visits from the first session were read back after the
        // reset.
        Assert.Equal(3, SaveGameManager.Instance.GetSaveDataInt("PlanetsVisited"));
    }

    [Fact]
    public void MilestonesUnlockSteamAchievementsOrCountSteamStats()
    {
        BootGame();
        MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_SunDive);
        // Two updates of M_PlanetVisited leave its Steam stat at 2. M_SunDive unlocks its
        // achievement, while M_MoonDestroyed, never updated, stays locked.
        MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_PlanetVisited, true);
        MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_PlanetVisited, true);

        bool achieved;
        SteamUserStats.GetAchievement("M_SunDive", out achieved);
        Assert.True(achieved);
        SteamUserStats.GetAchievement("M_MoonDestroyed", out achieved);
        Assert.False(achieved);
        int visits;
        SteamUserStats.GetStat("M_PlanetVisited", out visits);
        Assert.Equal(2, visits);
    }

    [Fact]
    public void ShownTextComesFromTheShippedTableAndAMissingTagShowsAsItself()
    {
        // "\\n" in a regular C# string is a backslash followed by n, so the table text holds those
        // two characters, not a newline.
        Assert.StartsWith("This transmission is in code.\\n", Localization.GetString("note_decoder"));
        Assert.Equal("Basic", Localization.GetString("difficulty_basic"));
        Assert.Equal("difficulty_not_in_table", Localization.GetString("difficulty_not_in_table"));

        // Accents are stripped to their base letters: é and ë both become e.
        Assert.Equal("Decode cafe noel", Localization.RemoveDiacritics("Decode caf\u00e9 no\u00ebl"));

        // every tag that the started game's objects and prefabs hold (lists of thoughts, names, titles) is in the table
        FromTitle();
        List<string> tags = new List<string>();
        // Reference equality counts each object once by identity, even where Equals is overridden,
        // and stops the walk on cycles.
        HashSet<object> seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
        foreach (MonoBehaviour m in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            TagsHeld(m, seen, tags);
        }
        Assert.Contains("introDialog", tags);
        // A lookup that returns its own tag means the tag is missing from the table; Distinct
        // lists each missing tag once in the failure.
        Assert.Empty(tags.Where(t => Localization.GetString(t) == t).Distinct());
        // nor does a text that the scene holds (its quit prompt, diorama lines, final choice, credits) show a tag
        IEnumerable<Transform> roots = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.root).Distinct();
        // Text shaped like word_word, as in difficulty_basic, is taken to be an untranslated tag.
        // Inactive children are included through the true argument.
        Assert.DoesNotContain(roots.SelectMany(r => r.GetComponentsInChildren<Text>(true)).Select(t => t.text), t => Regex.IsMatch(t, @"^\w+_\w+$"));
    }

    /// <summary>
    /// Walks an object graph depth first, collecting localisation tags. Null, strings, value types
    /// and objects already seen end a branch. A GameObject is replaced by every MonoBehaviour
    /// beneath it, inactive ones included. Collections are walked item by item, except Transform,
    /// which enumerates its child transforms. Other objects from the game's own assembly are walked
    /// through their public instance fields, while engine and library objects are not entered.
    /// </summary>
    static void TagsHeld(object o, HashSet<object> seen, List<string> tags)
    {
        if (o == null || o is string || o.GetType().IsValueType || !seen.Add(o)) return;
        if (o is LocalizedString) tags.Add(((LocalizedString)o).tag);
        if (o is RobotThoughts.NarrativeThought) tags.Add(((RobotThoughts.NarrativeThought)o).locTag);
        if (o is GameObject) o = ((GameObject)o).GetComponentsInChildren<MonoBehaviour>(true);
        if (o is IEnumerable && !(o is Transform)) foreach (object x in (IEnumerable)o) TagsHeld(x, seen, tags);
        else if (o.GetType().Assembly == typeof(LocalizedString).Assembly)
        {
            foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) TagsHeld(f.GetValue(o), seen, tags);
        }
    }

    [Fact]
    public void SaveFilesGoInThePlatformsSaveFolderMadeWhenMissing()
    {
        // Deleting the folder first proves that saving creates it again.
        if (Directory.Exists(Application.persistentDataPath))
        {
            Directory.Delete(Application.persistentDataPath, true);
        }
        BootGame();
        SaveGameManager.Instance.SetSaveDataBool(SaveGameManager.SaveData.TutorialComplete, true);
        SaveGameManager.Instance.UpdateSaveFile();

        // Reading back exactly one line shows only the value set was written.
        Assert.Equal(new[] { "TutorialComplete:1" }, File.ReadAllLines(Path.Combine(Application.persistentDataPath, "SaveData.txt")));
    }

    [Fact]
    public void ButtonPicturesAreThePlatformsAndTheKeyboardVariantWithoutAPad()
    {
        // Set before BootGame, so the platform manager wakes already choosing PS4's sprite set.
        PlatformManager.currentPlatform = PlatformManager.Platform.PS4;
        BootGame();
        PlatformManager.ButtonSprites ps4 = PlatformManager.Instance.platformSprites[(int)PlatformManager.Platform.PS4];
        Image launch = ButtonPicture(PlatformManager.GenericButtonType.R2, PlatformManager.GenericButtonType.Left);
        // Two frames give the switcher time to pick and assign its sprite.
        Engine.Run(2);

        Assert.Same(ps4.buttons[(int)PlatformManager.GenericButtonType.R2], launch.sprite);
        // masterSprites holds the platform's challenges array itself, as reference identity shows.
        Assert.Same(ps4.challenges, PlatformManager.Instance.masterSprites);
        Assert.Null(PlatformManager.Instance.GetPlatformSpecificButton(PlatformManager.GenericButtonType.nullButton));

        Engine.Reset();
        PlatformManager.currentPlatform = PlatformManager.Platform.PC;
        BootGame();
        Image keyed = ButtonPicture(PlatformManager.GenericButtonType.Cross, PlatformManager.GenericButtonType.Left);
        Engine.Run(2);

        // On PC without a pad keyboardOnly is on, so the picture shows the keyboard variant Left
        // from PC's set rather than Cross.
        Assert.True(PlatformManager.Instance.keyboardOnly);
        Assert.Same(PlatformManager.Instance.platformSprites[0].buttons[(int)PlatformManager.GenericButtonType.Left], keyed.sprite);
    }
}
