/*
 * Loads the player's control, difficulty, audio and UI-scale settings from save data at startup,
 * shows them on the menu widgets, applies them to the audio mixers and UI root, and stores each
 * change through SaveGameManager. Static fields hold the current options so other code can read
 * them without an instance, while UI events call the Toggle and Cycle methods. StartOver wipes the
 * save folder and reloads the main scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using System.IO;

public class SettingsManager : MonoBehaviour {
	/// <summary>
	/// Assigned in Awake, so it is set before any Start runs; a second instance would replace it.
	/// </summary>
	public static SettingsManager Instance;
	public enum Difficulty {
		Basic,
		Involved
	}
	public enum Volume {
		Off,
		Quiet,
		Normal
	}

	public static bool freeMovement = true;
	/// <summary>
	/// Each inversion flag is static so gameplay code can read it, and the Toggle next to it only
	/// mirrors the value in the menu.
	/// </summary>
	public static bool invertVerticalFlightCam = false;
	public Toggle invertFlightCamYToggle;
	public static bool invertHorizontalFlightCam = false;
	public Toggle invertFlightCamXToggle;
	public static bool invertVerticalFlight = false;
	public Toggle invertFlightYToggle;
	public static bool invertHorizontalFlight = false;
	public Toggle invertFlightXToggle;
	public static bool invertHorizontalPlanet = false;
	public Toggle invertPlanetXToggle;
	public Selectable difficultyButton;
	public Text difficultyDisplay;
	public Text musicDisplay;
	public Text sfxDisplay;
	public GameObject scalingUI;
	public Transform uiParent;
	public float uiScale;

	public AudioMixerGroup musicMaster;
	public AudioMixerGroup sfxMaster;

	public Volume musicVolume;
	public Volume sfxVolume;
	/// <summary>
	/// Indexed by Volume, so Off gives -80, Quiet -10 and Normal 0; the order must match the enum.
	/// </summary>
	float[] volumes = new float[3] { -80, -10, 0 };

	public static Difficulty difficulty;
	/// <summary>
	/// Indexed by enum value, so each array needs an entry for every member of its enum.
	/// </summary>
	public LocalizedString[] difficultyStrings;
	public LocalizedString[] volumeStrings;

	void Awake(){
		Instance = this;
	}

	// Use this for initialization
	void Start () {
		// localize the ui font if necessary
		Font overrideFont = Localization.Instance.CheckNonWesternFont( Localization.FontContext.UI );

		// Flags are stored as ints with 0 passed as the default, and only a saved 1 reads as true.
		invertVerticalFlightCam = SaveGameManager.Instance.GetSaveDataInt( "invertVerticalFlightCam", 0 ) == 1;
		invertFlightCamYToggle.isOn = invertVerticalFlightCam;

		invertHorizontalFlightCam = SaveGameManager.Instance.GetSaveDataInt( "invertHorizontalFlightCam", 0 ) == 1;
		invertFlightCamXToggle.isOn = invertHorizontalFlightCam;

		invertVerticalFlight = SaveGameManager.Instance.GetSaveDataInt( "invertVerticalFlight", 0 ) == 1;
		invertFlightYToggle.isOn = invertVerticalFlight;

		invertHorizontalFlight = SaveGameManager.Instance.GetSaveDataInt( "invertHorizontalFlight", 0 ) == 1;
		invertFlightXToggle.isOn = invertHorizontalFlight;

		invertHorizontalPlanet = SaveGameManager.Instance.GetSaveDataInt( "invertHorizontalPlanet", 0 ) == 1;
		invertPlanetXToggle.isOn = invertHorizontalPlanet;

		// The saved int is cast straight to the enum and then used as an index into
		// difficultyStrings, with Involved passed as the default.
		difficulty = (Difficulty)SaveGameManager.Instance.GetSaveDataInt( "difficulty", (int)Difficulty.Involved );
		// A replacement font is applied to the label only when one is returned, before its text is
		// set.
		if ( overrideFont != null ) {
			difficultyDisplay.font = overrideFont;
		}
		difficultyDisplay.text = Localization.GetString( difficultyStrings[ (int)difficulty ].tag );

		musicVolume = (Volume)SaveGameManager.Instance.GetSaveDataInt( "musicVolume", (int)Volume.Normal );
		if ( overrideFont != null ) {
			musicDisplay.font = overrideFont;
		}
		musicDisplay.text = Localization.GetString( volumeStrings[ (int)musicVolume ].tag );
		musicMaster.audioMixer.SetFloat( "MasterMusic", volumes[(int)musicVolume] );

		sfxVolume = (Volume)SaveGameManager.Instance.GetSaveDataInt( "sfxVolume", (int)Volume.Normal );
		if ( overrideFont != null ) {
			sfxDisplay.font = overrideFont;
		}
		sfxDisplay.text = Localization.GetString( volumeStrings[ (int)sfxVolume ].tag );
		sfxMaster.audioMixer.SetFloat( "MasterSFX", volumes[(int)sfxVolume] );

		// Saved as a whole-number percentage; 0 means no scale was chosen, which keeps scale 1 and
		// shows the scaling panel.
		uiScale = SaveGameManager.Instance.GetSaveDataInt( "uiScale", 0 );
		if ( uiScale == 0 ) {
			uiScale = 1f;
			scalingUI.SetActive( true );
		} else {
			// For example, a saved 125 becomes 1.25 and scales the UI root uniformly.
			uiScale /= 100f;
			uiParent.localScale = Vector3.one * uiScale;
		}

		musicMaster.audioMixer.SetFloat( "MasterMusic", volumes[(int)musicVolume] );
		sfxMaster.audioMixer.SetFloat( "MasterSFX", volumes[(int)sfxVolume] );
		// The explosion ducking sends get the same value as the SFX master, so Off takes them to
		// -80 too.
		sfxMaster.audioMixer.SetFloat("ExplosionsDuckingSend", volumes[(int)sfxVolume]);
		sfxMaster.audioMixer.SetFloat("LargeExplosionsDuckingSend", volumes[(int)sfxVolume]);
	}
	
	/// <summary>
	/// Each Toggle handler updates its static flag and stores 1 or 0 under the same key that Start
	/// reads.
	/// </summary>
	public void ToggleInvertVerticalFlightCam ( bool invert ) {
		invertVerticalFlightCam = invert;

		SaveGameManager.Instance.SetSaveDataInt( "invertVerticalFlightCam", invert ? 1 : 0 );
	}
	public void ToggleInvertHorizontalFlightCam ( bool invert ) {
		invertHorizontalFlightCam = invert;

		SaveGameManager.Instance.SetSaveDataInt( "invertHorizontalFlightCam", invert ? 1 : 0 );
	}
	public void ToggleInvertVerticalFlight ( bool invert ) {
		invertVerticalFlight = invert;

		SaveGameManager.Instance.SetSaveDataInt( "invertVerticalFlight", invert ? 1 : 0 );
	}
	public void ToggleInvertHorizontalFlight ( bool invert ) {
		invertHorizontalFlight = invert;

		SaveGameManager.Instance.SetSaveDataInt( "invertHorizontalFlight", invert ? 1 : 0 );
	}
	public void ToggleInvertHorizontalPlanet ( bool invert ) {
		invertHorizontalPlanet = invert;

		SaveGameManager.Instance.SetSaveDataInt( "invertHorizontalPlanet", invert ? 1 : 0 );
	}

	public void CycleDifficulty () {
		int newDifficulty = (int)difficulty + 1;
		// With two Difficulty members, Basic (0) becomes 1 and Involved (1) becomes 2, which mod 2
		// brings back to 0.
		difficulty = (Difficulty)SystemManager.mod( newDifficulty, 2 );
		difficultyDisplay.text = Localization.GetString( difficultyStrings[ (int)difficulty ].tag );
		Debug.Log( "Changed difficulty to " + difficulty );

		SaveGameManager.Instance.SetSaveDataInt( "difficulty", (int)difficulty );
	}

	public void CycleMusicVolume () {
		int newVolume = (int)musicVolume + 1;
		// Cycles Off, Quiet, Normal and back again; for example, Normal (2) plus 1 is 3, and mod 3
		// gives Off.
		musicVolume = (Volume)SystemManager.mod( newVolume, 3 );
		musicDisplay.text = Localization.GetString( volumeStrings[ (int)musicVolume ].tag );

		SaveGameManager.Instance.SetSaveDataInt( "musicVolume", (int)musicVolume );

		musicMaster.audioMixer.SetFloat( "MasterMusic", volumes[(int)musicVolume] );
	}

	public void CycleSFXVolume () {
		int newVolume = (int)sfxVolume + 1;
		sfxVolume = (Volume)SystemManager.mod( newVolume, 3 );
		sfxDisplay.text = Localization.GetString( volumeStrings[ (int)sfxVolume ].tag );
		
		SaveGameManager.Instance.SetSaveDataInt( "sfxVolume", (int)sfxVolume );

		sfxMaster.audioMixer.SetFloat( "MasterSFX", volumes[(int)sfxVolume] );
		sfxMaster.audioMixer.SetFloat("ExplosionsDuckingSend", volumes[(int)sfxVolume]);
		sfxMaster.audioMixer.SetFloat("LargeExplosionsDuckingSend", volumes[(int)sfxVolume]);
	}

	/// <summary>
	/// The Toggle and Cycle methods call only SetSaveDataInt, and UpdateSaveFile is called here.
	/// </summary>
	public void UIDisabled () {
		SaveGameManager.Instance.UpdateSaveFile();
	}

	public void StartOver () {
		Debug.Log( "Erase all save files and start a new game" );

        // Directory.GetFiles lists only files directly in the save folder, so subfolders stay
        // untouched.
        string[] saveFiles = Directory.GetFiles(PlatformManager.Instance.GetPlatformSpecificSaveLocation());
        foreach (string saveFile in saveFiles)
        {
            File.Delete(saveFile);
        }

        // Steam cloud data is reset only when a SteamController exists, before the scene reloads.
        if (SteamController.Instance)
        {
            SteamController.Instance.ResetSteamCloudSave();
        }
		SceneManager.LoadScene( "MainGameScene" );
	}

	IEnumerator ReselectCurrentButton ( Selectable currentButton ) {
		// Waiting for the end of the frame sets the selection after that frame's UI updates.
		yield return new WaitForEndOfFrame();
		EventSystem.current.SetSelectedGameObject( currentButton.gameObject );
	}

	void OnDestroy () {
		// MusicVolume and SFXVolume are separate from the MasterMusic and MasterSFX parameters set
		// above.
		MusicManager.Instance.musicMixerGroup.audioMixer.SetFloat( "MusicVolume", 0);
		AudioManager.Instance.sfxMixer.audioMixer.SetFloat( "SFXVolume", 0);
	}
}
