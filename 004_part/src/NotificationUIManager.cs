/*
 * Shows the game's on-screen hints and the blocking full-screen messages, and runs the first-play
 * tutorial. ShowNotification fills and animates in a shared popup, which is removed by a timer, by
 * a chosen button, or by HideNotification. TutorialMonitor runs LandedTutorial while the player is
 * on the first planet, then switches to SpaceTutorial after take-off, and saves completion once a
 * warp begins. The full-screen message and the quit prompt share the static
 * fullscreenNotificationActive flag. While that flag is set, Update freezes time and reads the
 * Cross and Circle buttons directly, because the UI input module is switched off.
 */
using Rewired;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired.Integration.UnityUI;
using UnityEngine.EventSystems;
using System.Text.RegularExpressions;

public class NotificationUIManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last manager to wake is the one other code reaches.
    /// </summary>
    public static NotificationUIManager Instance = null;
    /// <summary>
    /// Stays true unless Start finds that the save has no completed tutorial, so returning players
    /// never see the hints.
    /// </summary>
    public bool tutorialCompleted = true;
    public UIAnimator notificationPopup;
    public Image notificationButtonIcon;
    public CanvasGroup notificationParent;
    Coroutine currentTutorial = null;
    Coroutine currentNotification = null;
    public CanvasGroup fullscreenNotification;
    public Text fullscreenText;
    /// <summary>
    /// Static, so it outlives the instance; Awake clears it so a reloaded scene does not start
    /// frozen.
    /// </summary>
    public static bool fullscreenNotificationActive = false;
    public GameObject quitPrompt;
    public LocalizedString[] tutStrings;
    public LocalizedString stompPartTut;
    public LocalizedString findWormholeTut;
    public LocalizedString findClosestTut;
    public LocalizedString partsNote;
    public LocalizedString conflictNote;
    public LocalizedString conflictLostNote;
    public LocalizedString decoderNote;
    public LocalizedString controllerWarningNote;
    public RewiredStandaloneInputModule uiInputModule;

    /// <summary>
    /// Button name that dismisses the current popup; an empty string means no button dismisses it.
    /// </summary>
    string currentDismissInput = string.Empty;

    /// <summary>
    /// Time scale saved when a full-screen message opens; HideFullStopNotification puts it back.
    /// </summary>
    float cachedTimeScale = 0f;
    /// <summary>
    /// UI element that had focus before an overlay opened, given focus again when the overlay
    /// closes.
    /// </summary>
    GameObject cachedSelectable = null;
    void Awake()
    {
        Instance = this;
        fullscreenNotificationActive = false;
    }
    IEnumerator Start()
    {
        // Waits one frame so the save lookup happens after the first frame rather than during
        // scene start-up.
        yield return null;
        if (!SaveGameManager.Instance.GetSaveDataBool (SaveGameManager.SaveData.TutorialComplete))
        {
            StartCoroutine (TutorialMonitor ());
            tutorialCompleted = false;
        }
    }

    void Update()
    {
        // The popup layer fades with the camera's pause depth, and cinema mode hides it
        // completely.
        notificationParent.alpha = SteadyCam.Instance.pauseDepth;

        if (CinemaCamera.cinemaMode)
        {
            notificationParent.alpha = 0f;
        }
        if (fullscreenNotificationActive)
        {
            // Set every frame, not once, so nothing else can resume time while the overlay is up.
            Time.timeScale = 0f;
            if (WalkControl.player.GetButtonDown ("Cross"))
            {
                // Cross confirms: it quits when the quit prompt is showing and otherwise closes
                // the full-screen message. Circle only cancels the quit prompt.
                if (quitPrompt.activeSelf) {
                    QuitGame ();
                } else {
                    HideFullStopNotification ();
                }
            }
            if (WalkControl.player.GetButtonDown ("Circle"))
            {
                if (quitPrompt.activeSelf)
                {
                    HideQuitPrompt ();
                }
            }
        }

        // The dismiss button is cleared after one use, so a later press cannot hide a newer popup.
        if (currentDismissInput != string.Empty) {
            if (WalkControl.player.GetButtonDown (currentDismissInput)) {
                HideNotification ();
                currentDismissInput = string.Empty;
            }
        }
    }
    /// <summary>
    /// message must have at least one character, because its first letter is cut off and wrapped in
    /// size-50 red rich-text markup. A displayTime of zero or less means no timer, and a
    /// null-button type hides the icon.
    /// </summary>
    public void ShowNotification(string message, float displayTime = -1f, PlatformManager.GenericButtonType buttonType = PlatformManager.GenericButtonType.nullButton, string dismissInput = "")
    {
        // Measured before the markup is added, so the width follows the visible text: 10
        // characters give 250 + 10 × 25 = 500 wide.
        int strLength = message.Length;

        string firstLetter = message.Substring (0, 1);
        message = message.Remove (0, 1);
        firstLetter = "<size=" + 50 + "><color=#ff0000ff>" + firstLetter + "</color></size>";
        message = firstLetter + message;
            
        Text notificationText = notificationPopup.GetComponentInChildren<Text>();
        notificationText.text = message;
        notificationText.GetComponent<RectTransform> ().sizeDelta = new Vector2 (250 + strLength* 25, 100);

        if (buttonType != PlatformManager.GenericButtonType.nullButton) {
            notificationButtonIcon.gameObject.SetActive (true);
            notificationButtonIcon.sprite = PlatformManager.Instance.GetPlatformSpecificButton (buttonType);
        } else {
            notificationButtonIcon.gameObject.SetActive (false);
        }

		AudioManager.Instance.showNotification.Play2D (0, -1, 1, 0);
		notificationPopup.GetComponent<UIAnimator>().Enable();

        // Any pending timed dismiss is stopped, so an earlier timer cannot hide this newer popup.
        if (currentNotification != null) 
        {
            StopCoroutine (currentNotification);
        }
        if (displayTime > 0f) 
        {
            currentNotification = StartCoroutine (DelayNotificationDismiss (displayTime));
        }


        currentDismissInput = dismissInput;
    }
    IEnumerator DelayNotificationDismiss(float displayTime)
    {
        yield return new WaitForSeconds (displayTime);
        HideNotification ();
        currentNotification = null;
    }
    public void HideNotification()
    {
		AudioManager.Instance.hideNotification.Play2D (0, -1, 1, 0);
		notificationPopup.GetComponent <UIAnimator>().Disable();
    }
    void UIDisabled()
    {

    }
    /// <summary>
    /// Moves the tutorial through its steps: land, wait for init to end and for the player to leave
    /// the planet, then space, then a warp. Each switch stops the running step coroutine and hides
    /// its popup before going on.
    /// </summary>
    IEnumerator TutorialMonitor()
    {
        yield return new WaitForSeconds (1);
        currentTutorial = StartCoroutine (LandedTutorial ());
        while (SystemManager.isInit) 
        {
            yield return null;
        }
        while (WalkControl.Instance.landedPlanet != null) 
        {
            yield return null;
        }
        if (currentTutorial != null) 
        {
            StopCoroutine (currentTutorial);
        }
        HideNotification (); 

        currentTutorial = StartCoroutine (SpaceTutorial ());
        while (!SystemManager.isWarping) {
            yield return null;
        }
        Debug.Log ("Stop the space tutorial, we've already warped ahead");
        if (currentTutorial != null) 
        {
            StopCoroutine (currentTutorial);
        }
        // Waits one frame before the final hide.
        yield return null;
        HideNotification ();

        tutorialCompleted = true;
        // Saved only here, after the first warp, so quitting earlier replays the tutorial next
        // time.
        SaveGameManager.Instance.SetSaveDataBool (SaveGameManager.SaveData.TutorialComplete, true);
    }
    /// <summary>
    /// Each step shows a tutStrings hint and then waits until the player has held the input long
    /// enough. It uses entries 0 to 6, so the array needs at least seven here and twelve in total.
    /// </summary>
    IEnumerator LandedTutorial()
    {
        yield return null;
        while (SystemManager.isInit) 
        {
            yield return null;
        }

        yield return new WaitForSeconds (3f);
        while (RobotThoughts.waitForDialog) {
            yield return null;
        }
        ShowNotification (Localization.GetString(tutStrings[0].tag), -1, PlatformManager.GenericButtonType.LS);
        float progress = 0;
        // progress counts only frames where the stick is pushed past 0.3, so the 2 means two
        // seconds of movement in total, not in a row.
        while (progress < 2) 
        {
            if (Mathf.Abs (WalkControl.player.GetAxis ("yaxis")) > 0.3f) {
                progress += Time.deltaTime;
            }
            yield return null;
        }
        HideNotification ();
        yield return new WaitForSeconds (1f);

        ShowNotification (Localization.GetString(tutStrings[1].tag), -1, PlatformManager.GenericButtonType.nullButton);
        progress = 0;
        while (progress < 2) 
        {
            if (Mathf.Abs (WalkControl.player.GetAxis ("yaxis")) > 0.3f) {
                progress += Time.deltaTime;
            }
            yield return null;
        }
        HideNotification ();
        yield return new WaitForSeconds (1f);

        ShowNotification (Localization.GetString(tutStrings[2].tag), -1, PlatformManager.GenericButtonType.RSHorizontal);
        progress = 0;
        while (progress < 1) 
        {
            if (Mathf.Abs (WalkControl.player.GetAxis ("waxis")) > 0.3f) {
                progress += Time.deltaTime;
            }
            yield return null;
        }
        HideNotification ();
        yield return new WaitForSeconds (1f);

        ShowNotification (Localization.GetString(tutStrings[3].tag), -1, PlatformManager.GenericButtonType.R1);
        progress = 0;
        while (progress < 1f) 
        {
            if (WalkControl.player.GetButton ("R1")) {
                // Dividing by 0.5 doubles the rate, so holding R1 for 0.5 s reaches 1.
                progress += Time.deltaTime/0.5f;
            }
            yield return null;
        }
        HideNotification ();
        yield return new WaitForSeconds (1f);

        ShowNotification (Localization.GetString(tutStrings[4].tag), -1, PlatformManager.GenericButtonType.L1);
        progress = 0;
        while (progress < 0.5f) 
        {
            if (WalkControl.player.GetButton ("L1")) {
                progress += Time.deltaTime;
            }
            yield return null;
        }
        HideNotification ();
        yield return new WaitForSeconds (.5f);

        ShowNotification (Localization.GetString(tutStrings[5].tag));

        // This step ends on a game condition rather than on input: fuel cells spawn, and the loop
        // waits until the fuel is enough.
        SystemManager.Instance.initPlanet.SpawnFuelCells ();
        while (!ResourceManager.Instance.SufficientFuel (false)) {
            yield return null;
        }
        HideNotification ();
        yield return new WaitForSeconds (0.25f);
        // The last landed hint is never hidden here; TutorialMonitor hides it when the player
        // leaves the planet.
        ShowNotification (Localization.GetString(tutStrings[6].tag), -1, PlatformManager.GenericButtonType.R2);
    }
    /// <summary>
    /// Same pattern as the landed steps, using entries 7 to 11. It ends by waiting for a warp,
    /// which TutorialMonitor also watches.
    /// </summary>
    IEnumerator SpaceTutorial()
    {
        HideNotification ();
        yield return new WaitForSeconds (1);
        ShowNotification (Localization.GetString (tutStrings [7].tag), -1, PlatformManager.GenericButtonType.LSClick);

        bool buttonPressed = false;
        while (!buttonPressed) {
            if (WalkControl.player.GetButtonDown ("L3")) {
                buttonPressed = true;
            }
            yield return null;
        }        
        HideNotification ();
        yield return new WaitForSeconds (1);

        ShowNotification (Localization.GetString(tutStrings[8].tag), -1, PlatformManager.GenericButtonType.RS);
        float progress = 0;
        while (progress < 1) 
        {
            // Either right-stick axis past 0.3 counts, so one second of any right-stick movement
            // completes the step.
            if (Mathf.Abs (WalkControl.player.GetAxis ("waxis")) > 0.3f  || Mathf.Abs (WalkControl.player.GetAxis ("zaxis")) > 0.3f ) 
            {
                progress += Time.deltaTime;
            }
            yield return null;
        }
        HideNotification ();
        yield return new WaitForSeconds (1);

        ShowNotification (Localization.GetString(tutStrings[9].tag), -1, PlatformManager.GenericButtonType.RSClick);

        buttonPressed = false;
        while (!buttonPressed) {
            if (WalkControl.player.GetButtonDown ("R3")) {
                buttonPressed = true;
            }
            yield return null;
        }
        HideNotification ();
        yield return new WaitForSeconds (1);

        ShowNotification (Localization.GetString(tutStrings[10].tag), -1, PlatformManager.GenericButtonType.R2);
        progress = 0;
        while (progress < 1.5f) 
        {
            // R2 is read as an axis and must be past half travel for a total of 1.5 s.
            if (WalkControl.player.GetAxis ("R2") > 0.5f) 
            {
                progress += Time.deltaTime;
            }
            yield return null;
        }

        HideNotification ();
        yield return new WaitForSeconds (1);
        ShowNotification (Localization.GetString (tutStrings [11].tag));

        yield return null;

        while (!SystemManager.isWarping) {
            yield return null;
        }
        HideNotification ();
        tutorialCompleted = true;
        currentTutorial = null;
    }

    /// <summary>
    /// Regex.Unescape turns escape sequences such as \n in the text into real characters. The
    /// current time scale is saved before Update begins forcing it to zero.
    /// </summary>
    public void ShowFullStopNotification(string message)
    {
        message = Regex.Unescape (message);
        Debug.Log ("Show full screen notification");

        SteadyCam.Instance.KillActiveSpeedRamp ();
        cachedTimeScale = Time.timeScale;
        fullscreenNotificationActive = true;
        fullscreenNotification.alpha = 1;

        fullscreenText.text = message;
        AudioManager.Instance.PlayUISelect ();

        // Focus is saved and the UI input module switched off, so menu navigation cannot react
        // while Update handles Cross directly.
        cachedSelectable = EventSystem.current.currentSelectedGameObject;
        uiInputModule.DeactivateModule ();
    }

    public void HideFullStopNotification()
    {
        fullscreenNotificationActive = false;
        fullscreenNotification.alpha = 0;
        // Restores the value saved by ShowFullStopNotification, then gives focus back to the
        // element that had it before.
        Time.timeScale = cachedTimeScale;

        AudioManager.Instance.PlayUISubmit ();

        uiInputModule.ActivateModule ();
        EventSystem.current.SetSelectedGameObject (cachedSelectable);
        cachedSelectable = null;
    }

    /// <summary>
    /// Uses the same flag and input handling as the full-screen message, so Cross in Update quits
    /// and Circle cancels.
    /// </summary>
    public void ShowQuitPrompt()
    {
        fullscreenNotificationActive = true;
        quitPrompt.SetActive (true);
        AudioManager.Instance.PlayUISelect ();
        cachedSelectable = EventSystem.current.currentSelectedGameObject;
        uiInputModule.DeactivateModule ();
    }
    public void HideQuitPrompt()
    {
        fullscreenNotificationActive = false;
        quitPrompt.SetActive (false);
        AudioManager.Instance.PlayUISubmit ();
        uiInputModule.ActivateModule ();
        EventSystem.current.SetSelectedGameObject (cachedSelectable);
        cachedSelectable = null;
    }
    public void QuitGame()
    {
        Application.Quit ();
    }
}
