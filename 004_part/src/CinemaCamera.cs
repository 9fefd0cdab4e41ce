/*
 * Photo mode: holding Menu while gameplay is idle freezes time, hides the follow camera's control
 * and lets the player fly, rotate and zoom this camera freely. Because Time.timeScale is 0 in this
 * mode, Update works from unscaled delta time. Left and Right cycle through post-processing
 * shaders, which are passed to the EdgeDraw filter and named on screen. Leaving the mode restores
 * time, the bubble camera, the default field of view and the first filter.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Rewired;

public class CinemaCamera : MonoBehaviour {

	private bool fixedMode;

	public GameObject photoModeUI;

	public LayerMask defaultLayerMask;
	public LayerMask photoLayerMask;

	private bool uiHidden;

	/// <summary>
	/// Static, so Awake resets it; otherwise a value left from an earlier scene would carry into a
	/// new one.
	/// </summary>
	public static bool cinemaMode = false;

	public EdgeDraw filter;

	[System.Serializable]
	public class PostFilter{
		public LocalizedString filterNameLoc;
		public Shader shader;
	}

	public PostFilter[] filters;

	public Text filterDisplay;
	public int currentFilterIndex = 0;

	private Camera camera;
	private float targetFOV = 60;
	private float defaultFOV = 60;

	private Player player;

	private float zoomSpeed = 20;
	private float dollySpeed;
	private float dollyMax = 1;

	void Awake(){
		cinemaMode = false;
		player = WalkControl.player;
		camera = GetComponent<Camera>();
		Font checkFont = Localization.Instance.CheckNonWesternFont(Localization.FontContext.UI);
		if(checkFont != null){
			filterDisplay.font = checkFont;
		}
		filterDisplay.text = Localization.GetString(filters[currentFilterIndex].filterNameLoc.tag);
	}

	void Update(){

		// GetButton fires every frame Menu is held, but the !cinemaMode check stops it toggling
		// back off; only Circle exits.
		if(player.GetButton("Menu")
			&& !cinemaMode
			&& !SteadyCam.isPaused
			&& !RobotThoughts.waitForDialog
			&& !ConflictManager.Instance.conflictActive
			&& !WorldSpaceUIManager.scanActive
			&& !SystemManager.isInit
			&& !SystemManager.isWarping
			&& NotificationUIManager.Instance.tutorialCompleted
			&& !EndGameManager.endCredits
			&& !NotificationUIManager.fullscreenNotificationActive
			){
			ToggleCinemaCamera();
		}

		//now lets mess with our own camera
		float dt = Time.unscaledDeltaTime;

		if(cinemaMode){

			if(player.GetButtonDown("Circle")) { ToggleCinemaCamera(); }
			if(player.GetButtonDown("L3")) { ToggleUI(); }

			float xAxis = player.GetAxis("xaxis");
			float yAxis = player.GetAxis("yaxis");
			float wAxis = player.GetAxis("waxis");
			// zAxis drives pitch, wAxis yaw, and L2 minus R2 roll, all at 45 degrees per second.
			float zAxis = -player.GetAxis("zaxis");;

			float rTriggerPos = player.GetAxis("R2");
			float lTriggerPos = player.GetAxis("L2");

			if(player.GetButton("Up")) { targetFOV -= dt*zoomSpeed; }
			else if(player.GetButton("Down")) { targetFOV += dt*zoomSpeed; }
			// The target is clamped to 35..85 degrees; the real fieldOfView eases toward it
			// further down.
			targetFOV = Mathf.Clamp(targetFOV, 35, 85);

			float moveSpeed = 10;
			float rotSpeed = 45;
			Vector3 translation = transform.up * yAxis * dt * moveSpeed + transform.right * xAxis * dt * moveSpeed;
			transform.localRotation *= Quaternion.Euler(new Vector3(zAxis, wAxis, lTriggerPos-rTriggerPos)*dt*rotSpeed);
			// Dolly speed ramps by dt up to dollyMax of 1, so a push reaches full speed after one
			// second of holding; releasing both bumpers resets it to 0.
			if(player.GetButton("R1")) { dollySpeed += dt; dollySpeed = Mathf.Clamp(dollySpeed, -dollyMax, dollyMax); translation += transform.forward * dt * dollySpeed * moveSpeed; }
			else if(player.GetButton("L1")) { dollySpeed -= dt; dollySpeed = Mathf.Clamp(dollySpeed, -dollyMax, dollyMax); translation += transform.forward * dt * dollySpeed * moveSpeed; }
			else { dollySpeed = 0; }

			RaycastHit hit;
			// Any collider within 5 units along the planned move cancels the whole move for this
			// frame.
			if(Physics.Raycast(transform.position, translation, out hit, 5)){
				Debug.Log(hit.collider.gameObject.name + " is in the way in this direction...");
				//don't move forward
			} 
			else{
				transform.position += translation;
			}

			//#FilterSelection
			if(player.GetButtonDown("Left")){
				currentFilterIndex = currentFilterIndex-1; //shift
				// ChangeFilter stores this result back into currentFilterIndex, so the raw shifted
				// value does not persist past this call.
				int localIndex = SystemManager.mod(currentFilterIndex, filters.Length); //normalize
				ChangeFilter(localIndex); //send it
			}
			if(player.GetButtonDown("Right")){
				currentFilterIndex = currentFilterIndex+1; //shift
				int localIndex = SystemManager.mod(currentFilterIndex, filters.Length); //normalize
				ChangeFilter(localIndex); //send it
			}
		}
			
		if(targetFOV != camera.fieldOfView){
			// Runs even outside photo mode, so after exit the view eases back from the zoomed
			// value to defaultFOV.
			camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, targetFOV, dt*5);
		}

	}
		

	public void ToggleCinemaCamera(){
		cinemaMode = !cinemaMode;
		// SteadyCam is turned off while in photo mode so it does not move this camera.
		SteadyCam.Instance.enabled = !cinemaMode;
		SteadyCam.Instance.KillActiveSpeedRamp();

		Time.timeScale = cinemaMode ? 0 : 1;

		if(cinemaMode){
			photoModeUI.GetComponent<Animator>().Play("FadeIn");
			transform.FindChild("BubbleCamera").GetComponent<Camera>().enabled = false;
			uiHidden = false;
			CollectionManager.Instance.DismissNotification();
			NotificationUIManager.Instance.HideNotification();
		}
		else{
			// Fade out only when the UI is still shown, so a panel already hidden with L3 is not
			// faded again.
			if(!uiHidden){
				photoModeUI.GetComponent<Animator>().Play("FadeOut");
				uiHidden = true;
			}
			transform.FindChild("BubbleCamera").GetComponent<Camera>().enabled = true;

			targetFOV = defaultFOV;
			// Resetting to the first filter also plays the select sound.
			ChangeFilter(0);
		}
	}

	private void ToggleUI(){
		uiHidden = !uiHidden;

		if(uiHidden){
			photoModeUI.GetComponent<Animator>().Play("FadeOut");

			AudioManager.Instance.uiBack.Play2D();
		}
		else{
			photoModeUI.GetComponent<Animator>().Play("FadeIn");

			AudioManager.Instance.uiSubmit.Play2D();
		}
	}

	private void ChangeFilter(int newIndex){
		AudioManager.Instance.uiSelect.Play2D();

		currentFilterIndex = newIndex;
		filter.ChangeShader(filters[newIndex].shader);

		filterDisplay.text = Localization.GetString(filters[newIndex].filterNameLoc.tag);
	}
}
