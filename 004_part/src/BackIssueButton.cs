/*
 * ConfigureBackIssue must run before RefreshIssueStatus or OnSubmit, since both read the stored
 * index and archive. A complete but locked issue passes three checks in order: the robot is not
 * landed, the issue is the earliest locked one, and the UI font check returns null. Only then does
 * the code breaker open. Otherwise, with a non-Western font, the issue unlocks at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// One issue in the archive menu: it shows whether the issue is read, new or locked, and when pressed opens a
// read issue, or the code breaker for the next new one (in space; a warning otherwise).
public class BackIssueButton : MonoBehaviour, ISubmitHandler
{
    public Text issueNumberText;
    public Text titleText;

    int issueNumber;
    StoryManager.Archive archive;

    public void ConfigureBackIssue(int newIssueNumber, StoryManager.Archive newArchive)
    {
        issueNumber = newIssueNumber;
        archive = newArchive;
        // Issues are counted from 0 but numbered from 1 on screen, so index 0 shows "#1".
        issueNumberText.text = "#" + (issueNumber + 1);
        RefreshIssueStatus();
    }

    public void RefreshIssueStatus()
    {
        // An archive counts as new when all its segments are collected but it is not yet unlocked.
        // With fewer segments it shows as locked, and pressing it does nothing.
        if (archive.unlocked)
        {
            titleText.text = archive.GetLocalizedTitle();
        }
        else if (archive.completion == StoryManager.segmentsPerArchive)
        {
            titleText.text = Localization.GetString(StoryManager.Instance.newString.tag);
        }
        else
        {
            titleText.text = Localization.GetString(StoryManager.Instance.lockedString.tag);
        }
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if (archive.unlocked)
        {
            StoryManager.Instance.ViewBackIssue(issueNumber);
        }
        else if (archive.completion == StoryManager.segmentsPerArchive)
        {
            if (WalkControl.Instance.landedPlanet != null)
            {
                StoryManager.Instance.ShowLandedWarning();
            }
            else if (StoryManager.Instance.GetEarliestLockedArchive() != archive)
            {
                StoryManager.Instance.ShowOrderWarning();
            }
            else if (Localization.Instance.CheckNonWesternFont(Localization.FontContext.UI) == null)
            {
                StoryManager.Instance.OpenCodeBreaker(issueNumber, archive.GetLocalizedContent(), archive.GetLocalizedTitle(), true);
            }
            else
            {
                StoryManager.Instance.UnlockBackIssue(issueNumber);
            }
        }
    }
}
