/*
 * Drives the ending sequence. FinalChoice slows time to a stop and waits for Cross to remain or
 * Circle to self-destruct. It then restores time and plays the matching thought list. Fade covers
 * the screen in black, runs the credits and returns to scene 1 on Cross. endCredits is cleared in
 * Awake and set only by SelfDestruct.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class EndGameManager : MonoBehaviour 
{
    #region Variables
    public static EndGameManager Instance = null;

    public UIAnimator choicesUI;
    
    public NarrativeThoughtList remainThoughts;
    public NarrativeThoughtList perishThoughts;

    public CanvasGroup blackScreen;
    public CanvasGroup[] credits;

	public GameObject creditsBillboardPrefab;

	public static bool endCredits;

	public FullCreditsDisplay.CreditItem[] finalCreditItems;
    #endregion

    #region Methods
	void Awake()
	{
		Instance = this;
		endCredits = false;
	}

	// Update is called once per frame
	void Update () 
	{
		
	}
	
	public void TriggerFinalChoice()
    {
        StartCoroutine(FinalChoice());
    }

    IEnumerator FinalChoice()
    {
		// Unscaled time keeps these loops running while Time.timeScale is near 0; over one second
		// timeScale goes from 0.5 to 0.
		float timer = 0;
		while (timer < 1)
		{
			timer += Time.unscaledDeltaTime / 1f;
			Time.timeScale = Mathf.Lerp(0.5f, 0, timer);
			yield return null;
		}

        choicesUI.Enable();

        bool waitingForInput = true;

        bool selfDestruct = false;
        
        while (waitingForInput)
        {
            if (WalkControl.player.GetButtonDown("Cross"))
            {
                AudioManager.Instance.PlayUISubmit();
                waitingForInput = false;
            }

            // Circle is checked after Cross, so if both are pressed in the same frame the
            // self-destruct choice wins.
            if (WalkControl.player.GetButtonDown("Circle"))
            {
                AudioManager.Instance.PlayUISubmit();

				selfDestruct = true;
                waitingForInput = false;
            }

            yield return null;
        }

        choicesUI.Disable();

		timer = 0;
		while (timer < 1)
		{
			// Time is brought back from 0 to normal over half a second.
			timer += Time.unscaledDeltaTime / 0.5f;
			Time.timeScale = Mathf.Lerp(0, 1f, timer);
			yield return null;
		}

        if (selfDestruct)
        {
            // Only the perish list passes SelfDestruct as the callback for the thought player.
            RobotThoughts.Instance.TryPlayNarrativeThoughts(perishThoughts.thoughts, false, SelfDestruct, false);
        }
        else
        {
            RobotThoughts.Instance.TryPlayNarrativeThoughts(remainThoughts.thoughts, false, null, false);
        }

		MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_LifeChoice);
    }

	public void SelfDestruct()
	{
		WalkControl.Instance.ForcedTakeoff(true);
		WalkControl.Instance.InitiateSelfDestruction();
		endCredits = true;
	}

    public void FadeToBlack()
    {
        StartCoroutine(Fade());
    }

    IEnumerator Fade()
    {
        float timer = 0;
        while (timer < 1)
        {
            // Scaled time is used here, so the fade takes two seconds at normal speed and longer
            // at lower time scales.
            timer += Time.deltaTime / 2;
            blackScreen.alpha = Mathf.Lerp(0, 1, timer);
            yield return null;
        }

        yield return new WaitForSeconds(1);

        MusicManager.Instance.StartBoost();
        
        // Each credit shows for 3 seconds while the one before is hidden; the last gets no wait,
        // and muting starts at the second-to-last, so with four credits it starts at credit 2.
        for (int i = 0; i < credits.Length; i++)
        {
            credits[i].alpha = 1;

            if (i > 0)
            {
                credits[i - 1].alpha = 0;
            }

            if (i <= credits.Length - 2)
            {
                // Start muting the music ahead of the last credit
                if (i == credits.Length - 2)
                {
                    MusicManager.Instance.MuteMusic(true, 3f);
                }

                yield return new WaitForSeconds(3f);
            }
        }

        bool waitingForInput = true;
        while (waitingForInput)
        {
            if (WalkControl.player.GetButtonDown("Cross"))
            {
                AudioManager.Instance.PlayUISelect();
                waitingForInput = false;
                timer = 0;

                // The last credit is faded out before the scene with build index 1 is loaded.
                CanvasGroup promptCanvas = credits[credits.Length - 1];

                while (timer < 1)
                {
                    timer += Time.deltaTime / 0.5f;
                    promptCanvas.alpha = Mathf.Lerp(1, 0, timer);
                    yield return null;
                }

                SceneManager.LoadScene(1);
            }

            yield return null;
        }
    }
    #endregion
}
