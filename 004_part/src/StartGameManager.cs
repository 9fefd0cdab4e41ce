/*
 * StoryIntro is a coroutine: it fades the intro card's canvas group in, waits for a Cross press,
 * plays the submit sound and fades the card out. Each fade steps a 0 to 1 timer by frame time
 * divided by fadeTime, so at fadeTime 1 and 60 frames a second a fade takes 60 frames.
 */
using System.Collections;
using UnityEngine;

// A new game opens on the story's intro card, held until the player goes on
public class StartGameManager : MonoBehaviour
{
    public static StartGameManager Instance;

    public CanvasGroup introScreen;
    public float fadeTime = 1f;

    private void Awake()
    {
        Instance = this;
    }

    public IEnumerator StoryIntro()
    {
        yield return StartCoroutine(FadeIntro(0f, 1f));
        while (!WalkControl.player.GetButtonDown("Cross"))
        {
            yield return null;
        }
        AudioManager.Instance.PlayUISubmit();
        yield return StartCoroutine(FadeIntro(1f, 0f));
    }

    IEnumerator FadeIntro(float from, float to)
    {
        float timer = 0;
        while (timer < 1f)
        {
            timer += Time.deltaTime / fadeTime;
            introScreen.alpha = Mathf.Lerp(from, to, timer);
            yield return null;
        }
    }
}
