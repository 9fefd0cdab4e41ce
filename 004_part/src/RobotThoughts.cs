/*
 * Plays the robot's dialog as sequences of NarrativeThought entries, shown one at a time as
 * WordBubbles anchored to the speaker, each with a pose and closed only when Cross is pressed
 * while the bubble's button prompt is visible. The Play... methods pick or assemble a thought
 * array from inspector-assigned lists and hand it to TryPlayNarrativeThoughts. That method runs
 * one sequence coroutine at a time and can invoke a callback at the end, often to chain the next
 * event. The static waitForDialog flag stays raised for the whole sequence and, with a five-second
 * cooldown, makes NewWordBubble refuse unheld one-off bubbles. Update lowers that flag if it stays
 * raised with no bubble for more than three seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RobotThoughts : MonoBehaviour
{
    /// <summary>
    /// Singleton reference, overwritten by each Awake.
    /// </summary>
    public static RobotThoughts Instance = null;
    bool waitingForInput = false;
    /// <summary>
    /// Static, so it can be read without the instance. It is raised while a sequence plays and by
    /// MakeLightning, and while raised it blocks unheld bubbles in NewWordBubble.
    /// </summary>
    public static bool waitForDialog = false;

    public GameObject emptyCanvasPrefab;
    public GameObject wordBubblePrefab;
    public GameObject lightningPrefab;

    public WordBubble currentWordBubble;

    bool prepareForFlashback = false;

    public NarrativeThoughtList[] storyResponses;

    /// <summary>
    /// Handle of the running Cooldown coroutine, kept so a new bubble restarts the five-second
    /// window instead of stacking timers.
    /// </summary>
    Coroutine thoughtCooldown;
    bool cooldownActive = false;

    public enum DialogSpeaker
    {
        Player,
        Monster,
        Clone,
        Watcher
    }

    /// <summary>
    /// Seconds that waitForDialog may stay raised with no current bubble before Update clears it.
    /// </summary>
    float emergencyTimeout = 3f;

    private void Awake()
    {
        Instance = this;
        waitingForInput = false;
        waitForDialog = false;
    }

    /// <summary>
    /// Starts a sequence only if none is running. Otherwise the request, callback included, is
    /// dropped unless interrupt is set; then the running sequence stops where it is and its
    /// callback never runs. noSkip is passed on to every bubble.
    /// </summary>
    public void TryPlayNarrativeThoughts(NarrativeThought[] thoughts, bool interrupt = false, System.Action callback = null, bool noSkip = false)
    {
        if(currentThoughts == null)
        {
            currentThoughts = StartCoroutine(NarrativeThoughts(thoughts, callback, noSkip));
        } else if(interrupt)
        {
            StopCoroutine(currentThoughts);
            currentThoughts = StartCoroutine(NarrativeThoughts(thoughts, callback, noSkip));
        }
    }

    /// <summary>
    /// For each thought the coroutine makes sure a Watcher exists if one speaks, picks the anchor,
    /// opens a held bubble and applies the pose, then polls Cross once per frame. Held bubbles skip
    /// the cooldown and dialog checks in NewWordBubble. currentThoughts is cleared before the
    /// callback so the callback can start a new sequence, as PlayExploredNeedFuel does.
    /// </summary>
    IEnumerator NarrativeThoughts(NarrativeThought[] thoughts, System.Action callback = null, bool noSkip = false)
    {
        waitForDialog = true;
        foreach (NarrativeThought n in thoughts)
        {
            if(n.speaker == DialogSpeaker.Watcher && Watcher.activeWatcher == null)
            {
                Debug.Log("Spawning a new watcher");
                GameObject w = Instantiate(StoryManager.Instance.watcherPrefab);
                Watcher.activeWatcher = w.GetComponentInChildren<Watcher>();
                // The new watcher is placed ten units along the robot head's up direction.
                w.transform.position = WalkControl.Instance.head.transform.position + (WalkControl.Instance.head.transform.up * 10);
            }

            Transform speakerAnchor;
            if (n.speaker == DialogSpeaker.Monster || n.speaker == DialogSpeaker.Clone)
            {
                // Monster and Clone lines both speak from the current conflict enemy's head, so
                // that enemy must exist when such a line plays.
                speakerAnchor = ConflictManager.Instance.currentEnemy.head.transform;
            } else if(n.speaker == DialogSpeaker.Watcher)
            {
                speakerAnchor = Watcher.activeWatcher.transform;
            }
            else
            {
                speakerAnchor = WalkControl.Instance.mouth;
            }

            WordBubble bubble = NewWordBubble(n.locTag, speakerAnchor, n.vocalization, true, n.speaker, noSkip);
            PoseController.Instance.MakePose(n.poseType);

            waitingForInput = true;
            while (waitingForInput)
            {
                // A press counts only while the bubble's prompt is active, so presses before the
                // prompt appears are ignored.
                if (WalkControl.player.GetButtonDown("Cross") && currentWordBubble != null && currentWordBubble.buttonPrompt != null && currentWordBubble.buttonPrompt.gameObject.activeSelf)
                {
                    AudioManager.Instance.PlayBubblePress();
                    waitingForInput = false;
                }
                yield return null;
            }

            currentWordBubble.ForceCloseNow();
        }
        waitForDialog = false;
        PoseController.Instance.ExitPose();
        currentThoughts = null;
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Wrapper that lets the inspector hold an array of dialog arrays, because Unity does not
    /// serialize nested arrays directly.
    /// </summary>
    [System.Serializable]
    public class CloneInteraction
    {
        public NarrativeThoughtList[] dialog;
    }

    public CloneInteraction[] storyCloneInteractions;
    public CloneInteraction[] genericCloneInteractions;
    public NarrativeThoughtList[] watcherDialogProgress;

    public NarrativeThoughtList attacked;
    public NarrativeThoughtList apologies;
    public NarrativeThoughtList victoryMonsters;
    public NarrativeThoughtList victoryClones;
    public NarrativeThoughtList damageAssessment;
    public NarrativeThoughtList planetExplored;
    public NarrativeThoughtList planetExploredEarly;

    public NarrativeThoughtList monsterIntros;
    public NarrativeThoughtList monsterChallenges;

    public NarrativeThoughtList landedStart;
    public NarrativeThoughtList landedFollowup;

    public NarrativeThoughtList needFuelLines;
    public NarrativeThoughtList haveFuelLines;

    public NarrativeThoughtList preStoryLines;

    public NarrativeThoughtList[] reLifeChoices;

    public NarrativeThoughtList firstMonsterDialogPart1;
    public NarrativeThoughtList firstMonsterDialogPart2;
    public NarrativeThoughtList firstMonsterVictory;

    public NarrativeThoughtList enemyPlanetLanded;
    public NarrativeThoughtList[] finalWatcherDialog;

    public NarrativeThoughtList returningThoughts;

    public NarrativeThoughtList cloneProximity;
    public NarrativeThoughtList finalHintThoughts;

    Coroutine currentThoughts;

    /// <summary>
    /// One dialog line: the localization tag shown in the bubble, the pose to strike, the sound to
    /// play and who speaks.
    /// </summary>
    [System.Serializable]
    public class NarrativeThought
    {
        public PoseController.PoseType poseType;
        public string thought;
        public string locTag;
        public VocalizationManager.VocalizationType vocalization;
        public DialogSpeaker speaker;

        /// <summary>
        /// Sets pose, text, vocalization and speaker; locTag is not set here.
        /// </summary>
        public NarrativeThought(PoseController.PoseType newPose,  string newThought, VocalizationManager.VocalizationType newVocalization, DialogSpeaker newSpeaker = DialogSpeaker.Player)
        {
            poseType = newPose;
            thought = newThought;
            vocalization = newVocalization;
            speaker = newSpeaker;
        }
    }

    float thoughtTimer = 0;
    float emergencyTimer = 0;
    
    /// <summary>
    /// Counts how long waitForDialog stays raised with no current bubble, and lowers it after
    /// emergencyTimeout so unheld bubbles can appear again. Any frame with a bubble, or with the
    /// flag down, resets the count.
    /// </summary>
    private void Update()
    {
        thoughtTimer -= Time.deltaTime;

        if(waitForDialog && currentWordBubble == null)
        {
            emergencyTimer += Time.deltaTime;
            if(emergencyTimer > emergencyTimeout)
            {
                waitForDialog = false;
                Debug.LogError("This is a good thing... wait for thoughts timed out so we're recovering now...");
            }
        } else
        {
            emergencyTimer = 0;
        }
    }

    public NarrativeThoughtList introDialog;
    public NarrativeThoughtList partDiscoveredThoughts;
    public NarrativeThoughtList partLocatorThoughts;
    public NarrativeThoughtList firstPlanetThoughts;
    public NarrativeThoughtList secondPlanetThoughts;

    public NarrativeThoughtList firstBuildingDestroyed;
    public NarrativeThoughtList firstMissileHit;

    public NarrativeThoughtList[] cloneDefeatedDialog;

    public void PlayOpeningThoughts()
    {
        TryPlayNarrativeThoughts(introDialog.thoughts);
    }

    public void PlayReturningThoughts()
    {
        TryPlayNarrativeThoughts(returningThoughts.thoughts);
    }

    /// <summary>
    /// Pairs a random victory line with a damage line. The damage index is the threat level times
    /// the list length, truncated, so a threat of 0.5 with four entries picks index 2.
    /// </summary>
    public void PlayMonsterVictory(float threatLevel)
    {
        NarrativeThought[] thoughts = new NarrativeThought[]
            {
                GetRandomThought(victoryMonsters), damageAssessment.thoughts[(int)(threatLevel * damageAssessment.thoughts.Length)]
            };
        TryPlayNarrativeThoughts(thoughts);
    }

    public void PlayFirstMonsterVictory()
    {
        // Interrupts whatever is playing and summons lightning when the lines end. The completion
        // flag is saved at once, before the dialog finishes.
        TryPlayNarrativeThoughts(firstMonsterVictory.thoughts, true, MakeLightning);
        SaveGameManager.Instance.SetSaveDataBool(SaveGameManager.SaveData.FirstSystemCompleted, true);
        SaveGameManager.Instance.UpdateSaveFile();
    }

    public void PlayNewStoryAvailable()
    {
        // Threat is read from the landed planet, so one must be set. It indexes damageAssessment
        // the same way as in PlayMonsterVictory.
        float threatLevel = WalkControl.Instance.landedPlanet.GetComponent<PlanetoidSetup>().threatLevelModifier;

        NarrativeThought[] thoughts = new NarrativeThought[]
            {
                GetRandomThought(victoryMonsters), damageAssessment.thoughts[(int)(threatLevel * damageAssessment.thoughts.Length)],
                GetRandomThought(preStoryLines)
            };
        TryPlayNarrativeThoughts(thoughts, true, MakeLightning);
    }

    public void PlayPartDiscoveredThoughts()
    {
        // The new-part notification is chained to the end of the dialog.
        TryPlayNarrativeThoughts(partDiscoveredThoughts.thoughts, false, CollectionManager.Instance.PlayNewPartNotification);
    }

    public void PlayExploredPlanetThoughts()
    {
        NarrativeThoughtList planetThoughts; 
        // A separate early pool of lines is used until the first system is completed.
        if(SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstSystemCompleted))
        {
            planetThoughts = planetExplored;
        } else
        {
            planetThoughts = planetExploredEarly;
        }
        NarrativeThought[] thoughts = new NarrativeThought[]
            {
                GetRandomThought(planetThoughts)
            };
        System.Action c = null;
        // When fuel is short, the need-fuel line plays as a follow-up sequence once this one ends.
        if(!ResourceManager.Instance.SufficientFuel(false))
        {
            c = PlayExploredNeedFuel;
        }
        TryPlayNarrativeThoughts(thoughts, false, c);
    }

    public void PlayExploredNeedFuel()
    {
        NarrativeThought[] thoughts = new NarrativeThought[]
            {
                GetRandomThought(needFuelLines)
            };
        TryPlayNarrativeThoughts(thoughts);
    }

    public void PlayFuelAcquired()
    {
        NarrativeThought[] thoughts = new NarrativeThought[]
            {
                GetRandomThought(haveFuelLines)
            };
        TryPlayNarrativeThoughts(thoughts);
    }

    public void PlayStoryResponse()
    {
        System.Action callback = null;
        // Reaching the last chapter marks the first ending in the save right away and sends the
        // end of the dialog into the final choice.
        if (StoryManager.Instance.GetChaptersUnlocked() == StoryManager.chapterCount)
        {
            callback = EndGameManager.Instance.TriggerFinalChoice;
            SaveGameManager.Instance.SetSaveDataBool(SaveGameManager.SaveData.FirstEndingCompleted, true);
            SaveGameManager.Instance.UpdateSaveFile();
        }

        // The response is chosen by the latest unlocked archive index, so storyResponses needs an
        // entry for each index.
        TryPlayNarrativeThoughts(storyResponses[StoryManager.Instance.latestArchiveIndexUnlocked].thoughts, false, callback);
    }

    public void PlayLifeChoices()
    {
        System.Action callback = EndGameManager.Instance.TriggerFinalChoice;

        // One life-choice dialog is picked at random, and the final choice follows it.
        TryPlayNarrativeThoughts(reLifeChoices[UnityEngine.Random.Range(0, reLifeChoices.Length)].thoughts, false, callback);
    }

    public void PlayLandedDefault()
    {
        NarrativeThought[] thoughts = new NarrativeThought[]
            {
                GetRandomThought(landedStart), GetRandomThought(landedFollowup)
            };
        TryPlayNarrativeThoughts(thoughts);
    }

    public void PlayMonsterIntro()
    {
        NarrativeThought[] thoughts = new NarrativeThought[]
            {
                GetRandomThought(monsterIntros), GetRandomThought(monsterChallenges)
            };
        // noSkip is set for monster introductions, as it is for both parts of the first monster
        // dialog.
        TryPlayNarrativeThoughts(thoughts, false, null, true);
    }

    /// <summary>
    /// Uniform pick. Random.Range with int bounds excludes the upper bound, so every index is
    /// reachable and the list must not be empty.
    /// </summary>
    public NarrativeThought GetRandomThought(NarrativeThoughtList thoughtList)
    {
        return thoughtList.thoughts[Random.Range(0, thoughtList.thoughts.Length)];
    }

    /// <summary>
    /// One-off apology bubble rather than a sequence. NewWordBubble also refuses it while dialog is
    /// waiting or the player is idle in space.
    /// </summary>
    public void PlayBuildingDestroyed()
    {
        if (cooldownActive)
        {
            return;
        }

        NewWordBubble(Instance.GetRandomThought(Instance.apologies).locTag, WalkControl.Instance.mouth, VocalizationManager.VocalizationType.Worry);
    }

    public void PlayPartLocatorThoughts()
    {
        TryPlayNarrativeThoughts(partLocatorThoughts.thoughts, false, PlayPartLocatorTutorialNotification);
    }

    public void PlayPartLocatorTutorialNotification()
    {
        NotificationUIManager.Instance.ShowNotification(Localization.GetString(NotificationUIManager.Instance.stompPartTut.tag), -1, PlatformManager.GenericButtonType.Left, "Left");
    }

    public void PlayFirstMonsterDialogOne()
    {
        TryPlayNarrativeThoughts(firstMonsterDialogPart1.thoughts, false, null, true);
    }

    public void PlayFirstMonsterDialogTwo()
    {
        TryPlayNarrativeThoughts(firstMonsterDialogPart2.thoughts, false, null, true);
    }

    public void PlayFirstPlanetThoughts()
    {
        TryPlayNarrativeThoughts(firstPlanetThoughts.thoughts);
    }

    public void PlaySecondPlanetThoughts()
    {
        TryPlayNarrativeThoughts(secondPlanetThoughts.thoughts);
    }

    public void PlayFirstBuildingDestroyed()
    {
        TryPlayNarrativeThoughts(firstBuildingDestroyed.thoughts);
    }

    public void PlayFirstMissileHit()
    {
        TryPlayNarrativeThoughts(firstMissileHit.thoughts);
    }

    public void PlayCloneDefeated()
    {
        // ClonesDefeated counts earlier defeats, so it indexes the scripted dialog for this
        // defeat; once the scripted entries run out, a random victory line plays instead. With
        // three entries and a count of 2, entry 2 plays, the count becomes 3 and the enemy
        // homeworld opens.
        int clonesDefeated = SaveGameManager.Instance.GetSaveDataInt(SaveGameManager.SaveData.ClonesDefeated);
        if(clonesDefeated < cloneDefeatedDialog.Length)
        {
            TryPlayNarrativeThoughts(cloneDefeatedDialog[clonesDefeated].thoughts);
        } else
        {
            NarrativeThought[] thoughts = new NarrativeThought[]
            {
                GetRandomThought(victoryClones)
            };
            TryPlayNarrativeThoughts(thoughts);
        }
        // The counter changes only in memory here; it reaches disk on the next UpdateSaveFile.
        SaveGameManager.Instance.UpdateSaveDataInt(SaveGameManager.SaveData.ClonesDefeated, 1);
        if(clonesDefeated + 1 >= cloneDefeatedDialog.Length)
        {
            SystemManager.Instance.enemyHomeworldAvailable = true;
        }
    }

    public void PlayWatcherDialog(int progress)
    {
        // progress must be a valid index into watcherDialogProgress.
        TryPlayNarrativeThoughts(watcherDialogProgress[progress].thoughts);
    }

    public void PlayEnemyPlanetHint()
    {
        NarrativeThought[] thoughts = new NarrativeThought[]
        {
            GetRandomThought(finalHintThoughts)
        };
        TryPlayNarrativeThoughts(thoughts);
    }

    /// <summary>
    /// Opens one bubble at the speaker and returns it, or returns null when refused. Unheld bubbles
    /// are refused during the cooldown, while a sequence waits, or while the player is in
    /// idleSpace; held bubbles bypass all three checks. Each new bubble restarts the five-second
    /// cooldown.
    /// </summary>
    public WordBubble NewWordBubble(string message, Transform speaker, VocalizationManager.VocalizationType vocalization, bool hold = false, DialogSpeaker bubbleSpeaker = DialogSpeaker.Player, bool noSkip = false)
    {
        if (!hold && cooldownActive)
        {
            return null;
        }

        if (!hold && waitForDialog)
        {
            return null;
        }

        if(!hold && WalkControl.Instance.playerState == WalkControl.PlayerState.idleSpace)
        {
            return null;
        }

        if (currentWordBubble != null) currentWordBubble.Release();

        // Side sign for the bubble: a speaker right of screen centre gets -1, otherwise 1, so
        // viewport x 0.7 gives -1 and 0.3 gives 1.
        int sd = SteadyCam.Instance.GetComponent<Camera>().WorldToViewportPoint(speaker.position).x > 0.5f ? -1 : 1;

        // Only Player, Clone and Watcher voices play; Monster lines stay silent.
        if(bubbleSpeaker == DialogSpeaker.Player)
        {
            VocalizationManager.Instance.PlayVocalization(vocalization);
        }
        if(bubbleSpeaker == DialogSpeaker.Clone)
        {
            VocalizationManager.Instance.PlayCloneVocalization(vocalization);
        }
        if(bubbleSpeaker == DialogSpeaker.Watcher)
        {
            VocalizationManager.Instance.PlayWatcherVocalization(vocalization);
        }

        GameObject emptyCanvas = Instantiate(wordBubblePrefab, speaker.position, Quaternion.identity);
        if(currentWordBubble != null)
        {
            currentWordBubble.ForceCloseNow();
        }
        currentWordBubble = emptyCanvas.GetComponentInChildren<WordBubble>();

        // message is a localization tag, and the text shown is the result of looking it up.
        string m = Localization.GetString(message);

        emptyCanvas.GetComponentInChildren<WordBubble>().InitializeBubble(m, speaker, sd, hold, bubbleSpeaker, noSkip);

        // Stopping the previous timer first keeps the cooldown at five seconds from the latest
        // bubble.
        if (thoughtCooldown != null) StopCoroutine(thoughtCooldown);
        thoughtCooldown = StartCoroutine(Cooldown());

        return emptyCanvas.GetComponentInChildren<WordBubble>();
    }

    /// <summary>
    /// Spawns a bolt 50 units in front of the main camera, turned to match the camera and aimed at
    /// the robot's head. It then raises waitForDialog with no bubble of its own. Unless something
    /// else clears the flag, Update's timeout lowers it once currentWordBubble is null.
    /// </summary>
    void MakeLightning()
    {
        GameObject l = Instantiate(lightningPrefab, Camera.main.transform.position + (Camera.main.transform.forward * 50), Quaternion.identity);
        l.transform.rotation = Camera.main.transform.rotation;
        l.GetComponent<LightningBolt>().target = WalkControl.Instance.head.transform;

        waitForDialog = true;
    }

    /// <summary>
    /// Blocks unheld bubbles and PlayBuildingDestroyed for five seconds.
    /// </summary>
    IEnumerator Cooldown()
    {
        cooldownActive = true;
        yield return new WaitForSeconds(5);
        cooldownActive = false;
    }
}
