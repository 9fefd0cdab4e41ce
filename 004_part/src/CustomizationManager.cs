/*
 * Manages the robot's cosmetic parts: which are unlocked, which is equipped in each slot, and how
 * that state is saved. Start collects every child RobotPart, loads one
 * "name,lockedStatus,equipped" line per part and equips the saved choices. The lines come from
 * Steam cloud or from a local Parts.txt, which is created with defaults when missing.
 * MoveSelection, SetPartType and RandomizeAllParts change what is equipped, while
 * UnlockNewRandomPart and a button code entered during warping unlock parts, and each unlock
 * rewrites the save lines to disk and, when available, to the cloud. groupedParts,
 * unlockedPartCount, currentPartIndexes and partButtons are all indexed by the PartType value.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomizationManager : MonoBehaviour {
    public enum PartType {
        head,
        chest,
        hand,
        foot
    }

    /// <summary>
    /// A part that is unlocked by pressing its exact button sequence while warping; Update checks
    /// the sequences.
    /// </summary>
    [System.Serializable]
    public class SecretPart {
        public RobotPart part;
        public List<ConflictManager.ChallengeButtons> sequence = new List<ConflictManager.ChallengeButtons>();
    }

    public static CustomizationManager Instance;

    public Material bodyMaterial;
    public MeshFilter headAttachment;
    public MeshFilter chestAttachment;
    public MeshFilter[] handAttachments;
    public MeshFilter[] footAttachments;

    public Mesh defaultHeadAttachment;
    public Mesh defaultChestAttachment;
    public Mesh defaultHandAttachment;
    public Mesh defaultFootAttachment;

    public LocalizedString discoveredString;
    public LocalizedString[] secretPartStrings;

    /// <summary>
    /// Save lines such as "PartA,1,0", held in memory so a single unlock can edit its own line
    /// before the whole set is written.
    /// </summary>
    private string[] loadedSaveData;

    private List<RobotPart> allParts = new List<RobotPart>();
    /// <summary>
    /// Start fills this in PartType order (head, chest, hand, foot), so groupedParts[(int)type] is
    /// the list for that type.
    /// </summary>
    public List<List<RobotPart>> groupedParts = new List<List<RobotPart>>();
    public List<RobotPart> headParts = new List<RobotPart>();
    public List<RobotPart> chestParts = new List<RobotPart>();
    public List<RobotPart> handParts = new List<RobotPart>();
    public List<RobotPart> footParts = new List<RobotPart>();

    public Light customizationLight;
    private int[] unlockedPartCount = new int[4];

    public PartSelectorButton[] partButtons;
    private PartType currentPartType;
    public GameObject currentPartButton;

    private Rewired.Player player;
    public SecretPart[] secretParts;
    public bool unlockAll = true;
    /// <summary>
    /// Seconds left before a partial code is discarded; each recognised press resets it to one
    /// second.
    /// </summary>
    private float codeTimer = 0;
    /// <summary>
    /// Index of the equipped part within each group, so MoveSelection steps from the part that is
    /// worn.
    /// </summary>
    private int[] currentPartIndexes = new int[4];

    public List<ConflictManager.ChallengeButtons> codeSequence = new List<ConflictManager.ChallengeButtons>();

    /// <summary>
    /// Always returns the path. Only when the file is missing and baseParts is given does it also
    /// reset loadedSaveData to the defaults, and it writes them only when createFile is true.
    /// Called with no arguments it changes nothing.
    /// </summary>
    public string CustomizationSavePath(List<RobotPart> baseParts = null, bool createFile = false) {
        var path = PlatformManager.Instance.GetPlatformSpecificSaveLocation() + "/Parts.txt";

        if (File.Exists(path) == false) {
            if (baseParts != null) {
                loadedSaveData = GetDefaultPartSaveData();
                if (createFile)
                    File.WriteAllLines(path, loadedSaveData);
            }
        }

        return path;
    }

    /// <summary>
    /// Both flags come from startDefault, so a starting part is written "Name,1,1" (unlocked and
    /// equipped) and any other part is written "Name,0,0".
    /// </summary>
    public string[] GetDefaultPartSaveData() {
        var defaultSaveData = new string[allParts.Count];
        for (int i = 0; i < defaultSaveData.Length; i++) {
            defaultSaveData[i] = allParts[i].gameObject.name + "," + (allParts[i].startDefault ? "1" : "0") + "," + (allParts[i].startDefault ? "1" : "0");
        }

        return defaultSaveData;
    }

    /// <summary>
    /// Candidates are parts still at lockedStatus 0 that are not hidden, so secret parts never come
    /// from here. It returns null when none remain. When exactly one remains, the all-parts
    /// milestone is recorded before that part is unlocked. The pick is uniform among the
    /// candidates, and the game save is updated after the parts file.
    /// </summary>
    public RobotPart UnlockNewRandomPart() {
        var readyToUnlock = new List<RobotPart>();

        foreach (var part in allParts) {
            if (part.lockedStatus == 0 && part.hiddenByDefault == false)
                readyToUnlock.Add(part);
        }

        if (readyToUnlock.Count == 0) {
            Debug.Log("We've already collected everything so there's no new parts to unlock");
            return null;
        }

        if (readyToUnlock.Count == 1) {
            Debug.Log("We've unlocked the last part!");
            MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_AllPartsCollected);
        }

        var partToUnlock = readyToUnlock[Random.Range(0, readyToUnlock.Count)];
        UpdateLockStatusForPart(partToUnlock);

        // The discovery thoughts play only while FirstPartCollected is still unset and the walker
        // is ready; this method does not set that flag.
        if (SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstPartCollected) == false && WalkControl.Instance.readyToWalk)
            RobotThoughts.Instance.PlayPartDiscoveredThoughts();

        StatsManager.Instance.IncrementStat(StatsManager.StatType.PartsUnlocked);

        SaveGameManager.Instance.UpdateSaveFile();

        return partToUnlock;
    }

    /// <summary>
    /// Marks the part unlocked, counts it for its type and edits only its save line, keeping the
    /// equipped field: "PartA,0,1" becomes "PartA,1,1". Start reads the "&lt;mesh
    /// name&gt;_revealed" key back for secret parts. The part passed in should still be locked, or
    /// its type is counted twice.
    /// </summary>
    private void UpdateLockStatusForPart(RobotPart partToUnlock) {
        partToUnlock.lockedStatus = 1;
        unlockedPartCount[(int)partToUnlock.partType]++;

        for (var i = 0; i < loadedSaveData.Length; i++) {
            var saveData = loadedSaveData[i].Split(',');
            if (saveData[0] == partToUnlock.gameObject.name) {
                loadedSaveData[i] = saveData[0] + ",1," + saveData[2];
                break;
            }
        }

        SaveGameManager.Instance.SetSaveDataBool(partToUnlock.mesh.name + "_revealed", true);
        SaveDataToDisk();
    }

    /// <summary>
    /// The cloud copy joins every line with a trailing '|', which matches Start's split on '|' with
    /// empty entries removed; the local file gets one line per part.
    /// </summary>
    private void SaveDataToDisk() {
        string saveString = string.Empty;
        for (int i = 0; i < loadedSaveData.Length; i++) {
            saveString += (loadedSaveData[i] + "|");
        }

        File.WriteAllLines(CustomizationSavePath(), loadedSaveData);
        if (SteamController.Instance)
            SteamController.Instance.SaveToSteamCloud(saveString, "partdata.txt");
    }

    void Awake() {
        Instance = this;
    }

    void Start() {
        ////Create list of groupedParts here
        player = WalkControl.player;

        // Adding the lists in enum order is what lets groupedParts be indexed by PartType.
        groupedParts.Add(headParts);
        groupedParts.Add(chestParts);
        groupedParts.Add(handParts);
        groupedParts.Add(footParts);

        var attachments = GetComponentsInChildren<RobotPart>();
        foreach (var attachment in attachments) {
            allParts.Add(attachment);
        }

        string saveData = null;
        // Cloud data is used when Steam is up and the data is non-empty; otherwise the local file
        // is read, created from defaults first if it is absent.
        if (SteamManager.Initialized) {
            saveData = SteamController.Instance.LoadFromSteamCloud("partdata.txt");
            if (string.IsNullOrEmpty(saveData) == false) {
                loadedSaveData = saveData.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
            }
        }
        if (string.IsNullOrEmpty(saveData)) {
            var path = CustomizationSavePath(allParts, true);
            loadedSaveData = File.ReadAllLines(path);
        }

        // Each line needs three comma fields. Lines naming no current part are skipped, parts with
        // no line keep their scene lockedStatus, and SingleOrDefault throws if two parts share a
        // name. Equipped parts are put on without sound.
        foreach (string savedAttach in loadedSaveData) {
            var partData = savedAttach.Split(',');
            var attachment = allParts.Where(x => x.gameObject.name == partData[0]).SingleOrDefault();

            if (attachment != null) {
                attachment.lockedStatus = int.Parse(partData[1]);
                if (attachment.lockedStatus == 1)
                    unlockedPartCount[(int)attachment.partType]++;

                if (partData[2] == "1") {
                    SetPart(attachment, false);
                }
            }
        }

        // Secret parts take their state from the "_revealed" save key, defaulting to 0 (locked),
        // which overrides anything read above.
        foreach (var secretPart in secretParts) {
            secretPart.part.lockedStatus = SaveGameManager.Instance.GetSaveDataInt(secretPart.part.mesh.name + "_revealed", 0);
        }
    }

    /// <summary>
    /// Steps the index for the current type with wrap-around: with five parts, index 4 plus 1
    /// becomes 0 and index 0 minus 1 becomes 4. Locked parts are skipped by recursing in the same
    /// direction, which ends only if the type has at least one unlocked part or unlockAll is set.
    /// </summary>
    public void MoveSelection(int dir) {
        Debug.Log("Move selection " + dir);
        StartCoroutine(ReselectCurrentButton());
        currentPartIndexes[(int)currentPartType] += dir;
        currentPartIndexes[(int)currentPartType] = mod(currentPartIndexes[(int)currentPartType], groupedParts[(int)currentPartType].Count);
        var selectedPart = groupedParts[(int)currentPartType][currentPartIndexes[(int)currentPartType]];

        if (selectedPart.lockedStatus == 1 || unlockAll) {
            SetPart(selectedPart, true);
            string originalString = Localization.GetString(selectedPart.locString.tag);
            // Insert(1, ...) closes the colour and size tags after the first character, so only
            // the initial letter is large and red: "Visor" becomes
            // "<Color=#ff0000ff><size=90>V</size></color>isor". The localized string must not be
            // empty.
            string stringWithColor = "<Color=#ff0000ff><size=90>" + originalString.Insert(1, "</size></color>");
            currentPartButton.GetComponent<PartSelectorButton>().label.text = stringWithColor;
        }
        else {
            MoveSelection(dir);
        }
    }

    /// <summary>
    /// Draws one unlocked part per type. Each type needs at least one unlocked part, or indexing
    /// the empty list throws. Only the head change plays a sound.
    /// </summary>
    public void RandomizeAllParts() {
        var head = headParts.Where(x => x.lockedStatus == 1).ToList();
        var hand = handParts.Where(x => x.lockedStatus == 1).ToList();
        var chest = chestParts.Where(x => x.lockedStatus == 1).ToList();
        var foot = footParts.Where(x => x.lockedStatus == 1).ToList();

        var headRand = head[Random.Range(0, head.Count)];
        var handRand = hand[Random.Range(0, hand.Count)];
        var chestRand = chest[Random.Range(0, chest.Count)];
        var footRand = foot[Random.Range(0, foot.Count)];

        SetPart(headRand, true);
        SetPart(handRand);
        SetPart(chestRand);
        SetPart(footRand);
    }

    /// <summary>
    /// Applies a part's mesh to every attachment of its type, with a particle flash and an optional
    /// sound. It also updates the label, syncs the index and sets the default flag, and hands and
    /// feet use one mesh across all their attachments.
    /// </summary>
    void SetPart(RobotPart newPart, bool playSFX = false) {
        PartType partType = newPart.partType;
        Mesh part = newPart.mesh;

        if (partType == PartType.head) {
            headAttachment.mesh = part;
            headAttachment.GetComponentInChildren<UnscaledTimeParticle>().PlayParticles();
            if (playSFX) {
                AudioManager.Instance.uiEquipPart_head.Play2D(0, -1, 1, 0);
            }
        }
        if (partType == PartType.chest) {
            chestAttachment.mesh = part;
            chestAttachment.GetComponentInChildren<UnscaledTimeParticle>().PlayParticles();
            if (playSFX)
                AudioManager.Instance.uiEquipPart_chest.Play2D(0, -1, 1, 0);
        }
        if (partType == PartType.hand) {
            foreach (var hand in handAttachments) {
                hand.mesh = part;
                hand.GetComponentInChildren<UnscaledTimeParticle>().PlayParticles();
            }
            if (playSFX)
                AudioManager.Instance.uiEquipPart_arms.Play2D(0, -1, 1, 0);
        }
        if (partType == PartType.foot) {
            foreach (var foot in footAttachments) {
                foot.mesh = part;
                foot.GetComponentInChildren<UnscaledTimeParticle>().PlayParticles();
            }
            if (playSFX)
                AudioManager.Instance.uiEquipPart_legs.Play2D(0, -1, 1, 0);
        }

        string originalString = Localization.GetString(newPart.locString.tag);
        string stringWithColor = "<Color=#ff0000ff><size=90>" + originalString.Insert(1, "</size></color>");
        partButtons[(int)partType].label.text = stringWithColor;
        currentPartIndexes[(int)partType] = groupedParts[(int)partType].IndexOf(newPart);

        SetNewDefault(newPart);
    }

    /// <summary>
    /// Leaves exactly one isDefault part per type; SaveAllData writes this flag as the equipped
    /// field.
    /// </summary>
    private void SetNewDefault(RobotPart newPart) {
        var partList = groupedParts[(int)newPart.partType];
        foreach (var part in partList) {
            part.isDefault = false;
        }

        newPart.isDefault = true;
    }

    /// <summary>
    /// The selection is restored at end of frame, after the current frame's UI handling has run.
    /// </summary>
    IEnumerator ReselectCurrentButton() {
        yield return new WaitForEndOfFrame();
        EventSystem.current.SetSelectedGameObject(currentPartButton.gameObject);
    }

    public void SetPartType(PartType newType, GameObject partButton) {
        currentPartType = newType;
        currentPartButton = partButton;
    }

    private void UIEnabled() {
        UpdatePartCounts();
        SteadyCam.Instance.CustomizationView(true);
        StartCoroutine(TransitionBodyOutline(true));
    }

    private void UIDisabled() {
        SaveAllData();
        SteadyCam.Instance.CustomizationView(false);
        StartCoroutine(TransitionBodyOutline(false));
    }

    /// <summary>
    /// Rebuilds every line from live state in allParts order and replaces loadedSaveData, so all
    /// unlocks and equipped choices made since loading are written.
    /// </summary>
    void SaveAllData() {
        Debug.Log("Saving all parts data");
        var newSaveData = new string[allParts.Count];
        for (int i = 0; i < newSaveData.Length; i++) {
            newSaveData[i] = allParts[i].gameObject.name + "," + allParts[i].lockedStatus + "," + (allParts[i].isDefault ? "1" : "0");
        }
        loadedSaveData = newSaveData;

        SaveDataToDisk();
    }

    /// <summary>
    /// The total counts parts that are visible by default or already unlocked, so hidden secret
    /// parts show up only once found. Example: six head parts, one hidden and locked and three
    /// unlocked, read 3/5.
    /// </summary>
    private void UpdatePartCounts() {
        for (var i = 0; i < partButtons.Length; i++) {
            var countText = partButtons[i].transform.FindChild("Count").GetComponent<Text>();
            var totalPartCount = 0;
            foreach (var item in groupedParts[i]) {
                if (item.hiddenByDefault == false || item.lockedStatus != 0) {
                    totalPartCount++;
                }
            }

            var nonWesternFont = Localization.Instance.CheckNonWesternFont(Localization.FontContext.UI);
            if (nonWesternFont != null)
                countText.font = nonWesternFont;

            countText.text = "<Color=#ff0000ff><size=45>" + unlockedPartCount[i] + "</size></color>/<Color=#ff0000ff><size=45>" + totalPartCount + "</size></color> " + Localization.GetString(discoveredString.tag);
        }
    }

    /// <summary>
    /// Fades the light over one second of unscaled time from its current intensity to 8 or to 0;
    /// Lerp clamps the timer's overshoot past 1. The parts tutorial note is shown once, after
    /// whichever transition finishes first.
    /// </summary>
    IEnumerator TransitionBodyOutline(bool toWhite) {
        var currentLight = customizationLight.intensity;
        float targetLight = toWhite ? 8 : 0;

        var timer = 0.0f;

        while (timer < 1) {
            timer += Time.unscaledDeltaTime;
            customizationLight.intensity = Mathf.Lerp(currentLight, targetLight, timer);
            yield return null;
        }

        if (SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.PartsTutorialCompleted) == false) {
            NotificationUIManager.Instance.ShowFullStopNotification(Localization.GetString(NotificationUIManager.Instance.partsNote.tag));
            SaveGameManager.Instance.SetSaveDataBool(SaveGameManager.SaveData.PartsTutorialCompleted, true);
        }
    }

    /// <summary>
    /// C# % keeps the sign of x, so adding m before a second % brings negatives into 0 to m-1:
    /// mod(-1, 5) is (-1 + 5) % 5 = 4. An m of 0 throws.
    /// </summary>
    int mod(int x, int m) {
        return (x % m + m) % m;
    }

    /// <summary>
    /// Code entry runs only while warping. The first four ChallengeButtons values are read as
    /// actions named after the enum, and each press appends to codeSequence and restarts the
    /// one-second timer. A still-locked secret part matches only when the whole sequence equals its
    /// own in length and order. A wrong press is cleared only by the timeout, which counts scaled
    /// time.
    /// </summary>
    void Update() {
        if (SystemManager.isWarping) {
            if (player.GetAnyButtonDown()) {
                var buttonCount = 4;
                for (var i = 0; i < buttonCount; i++) {
                    if (player.GetButtonDown(((ConflictManager.ChallengeButtons)i).ToString())) {
                        codeSequence.Add((ConflictManager.ChallengeButtons)i);
                        codeTimer = 1.0f;
                    }
                }

                for (var i = 0; i < secretParts.Length; i++) {
                    if (secretParts[i].part.lockedStatus == 0 && codeSequence.Count == secretParts[i].sequence.Count) {
                        bool match = true;
                        for (int x = 0; x < codeSequence.Count; x++) {
                            if (codeSequence[x] != secretParts[i].sequence[x])
                                match = false;
                        }

                        // Unlocking sets lockedStatus to 1, so the same code cannot match this
                        // part again.
                        if (match) {
                            NotificationUIManager.Instance.ShowNotification(Localization.GetString(secretPartStrings[(int)secretParts[i].part.partType].tag), 4.0f, PlatformManager.GenericButtonType.nullButton);
                            UpdateLockStatusForPart(secretParts[i].part);
                            Debug.Log("Matching code! Unlock the stuff now");
                        }
                    }
                }
            }

            codeTimer -= Time.deltaTime;
            if (codeTimer <= 0) {
                codeSequence.Clear();
            }
        }
    }
}
