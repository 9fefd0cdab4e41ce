/*
 * Runs the title sequence. Start waits one frame, then has the scene's BackgroundCamera build its
 * sky texture and then its star texture, fades the wait screen out over one second, and only then
 * lets Update read input. Update polls every Rewired player: Square opens the language screen, and
 * Cross records that player as the controlling player and starts LoadMainScene. LoadMainScene
 * plays a ping, fades the screen in and the audio out over two seconds, and loads the game scene.
 * The loading flag stops repeated presses from starting a second load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Rewired;

public class TitleScreen : MonoBehaviour
{
    public Rigidbody[] arms;
    public Rigidbody upperBody;
    public Rigidbody head;
    /// <summary>
    /// Each Euler axis of the random head offset is drawn from plus or minus this many degrees.
    /// </summary>
    private Quaternion startRot;
    private Player player;
    public ParticleSystem ping;

    private Texture2D planetTex;

    public AudioSource pingSource;
    public AudioSource whooshSource;
    public AudioSource ambienceLoop;
    public AudioSource musicSource;
    private float titleScreenMusicVol = 0.7f;
    private bool loading;
    public Transform headRotator;
    private Quaternion rotOffsetTarget = Quaternion.identity;
    private Quaternion rotOffset = Quaternion.identity;
    private float rotRange = 3f;
    private float rotSpeed = 0.5f;
    public CanvasGroup waitScreen;
    public GameObject loadingText;
    private bool readyForInput;

    IEnumerator Start()
    {
        musicSource.volume = titleScreenMusicVol;

        // The fades below advance with Time.deltaTime, so a time scale left at zero by an earlier
        // scene would stall them.
        Time.timeScale = 1f;

        startRot = transform.rotation;
        yield return null;

        BackgroundCamera bg = FindObjectOfType<BackgroundCamera>();
        // The star texture is generated only after the sky coroutine finishes, and input stays
        // locked until both are done and the fade completes.
        yield return bg.StartCoroutine(bg.GenerateSkyTexture());

		yield return bg.StartCoroutine(bg.GenerateStarTexture());

		loadingText.SetActive(false);

        float fade = 0f;

        whooshSource.Play();
        ambienceLoop.Play();

        while (fade < 1f)
        {
            fade += Time.deltaTime;

            // fade grows by real frame time, so the wait screen goes from opaque to clear in about
            // one second.
            waitScreen.alpha = Mathf.Lerp(1f, 0f, fade);
            yield return null;
        }

        readyForInput = true;
    }

    IEnumerator LoadMainScene()
    {
        if (loading)
        {
            yield break;
        }

        loading = true;

        ping.Play();
        pingSource.Play();

        // The half-second pause lets the ping sound and particles play before the fade begins.
        yield return new WaitForSeconds(0.5f);

        float fade = 0f;
        while (fade < 1f)
        {
            // Dividing by two makes the fade last two seconds; music drops from 0.7 to 0 in step
            // with the screen, e.g. 0.35 halfway through.
            fade += Time.deltaTime / 2f;

            waitScreen.alpha = Mathf.Lerp(0f, 1f, fade);

            musicSource.volume = Mathf.Lerp(titleScreenMusicVol, 0f, fade);

            ambienceLoop.volume = Mathf.Lerp(1f, 0f, fade);
            yield return null;
        }

        SceneManager.LoadScene("MainGameScene");
    }

    private void Update()
    {
        if (!readyForInput)
            return;

        var players = ReInput.players.Players;

        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].GetButtonDown("Square"))
            {
                SceneManager.LoadScene("LanguageSelectScreen");
            }

            if (players[i].GetButtonDown("Cross"))
            {
                Debug.Log("Received input from a controller");
                // The chosen player is also stored in a static on WalkControl so later code reads
                // the same controller; the break ignores any other player pressing Cross in the
                // same frame.
                player = players[i];
                WalkControl.player = players[i];
                StartCoroutine(LoadMainScene());
                break;
            }
        }
    }

    private IEnumerator RotFlux()
    {
        float timer = 1f;

        while (true)
        {
            while (timer > 0f)
            {
                timer -= Time.unscaledDeltaTime;
                yield return null;
            }

            // Each new target is held for a random 0.5 to 1.5 seconds of unscaled time.
            timer = Random.Range(0.5f, 1.5f);

            rotOffsetTarget = Quaternion.Euler(
                Random.Range(-rotRange, rotRange),
                Random.Range(-rotRange, rotRange),
                Random.Range(-rotRange, rotRange));

            yield return null;
        }
    }
}
