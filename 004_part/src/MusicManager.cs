/*
 * Drives the game's music by fading a fixed set of AudioSources and exposed mixer parameters.
 * Public calls for planet, space, boost, warp, combat and story moments start, stop or fade those
 * sources, and in an enemy system several calls take a separate path built on
 * secondaryPlanetMusic. Source fades go through ChangeVolume, which keeps at most one running fade
 * coroutine per source in activeTransitions. Fades use unscaled time, so they still progress while
 * the time scale is zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MusicManager : MonoBehaviour {

	public static MusicManager Instance;
	public AudioSource planetMusic;
	public AudioSource secondaryPlanetMusic;
	public AudioSource spaceMusic;
	public AudioSource spaceMusicFlight;
	public AudioSource spaceMusicWarp;
	public AudioSource backstoryMusic;
	public AudioSource combatPassiveMusic;
	public AudioSource combatActiveMusic;
	public AudioSource endCreditsMusic;
	public UnityEngine.Audio.AudioMixerGroup musicMixerGroup;
	public UnityEngine.Audio.AudioMixer mainMixer;
	int currentTrackIndex = 0;
	public AudioClip titleTrack;
	public AudioClip enemyPlanetTrack;
	public AudioClip enemyPlanetLandedTrack;

	//Default volumes
	float planetMusicVolumeDefault = 0.4f;
	float spaceMusicVolumeDefault = 0.6f;
	float conflictVolumeDefault = 0.75f;

	bool initialized = false;

	public string[] musicTracks;
	public AudioClip[] musicClips;

	void Awake(){
		mainMixer = musicMixerGroup.audioMixer;
		Instance = this;
		// Random starting index; GetNewTrack advances from here.
		currentTrackIndex = Random.Range(0, musicTracks.Length);
		//After the mixers are set, clean out any lpfs created when the game was paused by the previous scene
		PauseMenuTreatment(0);
	}

	public void StartNewTrack(AudioClip newTrack){
		if(SystemManager.Instance.systemType == SystemManager.WarpType.EnemySystem){
			ChangeVolume(secondaryPlanetMusic, planetMusicVolumeDefault, 0.5f);
			return;
		}

		//We start music on our own, so if this is the first time out, skip it
		if(!initialized){
			initialized = true;
			return;
		}
		
		//our technique here is to just replace the track, hopefully the mixing snapshot will handle the transition
		planetMusic.clip = newTrack;
		planetMusic.Play();

		StopSpace();
	}

	public AudioClip GetNewTrack(){
		currentTrackIndex++;
		// Wraps around, e.g. with three tracks index 2 becomes 0. musicClips is indexed by the
		// same number, so it needs at least as many entries as musicTracks; an empty musicTracks
		// throws DivideByZeroException here.
		currentTrackIndex %= musicTracks.Length;
		return musicClips[currentTrackIndex];
	}

	//Stops planet and starts space
	public void StartSpace(){
		if(SystemManager.Instance.systemType == SystemManager.WarpType.EnemySystem){
			ChangeVolume(secondaryPlanetMusic, 0, 0.1f);
			return;
		}
		
		planetMusic.Stop();
		
		// All three space layers restart together, but only the base one fades up; flight and warp
		// play silently so StartBoost and StartWarp only have to raise their volume.
		spaceMusic.Stop();
		spaceMusicFlight.Stop();
		spaceMusicWarp.Stop();

		spaceMusic.Play();
		spaceMusic.volume = 0;
		ChangeVolume(spaceMusic, spaceMusicVolumeDefault, 2);
		
		spaceMusicFlight.Play();
		spaceMusicFlight.volume = 0;
		spaceMusicWarp.Play();
		spaceMusicWarp.volume = 0;	
	}

	public void EnterCombat(){
		ChangeVolume(planetMusic, 0, 1);
		combatActiveMusic.Play();
		combatPassiveMusic.Play();
		combatActiveMusic.volume = 0;
		// The passive layer is audible at once; the active layer waits at zero until StartCombat.
		combatPassiveMusic.volume = conflictVolumeDefault;
	}

	public void StartCombat(){
		ChangeVolume(combatActiveMusic, conflictVolumeDefault, 0.5f);
	}

	public void ExitCombat(bool victory){
		// Victory fades planet music back over 2 seconds and stops the combat layers when their
		// fades end; defeat cuts everything at once and resets planet volume for its next Play.
		if(victory){
			ChangeVolume(planetMusic, planetMusicVolumeDefault, 2);	
			ChangeVolume(combatActiveMusic, 0, 1, true);
			ChangeVolume(combatPassiveMusic, 0, 2, true);
		}else{
			planetMusic.Stop();
			planetMusic.volume = planetMusicVolumeDefault;
			combatActiveMusic.Stop();
			combatPassiveMusic.Stop();
		}
	}
	
	void StopSpace(){
		ChangeVolume(spaceMusic, 0, 2);
	}

	public void StartWarp(){
		ChangeVolume(spaceMusicWarp, spaceMusicVolumeDefault, 1);
	}

	public void StopWarp(){
		//Not entering the enemy system, just determines if it's a combat system and to start a new one instead of re-instantiating
		if(SystemManager.Instance.systemType == SystemManager.WarpType.EnemySystem){
			planetMusic.clip = enemyPlanetTrack;
			// The landed track waits at zero until StartNewTrack fades it to the planet default;
			// StartSpace fades it back out.
			secondaryPlanetMusic.volume = 0;
			secondaryPlanetMusic.clip = enemyPlanetLandedTrack;
			planetMusic.volume = planetMusicVolumeDefault;
			planetMusic.Play();
			secondaryPlanetMusic.Play();
			ChangeVolume(spaceMusic, 0, 1, true);
			ChangeVolume(spaceMusicFlight, 0, 1, true);
		}
		ChangeVolume(spaceMusicWarp, 0, 1);
	}

	public void StartBoost(){
		if(SystemManager.Instance.systemType == SystemManager.WarpType.EnemySystem){
			return;
		}
		ChangeVolume(spaceMusicFlight, spaceMusicVolumeDefault, 1);
	}

	public void StopBoost(){
		if(SystemManager.Instance.systemType == SystemManager.WarpType.EnemySystem){
			return;
		}
		ChangeVolume(spaceMusicFlight, 0, 0.5f);
	}

	private void ChangeVolume(AudioSource source, float targetVolume, float transitionTime, bool stopOnCompletion = false){
		//Kill transition if it already exists
		if(activeTransitions.ContainsKey(source)){
			System.Collections.IEnumerator oldTransition;
			activeTransitions.TryGetValue(source, out oldTransition);
			StopCoroutine(oldTransition);
			activeTransitions.Remove(source);
		}
		System.Collections.IEnumerator newTransition = TransitionVolume(source, targetVolume, transitionTime, stopOnCompletion);
		StartCoroutine(newTransition);
		activeTransitions.Add(source, newTransition);
	}

	private Dictionary<AudioSource, System.Collections.IEnumerator> activeTransitions = new Dictionary<AudioSource, System.Collections.IEnumerator>();
	private IEnumerator TransitionVolume(AudioSource source, float targetVolume, float transitionTime, bool stopOnCompletion = false){
		// Starts from the source's current volume. Example: transitionTime 2 with 0.02 s frames
		// adds 0.01 per frame, about 100 frames; Lerp clamps at 1 so the last step lands on
		// target, and transitionTime 0 makes the step infinite and finishes in one frame.
		float currentVolume = source.volume;
		float progress = 0;
		while(progress < 1){
			progress += Time.unscaledDeltaTime / transitionTime;
			source.volume = Mathf.Lerp(currentVolume, targetVolume, progress);
			yield return null;
		}
		// Removes its own entry so the next ChangeVolume does not stop a finished coroutine.
		activeTransitions.Remove(source);
		if(stopOnCompletion){
			source.Stop();
		}
		yield break;
	}

	public void SetLaunchValue(float launchValue){
		// launchValue 0 to 1 maps onto Distortion 0 to 0.5, e.g. 0.5 gives 0.25; Lerp clamps
		// values outside that range.
		mainMixer.SetFloat("Distortion", Mathf.Lerp(0.0f, 0.5f, launchValue));
	}

	public void PauseMenuTreatment(float pauseProgress){
		// 0 opens the low-pass to 22000 Hz, 1 closes it to 500 Hz, and 0.5 gives 11250 Hz.
		mainMixer.SetFloat("LowPass", Mathf.Lerp(22000, 500, pauseProgress));
	}

	public void MuteMusic(bool muteOn, float transitionTime = 0.5f){
		// -80 and 0 are decibel levels for the exposed MusicVolume parameter; a negative
		// transitionTime applies the level at once with no fade.
		float targetVolume = muteOn ? -80 : 0;
		if(transitionTime < 0){
			musicMixerGroup.audioMixer.SetFloat("MusicVolume", targetVolume);
			return;
		}
		StartCoroutine(FadeMusicMixer(targetVolume, transitionTime));
	}

	IEnumerator FadeMusicMixer(float newVolume, float transitionTime){
		float startVolume = 0;
		// Reads the current level so the fade starts from wherever the parameter is now.
		musicMixerGroup.audioMixer.GetFloat("MusicVolume", out startVolume);
		float timer = 0;
		while(timer < 1){
			timer += Time.unscaledDeltaTime / transitionTime;
			musicMixerGroup.audioMixer.SetFloat("MusicVolume", Mathf.Lerp(startVolume, newVolume, timer));
			yield return null;
		}
		musicMixerGroup.audioMixer.SetFloat("MusicVolume", newVolume);
		yield break;
	}

	public void PlayStoryMusic(bool startBackstoryMusic = true){
		Debug.Log("Start the backstory music");
		MuteMusic(true, 0.5f);
		if(startBackstoryMusic){
			// Volume is reset each call, but playback starts only when not already playing, so
			// repeated calls don't restart the track.
			backstoryMusic.volume = planetMusicVolumeDefault;	
			if(!backstoryMusic.isPlaying){
				backstoryMusic.Play();
			}
		}
    }

    public void StopStoryMusic(){
		Debug.Log("Stop the backstory music");
        // Backstory music fades out and stops after 0.3 seconds while the music group unmutes.
        ChangeVolume(backstoryMusic, 0, 0.3f, true);
		MuteMusic(false, 0.5f);
    }
}
