/*
 * Plays voice lines by category (thinking, identify, celebrate, worry, ouch) from one of several
 * clip sets. At wake, the default set's groups are copied into the manager's own fields, and
 * PlayVocalization picks a group by type when none is passed. The clone and watcher variants pick
 * from their own fixed sets. Every play stops the line any of the three methods started last, so
 * only one vocalization sounds at a time.
 */
using UnityEngine;

public class VocalizationManager : MonoBehaviour
{
    public VocalizationSet[] voxSets;
    /// <summary>
    /// Index into voxSets loaded at wake; -1 keeps the groups assigned directly in the inspector.
    /// </summary>
    public int defaultVocalizationSet;
    public VocalizationSet cloneSet;
    public VocalizationSet watcherSet;
    public static VocalizationManager Instance;

    /// <summary>
    /// These live groups are what the Play methods use; LoadVocalizationSet overwrites all five.
    /// </summary>
    public MObject thinkingClips;
    public MObject identifyClips;
    public MObject celebrateClips;
    public MObject worryClips;
    public MObject ouchClips;

    private AudioSource voice;
    /// <summary>
    /// Handle of the most recent line from any of the three play methods, shared so that a new line
    /// cuts off the previous one.
    /// </summary>
    MHandle lastVocalization;

    [System.Serializable]
    public class VocalizationSet
    {
        public MObject thinkingClips;
        public MObject identifyClips;
        public MObject celebrateClips;
        public MObject worryClips;
        public MObject ouchClips;
    }

    public enum VocalizationType { Thinking, Identify, Celebrate, Worry, Ouch }

    private void Awake()
    {
        Instance = this;
        voice = GetComponent<AudioSource>();

        // Any value other than -1 must be a valid index into voxSets.
        if (defaultVocalizationSet != -1)
        {
            LoadVocalizationSet(defaultVocalizationSet);
        }
    }

    private void LoadVocalizationSet (int setIndex)
    {
        thinkingClips = voxSets[setIndex].thinkingClips;
        identifyClips = voxSets[setIndex].identifyClips;
        celebrateClips = voxSets[setIndex].celebrateClips;
        worryClips = voxSets[setIndex].worryClips;
        ouchClips = voxSets[setIndex].ouchClips;
    }

    public void PlayThinking()
    {
        PlayVocalization(thinkingClips);
    }

    public void PlayIdentify()
    {
        PlayVocalization(identifyClips);
    }

    public void PlayCelebrate()
    {
        PlayVocalization(celebrateClips);
    }

    public void PlayWorry()
    {
        PlayVocalization(worryClips);
    }

    public void PlayOuch()
    {
        PlayVocalization(ouchClips);
    }

    void PlayVocalization(MObject clips)
    {
        // The type argument is consulted only when clips is null.
        PlayVocalization(VocalizationType.Celebrate, clips);
    }

    public void PlayVocalization(VocalizationType vType, MObject clips = null)
    {
        // When no group is passed, the type selects the matching live group, e.g. Ouch uses
        // ouchClips.
        if (clips == null)
        {
            if (vType == VocalizationType.Celebrate)
            {
                clips = celebrateClips;
            }
            else if (vType == VocalizationType.Identify)
            {
                clips = identifyClips;
            }
            else if (vType == VocalizationType.Ouch)
            {
                clips = ouchClips;
            }
            else if (vType == VocalizationType.Thinking)
            {
                clips = thinkingClips;
            }
            else if (vType == VocalizationType.Worry)
            {
                clips = worryClips;
            }
        }

        if (lastVocalization != null )
        {
            // Stopping the previous handle first keeps lines from overlapping.
            lastVocalization.Stop(-1f);
        }

        lastVocalization = clips.Play2D(0f, -1f, 1f, 0f);
    }

    /// <summary>
    /// Works like PlayVocalization but looks up the group in cloneSet, while still sharing
    /// lastVocalization with the other methods.
    /// </summary>
    public void PlayCloneVocalization(VocalizationType vType, MObject clips = null)
    {
        if (clips == null)
        {
            if (vType == VocalizationType.Celebrate)
            {
                clips = cloneSet.celebrateClips;
            }
            else if (vType == VocalizationType.Identify)
            {
                clips = cloneSet.identifyClips;
            }
            else if (vType == VocalizationType.Ouch)
            {
                clips = cloneSet.ouchClips;
            }
            else if (vType == VocalizationType.Thinking)
            {
                clips = cloneSet.thinkingClips;
            }
            else if (vType == VocalizationType.Worry)
            {
                clips = cloneSet.worryClips;
            }
        }

        if (lastVocalization != null)
        {
            lastVocalization.Stop(-1f);
        }

        lastVocalization = clips.Play2D(0f, -1f, 1f, 0f);
    }

    /// <summary>
    /// Works like PlayVocalization but looks up the group in watcherSet, also sharing
    /// lastVocalization.
    /// </summary>
    public void PlayWatcherVocalization(VocalizationType vType, MObject clips = null)
    {
        if (clips == null)
        {
            if (vType == VocalizationType.Celebrate)
            {
                clips = watcherSet.celebrateClips;
            }
            else if (vType == VocalizationType.Identify)
            {
                clips = watcherSet.identifyClips;
            }
            else if (vType == VocalizationType.Ouch)
            {
                clips = watcherSet.ouchClips;
            }
            else if (vType == VocalizationType.Thinking)
            {
                clips = watcherSet.thinkingClips;
            }
            else if (vType == VocalizationType.Worry)
            {
                clips = watcherSet.worryClips;
            }
        }

        if (lastVocalization != null)
        {
            lastVocalization.Stop(-1f);
        }

        lastVocalization = clips.Play2D(0f, -1f, 1f, 0f);
    }
}
