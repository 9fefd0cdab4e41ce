/*
 * Tracks story progress. Collected segments fill a list of archives in order, and each full
 * archive can be decoded and unlocked to show its chapter page. The segment count and the
 * per-archive unlock flags are loaded from and saved to SaveGameManager. UpdateArchiveProgress
 * recomputes every archive's completion from that single count and refreshes the back-issue
 * buttons built in Start. Unlocking goes through the code breaker, then shows the chapter page,
 * saves and queues a robot reaction; the class also builds random monster names and shows warning
 * overlays that take controller selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class StoryManager : MonoBehaviour
{
    public static StoryManager Instance;

    /// <summary>
    /// chapterCount is compared with issue numbers to award the all-chapters milestone;
    /// segmentsPerArchive is the number of segments that fills one archive.
    /// </summary>
    public static int chapterCount = 9;
    public static int segmentsPerArchive = 1;
    private int segmentsCollected = 0;


    public UnityEngine.GameObject[] chapterPages;
    public UnityEngine.GameObject archivePrefab;
    public UnityEngine.UI.Text statusText;
    public UnityEngine.UI.Text objectiveText;
    public UnityEngine.UI.Text storyText;
    public UnityEngine.UI.Text promptText;
    public UnityEngine.GameObject archiveReader;
    public UnityEngine.UI.Text archiveReaderTitle;
    public UnityEngine.UI.Text archiveReaderIssue;
    public UnityEngine.UI.Text archiveReaderContent;
    public UnityEngine.GameObject codeBreaker;
    public UnityEngine.GameObject archiveParent;
    public UnityEngine.GameObject warningOverlay;
    private int displayedPopulation = 0;
    private int currentPlanetPopulation = 0;
    private string planetName;
    private string characterName;

    public int latestArchiveIndexUnlocked;

    public Sprite continueSprite;
    public Sprite backSprite;

    public Camera isolationCamera;

    IEnumerator Start()
    {
        // One button per archive is cloned from the scene template under the template's parent,
        // and the template is then destroyed. backIssues must be filled before
        // UpdateArchiveProgress runs, because that method refreshes those buttons.
        segmentsCollected = SaveGameManager.Instance.GetSaveDataInt(SaveGameManager.SaveData.StorySegmentsCollected);
        for (int i = 0; i < archives.Count; i++)
        {
            Archive archive = archives[i];

            GameObject issueButton = Instantiate(archivePrefab);
            issueButton.transform.SetParent(archivePrefab.transform.parent);

            issueButton.GetComponent<BackIssueButton>().ConfigureBackIssue(i, archive);
            issueButton.SetActive(true);
            issueButton.transform.localScale = Vector3.one;
            backIssues.Add(issueButton.GetComponent<BackIssueButton>());



            archives[i].issueNumber = i;
        }

        Destroy(archivePrefab);

        UpdateArchiveProgress();

        // The platform button sprites are fetched only after PlatformManager reports it is
        // configured, checking once per frame.
        while (!PlatformManager.Instance.configured) { yield return null; }

        continueSprite = PlatformManager.Instance.GetPlatformSpecificButton(PlatformManager.GenericButtonType.Cross);
        backSprite = PlatformManager.Instance.GetPlatformSpecificButton(PlatformManager.GenericButtonType.Circle);
    }

    void Awake()
    {
        // Instance is set in Awake so other scene objects can use it from their own Start onward.
        Instance = this;
    }

    public float GetStoryProgress()
    {
        // Returns the fraction of all segments collected: with 1 segment per archive and 9
        // archives, 3 segments give 3/9, about 0.33.
        return (float)segmentsCollected / (float)(segmentsPerArchive * archives.Count);
    }

    public int GetChaptersUnlocked()
    {        
        int progress = 0;
        foreach (Archive archive in archives)
        {
            if (archive.unlocked)
            {
                progress += 1;
            }
        }
        return progress;
    }

    public int GetChaptersAvailable()
    {
        int progress = 0;
        foreach (Archive archive in archives)
        {
            if (archive.completion == segmentsPerArchive)
            {
                progress += 1;
            }
        }
        return progress;
    }

    public LocalizedString[] warpTitles;

    public string GetLatestWarpHeadline()
    {
        // The unlocked count indexes warpTitles directly, so the array needs one more entry than
        // there are archives to cover the fully unlocked case.
        return Localization.GetString(warpTitles[GetChaptersUnlocked()].tag);
    }

    /// <summary>
    /// Returns the highest-index archive that is full but still locked, and records its index. When
    /// none qualifies, IndexOf(null) yields -1 as long as the list holds no null entries.
    /// </summary>
    public Archive GetLatestLockedArchive()
    {
        Archive latestArchive = null;

        foreach (Archive archive in archives)
        {
            if (archive.completion == segmentsPerArchive)
            {
                if (archive.unlocked == false)
                {
                    latestArchive = archive;
                }
            }
        }
        latestArchiveIndexUnlocked = archives.IndexOf(latestArchive);
        return latestArchive;
    }

    /// <summary>
    /// Uses the same test as GetLatestLockedArchive but returns the first match in list order.
    /// </summary>
    public Archive GetEarliestLockedArchive()
    {
        foreach (Archive archive in archives)
        {
            if (archive.completion == segmentsPerArchive)
            {
                if (archive.unlocked == false)
                {
                    return archive;
                }
            }
        }
        return null;
    }

    void UpdateArchiveProgress()
    {
        for (int i = 0; i < archives.Count; i++)
        {
            // Unlock flags are read under keys "ArchiveUnlocked0", "ArchiveUnlocked1" and so on,
            // the same keys UnlockBackIssue writes.
            archives[i].unlocked = SaveGameManager.Instance.GetSaveDataBool("ArchiveUnlocked" + i);

            int completion = 0;
            // Archives before the current one are full, the current one gets the remainder, and
            // later ones are empty. With 2 segments per archive and 5 collected, archives 0 and 1
            // get 2, archive 2 gets 1, and the rest get 0.
            if ((segmentsCollected / segmentsPerArchive) > i)
            {
                completion = segmentsPerArchive;
            }
            else if ((segmentsCollected / segmentsPerArchive) == i)
            {
                completion = segmentsCollected % segmentsPerArchive;
            }
            else
            {
                completion = 0;
            }

            archives[i].completion = completion;


            // After the loop this holds the highest unlocked index; if no archive is unlocked, the
            // field keeps its earlier value.
            if (archives[i].unlocked)
            {
                latestArchiveIndexUnlocked = i;
            }
        }

        foreach (BackIssueButton button in backIssues)
        {
            button.RefreshIssueStatus();
        }
    }

    public int GetSegmentsPerArchive()
    {
        return segmentsPerArchive;
    }

    public int GetNewSegment()
    {
        // The count is raised, archives are recomputed, then the count is stored and the save file
        // written. The return value is the count within the current archive, so 0 means an archive
        // has just filled; with one segment per archive it is always 0.
        segmentsCollected++;

        UpdateArchiveProgress();
        SaveGameManager.Instance.SetSaveDataInt(SaveGameManager.SaveData.StorySegmentsCollected, segmentsCollected);
        SaveGameManager.Instance.UpdateSaveFile();
        return segmentsCollected % segmentsPerArchive;
    }

    public bool NewChapterAvailable()
    {
        foreach(Archive archive in archives)
        {
            if(archive.completion == segmentsPerArchive && !archive.unlocked)
            {
                return true;
            }
        }
        return false;
    }

    [System.Serializable]
    public class Archive
    {
        public LocalizedString title;
        public LocalizedString[] content;

        public int completion;

        public bool unlocked;

        public int issueNumber;

        /// <summary>
        /// Joins every localized paragraph with a space after each, including a trailing space
        /// after the last one.
        /// </summary>
        public string GetLocalizedContent()
        {
            string result = string.Empty;

            foreach (LocalizedString s in content)
            {
                result += Localization.GetString(s.tag)+" ";
            }

            return result;
        }

        public string GetLocalizedTitle()
        {    
            return Localization.GetString(title.tag);
        }
    }

    public List<Archive> archives = new List<Archive>();

    public List<BackIssueButton> backIssues = new List<BackIssueButton>();

    public GameObject watcherPrefab;


    public void ViewBackIssue(int issueNumber, bool firstTime = false)
    {
        // Only issues with a chapter page are shown; the archive list's handler is disabled before
        // the page's handler is enabled, and firstTime sets tempPause on the page's handler.
        if(issueNumber < chapterPages.Length)
        {
            Archive archiveToShow = archives[issueNumber];

            archiveParent.GetComponent<UIControlHandler>().Disable();

            UIControlHandler handler = chapterPages[issueNumber].GetComponent<UIControlHandler>();
            handler.Enable();

            if (firstTime)
            {
                handler.tempPause = true;
            }
        }
        else
        {
            Debug.Log("There is no page set up for this chapter yet...");
        }
    }

    public void OpenCodeBreaker(int issueNumber, string content, string title, bool fromMenu = true)
    {
        archiveParent.GetComponent<UIControlHandler>().Disable();

        codeBreaker.GetComponent<UIControlHandler>().Enable();

        codeBreaker.GetComponent<Decoder>().NewCode(issueNumber, content, title, fromMenu);
    }

    /// <summary>
    /// The steps run in order: hide the code breaker, show the page, mark and save the unlock flag,
    /// refresh progress, queue the robot response, then write the save file.
    /// </summary>
    public void UnlockBackIssue(int issueNumber)
    {
        Debug.Log("Unlock issue "+ issueNumber);
        codeBreaker.SetActive(false);

        ViewBackIssue(issueNumber, true);
        archives[issueNumber].unlocked = true;
        SaveGameManager.Instance.SetSaveDataBool("ArchiveUnlocked" + issueNumber, true);

        UpdateArchiveProgress();

        StartCoroutine(QueueForStoryThoughts());
        SaveGameManager.Instance.UpdateSaveFile();

        // Only the index is checked, so unlocking issue 8 when chapterCount is 9 awards the
        // milestone.
        if(issueNumber + 1 == chapterCount)
        {
            MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_AllChaptersUnlocked);
        }
    }

    IEnumerator QueueForStoryThoughts()
    {
        // Waits for the pause to end and sets waitForDialog, then plays the story response after
        // 1.5 seconds.
        while (SteadyCam.isPaused)
        {
            yield return null;
        }

        RobotThoughts.waitForDialog = true;
        yield return new WaitForSeconds(1.5f);
        RobotThoughts.Instance.PlayStoryResponse();
    }

    public LocalizedString archiveWarningLanding;
    public LocalizedString archiveWarningPrevious;
    public LocalizedString newString;
    public LocalizedString lockedString;
    public LocalizedString continueString;
    public LocalizedString returnString;
    
    private string[] monsterNameStart =
    {
       "Go", "Mo", "Tra", "Ba", "To", "Wa", "Ra", "Ro", "Fo", "E", "Ma", "No", "Ti", "Pro", "Ma"
    };

    private string[] monsterNameMiddle =
    {
        "tha","dra", "foe","no","ni","fa","ro","ra","zo","we","te","thra","gra","fra"
    };

    private string[] monsterNameEnd =
    {
        "mog", "rog","ra", "ro", "thra", "kra","den","son","da","do","zen","za","pon","lon","dor","don"
    };
    

    /// <summary>
    /// Joins one piece from each list, e.g. "Go", "tha" and "mog" give "Gothamog". The integer
    /// Random.Range excludes its upper bound, so every entry can be picked; "Ma" appears twice in
    /// the start list and so is drawn twice as often.
    /// </summary>
    public string NewMonsterName()
    {
        string monsterName =
            monsterNameStart[Random.Range(0, monsterNameStart.Length)] +
            monsterNameMiddle[Random.Range(0, monsterNameMiddle.Length)] +
            monsterNameEnd[Random.Range(0, monsterNameEnd.Length)];

        return monsterName;
    }

    public void ShowLandedWarning()
    {
        warningOverlay.SetActive(true);
        // The overlay's first Text gets the localized message, and its first Button takes
        // selection so a controller can dismiss it.
        warningOverlay.GetComponentInChildren<Text>().text = Localization.GetString(archiveWarningLanding.tag);
        EventSystem.current.SetSelectedGameObject(warningOverlay.GetComponentInChildren<Button>().gameObject);
    }

    public void ShowOrderWarning()
    {
        warningOverlay.SetActive(true);
        warningOverlay.GetComponentInChildren<Text>().text = Localization.GetString(archiveWarningPrevious.tag);
        EventSystem.current.SetSelectedGameObject(warningOverlay.GetComponentInChildren<Button>().gameObject);
    }

    public void DismissWarning()
    {
        warningOverlay.SetActive(false);
        // Selection returns to the default of the enclosing UIControlHandler rather than staying
        // on the hidden button.
        EventSystem.current.SetSelectedGameObject(warningOverlay.GetComponentInParent<UIControlHandler>().defaultSelection.gameObject);
    }
}
