/*
 * Opens and closes one menu screen. Enable activates it, animates it in and selects its default
 * control. Disable either deactivates it at once or animates it out and leaves deactivation to
 * UIDisabledComplete. Cancel closes a root or temporary pause menu and resumes SteadyCam, or
 * reopens the previous screen and closes this one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIControlHandler : MonoBehaviour
{
    public Selectable defaultSelection;
    public GameObject previousScreen;
    public bool isRootMenu;
    public bool disableOnDisable;

    /// <summary>
    /// True while a close is pending; Enable clears it, so a close that completes after a reopen
    /// leaves the screen active.
    /// </summary>
    private bool queuedToClose = true;

    public bool tempPause;

    public void Enable()
	{
        gameObject.SetActive(true);
		
        queuedToClose = false;
        GetComponent<UIAnimator>().Enable();
		
		Debug.Log(gameObject.name + " is setting the default selectable to " + defaultSelection.gameObject.name);
		
        EventSystem.current.SetSelectedGameObject(defaultSelection.gameObject);
        // OnSelect is invoked directly as well, so the control's own select handling runs on every
        // open.
        defaultSelection.OnSelect(new BaseEventData(EventSystem.current)); 
    }

    public void Disable()
    {
        if (disableOnDisable)
        {
            //don't wait for SendMessage as sometimes Disable is called when inactive 
            gameObject.SetActive(false);
        }
        else
        {
            GetComponent<UIAnimator>().Disable();
            queuedToClose = true;
        }
    }

    public void UIDisabledComplete()
    {
        if (queuedToClose)
        {
            gameObject.SetActive(false);
        }

        else
        {
            Debug.LogError("We already re-opened this UI - don't disable this time");
        }
    }

    public void OnCancel()
    {
        if (isRootMenu || tempPause)
        {
            tempPause = false;
            Disable();
            //Call the camera manager
            SteadyCam.Instance.Resume();
        }
        else if (previousScreen != null)
        {
            // The previous screen is opened before this one closes, so a selection is always set
            // during the switch.
            previousScreen.GetComponent<UIControlHandler>().Enable();
            Disable();
            
        }
    }
}
