/*
 * Drives the pause menu, its settings, parts and archive screens, the decoder and the robot's word
 * bubbles with scripted pad input on top of GameTest. Each test instance connects a virtual
 * joystick in its constructor and disconnects it before the base cleanup resets the engine.
 * StartGame and Returning bring a save to the point where the robot can walk. SelectButton and
 * PointAt move the UI selection with the stick, and SolveCipher turns the decoder's knobs. Results
 * are read back from the singletons, from SaveData.txt and Parts.txt in Engine.DataPath, and from
 * the Steam storage calls.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// The pause menu and the menus under it, and the robot's dialog, run from the game's start on
// scripted controller input
[Collection("Game")]
public class MenuTests : GameTest
{
    /// <summary>
    /// The joystick that input reaches through for this test, kept so that Dispose can disconnect
    /// the same one.
    /// </summary>
    readonly Rewired.Joystick pad;

    public MenuTests()
    {
        // Runs after the base constructor, so the pad is connected to the engine that constructor
        // has just reset.
        pad = Rewired.ReInput.ConnectJoystick("Pad");
    }

    public override void Dispose()
    {
        // Disconnected first, while the engine is still the one it was connected to; base.Dispose
        // then resets the engine and deletes the save folder.
        Rewired.ReInput.DisconnectJoystick(pad);
        base.Dispose();
    }

    // Title screen, Cross, the main game scene with this save, until the robot is ready
    static void StartGame(params string[] save)
    {
        FromTitle(save);
        // Up to 2000 frames while the system is still in its first load or the robot can't walk
        // yet. A fully shown intro screen (alpha exactly 1) is passed with Cross; otherwise a
        // single frame is run.
        for (int i = 0; i < 2000 && (SystemManager.isInit || !WalkControl.Instance.readyToWalk); i++)
        {
            Run(StartGameManager.Instance.introScreen.alpha == 1f ? "press Cross; wait 1" : "wait 1");
        }
        Assert.True(WalkControl.Instance.readyToWalk);
    }

    static void Returning(params string[] save)
    {
        // The three returning-player entries come before the caller's. For example, {"A:1"}
        // becomes {"ReturnGame:1", "TutorialComplete:1", "uiScale:100", "A:1"}.
        string[] all = new string[save.Length + 3];
        new[] { "ReturnGame:1", "TutorialComplete:1", "uiScale:100" }.CopyTo(all, 0);
        save.CopyTo(all, 3);
        StartGame(all);
        // Clears up to 100 pending thoughts and asserts nothing after, so a test can start with
        // the robot still remarking.
        for (int i = 0; i < 100 && RobotThoughts.waitForDialog; i++)
        {
            Run("press Cross; wait 5");
        }
    }

    /// <summary>
    /// Is null when nothing is selected, and SelectButton reads its name, so a selection must exist
    /// before these helpers run.
    /// </summary>
    static GameObject Selected { get { return EventSystem.current.currentSelectedGameObject; } }

    // Moves the selection with the stick (down, else up) until the named button is selected
    static void SelectButton(string name)
    {
        // Tries down for up to 12 steps, then up for up to 12 more, so the button is found on
        // either side. Each step holds the axis for one frame and releases it for one.
        foreach (string dir in new[] { "-1", "1" })
        {
            for (int i = 0; i < 12 && Selected.name != name; i++)
            {
                Run("axis vertical " + dir + "; wait 1; axis vertical 0; wait 1");
            }
        }
        Assert.Equal(name, Selected.name);
    }

    // Moves the selection down the archive's column of issues with the stick until it is on this one
    static void PointAt(Component issue)
    {
        // Moves only downward, for at most 12 steps, so the issue must lie below the current
        // selection.
        for (int i = 0; i < 12 && Selected != issue.gameObject; i++)
        {
            Run("axis vertical -1; wait 1; axis vertical 0; wait 1");
        }
        Assert.Same(issue.gameObject, Selected);
    }

    /// <summary>
    /// Needs both conditions: a closing menu can still be active with its animator already off.
    /// After Circle the pause overlay's animator is off, and the overlay is inactive only 25 frames
    /// later.
    /// </summary>
    static bool Open(GameObject menu) { return menu.activeInHierarchy && menu.GetComponent<UIAnimator>().isEnabled; }

    [Fact]
    public void OptionRampsTimeToAStopAndOpensThePauseMenuCircleResumesSquareQuitsOnlyOnCross()
    {
        Returning();
        GameObject pause = SteadyCam.Instance.pauseOverlay;
        GameObject quitPrompt = NotificationUIManager.Instance.quitPrompt;
        // Ten frames after Option the time scale is still ramping: it is checked between 0.2 and
        // 0.8, and it reaches exactly 0 after 25 more frames.
        Run("press Option; wait 10");
        Assert.True(SteadyCam.isPaused);
        Assert.True(Open(pause));
        Assert.InRange(Time.timeScale, 0.2f, 0.8f);
        Run("wait 25");
        Assert.Equal(0f, Time.timeScale);

        // with the selection cleared (as a click beside the buttons clears it) Option and Square do nothing
        EventSystem.current.SetSelectedGameObject(null);
        Run("press Option; wait 1; press Square; wait 1");
        Assert.True(SteadyCam.isPaused);
        // The default selection is restored so that later presses reach the pause menu again.
        EventSystem.current.SetSelectedGameObject(pause.GetComponent<UIControlHandler>().defaultSelection.gameObject);

        // Square only opens the quit prompt, and Circle closes it without a quit. Leaving the
        // prompt also leaves the game paused.
        Run("press Square; wait 1");
        Assert.True(quitPrompt.activeSelf);
        Run("press Circle; wait 1");
        Assert.False(quitPrompt.activeSelf);
        Assert.False(Engine.QuitRequested);
        Assert.True(SteadyCam.isPaused);

        // A Circle with no prompt open resumes: the time scale ramps back up to exactly 1 in the
        // same 35 frames.
        Run("press Circle; wait 10");
        Assert.False(SteadyCam.isPaused);
        Assert.False(pause.GetComponent<UIAnimator>().isEnabled);
        Assert.InRange(Time.timeScale, 0.2f, 0.8f);
        Run("wait 25");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(pause.activeSelf);

        // The 40 frames cover the 35-frame pause ramp before Square. Quitting then takes Cross on
        // the prompt.
        Run("press Option; wait 40; press Square; wait 1; press Cross; wait 1");
        Assert.True(Engine.QuitRequested);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// Read as one string, so the checks below match save entries as substrings.
    /// </summary>
    static string SaveFile { get { return File.ReadAllText(Path.Combine(Engine.DataPath, "SaveData.txt")); } }

    [Fact]
    public void SettingsCycleWithTheirTextsAndMixerLevelsAreSavedOnCloseAndStartOverDeletesTheSaves()
    {
        Returning();
        SettingsManager s = SettingsManager.Instance;
        // The settings menu is taken to be the invert toggle's parent object.
        GameObject menu = s.invertFlightYToggle.transform.parent.gameObject;
        Run("press Option; wait 40");
        SelectButton("Settings");
        Run("press Cross; wait 2");
        Assert.True(Open(menu));

        SelectButton(s.invertFlightYToggle.name);
        Run("press Cross; wait 1");
        Assert.True(SettingsManager.invertVerticalFlight);
        SelectButton(s.difficultyButton.name);
        // One press moves from the starting difficulty to Basic. After StartOver the difficulty
        // reads Involved again.
        Run("press Cross; wait 1");
        Assert.Equal(SettingsManager.Difficulty.Basic, SettingsManager.difficulty);
        Assert.Equal(Localization.GetString("difficulty_basic"), s.difficultyDisplay.text);
        SelectButton("Music");
        Run("press Cross; wait 1");
        Assert.Equal(Localization.GetString("volume_off"), s.musicDisplay.text);
        SelectButton("SFX");
        // Music is pressed once (off, mixer at -80) and SFX twice (quiet, mixer at -10). They are
        // saved below as musicVolume:0 and sfxVolume:1.
        Run("press Cross; wait 1; press Cross; wait 1");
        Assert.Equal(Localization.GetString("volume_quiet"), s.sfxDisplay.text);
        float music, sfx;
        s.musicMaster.audioMixer.GetFloat("MasterMusic", out music);
        s.sfxMaster.audioMixer.GetFloat("MasterSFX", out sfx);
        Assert.Equal(-80f, music);
        Assert.Equal(-10f, sfx);

        SelectButton("UIScale");
        Run("press Cross; wait 2");
        Assert.True(s.scalingUI.activeSelf);
        // zaxis held for 30 frames shrinks the UI from the saved 100 to 0.8, compared to 3 decimal
        // places, and it is saved as uiScale:80. Cross confirms and hides the scaling screen.
        Run("axis zaxis 1; wait 30; axis zaxis 0; press Cross; wait 2");
        Assert.False(s.scalingUI.activeSelf);
        Assert.Equal(0.8f, s.uiParent.localScale.x, 3);

        // The settings are written to SaveData.txt when the menu closes with Circle, which is why
        // the file is read only after this press.
        Run("press Circle; wait 2");
        Assert.True(Open(SteadyCam.Instance.pauseOverlay));
        Assert.False(menu.GetComponent<UIAnimator>().isEnabled);
        foreach (string saved in new[] { "invertVerticalFlight:1", "difficulty:0", "musicVolume:0", "sfxVolume:1", "uiScale:80" })
        {
            Assert.Contains(saved, SaveFile);
        }

        SelectButton("Settings");
        Run("press Cross; wait 2");
        SelectButton("StartOver");
        Run("press Cross; wait 3");
        // StartOver deletes both the local and the cloud save and reloads the main scene with a
        // new SettingsManager. With no save left, that manager opens on the UI scaling screen with
        // difficulty Involved.
        Assert.False(File.Exists(Path.Combine(Engine.DataPath, "SaveData.txt")));
        Assert.False(Steamworks.SteamRemoteStorage.FileExists("savedata.txt"));
        Assert.NotSame(s, SettingsManager.Instance);
        Assert.Equal("MainGameScene", SceneManager.GetActiveScene().name);
        Assert.True(SettingsManager.Instance.scalingUI.activeSelf);
        Assert.Equal(SettingsManager.Difficulty.Involved, SettingsManager.difficulty);
        Assert.Empty(Engine.Exceptions);
    }

    static Mesh Worn(CustomizationManager c, CustomizationManager.PartType type)
    {
        // Indexed by the PartType value, so head, chest, hand and foot must be the enum's values 0
        // to 3. Only the first hand and the first foot attachment are looked at.
        MeshFilter[] on = { c.headAttachment, c.chestAttachment, c.handAttachments[0], c.footAttachments[0] };
        return on[(int)type].sharedMesh;
    }

    [Fact]
    public void PartsMenuEquipsAndRandomisesPartsWarpCodesUnlockSecretPartsAndThePartsFileIsSavedAndLoaded()
    {
        Returning();
        CustomizationManager c = CustomizationManager.Instance;
        Run("press Option; wait 40");
        SelectButton("Parts");
        Run("press Cross; wait 2");
        Assert.True(Open(SteadyCam.Instance.partsOverlay));
        // its first opening stops on the note, shown over the paused game until Cross
        Assert.Contains("FullscreenText: " + Shown(NotificationUIManager.Instance.partsNote.tag), Run("wait 70; screen"));
        Run("press Cross; wait 1");
        Assert.DoesNotContain("FullscreenText", Run("screen"));

        // with no parts file only the first part of each type is found: the locked ones (and the secret head) are passed over
        foreach (PartSelectorButton button in c.partButtons)
        {
            SelectButton(button.name);
            // One step right with only the first part of each type unlocked skips every locked
            // part and comes back to it. The selection stays on the same button.
            Run("axis horizontal 1; wait 1; axis horizontal 0; wait 2");
            RobotPart worn = c.groupedParts[(int)button.partType].Find(p => p.isDefault);
            Assert.True(worn.startDefault);
            Assert.Same(worn.mesh, Worn(c, button.partType));
            Assert.Same(button.gameObject, Selected);
        }
        // With only index 0 of each group unlocked, Triangle leaves every group wearing its
        // index-0 part.
        Run("press Triangle; wait 1");
        foreach (PartSelectorButton button in c.partButtons)
        {
            Assert.Same(c.groupedParts[(int)button.partType][0].mesh, Worn(c, button.partType));
        }

        // Circle closes the parts menu and writes Parts.txt, one line per part.
        Run("press Circle; wait 2");
        string[] file = File.ReadAllLines(Path.Combine(Engine.DataPath, "Parts.txt"));
        Assert.Contains("HeadA,1,1", file);
        Assert.Contains("HeadB,0,0", file);
        byte[] cloud = new byte[Steamworks.SteamRemoteStorage.GetFileSize("partdata.txt")];
        Steamworks.SteamRemoteStorage.FileRead("partdata.txt", cloud, cloud.Length);
        // The cloud copy is the file's lines, each followed by "|", in UTF-16. For example, lines
        // "HeadA,1,1" and "HeadB,0,0" give "HeadA,1,1|HeadB,0,0|".
        Assert.Equal(string.Join("|", file) + "|", System.Text.Encoding.Unicode.GetString(cloud));

        // the codes pressed during a warp
        Run("press Circle; wait 40");
        CustomizationManager.SecretPart secret = c.secretParts[0];
        Assert.Equal(0, secret.part.lockedStatus);
        // The warp is started directly rather than by flying to a wormhole. The code is pressed 3
        // frames apart, and the part unlocks and Parts.txt is rewritten before the warp ends.
        SystemManager.Instance.InitiateWarp(SystemManager.WarpType.Standard);
        Run("wait 2");
        foreach (ConflictManager.ChallengeButtons b in secret.sequence)
        {
            Run("press " + b + "; wait 3");
        }
        Assert.Equal(1, secret.part.lockedStatus);
        Assert.Contains(secret.part.gameObject.name + ",1,", File.ReadAllText(Path.Combine(Engine.DataPath, "Parts.txt")));

        // after the warp the found secret head is worn, past the locked heads
        Until(() => !SystemManager.isWarping, 3000);
        Run("press Option; wait 40");
        SelectButton("Parts");
        Run("press Cross; wait 2");
        SelectButton("Head");
        // One step right from the default head passes the locked heads and lands on the unlocked
        // secret one.
        Run("axis horizontal 1; wait 1; axis horizontal 0; wait 2");
        Assert.Same(secret.part.mesh, Worn(c, CustomizationManager.PartType.head));
        Run("press Circle; wait 2");

        // the next start wears the saved parts, read from disk when the cloud has none
        Engine.Reset();
        // With the cloud copy deleted, the next start can only take the parts from Parts.txt,
        // which the reset leaves in Engine.DataPath.
        Steamworks.SteamRemoteStorage.FileDelete("partdata.txt");
        Returning();
        c = CustomizationManager.Instance;
        Assert.Equal(secret.part.mesh.name, Worn(c, CustomizationManager.PartType.head).name);
        Assert.Equal("ChestA", Worn(c, CustomizationManager.PartType.chest).name);
        Assert.Equal(1, c.secretParts[0].part.lockedStatus);
        Assert.Empty(Engine.Exceptions);
    }

    // Turns each cipher with the stick until its letters read plain, then checks it with Cross
    static void SolveCipher(Decoder decoder, string plain)
    {
        // Up to 6 rounds, stopping once 5 codes are locked. Each round finds the highlighted knob
        // set, turns the stick until that set's letters read plain, then releases the stick and
        // presses Cross.
        for (int round = 0; round < 6 && decoder.codesLockedCount < 5; round++)
        {
            int set = CurrentSet(decoder);
            for (int k = 0; k < 26 && !Plain(decoder, set, plain); k++)
            {
                // The angle splits the circle into 26 sectors and aims at the middle of sector k.
                // For k = 0, a is about 0.121 rad, so x is about -0.12 and y about 0.99, nearly
                // straight up. Invariant formatting keeps a dot as the decimal separator in the
                // axis command.
                float a = (k + 0.5f) * 2f * Mathf.PI / 26f;
                Run(FormattableString.Invariant($"axis xaxis {-Mathf.Sin(a)}; axis yaxis {Mathf.Cos(a)}; wait 1"));
            }
            Run("axis xaxis 0; axis yaxis 0; press Cross; wait 60");
        }
    }

    static int CurrentSet(Decoder decoder)
    {
        // Has no bound: exactly one set must show an enabled Highlight, otherwise GetChild runs
        // past the last child and throws.
        int set = 0;
        while (!decoder.knobParent.GetChild(set).Find("Highlight").GetComponent<UnityEngine.UI.Image>().enabled)
        {
            set++;
        }
        return set;
    }

    static bool Plain(Decoder decoder, int set, string plain)
    {
        string shown = decoder.decodeDisplay.text;
        for (int i = 0; i < plain.Length; i++)
        {
            // Only letters in this set's characters are compared; the others belong to other
            // knobs. For example, with set "ABC", plain "BAD" and shown "BXD", index 1 needs an A
            // but shows X, so the result is false.
            if (decoder.characterSets[set].Contains(plain[i]) && shown[i] != plain[i])
            {
                return false;
            }
        }
        return true;
    }

    [Fact]
    public void ArchiveShowsIssuesTheDecoderUnlocksTheLastIssueAndItsDioramaPagesPlayWithTheStoryMusic()
    {
        // Issues 0 to 7 unlocked and nine story segments collected, so issue 8 is collected but
        // still locked and is titled with the "new" string.
        string[] save = new string[10];
        for (int i = 0; i < 8; i++)
        {
            save[i] = "ArchiveUnlocked" + i + ":1";
        }
        save[8] = "StorySegmentsCollected:9";
        save[9] = "FirstSystemCompleted:1";
        Returning(save);
        StoryManager story = StoryManager.Instance;
        Assert.Equal(Localization.GetString(story.newString.tag), story.backIssues[8].titleText.text);
        Assert.Equal(story.archives[0].GetLocalizedTitle(), story.backIssues[0].titleText.text);

        // landed, the new issue only warns
        Run("press Option; wait 40");
        SelectButton("Archive");
        Run("press Cross; wait 2");
        PointAt(story.backIssues[8]);
        Run("press Cross; wait 1");
        Assert.True(story.warningOverlay.activeSelf);
        Assert.Equal(Localization.GetString(story.archiveWarningLanding.tag), story.warningOverlay.GetComponentInChildren<UnityEngine.UI.Text>().text);
        // Cross closes the warning, one Circle leaves the archive and another closes the pause
        // menu; 40 frames let the time scale ramp back.
        Run("press Cross; wait 1; press Circle; wait 2; press Circle; wait 40");
        Assert.False(SteadyCam.isPaused);

        // in space it opens the decoder
        Run("axis R2 1");
        // R2 is held until the robot has left its planet, for at most 600 frames.
        Until(() => WalkControl.Instance.landedPlanet == null, 600);
        Run("axis R2 0; wait 60; press Option; wait 40");
        SelectButton("Archive");
        Run("press Cross; wait 2");
        PointAt(story.backIssues[8]);
        Run("press Cross; wait 2");
        Decoder decoder = story.codeBreaker.GetComponent<Decoder>();
        Assert.True(Open(story.codeBreaker));
        if (!decoder.initialize)
        {
            Run("press Cross; wait 1");
        }
        int first = CurrentSet(decoder);
        // R1 moves the highlight to another knob set and L1 brings it back to the same one.
        Run("press R1; wait 1");
        Assert.NotEqual(first, CurrentSet(decoder));
        Run("press L1; wait 1");
        Assert.Equal(first, CurrentSet(decoder));
        // Diacritics are removed so that the plain text can be compared letter by letter with the
        // decoder's character sets.
        SolveCipher(decoder, Localization.RemoveDiacritics(story.archives[8].GetLocalizedContent()));

        Assert.True(story.archives[8].unlocked);
        Assert.Contains("ArchiveUnlocked8:1", SaveFile);
        bool achieved;
        Steamworks.SteamUserStats.GetAchievement("M_AllChaptersUnlocked", out achieved);
        Assert.True(achieved);
        Assert.Equal(story.archives[8].GetLocalizedTitle(), story.backIssues[8].titleText.text);

        // its diorama pages advance on Cross, with the story music, and return to the game
        GameObject page = story.chapterPages[8];
        // Collected when the page opens. The first Cross fades in the first text, and the loop
        // presses Cross texts.Length more times, one more than the remaining texts, which closes
        // the page.
        CanvasGroup[] texts = page.GetComponentsInChildren<CanvasGroup>();
        Assert.True(Open(page));
        Assert.True(MusicManager.Instance.backstoryMusic.isPlaying);
        Run("press Cross; wait 70");
        Assert.True(texts[0].alpha >= 1f);
        for (int i = 1; i <= texts.Length; i++)
        {
            Run("press Cross; wait 70");
        }
        Assert.False(page.GetComponent<UIAnimator>().isEnabled);
        Assert.False(SteadyCam.isPaused);
        Assert.False(MusicManager.Instance.backstoryMusic.isPlaying);
        Assert.Empty(Engine.Exceptions);
    }

    static T Private<T>(object o, string field)
    {
        // Reads a non-public instance field by name. A missing field or a field of another type
        // makes this throw.
        return (T)o.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
    }

    static MObject Voice(VocalizationManager.VocalizationSet set, VocalizationManager.VocalizationType type)
    {
        // Indexed by the VocalizationType value, so the enum must run thinking, identify,
        // celebrate, worry, ouch in that order.
        return new[] { set.thinkingClips, set.identifyClips, set.celebrateClips, set.worryClips, set.ouchClips }[(int)type];
    }

    [Fact]
    public void RobotThoughtsShowWordBubblesThatWaitForCrossWithVoicesAndPosesAndTheWatcherWhenItSpeaks()
    {
        StartGame("uiScale:100");
        RobotThoughts thoughts = RobotThoughts.Instance;
        Until(() => thoughts.currentWordBubble != null, 600);
        foreach (RobotThoughts.NarrativeThought line in thoughts.introDialog.thoughts)
        {
            WordBubble bubble = thoughts.currentWordBubble;
            Assert.True(RobotThoughts.waitForDialog);
            Until(() => bubble.buttonPrompt.gameObject.activeSelf, 600);
            Assert.Equal(Localization.GetString(line.locTag), bubble.text.text);
            Assert.Equal(line.poseType, Private<PoseController.PoseType>(PoseController.Instance, "currentPose"));
            MHandle voice = Private<MHandle>(VocalizationManager.Instance, "lastVocalization");
            Assert.Same(Voice(VocalizationManager.Instance.voxSets[0], line.vocalization), voice.sound);
            // Thirty frames without Cross leave the bubble in place: it waits for the press.
            Run("wait 30");
            Assert.NotNull(bubble);
            Run("press Cross; wait 2");
            // Checked with == rather than Assert.Null, because Unity's equality makes a destroyed
            // object compare equal to null while the reference itself is not null.
            Assert.True(bubble == null);
        }
        Assert.False(RobotThoughts.waitForDialog);

        // the watcher comes for its lines and leaves after them
        thoughts.TryPlayNarrativeThoughts(thoughts.finalWatcherDialog[0].thoughts);
        Run("wait 2");
        Assert.NotNull(Watcher.activeWatcher);
        RobotThoughts.NarrativeThought watcherLine = thoughts.finalWatcherDialog[0].thoughts[0];
        Assert.Equal(RobotThoughts.DialogSpeaker.Watcher, watcherLine.speaker);
        Assert.Same(Voice(VocalizationManager.Instance.watcherSet, watcherLine.vocalization),
            Private<MHandle>(VocalizationManager.Instance, "lastVocalization").sound);
        Until(() => thoughts.currentWordBubble.buttonPrompt.gameObject.activeSelf, 600);
        Run("press Cross");
        Until(() => Watcher.activeWatcher == null, 10);
        Assert.Empty(Engine.Exceptions);
    }

    // A won story opens the decoder on Option; after it the pause menu opens again, and the issue's pages open
    // from the archive and return to it
    [Fact]
    public void AWonStoryOpensTheDecoderOnOptionThenThePauseMenuAndArchivePagesReturnToTheArchive()
    {
        Returning("DecoderTutorialCompleted:1");
        StoryManager story = StoryManager.Instance;
        // An awarded story makes Option open the decoder instead of the pause menu. It starts with
        // 4 codes locked, so one round of SolveCipher unlocks issue 0.
        CollectionManager.Instance.AwardNewCollectible(CollectionManager.CollectionType.Story);
        Run("press Option; wait 40");
        Assert.True(Open(story.codeBreaker));
        Assert.Equal(4, story.codeBreaker.GetComponent<Decoder>().codesLockedCount);
        SolveCipher(story.codeBreaker.GetComponent<Decoder>(), Localization.RemoveDiacritics(story.archives[0].GetLocalizedContent()));
        Assert.True(story.archives[0].unlocked);
        // Three Crosses go through the won issue's pages. The remaining thoughts are then cleared,
        // for at most 100 presses, before the pause menu can open.
        Run("press Cross; wait 70; press Cross; wait 70; press Cross; wait 300");
        for (int i = 0; i < 100 && RobotThoughts.waitForDialog; i++)
        {
            Run("press Cross; wait 5");
        }

        Run("press Option; wait 40");
        Assert.True(Open(SteadyCam.Instance.pauseOverlay));
        SelectButton("Archive");
        Run("press Cross; wait 20");
        PointAt(story.backIssues[0]);
        Run("press Cross; wait 2");
        Assert.True(Open(story.chapterPages[0]));
        Assert.True(MusicManager.Instance.backstoryMusic.isPlaying);
        // Opened from the archive, the pages close after three Crosses back into the archive, and
        // the story music stops.
        Run("press Cross; wait 70; press Cross; wait 70; press Cross; wait 70");
        Assert.False(story.chapterPages[0].activeSelf);
        Assert.True(Open(story.archiveParent));
        Assert.False(MusicManager.Instance.backstoryMusic.isPlaying);
        Assert.Empty(Engine.Exceptions);
    }
}
