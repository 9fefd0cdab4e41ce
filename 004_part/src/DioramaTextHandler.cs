/*
 * Reveals a diorama's text boxes one at a time. Each Advance call fades in the next box and
 * switches the continue prompt to the return text when the last box appears. The call after that
 * closes the diorama, and OnEnable hides all boxes and restarts from the beginning.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Rewired;

public class DioramaTextHandler : MonoBehaviour 
{
    #region Variables
    List<CanvasGroup> textBoxes = new List<CanvasGroup>();
    Transform continuePrompt;

    int currentIndex = -1;
    #endregion

    #region Methods
    private void Awake()
    {
        // Child CanvasGroups whose names contain "Group" are containers rather than text boxes, so
        // they are left out; the rest keep hierarchy order.
        foreach (CanvasGroup c in GetComponentsInChildren<CanvasGroup>())
        {
            if (!c.gameObject.name.Contains("Group"))
            {
                textBoxes.Add(c);
            }
        }

        continuePrompt = transform.FindChild("DioramaContinuePrompt");
    }

    private void OnEnable()
    {
        // Starts at -1 so the first Advance shows box 0.
        currentIndex = -1;

        foreach (CanvasGroup c in GetComponentsInChildren<CanvasGroup>())
        {
            if (!c.gameObject.name.Contains("Group"))
            {
                c.alpha = 0;
            }
        }

        continuePrompt.GetComponentInChildren<Text>().text = Localization.GetString(StoryManager.Instance.continueString.tag);
    }
     
    public void Advance()
    {
        currentIndex++;

        if (currentIndex < textBoxes.Count)
        {
            StartCoroutine(FadeInNewText(textBoxes[currentIndex]));
        }
        else
        {
            // Close this thought
            GetComponent<UIControlHandler>().OnCancel();
            MusicManager.Instance.StopStoryMusic();
        }

        if (currentIndex == textBoxes.Count - 1)
        {
            continuePrompt.GetComponentInChildren<Text>().text = Localization.GetString(StoryManager.Instance.returnString.tag);
        }
    }

    private IEnumerator FadeInNewText(CanvasGroup newText)
    {
        // Lazy blending
        float timer = 0;
        
        // Alpha follows unscaled time and reaches full after about one second, even while the game
        // is paused.
        while (timer < 1)
        {
            timer += Time.unscaledDeltaTime;
            newText.alpha = timer;
            yield return null;
        }
    }
    #endregion
}
