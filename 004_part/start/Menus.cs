// The main game scene's menus (the pause menu and what opens from it), as the scene holds them: each menu a
// UIControlHandler + UIAnimator whose buttons stand in a column (UIButton on each: Circle goes back), the buttons'
// listeners as the scene's persistent calls, the robot's part attachments and parts, the code breaker and the
// chapter pages, and the dialog lines the game plays.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// The pause menu is built first, because every other menu is made through Sub with the pause
    /// menu as the one Circle returns to.
    /// </summary>
    static partial void Menus(Transform ui, SteadyCam steady, SettingsManager settings, StoryManager story, CustomizationManager custom, WalkControl robot)
    {
        UIControlHandler pause = steady.pauseOverlay.GetComponent<UIControlHandler>();
        pause.isRootMenu = true;
        // The pause menu is not made through Sub, so it gets its ClosingClip here.
        Add(steady.pauseOverlay, typeof(ClosingClip));
        GameObject sets = settings.transform.Find("SettingsMenu").gameObject;
        // UIAnimator and UIControlHandler must be on the settings menu before Sub, which reads
        // both with GetComponent.
        Add(sets, typeof(UIAnimator));
        Add(sets, typeof(UIControlHandler));
        UIControlHandler settingsMenu = Sub(sets, pause, settings.gameObject);
        UIControlHandler parts = Sub(steady.partsOverlay, pause, custom.gameObject);
        // The archive has no notifier, so its animator tells nobody that it opened or closed.
        UIControlHandler archive = Sub(steady.storyOverlay, pause, null);
        Rename(archive.defaultSelection, "Back");
        // Open finds a button by its place among the pause menu's Buttons in hierarchy order. The
        // indices 0, 1 and 2 hold only while Settings, Parts and Archive are its first three
        // Buttons, in that order.
        Column(pause, new[] { Rename(pause.defaultSelection, "Settings"), Btn("Parts", pause), Btn("Archive", pause) });
        Open(pause, 0, settingsMenu);
        Open(pause, 1, parts);
        Open(pause, 2, archive);

        // settings: the toggles and buttons the SettingsManager reads and is called by
        Toggle[] toggles = { settings.invertFlightCamYToggle, settings.invertFlightCamXToggle, settings.invertFlightYToggle,
            settings.invertFlightXToggle, settings.invertPlanetXToggle };
        UnityAction<bool>[] flips = { settings.ToggleInvertVerticalFlightCam, settings.ToggleInvertHorizontalFlightCam,
            settings.ToggleInvertVerticalFlight, settings.ToggleInvertHorizontalFlight, settings.ToggleInvertHorizontalPlanet };
        // The toggle at index i is wired to the action at index i, so the two arrays must keep the
        // same order.
        for (int i = 0; i < 5; i++)
        {
            toggles[i].onValueChanged.AddListener(flips[i]);
        }
        Button music = Btn("Music", settingsMenu), sfx = Btn("SFX", settingsMenu), scale = Btn("UIScale", settingsMenu), over = Btn("StartOver", settingsMenu);
        // With false, each display keeps its local position, rotation and scale under the button
        // instead of its world ones.
        settings.musicDisplay.transform.SetParent(music.transform, false);
        settings.sfxDisplay.transform.SetParent(sfx.transform, false);
        settings.difficultyButton.GetComponent<Button>().onClick.AddListener(settings.CycleDifficulty);
        music.onClick.AddListener(settings.CycleMusicVolume);
        sfx.onClick.AddListener(settings.CycleSFXVolume);
        scale.onClick.AddListener(() => settings.scalingUI.SetActive(true));
        settings.scalingUI.GetComponent<UIScaler>().previousSelect = scale.gameObject;
        over.onClick.AddListener(settings.StartOver);
        // Column replaces the whole navigation of every item, including the toggles and the
        // difficulty button, and gives UIButton to any item that lacks one.
        Column(settingsMenu, new Selectable[] { toggles[0], toggles[1], toggles[2], toggles[3], toggles[4], settings.difficultyButton, music, sfx, scale, over });
        settingsMenu.defaultSelection = toggles[0];

        // customisation: the robot's attachments, the parts (three of each type, the first worn at first; one secret
        // head) and a part button per type, whose left and right neighbours turn its parts
        MeshFilter[] on = new MeshFilter[6];
        // The indices used below follow this order: 0 head, 1 chest, 2 and 3 hands, 4 and 5 feet.
        GameObject[] at = { robot.head, robot.upperBody, robot.leftArm, robot.rightArm, robot.feet[0], robot.feet[1] };
        for (int i = 0; i < 6; i++)
        {
            on[i] = Go("Attachment", at[i], typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshFilter>();
            Go("Sparkle", on[i], typeof(ParticleSystem), typeof(UnscaledTimeParticle));
        }
        custom.headAttachment = on[0];
        custom.chestAttachment = on[1];
        custom.handAttachments = new[] { on[2], on[3] };
        custom.footAttachments = new[] { on[4], on[5] };
        custom.customizationLight = Make<Light>("CustomizationLight", custom);
        custom.unlockAll = false; // only the parts found can be worn
        Selectable[] partButtons = new Selectable[4];
        custom.partButtons = new PartSelectorButton[4];
        string[] types = { "Head", "Chest", "Arms", "Legs" };
        for (int t = 0; t < 4; t++)
        {
            for (int i = 0; i < 3; i++)
            {
                // The name is the type plus a letter: t = 1, i = 2 gives "ChestC".
                RobotPart part = Make<RobotPart>(types[t] + (char)('A' + i), custom);
                // t is cast to PartType, so types and the four part lists below must follow the
                // same order.
                part.partType = (CustomizationManager.PartType)t;
                part.mesh = new Mesh { name = part.gameObject.name };
                part.startDefault = i == 0;
                part.locString = Tag("part_" + part.gameObject.name);
                // The array is built anew on each pass only to pick the list for type t.
                new[] { custom.headParts, custom.chestParts, custom.handParts, custom.footParts }[t].Add(part);
            }
            // Head reuses the parts menu's default selection; the other three types get new
            // buttons.
            Selectable button = t == 0 ? parts.defaultSelection : Make<Button>(types[t], parts);
            button.gameObject.name = types[t];
            PartSelectorButton selector = Add(button.gameObject, typeof(PartSelectorButton)).GetComponent<PartSelectorButton>();
            selector.partType = (CustomizationManager.PartType)t;
            selector.label = Make<Text>("Label", button);
            Make<Text>("Count", button);
            selector.arrows = new[] { Go("ArrowLeft", button), Go("ArrowRight", button) };
            custom.partButtons[t] = selector;
            partButtons[t] = button;
        }
        // Column replaces each button's whole navigation, so left and right are set after it.
        Column(parts, partButtons);
        for (int t = 0; t < 4; t++)
        {
            partButtons[t].navigation.selectOnLeft = Turner("Left", partButtons[t], -1);
            partButtons[t].navigation.selectOnRight = Turner("Right", partButtons[t], 1);
        }
        // Added after the loop, the secret part comes after HeadA to HeadC in the head list.
        RobotPart secret = Make<RobotPart>("HeadSecret", custom);
        secret.mesh = new Mesh { name = "HeadSecret" };
        secret.hiddenByDefault = true;
        secret.locString = Tag("part_HeadSecret");
        custom.headParts.Add(secret);
        custom.secretParts = new[] { new CustomizationManager.SecretPart { part = secret } };
        // The secret head's sequence is the four buttons in this order: Cross, Circle, Square,
        // Triangle.
        custom.secretParts[0].sequence.AddRange(new[] { ConflictManager.ChallengeButtons.Cross, ConflictManager.ChallengeButtons.Circle,
            ConflictManager.ChallengeButtons.Square, ConflictManager.ChallengeButtons.Triangle });

        // the story archive: its back issues (made from the archive prefab) are buttons in a column under Back; the warning
        // inside it; the code breaker with its five cipher knobs; a chapter page per issue, its text boxes shown one by one
        Add(story.archivePrefab, typeof(Button));
        Add(story.archivePrefab, typeof(UIButton));
        story.archiveParent = steady.storyOverlay;
        Add(story.archiveParent, typeof(ColumnLayout));
        story.archiveParent.transform.localPosition = new Vector3(400f, 0f, 0f); // beside the pause menu, which closes as it opens
        story.warningOverlay = Go("Warning", archive);
        story.warningOverlay.SetActive(false);
        Make<Text>("Text", story.warningOverlay);
        Btn("Ok", story.warningOverlay.transform).onClick.AddListener(story.DismissWarning);
        story.codeBreaker = Menu("CodeBreaker", ui);
        Decoder decoder = Add(story.codeBreaker, typeof(Decoder)).GetComponent<Decoder>();
        // The code breaker goes back to the archive and is its own notifier.
        Rename(Sub(story.codeBreaker, archive, story.codeBreaker).defaultSelection, "Back");
        decoder.knobParent = Go("Knobs", story.codeBreaker).transform;
        for (int i = 0; i < 5; i++)
        {
            Transform knob = Go("Knob" + i, decoder.knobParent).transform;
            Go("Dial", knob, typeof(Image));
            Go("Highlight", knob, typeof(Image));
        }
        story.chapterPages = new GameObject[StoryManager.chapterCount];
        for (int i = 0; i < story.chapterPages.Length; i++)
        {
            // There is one page per chapter, up to StoryManager.chapterCount.
            GameObject page = story.chapterPages[i] = Menu("Chapter" + i, ui);
            Add(page, typeof(Animator));
            Add(page, typeof(ChapterDiorama));
            Rename(Sub(page, archive, null).defaultSelection, "Page");
            Add(page.GetComponent<UIControlHandler>().defaultSelection.gameObject, typeof(DioramaListener));
            for (int j = 0; j < 2; j++)
            {
                // The key is "diorama_" + page + "_" + box: page 2, box 1 reads "diorama_2_1".
                Make<Text>("Line", Make<CanvasGroup>("TextBox" + j, page)).text = Localization.GetString("diorama_" + i + "_" + j);
            }
            Make<Text>("Text", Go("DioramaContinuePrompt", page));
            // DioramaTextHandler is added last, once the text boxes and the prompt exist.
            Add(page, typeof(DioramaTextHandler));
        }

        // the dialog: the opening lines with poses and voices, the watcher speaking its own lines
        RobotThoughts thoughts = roots.Find(g => g.name == "RobotThoughts").GetComponent<RobotThoughts>();
        thoughts.introDialog.thoughts = new[] {
            new RobotThoughts.NarrativeThought(PoseController.PoseType.LeftArmUp, "", VocalizationManager.VocalizationType.Celebrate) { locTag = "introDialog" },
            new RobotThoughts.NarrativeThought(PoseController.PoseType.BothArmsUp, "", VocalizationManager.VocalizationType.Identify) { locTag = "introDialog2" } };
        foreach (NarrativeThoughtList list in thoughts.finalWatcherDialog)
        {
            // Only the first thought of each list is given to the Watcher.
            list.thoughts[0].speaker = RobotThoughts.DialogSpeaker.Watcher;
        }
    }

    // A menu opened from another, which Circle returns to; its animator tells the notifier it opened and closed
    static UIControlHandler Sub(GameObject menu, UIControlHandler from, GameObject notifier)
    {
        // The menu must already hold a UIControlHandler and a UIAnimator; GetComponent gives null
        // otherwise, and the next lines throw.
        UIControlHandler handler = menu.GetComponent<UIControlHandler>();
        handler.previousScreen = from.gameObject;
        menu.GetComponent<UIAnimator>().notifier = notifier;
        Add(menu, typeof(ClosingClip));
        return handler;
    }

    static void Open(UIControlHandler from, int button, UIControlHandler to)
    {
        // Inactive buttons count too (true). The target is enabled before the origin is disabled.
        from.GetComponentsInChildren<Button>(true)[button].onClick.AddListener(() => { to.Enable(); from.Disable(); });
    }

    static Button Btn(string name, Component menu)
    {
        Button b = Make<Button>(name, menu);
        Add(b.gameObject, typeof(UIButton));
        return b;
    }

    static Selectable Rename(Selectable s, string name)
    {
        s.gameObject.name = name;
        Add(s.gameObject, typeof(UIButton));
        return s;
    }

    // Buttons one under another: up and down go to the neighbours
    static void Column(Component menu, Selectable[] column)
    {
        for (int i = 0; i < column.Length; i++)
        {
            // Each item sits 60 units below the one before, so index 3 is at y = -180.
            column[i].transform.localPosition = new Vector3(0f, -60f * i, 0f);
            // The first item has nothing above it and the last nothing below; the column does not
            // wrap.
            column[i].navigation = new Navigation { mode = Navigation.Mode.Explicit,
                selectOnUp = i > 0 ? column[i - 1] : null, selectOnDown = i + 1 < column.Length ? column[i + 1] : null };
            // Part selector buttons are left without a UIButton.
            if (column[i].GetComponent<UIButton>() == null && column[i].GetComponent<PartSelectorButton>() == null)
            {
                Add(column[i].gameObject, typeof(UIButton));
            }
        }
    }

    // A part button's neighbour: selecting it turns the parts of that type (the scene's event trigger)
    static Selectable Turner(string name, Selectable button, int dir)
    {
        Selectable s = Make<Selectable>(name, button);
        // dir is -1 for the left neighbour and 1 for the right; the parts turn each time the
        // neighbour is selected.
        Add(s.gameObject, typeof(SelectTrigger)).GetComponent<SelectTrigger>().onSelect.AddListener(() => CustomizationManager.Instance.MoveSelection(dir));
        return s;
    }
}

// Unity's EventTrigger with one Select entry, as the parts menu's arrows hold it
public class SelectTrigger : MonoBehaviour, ISelectHandler
{
    public UnityEvent onSelect = new UnityEvent();
    public void OnSelect(BaseEventData eventData) { onSelect.Invoke(); }
}

// Unity's GridLayoutGroup of one column, as the archive menu holds it: its children one under another
public class ColumnLayout : GridLayoutGroup
{
    void LateUpdate()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            // This runs every frame after Update, so children added later also line up 60 units
            // apart, as in Column.
            transform.GetChild(i).localPosition = new Vector3(0f, -60f * i, 0f);
        }
    }
}

// The menus' "Disable" animation: at its end (a quarter second, unscaled) its event calls UIDisabledComplete
public class ClosingClip : MonoBehaviour
{
    /// <summary>
    /// -1 means idle; 0 or more is the seconds since the menu closed.
    /// </summary>
    float closing = -1f;

    void Update()
    {
        bool open = GetComponent<UIAnimator>().isEnabled;
        if (open || closing < 0f)
        {
            // While open, the timer is armed at 0; once closed and idle, it stays at -1 and
            // nothing is sent.
            closing = open ? 0f : closing;
            return;
        }
        // Unscaled time keeps the clip running while the game is paused.
        closing += Time.unscaledDeltaTime;
        if (closing >= 0.25f)
        {
            closing = -1f;
            // This is sent once per closing. SendMessage by default logs an error if nothing on
            // the object receives it.
            SendMessage("UIDisabledComplete");
        }
    }
}

// The photo UI's "FadeIn" and "FadeOut" animations: its canvas group's alpha goes to 1 or 0 in a quarter second, unscaled
public class FadeClips : MonoBehaviour
{
    void Update()
    {
        CanvasGroup group = GetComponent<CanvasGroup>();
        // At 4 per second, alpha goes the full way from 0 to 1 in 0.25 s.
        group.alpha = Mathf.MoveTowards(group.alpha, GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("FadeIn") ? 1f : 0f, Time.unscaledDeltaTime * 4f);
    }
}
