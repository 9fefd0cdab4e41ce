/*
 * InitializeBubble stores the anchor, side and hold flag, swaps in a localized font, takes the
 * current enemy's colour for monster or clone speakers, and starts ShowText. LateUpdate keeps the
 * bubble beside its anchor, turned like the camera. ShowText reveals one more character each
 * frame, waits while hold is set (only Release clears it), then waits a length-based delay before
 * ForceCloseNow destroys the bubble's topmost object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

// A speech bubble beside its speaker. The text types itself out (Cross shows it all, unless noSkip); a held bubble
// then shows the Cross prompt until it is released or closed, any other closes itself after a while.
public class WordBubble : MonoBehaviour
{
    public Text text;
    public Image buttonPrompt;
    public float sideOffset = 3f;
    public float upOffset = 2f;

    Transform anchor;
    int side;
    bool hold;
    bool closed = false;

    public void InitializeBubble(string message, Transform speaker, int bubbleSide, bool holdBubble, RobotThoughts.DialogSpeaker bubbleSpeaker, bool noSkip)
    {
        anchor = speaker;
        side = bubbleSide;
        hold = holdBubble;

        Font localizationFont = Localization.Instance.CheckNonWesternFont(Localization.FontContext.UI);
        if (localizationFont != null)
        {
            text.font = localizationFont;
        }
        if (bubbleSpeaker == RobotThoughts.DialogSpeaker.Monster || bubbleSpeaker == RobotThoughts.DialogSpeaker.Clone)
        {
            text.color = ConflictManager.Instance.currentEnemy.monsterColour;
        }
        text.text = string.Empty;
        buttonPrompt.sprite = PlatformManager.Instance.GetPlatformSpecificButton(PlatformManager.GenericButtonType.Cross);
        buttonPrompt.gameObject.SetActive(false);

        FollowAnchor();
        StartCoroutine(ShowText(message, noSkip));
    }

    IEnumerator ShowText(string message, bool noSkip)
    {
        // The first frame already shows one character. A Cross press jumps i to the full length,
        // so that frame shows the whole message and the loop ends; an empty message skips the loop
        // entirely.
        for (int i = 1; i <= message.Length; i++)
        {
            if (!noSkip && WalkControl.player.GetButtonDown("Cross"))
            {
                i = message.Length;
            }
            text.text = message.Substring(0, i);
            yield return null;
        }
        yield return null; // the press that showed all of the text doesn't also close it

        buttonPrompt.gameObject.SetActive(hold);
        while (hold)
        {
            yield return null;
        }
        buttonPrompt.gameObject.SetActive(false);
        // A 20-character message stays 1 + 20 × 0.05 = 2 seconds after typing or release.
        yield return new WaitForSeconds(1f + message.Length * 0.05f);
        ForceCloseNow();
    }

    void LateUpdate()
    {
        FollowAnchor();
    }

    void FollowAnchor()
    {
        // Before InitializeBubble, or once the speaker is destroyed, the bubble stays where it
        // last was.
        if (anchor == null)
        {
            return;
        }
        Transform camera = Camera.main.transform;
        // A side of -1 with sideOffset 3 puts the bubble 3 units to the camera's left of the
        // speaker and 2 above.
        transform.position = anchor.position + camera.right * side * sideOffset + camera.up * upOffset;
        transform.rotation = camera.rotation;
    }

    public void Release()
    {
        hold = false;
    }

    public void ForceCloseNow()
    {
        // The coroutine and outside callers can both close the bubble; the flag makes every call
        // after the first do nothing.
        if (closed)
        {
            return;
        }
        closed = true;
        Transform root = transform;
        while (root.parent != null)
        {
            root = root.parent;
        }
        Destroy(root.gameObject);
    }
}
