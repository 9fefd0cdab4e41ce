/*
 * A scene-wide store of sound handles reached through Instance, which Awake sets. Other scripts
 * either play a public MObject field themselves or call the methods here. Each method picks how
 * the sound is placed: at a collision's contact point, at a given position, on a moving Transform,
 * or through Play2D. Collision sounds share ContactPoint, so an impact that reports no contacts
 * still gets a position. Apart from playing sounds, it can silence the SFX mixer through its
 * exposed parameter, and it can fade one AudioSource out over time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    public AudioMixerGroup sfxMixer;

    // sounds the game's scripts play themselves
    public MObject asteroidExplode, blastOffPrep, cameraZoomIn, cameraZoomOut, chargePlatform, cloudPush;
    public MObject combatLazerLoopJettomero, combatLazerLoopMonster, combatLazerStartJettomero, combatLazerStartMonster;
    public MObject combatStingerFail, combatStingerSuccess, combatTimer, cometAmbientLoop, cometExplode, crystalCrumble;
    public MObject decoderStinger, enemyFactoryFlameBurst, enemyPlanetDanger, enemyPlanetDefault, enterSun, exitSun;
    public MObject escapePodLoop, flightLoop, footstepEarth, hideNotification, showNotification, impactsHeavy;
    public MObject jumpMovement, largeExplosion, mediumExplosion, smallExplosion, lazerExplosion, lazerExplosionLarge;
    public MObject lightningExplosion, missileExplosion, monsterCloneExplosions, monsterExplosions, monsterIntro;
    public MObject monsterTitleIn, monsterTitleOut, moonAmbientLoop, newColour, newPart, partLocatorLoop;
    public MObject shipExplosions, shipLoop, spaceStormLoop, splashesDeep, splashesShallow, stepMovement, stepShockwave;
    public MObject sunAmbience, tankExplosions, treeUproots, uiBack, uiSelect, uiSubmit;
    public MObject uiCombatInputFail, uiCombatInputMash, uiCombatInputSuccess, uiCombatPrompt;
    public MObject uiEquipPart_arms, uiEquipPart_chest, uiEquipPart_head, uiEquipPart_legs;
    public MObject volcanoErupt, volcanoLoop, weakSpotDestroyed, weakspotSmokeLoop, wormholeLoop;

    // sounds played through the methods below
    public MObject impactsLight, boulderImpact, domeImpact, cannonFire, droneLazer, missileLaunch, treeCreak;
    public MObject blastOff, landing, wiggle, armSwing, cipherSwitch, cipherLock, cipherTick, bubblePress, scan;
    public MObject[] warpChimes;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Uses the first contact. A collision that reports no contacts falls back to the position of
    /// the other body's transform.
    /// </summary>
    static Vector3 ContactPoint(Collision collision)
    {
        return collision.contacts.Length > 0 ? collision.contacts[0].point : collision.transform.position;
    }

    /// <summary>
    /// heavy chooses impactsHeavy over impactsLight; both play at the same contact point.
    /// </summary>
    public void PlayCollision(Collision collision, bool heavy = false)
    {
        (heavy ? impactsHeavy : impactsLight).Play(ContactPoint(collision));
    }

    public void PlayBoulderImpact(Collision collision)
    {
        boulderImpact.Play(ContactPoint(collision));
    }

    public void PlayDomeImpact(Collision collision)
    {
        domeImpact.Play(ContactPoint(collision));
    }

    public void PlayCannonFire(Vector3 position)
    {
        cannonFire.Play(position);
    }

    public void PlayDroneLazer(Vector3 position)
    {
        droneLazer.Play(position);
    }

    public void PlayMissileLaunch(Vector3 position)
    {
        missileLaunch.Play(position);
    }

    public void PlayTreeCreak(Vector3 position)
    {
        treeCreak.Play(position);
    }

    public void PlayBlastOff(Vector3 position)
    {
        blastOff.Play(position);
    }

    public void PlayLanding(Vector3 position)
    {
        landing.Play(position);
    }

    // one chime per dance direction
    public void PlayWarpChime(int index)
    {
        // The index wraps, so with four chimes index 5 plays warpChimes[1]. C#'s % keeps the sign
        // of index, so this holds only for an index of 0 or more. An empty array makes the modulo
        // throw a DivideByZeroException.
        warpChimes[index % warpChimes.Length].Play2D();
    }

    /// <summary>
    /// These methods pass the moving body part itself to Play, where the methods above pass a fixed
    /// point.
    /// </summary>
    public void MakeFootstep(Transform foot)
    {
        footstepEarth.Play(foot);
    }

    public void PlayWiggle(Transform hips)
    {
        wiggle.Play(hips);
    }

    public void SwingArm(Transform arm)
    {
        armSwing.Play(arm);
    }

    public void PlayUISelect()
    {
        uiSelect.Play2D();
    }

    public void PlayUISubmit()
    {
        uiSubmit.Play2D();
    }

    public void PlayUIBack()
    {
        uiBack.Play2D();
    }

    public void PlayCipherSwitch()
    {
        cipherSwitch.Play2D();
    }

    public void PlayCipherLock()
    {
        cipherLock.Play2D();
    }

    public void PlayCipherTick()
    {
        cipherTick.Play2D();
    }

    public void PlayBubblePress()
    {
        bubblePress.Play2D();
    }

    public void PlayScan()
    {
        scan.Play2D();
    }

    // SettingsManager puts "SFXVolume" back to 0 when the scene goes
    public void MuteAllSFX()
    {
        // -80 dB is the floor of a Unity AudioMixer's volume scale. This is an instant set, not a
        // fade.
        sfxMixer.audioMixer.SetFloat("SFXVolume", -80f);
    }

    /// <summary>
    /// fadeTime is in seconds, because timer gains deltaTime/fadeTime each frame. With fadeTime 2
    /// at 60 fps, each frame adds about 0.0083, so the volume reaches 0 after about 120 frames. A
    /// fadeTime of 0 makes the step infinite, and the loop ends after one frame at volume 0.
    /// </summary>
    public IEnumerator FadeOutSFX(AudioSource source, float fadeTime)
    {
        float startVolume = source.volume;
        float timer = 0;
        while (timer < 1f)
        {
            timer += Time.deltaTime / fadeTime;
            source.volume = Mathf.Lerp(startVolume, 0f, timer);
            yield return null;
        }
        // After the stop, the old volume is put back, so the source starts at its former level the
        // next time it plays.
        source.Stop();
        source.volume = startVolume;
    }
}
