/*
 * Adds menu behaviour to a selectable. Selecting it plays a select sound and, inside a ScrollRect,
 * scrolls the list so the selected child of the grid comes into view. Submit and cancel play their
 * sounds, and cancel is also passed to the nearest UIControlHandler above it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIButton : MonoBehaviour, ISelectHandler, IDeselectHandler, ICancelHandler, ISubmitHandler
{
    public bool playSubmitSFX = true;

    public void OnSelect(BaseEventData eventData)
    {
        ScrollRect s = GetComponentInParent<ScrollRect>();

        if (s != null)
        {
            AdjustScrollView(s);
        }

        AudioManager.Instance.PlayUISelect(); 
    }

    public void OnDeselect(BaseEventData eventData)
    {
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if (playSubmitSFX)
        {
            AudioManager.Instance.PlayUISubmit(); 
        }
    }

    public void OnCancel(BaseEventData eventData)
    {
        UIControlHandler u = GetComponentInParent<UIControlHandler>();
        if (u != null)
        {
            u.OnCancel();
        }

        AudioManager.Instance.PlayUIBack();
    }

    private void AdjustScrollView(ScrollRect scroll)
    {
        RectTransform viewportRT = scroll.viewport;

        GridLayoutGroup glg = GetComponentInParent<GridLayoutGroup>();
        RectTransform glgRT = glg.GetComponent<RectTransform>();

        float viewportHeight = viewportRT.rect.height;
        float glgHeight = glgRT.rect.height;

        int index = 0;
        for (int i = 0; i < glg.transform.childCount; i++)
        {
            if (transform == glg.transform.GetChild(i))
            {
                index = i;
                break;
            }
        }

        // Children are counted from the bottom because a vertical normalized position of 1 is the
        // top: with 5 children, child 0 gives index 5 and position 4/4 = 1, and child 4 gives
        // index 1 and position 0. A button not found in the grid keeps index 0 and scrolls to the
        // top.
        index = glg.transform.childCount - index; 

        float normPos = glg.transform.childCount > 1 ? (float)(index - 1) / (float)(glg.transform.childCount - 1) : 1f;

        scroll.verticalNormalizedPosition = normPos;
    }
}
