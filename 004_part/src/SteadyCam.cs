/*
 * Moves a game camera that trails a followed transform, with smoothed position and rotation plus
 * random rotational drift, zoom along the follow's forward axis, and shake offsets. Each frame,
 * Update reads input and sets follow speed, rotation speed and drift ranges from the player's
 * state (landing, landed, idle, boosting, warping). It then damps the camera toward its target
 * unless the game is paused. Pausing, unpausing, the customization view and the monster intro run
 * as coroutines that take over the transform and ease Time.timeScale through the speed-ramp
 * coroutines, which share activeSpeedRamp. The static Instance and isPaused are set in Awake and
 * read from outside.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using UnityEngine.EventSystems;

public class SteadyCam : MonoBehaviour
{
	public Transform cameraFollow;
    /// <summary>
    /// Velocity state for Vector3.SmoothDamp. It must persist between frames, or the damping
    /// restarts from rest every frame.
    /// </summary>
    private Vector3 refVel = Vector3.zero;

    public Vector3 posOffsetTarget = Vector3.zero;
    /// <summary>
    /// World-space offset added to the follow position. Update rewrites it every frame from the
    /// current state and zoomDistance.
    /// </summary>
    public Vector3 posOffset = Vector3.zero;
    /// <summary>
    /// RotFlux picks random drift targets here, and Update eases rotOffset toward them using real
    /// time.
    /// </summary>
    private Quaternion rotOffsetTarget = Quaternion.identity;
    private Quaternion rotOffset = Quaternion.identity;

    public float idleRotRange = 3.0f;

    /// <summary>
    /// These ranges are overwritten by Update for each player state. RotFlux reads rotRange when it
    /// picks its next drift angle.
    /// </summary>
    private float posRange = 0.5f;
    private float rotRange = 3.0f;
    private float zoomRange = 3.0f;

    /// <summary>
    /// zoomDistance is clamped to [zoomMax, zoomMin] = [-20, 0]. A negative value moves the camera
    /// backward along the follow's forward axis: -15 gives posOffset = forward * -15.
    /// </summary>
    private float zoomMax = -20.0f;
    public float autoZoomMax = -6.0f;
    private float zoomMin = 0.0f;
    public float zoomDistance = 0.0f;
    private float zoomSpeed = 20.0f;

    /// <summary>
    /// While above zero, Update picks a new random shake direction of this radius every frame.
    /// ResetShake sets it back to zero.
    /// </summary>
    public float constantShakeLevel = 0.0f;
    private Vector3 shakeOffset = Vector3.zero;

    /// <summary>
    /// Assigned in Awake, so the component that woke last is the one other code reaches.
    /// </summary>
    public static SteadyCam Instance = null;
    [HideInInspector] public static bool isPaused = false;
    public GameObject pauseOverlay, storyOverlay, partsOverlay, monsterText, monsterBackdropPrefab;
    public GameObject waypointTrailPrefab;

    /// <summary>
    /// Handle to the running speed-ramp coroutine, or null when none runs. Each new ramp stops the
    /// previous one first.
    /// </summary>
    public Coroutine activeSpeedRamp;

    public bool overrideCameraControls = false, ignoreFlux = false, hunting = false, lockedToCharacter = false, wideView = false;
    private bool customizing = false;

    public bool tempPause = false;

    private float pauseTransitionTime = 0.5f;
    /// <summary>
    /// 1 means running and 0 means fully paused. The music treatment is driven by 1 - pauseDepth.
    /// </summary>
    public float pauseDepth = 1.0f;
    /// <summary>
    /// The end value of the current ramp. KillActiveSpeedRamp snaps Time.timeScale to it, so a
    /// stopped ramp still leaves time at its intended speed.
    /// </summary>
    private float speedRampTarget = 1.0f;

    /// <summary>
    /// The default pose is the one MoveToTarget reached on entering customization. The current pose
    /// is the smoothed pose from the previous frame.
    /// </summary>
    private Quaternion customizationDefaultRot, customizationCurrentRot;
    private Vector3 customizationDefaultPos, customizationCurrentPos;

    /// <summary>
    /// Handle to the looping zoom sound, or null while no loop plays.
    /// </summary>
    private MHandle movementLoop;
    private Vector3 previousPos;
    private Coroutine activeShake;

    void Awake()
    {
		// Resets the static pause flag, because static state outlives a scene reload.
		isPaused = false;
		Instance = this;
		GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
    }

	void Start ()
	{
	    // Only rotational drift starts here. CustomizationView restarts it after
	    // StopAllCoroutines.
	    StartCoroutine(RotFlux());
	}

    public void OverrideControl(bool overrideActive)
    {
        overrideCameraControls = overrideActive;
    }

    void OnApplicationFocus(bool focus)
    {
        if (!focus && !isPaused)
        {
        }
    }

    public void SimulateOptionPress()
    {
        // While paused, the option button resumes only when the selected UI element sits under a
        // root menu, so pressing it inside a submenu does nothing.
        if (isPaused)
        {
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            UIControlHandler menu = selected == null ? null : selected.GetComponentInParent<UIControlHandler>();
            if (menu != null && menu.isRootMenu)
            {
                Resume();
            }
        }
        else
        {
            // Pausing is refused during warps, scans, conflicts, initialization, credits and
            // fullscreen notifications.
            if (SystemManager.isWarping || WorldSpaceUIManager.scanActive || ConflictManager.Instance.conflictActive || SystemManager.isInit || EndGameManager.endCredits || NotificationUIManager.fullscreenNotificationActive)
            {
                return;
            }
            // The flag is set before Pause starts, so Update stops damping the transform in the
            // same frame.
            isPaused = true;
            StartCoroutine(Pause());

            // A pending collection award replaces the normal pause menu with the story decoder or
            // the parts overlay, and tempPause marks that overlay pause.
            if (CollectionManager.Instance.newCollectionAwarded == CollectionManager.CollectionType.None)
            {
                pauseOverlay.GetComponent<UIControlHandler>().Enable();
            }
            else
            {
                if (CollectionManager.Instance.newCollectionAwarded == CollectionManager.CollectionType.Story)
                {
                    StoryManager.Archive archive = StoryManager.Instance.GetEarliestLockedArchive();

                    Debug.Log("Open decoder for issue " + archive.issueNumber + archive.GetLocalizedTitle());
                    // The code-breaker puzzle opens only when CheckNonWesternFont returns null.
                    // Otherwise the issue is unlocked directly.
                    if (Localization.Instance.CheckNonWesternFont(Localization.FontContext.UI) == null)
                    {
                        StoryManager.Instance.OpenCodeBreaker(archive.issueNumber, archive.GetLocalizedContent(), archive.GetLocalizedTitle(), false);
                    }
                    else
                    {
                        StoryManager.Instance.UnlockBackIssue(archive.issueNumber);
                    }
                    tempPause = true;
                    // Clearing the award here makes the next press open the regular pause menu.
                    // The Part branch does not clear it in this method.
                    CollectionManager.Instance.newCollectionAwarded = CollectionManager.CollectionType.None;
                }
                else if (CollectionManager.Instance.newCollectionAwarded == CollectionManager.CollectionType.Part)
                {
                    partsOverlay.GetComponent<UIControlHandler>().Enable();
                    partsOverlay.GetComponent<UIControlHandler>().tempPause = true;
                    tempPause = true;
                }
                CollectionManager.Instance.notificationUI.GetComponent<UIAnimator>().Disable();
            }
        }
    }

    public void ScanForNearestTarget()
    {
        StartCoroutine(PointToNearestTarget());
    }

	void Update ()
	{
        if (overrideCameraControls)
        {
            // During end credits the camera drifts backward at 1.5 units per real second, whatever
            // the time scale.
            if (EndGameManager.endCredits)
            {
                transform.position -= transform.forward * (Time.unscaledDeltaTime * 1.5f);
            }
            return;
        }

		if (WalkControl.player.GetButtonDown ("Option") && !RobotThoughts.waitForDialog)
        {
			SimulateOptionPress ();
		}

        if (isPaused && WalkControl.player.GetButtonDown("Square"))
        {
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            UIControlHandler menu = selected == null ? null : selected.GetComponentInParent<UIControlHandler>();
            if (menu != null && menu.isRootMenu)
            {
                NotificationUIManager.Instance.ShowQuitPrompt();
            }
        }

        float conflictDistance = 0.0f;

        if (WalkControl.Instance.landedPlanet != null && !ConflictManager.Instance.conflictActive)
        {
            bool looping = false;
            if (!RobotThoughts.waitForDialog)
            {
                // R1 raises zoomDistance toward zoomMin (0) and L1 lowers it toward zoomMax (-20).
                // The bound checks run before the clamp further down, so the loop sound plays only
                // while the limit has not been passed. Example: at -0.1, one 0.016 s frame of R1
                // adds 0.32 to give 0.22, which is not below 0, so no sound plays and the clamp
                // then sets 0.
                if (WalkControl.player.GetButton("R1"))
                {
                    zoomDistance += Time.deltaTime * zoomSpeed;
                    if (zoomDistance < zoomMin)
                    {
                        looping = true;
                        if (movementLoop == null)
                        {
                            movementLoop = AudioManager.Instance.cameraZoomOut.Play2D(0.0f, -1.0f, 1.0f, 0.0f);
                            previousPos = transform.position;
                        }
                    }
                }
                else if (WalkControl.player.GetButton("L1"))
                {
                    zoomDistance -= Time.deltaTime * zoomSpeed;
                    if (zoomDistance > zoomMax)
                    {
                        looping = true;
                        if (movementLoop == null)
                        {
                            movementLoop = AudioManager.Instance.cameraZoomIn.Play2D(0.0f, -1.0f, 1.0f, 0.0f);
                            previousPos = transform.position;
                        }
                    }
                }
            }

            // The loop's input parameter is the distance the camera moved since the last frame, so
            // the sound follows the actual motion. When no zoom button is active, the loop is
            // stopped and its handle cleared.
            if (looping)
            {
                float distanceMoved = Vector3.Distance(previousPos, transform.position);
                movementLoop.InputParameter = distanceMoved;
                previousPos = transform.position;
            }
            else if (movementLoop != null)
            {
                movementLoop.Stop(-1.0f);
                movementLoop = null;
            }
        }
        else
        {
            if (!ConflictManager.Instance.conflictInitiated)
            {
                StopMovementLoop();
                // Zoom follows conflict progress. At progress 0.5 the distance is 0, so zoom is
                // -15. At progress 0 or 1 the distance is 0.5: zoom is -15 + 12 * 0.75 = -6 before
                // the conflict is initiated and -15 + 20 * 0.75 = 0 after.
                conflictDistance = Mathf.Abs(0.5f - ConflictManager.Instance.conflictProgress);
                zoomDistance = -15.0f + (12.0f * (conflictDistance * 1.5f));
            }
            else if (ConflictManager.Instance.conflictInitiated)
            {
                StopMovementLoop();
                conflictDistance = Mathf.Abs(0.5f - ConflictManager.Instance.conflictProgress);
                zoomDistance = -15.0f + (20.0f * (conflictDistance * 1.5f));
            }
            else
            {
                StopMovementLoop();
            }
        }

        if (customizing)
        {
            float waxis = WalkControl.player.GetAxis("waxis");
            float zaxis = WalkControl.player.GetAxis("zaxis");

            Transform target = WalkControl.Instance.hips.transform;

            // The camera is reset to the default pose before rotating, so stick deflection maps to
            // an absolute offset (up to 50 degrees of yaw and 30 of pitch) rather than
            // accumulating. The lerp then smooths against the previous pose using real time, so it
            // still moves at timeScale 0.
            transform.rotation = customizationDefaultRot;
            transform.position = customizationDefaultPos;

            transform.RotateAround(target.position, target.up, -waxis * 50.0f);
            transform.RotateAround(target.position, target.right, -zaxis * 30.0f);

            transform.rotation = Quaternion.Lerp(customizationCurrentRot, transform.rotation, Time.unscaledDeltaTime * 2.0f);
            transform.position = Vector3.Lerp(customizationCurrentPos, transform.position, Time.unscaledDeltaTime * 2.0f);

            customizationCurrentPos = transform.position;
            customizationCurrentRot = transform.rotation;
        }

        zoomDistance = Mathf.Clamp(zoomDistance, zoomMax, zoomMin);

        // While waiting for dialog, zoom is forced to 0, overriding the clamp result.
        if (RobotThoughts.waitForDialog)
        {
            zoomDistance = 0.0f;
        }

        if (constantShakeLevel > 0.0f)
        {
            shakeOffset = UnityEngine.Random.onUnitSphere * constantShakeLevel;
        }

        float followSpeed = 0.0f;
        float rotSpeed = 1.0f;

        // On a planet but not yet landed, drift and zoom are switched off, and the camera follows
        // faster with slower rotation.
        if (!WalkControl.Instance.isLanded && WalkControl.Instance.landedPlanet != null)
        {
            followSpeed = 0.6f;
            rotSpeed = 0.5f;
            posRange = 0.0f;
            rotRange = 0.0f;
            zoomRange = 0.0f;
            zoomDistance = 0.0f;
        }

        if (WalkControl.Instance.isLanded)
        {
            // Shake is added directly to the position, before SmoothDamp pulls the camera back
            // toward its target. During an initiated conflict its radius is conflictDistance *
            // 0.1, at most 0.05.
            if (Time.timeScale > 0.1f)
            {
                if (ConflictManager.Instance.conflictInitiated)
                {
                    shakeOffset = UnityEngine.Random.insideUnitSphere * conflictDistance * 0.1f;
                }
                transform.position += shakeOffset;
            }

            followSpeed = 0.5f;
            rotSpeed = 2.0f;
            posRange = 0.5f;
            rotRange = idleRotRange;
            zoomRange = 5.0f;
            if (ignoreFlux)
            {
                posOffset = Vector3.zero;
                rotOffset = Quaternion.identity;
            }
            posOffset = cameraFollow.forward * zoomDistance;
        }

        else
        {
            if (WalkControl.player.GetButtonDown("R3") && !SystemManager.isWarping)
            {
                ScanForNearestTarget();
            }

            // speedRatio maps boostPower 500 to 0 and 1500 to 1, and Mathf.Lerp clamps it outside
            // that range. Example: boostPower 1000 gives 0.5, so followSpeed is 0.3 and the camera
            // sits 5 units along the follow's forward axis.
            float speedRatio = (WalkControl.Instance.boostPower - 500.0f) / 1000.0f;
            
            if (WalkControl.Instance.playerState == WalkControl.PlayerState.idleSpace)
            {
                followSpeed = 0.1f;
                rotSpeed = 5.0f;
                posRange = 0.1f;
                rotRange = 0.5f;
                zoomRange = 3.0f;
                posOffset = Vector3.zero;
            }
            else if (WalkControl.Instance.playerState == WalkControl.PlayerState.boosting)
            {
                followSpeed = Mathf.Lerp(0.1f, 0.5f, speedRatio);
                rotSpeed = 5.0f;
                posRange = 0.0f;
                rotRange = 0.0f;
                zoomRange = 0.0f;
                posOffset = cameraFollow.forward * Mathf.Lerp(10.0f, 0.0f, speedRatio);
            }

            // Warping and wide view override the posOffset that the player state chose just above.
            if (SystemManager.isWarping)
            {
                posOffset = cameraFollow.forward * 15.0f;
                if (SystemManager.Instance.isTitleWarp)
                {
                    posOffset += cameraFollow.up * 4.0f;
                }
                else
                {
                    posOffset += cameraFollow.up * 2.0f;
                }
            }
            else if (wideView)
            {
                posOffset = cameraFollow.forward * -200.0f;
                followSpeed = 0.1f;
                rotSpeed = 5.0f;
            }
        }

        // While paused, the pause and customization coroutines own the transform, so the follow
        // logic is skipped.
        if (!isPaused)
        {
            rotOffset = Quaternion.Lerp(rotOffset, rotOffsetTarget, Time.unscaledDeltaTime);
            // The target always sits 2 units behind the follow point, on top of posOffset.
            Vector3 targetPos = cameraFollow.position + posOffset - cameraFollow.forward * 2.0f;

            transform.position = Vector3.SmoothDamp(transform.position, targetPos, ref refVel, followSpeed);

            // Only in space and inside a CameraClipper trigger: a ray from the hips toward the
            // camera finds geometry. If the hit is closer to the pivot than the target is, the
            // camera snaps to the hit point.
            if (clipping && WalkControl.Instance.landedPlanet == null)
            {
                RaycastHit hit;
                Vector3 shotIn = transform.position - WalkControl.Instance.hips.transform.position;

                if (Physics.Raycast(WalkControl.Instance.hips.transform.position, shotIn, out hit, 500f, clippingMask))
                {
                    float intersectionDistance = Vector3.Distance(hit.point, WalkControl.Instance.cameraPivot.position);
                    float checkDistance = Vector3.Distance(targetPos, WalkControl.Instance.cameraPivot.position);

                    if (intersectionDistance < checkDistance)
                    {
                        transform.position = hit.point;
                    }
                }
            }

            // The lerp uses real time, so rotation keeps easing even when timeScale is low.
            transform.rotation = Quaternion.Lerp(transform.rotation, CameraFollow.Instance.transform.rotation * rotOffset, Time.unscaledDeltaTime * rotSpeed);
        }
	}

	IEnumerator PosFlux()
	{
		while (true)
		{
			// Every 0.5 to 1.5 s it picks a random offset in the camera's up/right plane, within
			// posRange on each axis.
			yield return new WaitForSeconds (UnityEngine.Random.Range (0.5f, 1.5f));
			posOffset = transform.up * UnityEngine.Random.Range (-posRange, posRange) + transform.right * UnityEngine.Random.Range (-posRange, posRange);

			yield return null;
		}
	}

	IEnumerator RotFlux()
	{
        float timer = 1.0f;

        while (true)
        {
            // The timer counts scaled time, so drift freezes while timeScale is 0.
            while (timer > 0.0f)
            {
                timer -= Time.deltaTime;
                yield return null;
            }

            timer = UnityEngine.Random.Range(0.5f, 1.5f);
			// Each Euler axis is drawn within ±rotRange degrees. With the landed default of 3,
			// each axis tilts by at most 3 degrees.
			rotOffsetTarget = Quaternion.Euler (UnityEngine.Random.Range (-rotRange, rotRange), UnityEngine.Random.Range (-rotRange, rotRange), UnityEngine.Random.Range (-rotRange, rotRange));
            yield return null;
		}
	}

	IEnumerator ZoomFlux()
	{
		while (true)
		{
			// While landed, it eases the field of view over 0.3 s to a random value in 60 ±
			// zoomRange, then holds it for 1 to 3 s.
			if (WalkControl.Instance.isLanded && !ignoreFlux)
			{
				float adjustTimer = 0.0f;
				float randomZoom = UnityEngine.Random.Range (60.0f - zoomRange, 60.0f + zoomRange);
				float currentZoom = GetComponent<Camera> ().fieldOfView;

				while (adjustTimer < 0.3f)
				{
					adjustTimer += Time.deltaTime;
					GetComponent<Camera> ().fieldOfView = Mathf.Lerp (currentZoom, randomZoom, (1.0f / 0.3f) * adjustTimer);
					yield return null;
				}

				yield return new WaitForSeconds (UnityEngine.Random.Range (1.0f, 3.0f));
			}

			yield return null;
		}
	}

    public void AdjustZoom(float amount)
    {
        // Uses the same clamp as Update. Example: -18 plus -5 gives -23, which is clamped to -20.
        zoomDistance += amount;
        zoomDistance = Mathf.Clamp(zoomDistance, zoomMax, zoomMin);
    }

    void StopMovementLoop()
    {
        if (movementLoop != null)
        {
            movementLoop.Stop(-1.0f);
            movementLoop = null;
        }
    }

    public void ResetZoom()
    {
        zoomDistance = 0.0f;
    }

    public void ShakeCamera(float shakeMagnitude, float duration)
    {
        // A new shake replaces any shake already running instead of stacking with it.
        if (activeShake != null)
        {
            StopCoroutine(activeShake);
        }
        activeShake = StartCoroutine(CameraShake(shakeMagnitude, duration));
    }

    IEnumerator CameraShake(float shakeMagnitude, float duration)
    {
        float shakeTimer = duration;
        while (shakeTimer > 0.0f)
        {
            // The radius scales with the remaining time, so it decays linearly. With magnitude 2
            // and duration 0.5, the first frame has radius 1. It counts scaled time, so it stalls
            // at timeScale 0.
            shakeOffset = UnityEngine.Random.onUnitSphere * shakeMagnitude * shakeTimer;
            shakeTimer -= Time.deltaTime;
            yield return null;
        }
        // ResetShake also zeroes constantShakeLevel, so any constant shake ends as well.
        ResetShake();
    }

	IEnumerator RotateAroundTarget(Transform target)
	{
		// Orbits at 5 degrees per real second around the camera's own up axis while time is
		// effectively stopped, and ends once timeScale rises to 0.1 or cinema mode starts.
		while (Time.timeScale < 0.1f && !CinemaCamera.cinemaMode) 
        {
			transform.RotateAround (target.position, transform.up, Time.unscaledDeltaTime * 5.0f);
			yield return null;
		}
	}

    public void KillActiveSpeedRamp()
    {
        if (activeSpeedRamp != null)
        {
            StopCoroutine(activeSpeedRamp);
            Time.timeScale = speedRampTarget;
            activeSpeedRamp = null;
        }
    }

	IEnumerator Pause(bool moveCamera = true)
	{
        // Any ramp still running is stopped and its end speed applied, so the fade below starts
        // from a settled timeScale.
        KillActiveSpeedRamp();

        float timer = 0.0f;
		float startTime = Time.realtimeSinceStartup;
		Vector3 currentPos = transform.position;
		Quaternion currentRot = transform.rotation;

		Transform target;
        Vector3 up;
        // When landed, it frames the planet, with up pointing away from gravity. Otherwise it
        // frames the hips.
        if (WalkControl.Instance.landedPlanet != null)
        {
            target = WalkControl.Instance.landedPlanet.transform;
            up = -WalkControl.Instance.gravDir;
        }
        else
        {
            target = WalkControl.Instance.hips.transform;
            up = target.up;
        }

        // It backs off along the camera's current forward, keeping the view direction. The
        // distance is 1.5 times the target's x scale, but at least 40: a scale of 100 gives 150
        // units.
        Vector3 targetPos = target.transform.position - transform.forward * Mathf.Max(target.localScale.x * 1.5f, 40.0f);
		Quaternion targetRot = Quaternion.LookRotation(target.transform.position - targetPos, up);

        float currentTimeScale = Time.timeScale;

        SpeedRampOneWay(0.0f, pauseTransitionTime);

        while (timer < 1.0f)
		{
            // The step uses real time divided by the transition time, so the move finishes in 0.5
            // s even as timeScale falls to 0.
            timer += Time.unscaledDeltaTime / pauseTransitionTime;

            pauseDepth = Mathf.Lerp(currentTimeScale, 0.0f, timer);

            MusicManager.Instance.PauseMenuTreatment(1.0f - pauseDepth);

            if (moveCamera)
            {
                transform.position = Vector3.Lerp(currentPos, targetPos, timer);
                transform.rotation = Quaternion.Lerp(currentRot, targetRot, timer);
            }

			yield return null;
		}

        if (moveCamera)
        {
            StartCoroutine(RotateAroundTarget(target));
        }
    }

	public void Resume()
	{
        tempPause = false;
        isPaused = false;
        // Clearing the selection keeps the closed menu from taking further input.
        EventSystem.current.SetSelectedGameObject(null);
        pauseOverlay.GetComponent<UIControlHandler>().Disable();
        StartCoroutine(Unpause());
	}

	IEnumerator Unpause()
	{
        // Turns CameraFollow to the camera's current facing, so the rotation lerp in Update does
        // not swing back to the view from before the pause. On a planet it first rotates about the
        // hips' axis away from the planet center.
        if (WalkControl.Instance.landedPlanet != null)
		{
			CameraFollow.Instance.transform.RotateAround (WalkControl.Instance.hips.transform.position, (WalkControl.Instance.hips.transform.position - WalkControl.Instance.landedPlanet.transform.position).normalized, Vector3.Angle(CameraFollow.Instance.transform.forward, Instance.transform.forward));
        }
        else
        {
            WalkControl.Instance.cameraPivot.forward = -transform.forward;
        }
        CameraFollow.Instance.transform.forward = Instance.transform.forward;

		float timer = 0.0f;

        // The ramp back to 1 runs over the same 0.5 s as the fade of pauseDepth.
        SpeedRampOneWay(1.0f, pauseTransitionTime);

        while (timer < 1.0f)
		{
            timer += Time.unscaledDeltaTime / pauseTransitionTime;

            pauseDepth = Mathf.Lerp(0.0f, 1.0f, timer);

            MusicManager.Instance.PauseMenuTreatment(1.0f - pauseDepth);

            yield return null;
		}
	}

    public void ResetShake()
    {
        if (activeShake != null)
        {
            StopCoroutine(activeShake);
        }
        shakeOffset = Vector3.zero;
        activeShake = null;
        constantShakeLevel = 0.0f;
    }

    public void FocusOnMonster(Monster monster)
    {
        StartCoroutine(MonsterIntro(monster));
    }

    public void CustomizationView(bool enter)
    {
        // Leaving customization while an overlay pause is active only clears the flag and leaves
        // the pause coroutines running.
        if (!enter && tempPause)
        {
            customizing = false;
            return;
        }

        // This ends every coroutine on this component, including drift, shakes, orbits and speed
        // ramps, which is why RotFlux is restarted on exit.
        StopAllCoroutines();

        // If time is still running, it fades to a stop without moving the camera, because
        // MoveToTarget moves it.
        if (Time.timeScale > 0.0f)
        {
            StartCoroutine(Pause(false));
        }

        Transform target = null;
        Vector3 targetPos, up;
        Quaternion targetRot;

        if (enter)
        {
            // The entry pose is 10 units in front of the hips and 2 units up, looking back at
            // them.
            targetPos = WalkControl.Instance.hips.transform.position + WalkControl.Instance.hips.transform.forward * 10.0f + WalkControl.Instance.hips.transform.up * 2.0f;
            targetRot = Quaternion.LookRotation(WalkControl.Instance.hips.transform.position - targetPos, WalkControl.Instance.hips.transform.up);
        }
        else
        {
            customizing = false;
            if (WalkControl.Instance.landedPlanet != null)
            {
                target = WalkControl.Instance.landedPlanet.transform;
                up = -WalkControl.Instance.gravDir;
            }
            else
            {
                target = WalkControl.Instance.hips.transform;
                up = target.up;
            }

            // The exit pose uses the same framing rule as Pause.
            targetPos = target.transform.position - transform.forward * Mathf.Max(target.localScale.x * 1.5f, 40.0f);
            targetRot = Quaternion.LookRotation(target.transform.position - targetPos, up);
        }

        StartCoroutine(MoveToTarget(targetPos, targetRot, enter));

        if (!enter)
        {
            StartCoroutine(RotFlux());
            StartCoroutine(RotateAroundTarget(target));
        }
    }

    IEnumerator MoveToTarget(Vector3 targetPos, Quaternion targetRot, bool cacheForCustomization = false)
    {
        float timer = 0.0f;
        Vector3 currentPos = transform.position;
        Quaternion currentRot = transform.rotation;

        while (timer < 1.0f)
        {
            // The move takes 1 s of real time. Quaternion.Lerp and Vector3.Lerp clamp the
            // overshoot on the last frame.
            timer += Time.unscaledDeltaTime;
            transform.position = Vector3.Lerp(currentPos, targetPos, timer);
            transform.rotation = Quaternion.Lerp(currentRot, targetRot, timer);
            yield return null;
        }

        // Caching the pose and setting customizing hands control to the stick-driven orbit in
        // Update.
        if (cacheForCustomization)
        {
            customizing = true;
            customizationDefaultRot = targetRot;
            customizationDefaultPos = targetPos;
            customizationCurrentRot = targetRot;
            customizationCurrentPos = targetPos;
        }
    }

    IEnumerator MonsterIntro(Monster monster)
    {
        float timer = 0.0f;
        float startTime = Time.realtimeSinceStartup;
        Vector3 currentPos = transform.position;
        Quaternion currentRot = transform.rotation;

        // The camera goes 8 units in front of the monster's head and 4 to its right, looking at a
        // point 1 unit below the head along the rotator's up axis.
        Vector3 targetPos = monster.head.transform.position + monster.headRotator.transform.forward * 8.0f + monster.headRotator.transform.right * 4.0f;
        Vector3 lookDir = (monster.head.transform.position + monster.headRotator.transform.up * -1.0f - targetPos).normalized;
        Quaternion targetRot = Quaternion.LookRotation(lookDir, -WalkControl.Instance.gravDir);

        while (timer < 1.0f)
        {
            // Elapsed time is measured on the real clock, because scaled time stops as timeScale
            // falls from 1 to 0 in the same loop.
            timer = Time.realtimeSinceStartup - startTime;
            Time.timeScale = Mathf.Lerp(1.0f, 0.0f, timer);
            transform.position = Vector3.Lerp(currentPos, targetPos, timer);
            transform.rotation = Quaternion.Lerp(currentRot, targetRot, timer);
            GetComponent<Camera>().fieldOfView = Mathf.Lerp(60.0f, monsterZoom, timer);
            yield return null;
        }

        // Aligns the follow rotation with the intro view, so control resumes from this framing.
        CameraFollow.Instance.ForceNewRotation(lookDir);

        monsterText.SetActive(true);
        Text text = monsterText.GetComponentInChildren<Text>();
        text.text = monster.monsterName;
        text.GetComponent<Shadow>().effectColor = monster.monsterColour;
        text.GetComponent<Outline>().effectColor = monster.secondaryMonsterColour;

        // The backdrop is placed 25 units ahead and tinted with the monster's colour. It is
        // destroyed after the 2 s hold.
        GameObject backdrop = Instantiate(monsterBackdropPrefab, transform.position + transform.forward * 25.0f, Quaternion.identity) as GameObject;
        backdrop.GetComponent<Renderer>().material.SetColor("_TintColor", monster.monsterColour);

        timer = 0.0f;

        while (timer < 2.0f)
        {
            timer += Time.unscaledDeltaTime;
            yield return null;
        }

        monsterText.SetActive(false);

        Destroy(backdrop);

        timer = 0.0f;
        startTime = Time.realtimeSinceStartup;

        // Restores timeScale to 1 and the field of view to 60 over 1 real second.
        while (timer < 1.0f)
        {
            timer = Time.realtimeSinceStartup - startTime;
            Time.timeScale = Mathf.Lerp(0.0f, 1.0f, timer);
            GetComponent<Camera>().fieldOfView = Mathf.Lerp(monsterZoom, 60.0f, timer);
            yield return null;
        }
    }

    IEnumerator PointToNearestTarget()
    {
        if (SystemManager.Instance.systemType == SystemManager.WarpType.SystemX)
        {
            WorldSpaceUIManager.Instance.scanWave.Play();
            AudioManager.Instance.PlayScan();

            yield break;
        }

        // Stops a new scan while one is still turning the pivot.
        if (overrideRotation)
        {
            yield break;
        }

        overrideRotation = true;

        Transform[] targets;

        // After the system boss is defeated, wormholes are the candidates. Otherwise planets are.
        if (SystemManager.Instance.systemBossDefeated)
        {
            Wormhole[] wormholes = FindObjectsOfType<Wormhole>();

            targets = new Transform[wormholes.Length];

            for (int i = 0; i < wormholes.Length; i++)
            {
                targets[i] = wormholes[i].transform;
            }
        }
        else
        {
            PlanetoidSetup[] planets = FindObjectsOfType<PlanetoidSetup>();

            targets = new Transform[planets.Length];

            for (int i = 0; i < planets.Length; i++)
            {
                targets[i] = planets[i].transform;
            }
        }

        // Picks the closest qualifying candidate within 9999 units: an unvisited planet, or a
        // wormhole whose toEnemySystem is false.
        float distanceToTarget = 9999.0f;
        Transform nearest = null;

        foreach (Transform target in targets)
        {
            float distance = Vector3.Distance(target.position, transform.position);
            if (distance < distanceToTarget)
            {
                if (!SystemManager.Instance.systemBossDefeated && !target.GetComponent<PlanetoidSetup>().visited)
                {
                    nearest = target;
                    distanceToTarget = distance;
                }
                else if (SystemManager.Instance.systemBossDefeated && !target.GetComponent<Wormhole>().toEnemySystem)
                {
                    nearest = target;
                    distanceToTarget = distance;
                }
            }
        }

        // With nothing qualifying, it falls back to a boss planet. If several exist, the last one
        // found is used.
        if (nearest == null)
        {
            PlanetoidSetup[] planets = FindObjectsOfType<PlanetoidSetup>();
            for (int i = 0; i < planets.Length; i++)
            {
                if (planets[i].bossPlanet)
                {
                    nearest = planets[i].transform;
                }
            }
        }

        GameObject waypointTrail = Instantiate(waypointTrailPrefab, WalkControl.Instance.hips.transform.position, Quaternion.identity) as GameObject;
        waypointTrail.GetComponent<WaypointTrail>().target = nearest;

        WorldSpaceUIManager.Instance.scanWave.Play();
        AudioManager.Instance.PlayScan();

        float rotTimer = 0.0f;
        float rotScan = 1.0f;
        Quaternion currentRot = WalkControl.Instance.cameraPivot.rotation;

        while (rotTimer < rotScan)
        {
            // The pivot turns over rotScan seconds of scaled time.
            rotTimer += Time.deltaTime / rotScan;

            // The look rotation is recomputed each frame, so a moving target is tracked. The
            // pivot's forward points from the target through the pivot.
            WalkControl.Instance.cameraPivot.rotation = Quaternion.LookRotation(WalkControl.Instance.cameraPivot.position - nearest.position);
            Quaternion targetRot = WalkControl.Instance.cameraPivot.rotation;
            WalkControl.Instance.cameraPivot.rotation = Quaternion.Lerp(currentRot, targetRot, rotTimer);
            yield return null;
        }

        overrideRotation = false;
    }

    private bool overrideRotation = false;

    public LayerMask clippingMask;
    private bool clipping = false;

    private void OnTriggerStay(Collider other)
    {
        // clipping is true while the camera stays inside a CameraClipper-layer trigger and false
        // once it leaves. Update reads it for the ray test.
        if (other.gameObject.layer == LayerMask.NameToLayer("CameraClipper"))
        {
            clipping = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("CameraClipper"))
        {
            clipping = false;
        }
    }

    private Vector3 clipAdjustPos = Vector3.zero;

    public float monsterZoom = 45.0f;
    public float monsterUp = 1.0f, monsterRight = 5.0f, monsterForward = 5.0f;
    private float defaultClipPlane = 0.3f;

    public void SpeedRamp(float newSpeed, float inTime, float duration, float outTime)
    {
        // Any earlier ramp is finished first, so only the newest ramp drives timeScale.
        KillActiveSpeedRamp();
        activeSpeedRamp = StartCoroutine(SpeedRampStep(newSpeed, inTime, duration, outTime));
    }

    public void SpeedRampOneWay(float targetSpeed, float transitionTime)
    {
        KillActiveSpeedRamp();
        activeSpeedRamp = StartCoroutine(SpeedRampOneWayStep(targetSpeed, transitionTime));
    }

    IEnumerator SpeedRampStep(float newSpeed, float inTime, float duration, float outTime)
    {
        // The kill target is 1, so stopping this ramp at any phase restores normal speed.
        speedRampTarget = 1.0f;

        float timer = 0.0f;
        float startTime = Time.realtimeSinceStartup;
        // Three phases are timed on the real clock: ease from 1 to newSpeed, hold for duration,
        // then ease back to 1. Example: (0.2, 0.5, 1, 0.5) falls to 0.2 over 0.5 s, holds for 1 s,
        // and rises to 1 over 0.5 s. A zero-length phase is skipped because 0 < 0 is false.
        while (timer < inTime)
        {
            timer = Time.realtimeSinceStartup - startTime;
            Time.timeScale = Mathf.Lerp(1.0f, newSpeed, timer / inTime);
            yield return null;
        }
        timer = 0.0f;
        startTime = Time.realtimeSinceStartup;
        while (timer < duration)
        {
            timer = Time.realtimeSinceStartup - startTime;
            yield return null;
        }
        timer = 0.0f;
        startTime = Time.realtimeSinceStartup;
        while (timer < outTime)
        {
            timer = Time.realtimeSinceStartup - startTime;
            Time.timeScale = Mathf.Lerp(newSpeed, 1.0f, timer / outTime);
            yield return null;
        }

        activeSpeedRamp = null;
    }

    IEnumerator SpeedRampOneWayStep(float targetSpeed, float transitionTime)
    {
        speedRampTarget = targetSpeed;

        float timer = 0.0f;
        // Starts from the current timeScale and advances on real time, so a ramp toward 0 still
        // finishes.
        float startSpeed = Time.timeScale;

        while (timer < transitionTime)
        {
            timer += Time.unscaledDeltaTime;
            Time.timeScale = Mathf.Lerp(startSpeed, targetSpeed, timer / transitionTime);
            yield return null;
        }

        activeSpeedRamp = null;
    }
}
