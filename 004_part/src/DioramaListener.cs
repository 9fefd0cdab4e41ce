/*
 * Forwards UI events for a diorama: Submit advances the text in the DioramaTextHandler above it,
 * Cancel stops the story music, and selection changes are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DioramaListener : MonoBehaviour, ISelectHandler, IDeselectHandler, ICancelHandler, ISubmitHandler 
{
    #region ISelectHandler implementation
    public void OnSelect(BaseEventData eventData)
    {
    }
    #endregion

    #region IDeselectHandler implementation
    public void OnDeselect(BaseEventData eventData)
    {
    }
    #endregion

    #region ISubmitHandler implementation
    public void OnSubmit(BaseEventData eventData)
    {
        // The handler is looked up on this object or a parent on each submit.
        GetComponentInParent<DioramaTextHandler>().Advance();
    }
    #endregion

    #region ICancelHandler implementation
    public void OnCancel(BaseEventData eventData)
    {
        MusicManager.Instance.StopStoryMusic();
    }
    #endregion
}
