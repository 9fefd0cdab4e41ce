/*
 * Drives a physics-ragdoll robot between two modes, walking on a landed planet and boost flight in
 * space. Update reads Rewired input. While landed, it starts foot coroutines (step, leap, stomp,
 * jump, stumble) that move kinematic foot rigidbodies along animation curves, and it runs the
 * hold-to-launch countdown. FixedUpdate keeps the body upright on a planet or applies boost thrust
 * in flight. The two modes share several fields. The stabilize and landedPlanet fields are
 * switched together by ExecuteLandingSequence and ExplosiveTakeoff. The feetDown field gates new
 * foot motion. The currentStep field lets a running step be cancelled. Walking input is ignored
 * until LandingSequence finishes and sets readyToWalk.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WalkControl : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake. Code in this class also reaches itself through it, for example the mouth
    /// transform used in TriggerStumble.
    /// </summary>
    public static WalkControl Instance;

    public GameObject landedPlanet;
    public float gravForce;
    public float stepForceUp;
    public float stepForceForward;
    public float stepForceOutward;
    public float stabilizeForce;
    public float turnInfluence;

    public GameObject songPrefab;
    public GameObject songTwirlPrefab;
    public GameObject songHorizontalPrefab;
    public ParticleSystem songParticles;
    public ParticleSystem warpSongParticles;

    float turnForce;

    /// <summary>
    /// Landing duration in seconds. LandingSequence divides deltaTime by it, so with 0.75 the feet
    /// reach their targets about 0.75 s after touchdown starts.
    /// </summary>
    public static float landingSpeed = 0.75f;

    /// <summary>
    /// FixedUpdate only applies boost thrust while this is true. ExplosiveTakeoff clears it until
    /// takeoff settles, and RebootBoosters clears it for two seconds.
    /// </summary>
    public bool canBoost = true;

    /// <summary>
    /// Set true when the landing animation ends and false a frame after takeoff impulses are
    /// applied.
    /// </summary>
    public bool isLanded;
    /// <summary>
    /// False from the start of ExecuteLandingSequence until LandingSequence has finished its dialog
    /// choice. Walking and ForcedTakeoff both require it.
    /// </summary>
    public bool readyToWalk;
    public bool firstPlanetSinceBoot = true;

    public PlayerState playerState;

    public enum DanceDirection
    {
        Up,
        Down,
        Left,
        Right,
    };

    public enum PlayerState
    {
        walking,
        idle,
        idleSpace,
        boosting,
        sleeping,
        looking,
        defeated,
    };

    /// <summary>
    /// True between ExecuteLandingSequence and ExplosiveTakeoff. FixedUpdate uses it to choose
    /// upright stabilizing over flight, and Update requires it for walking, launching and the
    /// face-button moves.
    /// </summary>
    bool stabilize;

    public GameObject[] feet;
    public GameObject[] arms;
    public GameObject upperBody;
    public GameObject body;
    public GameObject hips;
    Rigidbody hipsRb;
    public GameObject rightArm;
    public GameObject leftArm;
    public GameObject head;

    public Transform[] eyes;
    public GameObject eyeLazerPrefab;
    public Transform mouth;

    public GameObject feetTrailPrefab;
    public GameObject miniShockwavePrefab;

    [System.Serializable]
    public class SelfDestructJointSet
    {
        public CharacterJoint[] joints;
    }

    public CharacterJoint[] jumpingJoints;

    public float stardustBoost;

    public SelfDestructJointSet[] selfDestructJointSets;

    float blinkTimer;
    public Material eyeMat;

    int twistDir = -1;

    public Vector3 feetCenter;
    Vector3 forwardDir;

    /// <summary>
    /// One flag per foot, cleared while a coroutine is moving that foot. Update only starts a new
    /// step, jump, stomp or launch when both are set, which keeps foot coroutines from fighting
    /// over the same rigidbody.
    /// </summary>
    public bool[] feetDown = new bool[2];

    float stepTimer;

    /// <summary>
    /// TakeLeap sets this to 1 and every TakeStep decrements it. A leap needs it at or below zero,
    /// so at least one ordinary step separates two leaps.
    /// </summary>
    int stepsToLeap;
    public LayerMask planetLayer;

    public float floatForce;
    float xAxis;
    float yAxis;
    float zAxis;
    float wAxis;

    Coroutine currentBlinkRoutine;

    public Vector3 characterForward;

    public AnimationCurve yStep;
    public AnimationCurve zStep;
    public AnimationCurve xStep;

    public AnimationCurve yLeapLower;
    public AnimationCurve yLeapUpper;
    public AnimationCurve zLeapTrailing;
    public AnimationCurve zLeapLeading;

    public AnimationCurve yKick;
    public AnimationCurve zKick;
    public AnimationCurve xKick;

    public AnimationCurve yJump;

    public AnimationCurve sitCurve;
    public AnimationCurve stompCurve;

    bool selfDestructionInitiated;

    float jumpPower;
    /// <summary>
    /// Seconds the boost trigger has been held while standing. It is reset whenever the trigger is
    /// released, and TriggerStumble is ignored once it passes 0.1.
    /// </summary>
    public float launchTimer;
    MHandle launchAudio;

    public GameObject footprintDecal;
    public GameObject takeoffExplosionPrefab;
    public GameObject takeoffExplosionForcedPrefab;
    public GameObject landingExplosionPrefab;
    public ParticleSystem boostParticles;
    public ParticleSystem boostStartParticles;
    public ParticleSystem stardustParticles;

    public static Rewired.Player player;
    Transform camera;
    public Material skyboxMaterial;
    bool controllerDisconnected;

    /// <summary>
    /// Unit vector from the body toward the landed planet's centre. The step, leap, jump and
    /// landing code treat it as "down".
    /// </summary>
    public Vector3 gravDir;
    GameObject footToMove;
    public float stepImpedence;
    /// <summary>
    /// Handle of the running step, leap or stumble coroutine, so StopCurrentStep can cancel it.
    /// Each of those coroutines clears it when it finishes normally.
    /// </summary>
    Coroutine currentStep;
    int totalStepCount;
    public bool clampStepAngle;
    bool leapQueued;
    bool lockedMovement;
    /// <summary>
    /// Two looping jump sounds whose index matches the foot index. They are created by Jump and
    /// TakeLeap and cleared when each foot lands.
    /// </summary>
    MHandle[] jumpSFX;
    MHandle stepSFX;
    int stepsStumbled;
    int stepsToStumble;
    int walkingStepCount;

    LineRenderer[] playerLazers;
    GameObject lazerSparks;
    float lazerDuration;
    public LayerMask lazerMask;
    public GameObject lazerSparksPrefab;
    public Vector3 lazerTargetPos;
    Vector3 lazerOrigin;
    bool lazerBursts;
    AudioSource lazerLoop;

    public Transform spotLight;
    public Light autoLight;

    /// <summary>
    /// Set on the first frame of a valid launch hold, so the prep audio and launch particles start
    /// once. It also tells the release branch that cleanup is needed.
    /// </summary>
    bool holdForLaunch;
    bool canLaunch;
    bool zoomOverride;
    bool needsReload;
    float boostForce;
    public float extraBoost;
    bool boostActive;

    public Transform cameraPivot;
    public Transform cameraPivotGround;

    public int beatsToSleep;

    MHandle boostSFX;
    public float boostPower;

    public GameObject splashParticles;
    public GameObject wavePrefab;

    Vector3 refVel = Vector3.zero;

    /// <summary>
    /// Alternates between 0 and 1 before each step. Starting at 1 makes the first step move foot 0.
    /// </summary>
    int stepIndex = 1;
    /// <summary>
    /// Seconds the boost trigger must be held on the ground before ExplosiveTakeoff fires.
    /// </summary>
    float timeToLaunch = 2f;
    int sunLayer = 32768;
    /// <summary>
    /// Current step pace in seconds. Each full-tilt step subtracts stepRampAmount, clamped to
    /// [0.35, 0.515] plus stepImpedence. Starting from 0.515 it takes eleven ramped steps to reach
    /// 0.35, and releasing full tilt snaps it back to the maximum.
    /// </summary>
    float stepDuration = 0.5f;
    float stepDurationMin = 0.35f;
    float stepDurationMax = 0.515f;
    float stepRampAmount = 0.015f;
    float lazerMaxLength = 20f;
    float killDistance = 6f;
    float killAngle = 10f;
    /// <summary>
    /// boostPower climbs 1000 per second from 300 and is clamped at 1500, so full power is reached
    /// about 1.2 s after boosting starts.
    /// </summary>
    float boostAccelerationRate = 1000f;
    float boostMin = 300f;
    float boostMax = 1500f;

    /// <summary>
    /// Height above each foot, along that foot's up axis, used by FeetCenter to approximate where
    /// the hips sit.
    /// </summary>
    const float hipToFootLength = 3.5f;

    /// <summary>
    /// Decals placed on the current planet. AddFootprint bakes them into one mesh once there are
    /// more than ten.
    /// </summary>
    List<GameObject> footprints = new List<GameObject>();

    void Awake()
    {
        // The Rewired player is static and fetched only if no earlier instance has already set it,
        // so a reloaded scene keeps the same player.
        if (player == null)
            player = Rewired.ReInput.players.GetPlayer(0);
        Instance = this;
        characterForward = transform.forward;
        hipsRb = hips.GetComponent<Rigidbody>();
        // Main camera transform cached for flight steering, idle-space facing, leap offsets and
        // the skybox tint.
        camera = Camera.main.transform;
    }

    void Start()
    {
        // Resets time scale in case the previous scene left the game paused.
        Time.timeScale = 1f;
        // The handle is kept so takeoff can restart blinking after StopAllCoroutines, and
        // self-destruction can stop it.
        currentBlinkRoutine = StartCoroutine(BlinkRoutine());
        // Points the UI input module at the same Rewired player that drives the robot.
        NotificationUIManager.Instance.uiInputModule.RewiredPlayerIds = new int[] { player.id };
    }

    void OnEnable()
    {
        // Rewired's connection events are static, so subscribing here and unsubscribing in
        // OnDisable stops a disabled component from receiving them.
        Rewired.ReInput.ControllerDisconnectedEvent += ReInput_ControllerDisconnectedEvent;
        Rewired.ReInput.ControllerConnectedEvent += ReInput_ControllerConnectedEvent;
    }

    void OnDisable()
    {
        Rewired.ReInput.ControllerDisconnectedEvent -= ReInput_ControllerDisconnectedEvent;
        Rewired.ReInput.ControllerConnectedEvent -= ReInput_ControllerConnectedEvent;
    }

    /// <summary>
    /// Removes the lost controller from the player. Only when no joysticks remain does it show the
    /// blocking controller warning and set controllerDisconnected, which makes Update adopt the
    /// next controller that presses a button.
    /// </summary>
    void ReInput_ControllerDisconnectedEvent(Rewired.ControllerStatusChangedEventArgs obj)
    {
        player.controllers.RemoveController(obj.controllerType, obj.controllerId);
        if (player.controllers.joystickCount == 0)
        {
            NotificationUIManager.Instance.ShowFullStopNotification(Localization.GetString(NotificationUIManager.Instance.controllerWarningNote.tag));
            controllerDisconnected = true;
        }
    }

    /// <summary>
    /// Only acts after a full disconnect. It reacquires player 0 and assigns the new joystick if
    /// the player has none, then rebinds the UI module to that player.
    /// </summary>
    void ReInput_ControllerConnectedEvent(Rewired.ControllerStatusChangedEventArgs obj)
    {
        if (controllerDisconnected)
        {
            player = Rewired.ReInput.players.GetPlayer(0);
            if (player.controllers.joystickCount == 0 && obj.controllerType == Rewired.ControllerType.Joystick)
            {
                player.controllers.AddController(Rewired.ReInput.controllers.GetJoystick(obj.controllerId), true);
            }
            NotificationUIManager.Instance.uiInputModule.RewiredPlayerIds = new int[] { player.id };
        }
    }

    /// <summary>
    /// Plays one warp-dance note. The direction picks a chime index and a hue, the song, warp and
    /// tunnel particles are tinted with a random colour near that hue, and the song particles fire.
    /// </summary>
    IEnumerator WarpSong(DanceDirection danceDir)
    {
        float hueBase = 0;
        Color songColour = Color.white;
        float[] songColours;

        int chimeIndex = 0;

        // Each direction maps to a chime index 0 to 3 and a hue base. The hue base differs on PS4
        // for Down, Left and Up.
        switch (danceDir)
        {
            case DanceDirection.Down:
                chimeIndex = 3;
                if (PlatformManager.currentPlatform == PlatformManager.Platform.PS4)
                    hueBase = 0.6f;
                else
                    hueBase = 0.35f;
                break;
            case DanceDirection.Right:
                chimeIndex = 2;
                if (PlatformManager.currentPlatform == PlatformManager.Platform.PS4)
                    hueBase = 0;
                else
                    hueBase = 0;
                break;
            case DanceDirection.Left:
                chimeIndex = 1;
                if (PlatformManager.currentPlatform == PlatformManager.Platform.PS4)
                    hueBase = 0.8f;
                else
                    hueBase = 0.6f;
                break;
            case DanceDirection.Up:
                chimeIndex = 0;
                if (PlatformManager.currentPlatform == PlatformManager.Platform.PS4)
                    hueBase = 0.35f;
                else
                    hueBase = 0.15f;
                break;
        }
        // The hue is drawn within ±0.025 of the base, saturation within 0.5–0.8 and value within
        // 0.6–0.8. For example, Down off PS4 gives a hue between 0.325 and 0.375.
        songColour = Random.ColorHSV(((hueBase - 0.025f) % 1), ((hueBase + 0.025f) % 1), 0.5f, 0.8f, 0.6f, 0.8f);
        songColours = ColorUtil.ToHSV(songColour);
        songColours[2] += 0.2f;
        Color secondarySongColour = ColorUtil.FromHSV(songColours[0], songColours[1], songColours[2]);
        // The same colour goes to all three particle systems so the song, warp and tunnel effects
        // match.
        songParticles.startColor = songColour;
        warpSongParticles.startColor = songColour;
        SystemManager.Instance.tunnelParticles.startColor = songColour;
        AudioManager.Instance.PlayWarpChime(chimeIndex);
        songParticles.Play();
        yield return null;
    }

    /// <summary>
    /// Hops both feet straight up and back down over about 0.375 s. On landing it knocks off one
    /// attached MagnetSapper, plays footsteps and spawns a shockwave between the feet.
    /// </summary>
    IEnumerator Jump()
    {
        float leapTimer = 0;
        float leapTime = 0.375f;
        // One jump sound per foot. The loop below drives each sound's parameter with that foot's
        // height curve.
        jumpSFX = new MHandle[2]
        {
            AudioManager.Instance.jumpMovement.Play(feet[0].transform, -1f, 1f, 0f),
            AudioManager.Instance.jumpMovement.Play(feet[1].transform, -1f, 1f, 0f)
        };
        // Waits one frame before clearing feetDown and lifting the feet.
        yield return null;
        feetDown[0] = false;
        feetDown[1] = false;
        Vector3[] startFootPosition = new Vector3[] {
            feet[0].transform.position,
            feet[1].transform.position,
        };
        // Apex points: 1/Random.Range(1, 0.8) puts each foot 1 to 1.25 units above its start
        // against gravity. Foot 0 is also pushed a third of a unit to its left and foot 1 to its
        // right, using foot 0's right axis for both.
        Vector3[] maxFootPosition = new Vector3[] {
            (-gravDir * ((1 * (1/Random.Range(1f, 0.8f))))) + startFootPosition[0] - (feet[0].transform.right / 3),
            (-gravDir * ((1 * (1/Random.Range(1f, 0.8f))))) + startFootPosition[1] + (feet[0].transform.right / 3)
        };
        bool didFreezePose = false;
        // Per-foot timer multipliers. With 1.3 that foot's clamped timer reaches 1 when leapTimer
        // is about 0.77, so the feet finish their curves at slightly different moments.
        float[] jumpOffset = new float[2]
        {
            Random.Range(1f, 1.3f),
            Random.Range(1f, 1.3f)
        };
        while (leapTimer < 1)
        {
            leapTimer += Time.deltaTime / leapTime;
            for (int i=0; i<feet.Length; i++)
            {
                Rigidbody foot = feet[i].GetComponent<Rigidbody>();
                float timerWithOffset = leapTimer * jumpOffset[i];
                timerWithOffset = Mathf.Clamp(timerWithOffset, 0f, 1f);
                // Position blends from the start to the apex by yJump. The curve decides both rise
                // and fall, so the foot ends where yJump(1) puts it.
                Vector3 footPos = Vector3.Lerp(startFootPosition[i], maxFootPosition[i], yJump.Evaluate(timerWithOffset));
                foot.MovePosition(footPos);
                jumpSFX[i].InputParameter = yJump.Evaluate(timerWithOffset);
            }
            yield return null;
        }
        // Each landing detaches at most one random MagnetSapper from the robot's children.
        MagnetSapper[] magnetSappers = GetComponentsInChildren<MagnetSapper>();
        if (magnetSappers.Length > 0) magnetSappers[Random.Range(0, magnetSappers.Length)].Detach();
        jumpSFX[0].Stop();
        jumpSFX[0] = null;
        jumpSFX[1].Stop();
        jumpSFX[1] = null;
        // Heavier camera shake than a normal step, since both feet land together.
        Footstep(feet[0], 0.9f, 0.45f);
        Footstep(feet[1], 0.9f, 0.45f);
        feetDown[0] = true;
        feetDown[1] = true;

        // Shockwave sits midway between the feet, oriented away from the planet centre and raised
        // half a unit.
        Vector3 shockwavePos = Vector3.Lerp(feet[0].transform.position, feet[1].transform.position, 0.5f);
        GameObject shockwave = Instantiate(miniShockwavePrefab, shockwavePos, Quaternion.identity) as GameObject;
        shockwave.transform.up = (shockwave.transform.position - landedPlanet.transform.position);
        shockwave.transform.position += shockwave.transform.up / 2;
    }

    /// <summary>
    /// Locks the arm rigidbodies in place for freezeTime seconds, then returns them to physics.
    /// </summary>
    IEnumerator FreezePose(float freezeTime)
    {
        foreach (GameObject a in arms) a.GetComponent<Rigidbody>().isKinematic = true;
        yield return new WaitForSeconds(freezeTime);
        foreach (GameObject a in arms) a.GetComponent<Rigidbody>().isKinematic = false;
    }

    /// <summary>
    /// Aims from the current feet centre toward the target and walks both feet round to face it.
    /// </summary>
    public void TurnToFace(GameObject newTarget)
    {
        StartCoroutine(TurnToFaceStep((newTarget.transform.position - feetCenter).normalized));
    }

    /// <summary>
    /// Steps each foot to a new spot beside the hips and turns it to face newDir. A footIndex of -1
    /// moves both feet in turn, and any other value moves only that foot and then stops.
    /// </summary>
    IEnumerator TurnToFaceStep(Vector3 newDir, int footIndex = -1)
    {
        // With the default -1, (−1+1)%2 is 0, so feet[0] is treated as the opposite foot.
        GameObject oppositeFoot = feet[(footIndex + 1) % 2];
        Vector3[] startPos = new Vector3[] { feet[0].transform.position, feet[1].transform.position };
        Vector3[] finalPos = new Vector3[] { feet[1].transform.position, feet[0].transform.position };
        float stepAnimTimer = 0f;

        for (int i = 0; i < feet.Length; i++)
        {
            // When a single foot is requested, the loop index is forced to it and the break at the
            // end stops after one pass.
            if (footIndex != -1)
                i = footIndex;
            stepAnimTimer = 0;
            feetDown[i] = false;

            Vector3 forward = newDir;
            Vector3 up = -gravDir;
            Vector3 right = Vector3.Cross(forward.normalized, up.normalized);

            RaycastHit stepCheckHit;
            // Casts straight down from beside the hips. Mathf.Pow(-1, i+2) is +1 for foot 0 and −1
            // for foot 1, so the feet land half a unit either side of the hips along the new right
            // axis.
            if (Physics.Raycast(hips.transform.position + right / 2 * Mathf.Pow(-1, (i + 2)), gravDir, out stepCheckHit, Mathf.Infinity, planetLayer))
            {
                finalPos[i] = stepCheckHit.point;
            }
            else
                Debug.LogError("The turn to face raycast failed to find a new foot position");

            AudioManager.Instance.MakeFootstep(feet[i].transform);
            while (stepAnimTimer < 1)
            {
                // Multiplying by 2 makes each foot's move take about 0.5 s. The yStep lift is
                // added to both lerp ends, so the foot arcs up by the curve's height.
                stepAnimTimer += Time.deltaTime * 2;
                Vector3 posThisFrame = Vector3.Lerp(startPos[i] - gravDir * yStep.Evaluate(stepAnimTimer), finalPos[i] - gravDir * yStep.Evaluate(stepAnimTimer), stepAnimTimer);
                feet[i].GetComponent<Rigidbody>().MovePosition(posThisFrame);
                yield return null;
            }
            // Removes newDir's component along the ground normal, so the foot faces the target
            // while lying flat on the surface.
            Vector3 proj = newDir - Vector3.Dot(newDir, stepCheckHit.normal) * stepCheckHit.normal;
            feet[i].transform.rotation = Quaternion.LookRotation(proj, stepCheckHit.normal);
            // Re-aims the foot that did not move about its own up axis, so both feet end up facing
            // newDir.
            Vector3 oppProj = newDir - Vector3.Dot(newDir, oppositeFoot.transform.up) * oppositeFoot.transform.up;
            oppositeFoot.transform.rotation = Quaternion.LookRotation(oppProj, oppositeFoot.transform.up);
            feetDown[i] = true;
            Footstep(feet[i], 0.75f, 0.3f);

            if (footIndex != -1)
                break;
        }
    }

    /// <summary>
    /// Stomps foot 0 without a shockwave, but only if both feet are down so it cannot overlap
    /// another foot motion.
    /// </summary>
    public void StartStepInPlace()
    {
        if (feetDown[0] && feetDown[1])
            StartCoroutine(StepInPlace(0, false));
    }

    /// <summary>
    /// Lifts a foot and stamps it down on the same spot. Start and target are equal, so only
    /// stompCurve, applied along the foot's up axis, moves it over about 0.375 s.
    /// </summary>
    IEnumerator StepInPlace(int footIndex, bool makeShockwave)
    {
        GameObject oppositeFoot = feet[(footIndex + 1) % 2];
        Rigidbody footrb = feet[footIndex].GetComponent<Rigidbody>();
        float stepAnimTimer = 0f;
        feetDown[footIndex] = false;

        Vector3 targetPos = feet[footIndex].transform.position;
        Vector3 startPos = feet[footIndex].transform.position;
        // isStomping stays true for the whole motion and is cleared one frame after the final
        // footstep.
        footrb.GetComponent<RoboFoot>().isStomping = true;
        stepSFX = AudioManager.Instance.stepMovement.Play(feet[footIndex].transform, -1f, 1f, 0f);
        while (stepAnimTimer < 1)
        {
            stepAnimTimer += Time.deltaTime / 0.375f;
            Vector3 posThisFrame = Vector3.Lerp(startPos, targetPos, stepAnimTimer) + footrb.transform.up * stompCurve.Evaluate(stepAnimTimer);
            if (stepSFX != null)
                stepSFX.InputParameter = stompCurve.Evaluate(stepAnimTimer);
            footrb.MovePosition(posThisFrame);
            yield return null;
        }
        // Snaps to the exact spot, because the last loop frame can evaluate the curve past 1.
        footrb.MovePosition(targetPos);
        if (stepSFX != null) { stepSFX.Stop(); stepSFX = null; }
        Footstep(footrb.gameObject, 1f, 0.4f);
        // Only the d-pad stomps from Update pass true here.
        if (makeShockwave)
        {
            GameObject shockwave = Instantiate(miniShockwavePrefab, footrb.transform.position, footrb.transform.rotation) as GameObject;
            shockwave.transform.up = (shockwave.transform.position - landedPlanet.transform.position);
            shockwave.transform.position += shockwave.transform.up / 2;
        }
        // The foot is reported down only a frame after landing, so the landing frame cannot start
        // a new motion.
        yield return null;
        footrb.GetComponent<RoboFoot>().isStomping = false;
        feetDown[footIndex] = true;
        yield return null;
    }

    /// <summary>
    /// Returns the stick heading in degrees, clockwise from +y, in the range [0, 360). 57.29578
    /// converts radians to degrees. For example, (0,1) gives 0, (1,0) gives 90, and (-1,0) gives
    /// 360 − 90 = 270.
    /// </summary>
    public static float Angle(Vector2 p_vector2)
    {
        if (p_vector2.x<0)
        {
            return (360 - Mathf.Atan2 (p_vector2.x,p_vector2.y)*57.29578f*(-1));
        }
        else
        {
            return Mathf.Atan2 (p_vector2.x,p_vector2.y)*57.29578f;
        }
    }

    /// <summary>
    /// Moves one foot to a new ground point in the stick direction. The stick heading rotates the
    /// feet-to-camera direction about gravDir, a raycast toward the planet centre finds the landing
    /// spot, and curves drive lift, forward travel and sideways sway.
    /// </summary>
    IEnumerator TakeStep(int footIndex, Vector2 stepDir)
    {
        // totalStepCount counts every step. The stepsToLeap decrement is what allows the next
        // leap.
        totalStepCount++;
        stepsToLeap--;
        Wakeup();
        feetDown[footIndex] = false;
        GameObject oppositeFoot = feet[(footIndex + 1) % 2];
        // Foot 1 is offset +0.75 along its right axis and foot 0 −0.75, which keeps the feet side
        // by side rather than on one line.
        float lateralDir = footIndex == 1 ? 0.75f : -0.75f;
        Rigidbody footrb = feet[footIndex].GetComponent<Rigidbody>();
        float stepAnimTimer = 0f;
        // Direction from the feet centre toward SteadyCam. Stick heading 0 steps toward the camera
        // side and 180 away from it.
        Vector3 oDirToTarget = -(feetCenter - SteadyCam.Instance.transform.position).normalized;
        Vector3 dirToCamera = oDirToTarget;

        float angle = Angle(new Vector2(stepDir.x, stepDir.y));
        // When enabled, pulls the stick heading toward the way the standing foot faces relative to
        // the camera. Both angles are mapped into (−180, 180]. If they differ by more than a tenth
        // of a turn (36°), the heading moves toward the foot's angle by that fraction. For
        // example, heading 90 and foot 0 give a change of 0.25 and a new heading of 67.5.
        if (clampStepAngle)
        {
            float oppCameraAngle = Vector3.Angle(oDirToTarget, oppositeFoot.transform.forward);
            oppCameraAngle *= (Vector3.Angle(oppositeFoot.transform.forward, SteadyCam.Instance.transform.right) > 90f ? -1f : 1f);
            if (oppCameraAngle < 0)
                oppCameraAngle += 360;
            if (angle > 180)
                angle -= 360;
            if (oppCameraAngle > 180) 
                oppCameraAngle -= 360;

            float change = (oppCameraAngle - angle) / 360;
            change = Mathf.Abs(change);
            Debug.Log("Angle change = " + change);
            if (change > 0.1f)
            {
                if (Mathf.Abs(angle - oppCameraAngle) > 180)
                {
                    angle = Mathf.Lerp(angle, oppCameraAngle, change);
                    SystemManager.mod(angle, 360);
                }
                else
                {
                    angle = Mathf.Lerp(angle, oppCameraAngle, change);
                }
            }
        }

        // Rotates the camera-relative direction about the down axis by the stick heading.
        Vector3 dirToTarget = Quaternion.AngleAxis(angle, gravDir) * oDirToTarget;
        float stepAngle = Vector3.Angle(dirToTarget, oppositeFoot.transform.forward);
        // The stride shortens as the step turns away from where the standing foot faces: 0° gives
        // 2 units, 90° gives 1.5 and 180° gives 1.
        float strideLength = 2f - (stepAngle / 180);

        // The ray starts from the standing foot plus the stride, shifted sideways by lateralDir
        // and lifted 4 units away from the planet centre, then casts back toward the centre so
        // uneven terrain is hit from above.
        Vector3 raycastStartPos = oppositeFoot.transform.position + (dirToTarget * strideLength);
        raycastStartPos += footrb.transform.right * lateralDir;
        raycastStartPos += (raycastStartPos - landedPlanet.transform.position).normalized * 4;
        Vector3 raycastDir = (landedPlanet.transform.position - raycastStartPos).normalized;
        RaycastHit stepCheckHit;
        if (Physics.Raycast(raycastStartPos, raycastDir, out stepCheckHit, Mathf.Infinity, planetLayer))
        {
            Vector3 targetPos = stepCheckHit.point;
            Vector3 startPos = feet[footIndex].transform.position;
            Vector3 targetDir = stepCheckHit.point - footrb.transform.position;
            footrb.GetComponent<RoboFoot>().isStomping = true;
            stepSFX = AudioManager.Instance.stepMovement.Play(footrb.transform, -1f, 1f, 0f);
            Vector3 proj;

            // With free movement the foot faces the travel direction. Otherwise it keeps facing
            // the camera direction, with either vector flattened onto the hit surface.
            if (SettingsManager.freeMovement)
            {
                proj = dirToTarget - Vector3.Dot(dirToTarget, stepCheckHit.normal) * stepCheckHit.normal;
                Vector3 oppProj = dirToTarget - Vector3.Dot(dirToTarget, oppositeFoot.transform.up) * oppositeFoot.transform.up;
            }
            else
            {
                proj = dirToCamera - Vector3.Dot(dirToCamera, stepCheckHit.normal) * stepCheckHit.normal;
                Vector3 oppProj = dirToCamera - Vector3.Dot(dirToCamera, oppositeFoot.transform.up) * oppositeFoot.transform.up;
            }

            Quaternion currentRotation = footrb.transform.rotation;
            Quaternion targetRotation = Quaternion.LookRotation(proj, stepCheckHit.normal);

            // Tells the foot component the ground normal it is about to stand on.
            footrb.GetComponentInChildren<RoboFoot>().localUp = stepCheckHit.normal;

            // Randomises pace slightly, between stepDuration and stepDuration + 0.015 seconds.
            float thisStepDuration = Random.Range(stepDuration, stepDuration + stepRampAmount);

            while (stepAnimTimer < 1)
            {
                stepAnimTimer += Time.deltaTime / thisStepDuration;
                // zStep drives travel from start to target, yStep lifts along the foot's up axis
                // and xStep sways outward by lateralDir. The rotation is blended linearly over the
                // same timer.
                Vector3 posThisFrame = Vector3.Lerp(startPos, targetPos, zStep.Evaluate(stepAnimTimer)) + footrb.transform.up * yStep.Evaluate(stepAnimTimer) + (footrb.transform.right * lateralDir * xStep.Evaluate(stepAnimTimer));
                if (stepSFX != null)
                    stepSFX.InputParameter = yStep.Evaluate(stepAnimTimer);
                footrb.MovePosition(posThisFrame);
                footrb.transform.rotation = Quaternion.Lerp(currentRotation, targetRotation, stepAnimTimer);
                yield return null;
            }
            // Snaps to the exact hit point, since the last frame can overshoot the curves.
            footrb.MovePosition(targetPos);
            
            if (stepSFX != null) { stepSFX.Stop(); stepSFX = null; }
            Footstep(footrb.gameObject, 0.75f, 0.3f);
            yield return null;
            footrb.GetComponent<RoboFoot>().isStomping = false;
        }
        else
            Debug.LogError("Missed the step raycast...");
        yield return null;
        // The landed foot is made kinematic so physics cannot drift it. After that both feet
        // report down and currentStep is released for the next step.
        footrb.isKinematic = true;
        feetDown[footIndex] = true;
        currentStep = null;
    }

    /// <summary>
    /// Cancels any running step, then re-seats both feet on the ground. It does nothing more if no
    /// planet is landed.
    /// </summary>
    public void RetargetFeet()
    {
        StopCurrentStep();
        if (landedPlanet == null) return;
        StartCoroutine(RetargetFeetStep());
    }

    /// <summary>
    /// Stops step and jump sounds before stopping the coroutine, because a stopped coroutine never
    /// reaches its own Stop calls.
    /// </summary>
    void StopCurrentStep()
    {
        if (currentStep != null)
        {
            if (stepSFX != null)
            {
                stepSFX.Stop();
                stepSFX = null;
            }
            if (jumpSFX != null)
            {
                for (int i = 0; i < jumpSFX.Length; i++)
                {
                    if (jumpSFX[i] != null)
                    {
                        jumpSFX[i].Stop();
                        jumpSFX[i] = null;
                    }
                }
            }
            StopCoroutine(currentStep);
            currentStep = null;
        }
    }

    /// <summary>
    /// Drops both feet straight onto the ground below them and holds them there for about 0.5 s,
    /// turned to face the camera. Both feet are marked down at the end even if a raycast failed.
    /// </summary>
    IEnumerator RetargetFeetStep()
    {
        Vector3 dirToTarget = (CameraFollow.Instance.transform.position - feetCenter).normalized;
        Vector3 dirToCamera = dirToTarget;
        RaycastHit[] hits = new RaycastHit[2];
        bool success = true;
        for (int i = 0; i < feet.Length; i++)
        {
            feetDown[i] = false;
            Vector3 dirToPlanet = (landedPlanet.transform.position - feet[i].transform.position).normalized;
            // Each ray starts 5 units above the foot, away from the planet centre, points at the
            // centre and reaches 50 units.
            if (!Physics.Raycast(feet[i].transform.position - dirToPlanet * 5, dirToPlanet, out hits[i], 50, planetLayer))
            {
                success = false;
                Debug.LogError("Something went wrong and feet were not able to retarget");
            }
        }
        if (success)
        {
            float timer = 0;
            // Each frame of the half-second window pins the feet to the hit points and reapplies
            // the facing, which overrides physics pushing them.
            while (timer < 1)
            {
                timer += Time.deltaTime / 0.5f;
                for (int i = 0; i < feet.Length; i++)
                {
                    feet[i].GetComponent<Rigidbody>().MovePosition(hits[i].point);
                    Vector3 proj = dirToCamera - Vector3.Dot(dirToCamera, hits[i].normal) * hits[i].normal;
                    feet[i].transform.rotation = Quaternion.LookRotation(proj, hits[i].normal);
                }
                yield return null;
            }
        }
        for (int i = 0; i < feet.Length; i++)
            feetDown[i] = true;
    }

    /// <summary>
    /// Jumps both feet about 7 units in the stick direction over 0.4 s. Each foot gets its own
    /// landing raycast and a randomised arc, and the leap ends as soon as both feet have landed.
    /// </summary>
    IEnumerator TakeLeap(int footIndex, Vector2 stepDir)
    {
        // Forces at least one normal step before the next leap.
        stepsToLeap = 1;
        Wakeup();
        leapQueued = false;
        float stepAnimTimer = 0f;
        Vector3 oDirToTarget = -(feetCenter - CameraFollow.Instance.transform.position).normalized;
        Vector3 dirToCamera = oDirToTarget;

        float angle = Angle(new Vector2(stepDir.x, stepDir.y));

        Vector3 dirToTarget = Quaternion.AngleAxis(angle, gravDir) * oDirToTarget;

        float strideLength = 7;

        Vector3[] targetPos = new Vector3[2];
        Vector3[] startPos = new Vector3[2];
        Vector3[] targetDirs = new Vector3[2];
        Vector3[] targetNormals = new Vector3[2];
        float[] leapVariance = new float[2];

        bool success = true;

        for (int i = 0; i < feet.Length; i++)
        {
            leapVariance[i] = Random.value;
            float lateralDir = i == 1 ? 0.75f : -0.75f;

            // Both landing rays start 7 units from the feet centre. They are offset ±0.75
            // sideways, across the travel direction with free movement or along the camera's right
            // axis otherwise, and lifted 4 units away from the planet.
            Vector3 raycastStartPos = feetCenter + (dirToTarget * strideLength);
            if (SettingsManager.freeMovement)
                raycastStartPos -= -Vector3.Cross(dirToTarget, gravDir) * lateralDir;
            else
                raycastStartPos -= camera.right * lateralDir;
            raycastStartPos += (feetCenter - landedPlanet.transform.position).normalized * 4;
            Vector3 raycastDir = (landedPlanet.transform.position - raycastStartPos).normalized;

            RaycastHit stepCheckHit;
            if (Physics.Raycast(raycastStartPos, raycastDir, out stepCheckHit, Mathf.Infinity, planetLayer))
            {
                targetPos[i] = stepCheckHit.point;
                startPos[i] = feet[i].transform.position;
                targetDirs[i] = stepCheckHit.point - feet[i].transform.position;
                targetNormals[i] = stepCheckHit.normal;
                feet[i].GetComponent<RoboFoot>().isStomping = true;
                feetDown[i] = false;
            }
            else
            {
                success = false;
                Debug.LogError("Leap raycast has failed us...");
            }
        }

        // If either foot found no ground, both feet go back to standing and the leap is abandoned
        // before any motion.
        if (!success)
        {
            for (int i = 0; i < feet.Length; i++)
            {
                feet[i].GetComponent<RoboFoot>().isStomping = false;
                feetDown[i] = true;
            }
            currentStep = null;
            yield break;
        }

        jumpSFX = new MHandle[2]
        {
            AudioManager.Instance.jumpMovement.Play(feet[0].transform, -1f, 1f, 0f),
            AudioManager.Instance.jumpMovement.Play(feet[1].transform, -1f, 1f, 0f)
        };

        float[] footAnimTimer = new float[2];
        // The shared timer covers 0.4 s, and each foot maps it to its own range. The other foot
        // runs 0→1.25, so it lands when the shared timer is 0.8 (0.32 s). The named foot runs
        // −0.25→1, so it waits until 0.2 (0.08 s) and lands at 0.4 s.
        while (stepAnimTimer < 1)
        {
            stepAnimTimer += Time.deltaTime / 0.4f;

            for (int i = 0; i < feet.Length; i++)
            {
                if (i == footIndex)
                    footAnimTimer[i] = Mathf.Lerp(-.25f, 1, stepAnimTimer);
                else
                    footAnimTimer[i] = Mathf.Lerp(0, 1.25f, stepAnimTimer);
                footAnimTimer[i] = Mathf.Clamp(footAnimTimer[i], 0f, 1f);
                float lateralDir = i == 1 ? 0.75f : -0.75f;

                // leapVariance, drawn once per foot, blends between trailing and leading forward
                // curves and between lower and upper height curves, so each leap arc differs.
                float zLeap = Mathf.Lerp(zLeapTrailing.Evaluate(footAnimTimer[i]), zLeapLeading.Evaluate(footAnimTimer[i]), leapVariance[i]);
                float yLeap = Mathf.Lerp(yLeapLower.Evaluate(footAnimTimer[i]), yLeapUpper.Evaluate(footAnimTimer[i]), leapVariance[i]);

                Vector3 posThisFrame = Vector3.Lerp(startPos[i], targetPos[i], zLeap) + feet[i].transform.up * yLeap + feet[i].transform.right * lateralDir * xStep.Evaluate(footAnimTimer[i]) * 0.5f;
                if (jumpSFX[i] != null)
                    jumpSFX[i].InputParameter = yLeapUpper.Evaluate(footAnimTimer[i]);
                feet[i].GetComponent<Rigidbody>().MovePosition(posThisFrame);

                // Landing work runs once per foot, guarded by feetDown: footstep, snap to the
                // target, and orientation flat to the ground.
                if (footAnimTimer[i] >= 1)
                {
                    if (!feetDown[i])
                    {
                        Footstep(feet[i], 0.75f, 0.3f);
                        feet[i].GetComponent<RoboFoot>().isStomping = false;
                        feetDown[i] = true;
                        feet[i].GetComponent<Rigidbody>().MovePosition(targetPos[i]);
                        Vector3 proj;

                        if (SettingsManager.freeMovement)
                            proj = dirToTarget - Vector3.Dot(dirToTarget, targetNormals[i]) * targetNormals[i];
                        else
                            proj = dirToCamera - Vector3.Dot(dirToCamera, targetNormals[i]) * targetNormals[i];
                        feet[i].transform.rotation = Quaternion.LookRotation(proj, targetNormals[i]);

                        leapQueued = false;

                        if (jumpSFX[i] != null)
                        {
                            jumpSFX[i].Stop();
                            jumpSFX[i] = null;
                        }

                        // Ends the coroutine immediately once both feet are down.
                        if (BothFeetDown()) {
                            yield break;
                        }
                    }
                }
            }
            yield return null;
        }

        // Stops any jump sound still playing when the timer runs out.
        if (jumpSFX[0] != null)
        {
            jumpSFX[0].Stop();
            jumpSFX[0] = null;
        }
        if (jumpSFX[1] != null)
        {
            jumpSFX[1].Stop();
            jumpSFX[1] = null;
        }

        currentStep = null;
    }

    /// <summary>
    /// Knocks the robot two steps in a direction. It is ignored during an enemy encounter, a launch
    /// hold over 0.1 s, in space, or while dialog is pending. A hostile hit plays the first-missile
    /// line once, tracked by a save flag, and a random pained thought afterwards. The stumble only
    /// starts if both feet are down.
    /// </summary>
    public void TriggerStumble(Vector3 direction, bool hostile = false)
    {
        Wakeup();
        if (ConflictManager.Instance.currentEnemy != null || launchTimer > 0.1f || landedPlanet == null || RobotThoughts.waitForDialog) return;
        if (hostile)
        {
            if (SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstMissileHit))
            {
                RobotThoughts.Instance.NewWordBubble(RobotThoughts.Instance.GetRandomThought(RobotThoughts.Instance.attacked).locTag, WalkControl.Instance.mouth, VocalizationManager.VocalizationType.Ouch, false, RobotThoughts.DialogSpeaker.Player, false);
            }
            else
            {
                RobotThoughts.Instance.PlayFirstMissileHit();
                SaveGameManager.Instance.SetSaveDataBool(SaveGameManager.SaveData.FirstMissileHit, true);
            }
        }
        if (BothFeetDown())
        {
            // Short light rumble. stepsToStumble = 2 makes the stumble move foot 0 and then foot
            // 1.
            TriggerVibration(0.2f, 0.2f, 0.25f, 0.25f);
            stepsStumbled = 0;
            stepsToStumble = 2;
            currentStep = StartCoroutine(Stumble(direction));
        }
    }

    /// <summary>
    /// One stumble step. The foot chosen by stepsStumbled moves one unit past the other foot in the
    /// push direction over a quarter second, then the next step is chained until stepsToStumble is
    /// reached.
    /// </summary>
    IEnumerator Stumble(Vector3 stumbleDirection)
    {
        // Adding 10 puts blinkTimer above BlinkRoutine's longest wait of 8 s, so the robot blinks
        // on the next frame.
        blinkTimer += 10f;
        int footIndex = stepsStumbled % 2;
        GameObject oppositeFoot = feet[(footIndex + 1) % 2];
        float lateralDir = footIndex == 1 ? 0.75f : -0.75f;
        Rigidbody footrb = feet[footIndex].GetComponent<Rigidbody>();
        float stepAnimTimer = 0f;

        Vector3 dirToTarget = stumbleDirection;


        // Target starts one unit from the standing foot along the push and is lifted 4 units away
        // from the planet before casting toward the centre.
        Vector3 raycastStartPos = oppositeFoot.transform.position + (dirToTarget * 1f);
        raycastStartPos += footrb.transform.right * lateralDir;
        raycastStartPos += (oppositeFoot.transform.position - landedPlanet.transform.position).normalized * 4;
        Vector3 raycastDir = (landedPlanet.transform.position - feet[footIndex].transform.position).normalized;
        RaycastHit stepCheckHit;

        if (Physics.Raycast(raycastStartPos, raycastDir, out stepCheckHit, Mathf.Infinity, planetLayer))
        {
            feetDown[footIndex] = false;
            Vector3 targetPos = stepCheckHit.point;
            Vector3 startPos = feet[footIndex].transform.position;
            Vector3 targetDir = stepCheckHit.point - footrb.transform.position;
            footrb.GetComponent<RoboFoot>().isStomping = true;
            stepSFX = AudioManager.Instance.stepMovement.Play(feet[footIndex].transform, -1f, 1f, 0f);
            while (stepAnimTimer < 1)
            {
                // Multiplying by 4 makes the step last about 0.25 s.
                stepAnimTimer += Time.deltaTime * 4f;
                // Lift and sway are added to the lerp's end point, so zStep scales them along with
                // the forward travel.
                Vector3 posThisFrame = Vector3.Lerp(startPos, targetPos + footrb.transform.up * yStep.Evaluate(stepAnimTimer) + (footrb.transform.right * lateralDir * xStep.Evaluate(stepAnimTimer)), zStep.Evaluate(stepAnimTimer));
                if (stepSFX != null)
                    stepSFX.InputParameter = yStep.Evaluate(stepAnimTimer);
                footrb.MovePosition(posThisFrame);
                yield return null;
            }
            footrb.MovePosition(targetPos);
            footrb.isKinematic = true;
            Vector3 proj = footrb.transform.forward - Vector3.Dot(footrb.transform.forward, stepCheckHit.normal) * stepCheckHit.normal;
            footrb.transform.rotation = Quaternion.LookRotation(proj, stepCheckHit.normal);
            Vector3 oppProj = oppositeFoot.transform.forward - Vector3.Dot(oppositeFoot.transform.forward, oppositeFoot.transform.up) * oppositeFoot.transform.up;
            oppositeFoot.transform.rotation = Quaternion.LookRotation(oppProj, oppositeFoot.transform.up);
            
            if (stepSFX != null) { stepSFX.Stop(); stepSFX = null; }
            Footstep(footrb.gameObject, 0.8f, 0.35f);
            yield return null;
            footrb.GetComponent<RoboFoot>().isStomping = false;
            feetDown[footIndex] = true;
        }
        else
        {
            Debug.LogError("Missed the raycast...");
        }

        // Each follow-up step is stored in currentStep, so StopCurrentStep cancels the rest of the
        // chain.
        stepsStumbled++;
        if (stepsStumbled < stepsToStumble)
            currentStep = StartCoroutine(Stumble(stumbleDirection));
        else
            currentStep = null;
    }

    /// <summary>
    /// Idle sway loop. Each beat pushes the hips forward then back, 0.375 s apart. Counted beats
    /// build up to sleep: the eyes fade out and the camera drifts outward until Wakeup resets the
    /// count. The loop exits once playerState leaves idle or sleeping.
    /// </summary>
    IEnumerator IdleAnims()
    {
        playerState = (PlayerState.idle);
        float animTimer = 0f;
        int sleepBeat = 16;
        while (playerState == PlayerState.idle || playerState == PlayerState.sleeping)
        {
            hipsRb.AddForce(hips.transform.forward * 1, ForceMode.Impulse);
            yield return new WaitForSeconds(0.375f);
            hipsRb.AddForce(hips.transform.forward * -1, ForceMode.Impulse);
            yield return new WaitForSeconds(0.375f);

            // Beats are not counted during dialog, a pending conflict or cinema mode, so the robot
            // cannot fall asleep then.
            if (!RobotThoughts.waitForDialog && !ConflictManager.Instance.conflictInitiated && !CinemaCamera.cinemaMode)
                beatsToSleep++;

            // With sleepBeat 16, sleep starts on the 17th counted beat, about 12.75 s of idling.
            // The eyes then fade from yellow to black over 3 s.
            if (beatsToSleep > sleepBeat)
            {
                float sleepTimer = 0;
                playerState = PlayerState.sleeping;
                while (sleepTimer < 1 && playerState == PlayerState.sleeping)
                {
                    sleepTimer += Time.deltaTime / 3;
                    eyeMat.color = Color.Lerp(Color.yellow, Color.black, sleepTimer);
                    yield return null;
                }
                // Zooms the camera out 5 units per second for as long as the robot sleeps. Wakeup
                // setting beatsToSleep to 0 breaks this loop.
                while (beatsToSleep > sleepBeat)
                {
                    SteadyCam.Instance.AdjustZoom(5f * Time.deltaTime);
                    yield return null;
                }
            }
        }
    }

    /// <summary>
    /// Midpoint of the two points hipToFootLength above each foot. It approximates where the hips
    /// should be even when the feet sit on uneven ground.
    /// </summary>
    Vector3 FeetCenter()
    {
        return Vector3.Lerp(feet[0].transform.position + (feet[0].transform.up * hipToFootLength), feet[1].transform.position + (feet[1].transform.up * hipToFootLength), 0.5f);
    }

    /// <summary>
    /// Per-frame controller recovery, sky tint and pause handling come first. Then, while landed:
    /// gravity, light, launch countdown, walking and emotes. While in space: camera targeting and
    /// facing. While warping: dance input. Self-destruction, initialisation and end credits cut the
    /// frame short at their respective points.
    /// </summary>
    void Update()
    {
        // After all joysticks were lost, any controller that presses a button is given to the
        // player.
        if (controllerDisconnected)
        {
            Rewired.Controller activeController = Rewired.ReInput.controllers.GetLastActiveController();
            if(activeController != null && activeController.GetAnyButtonDown())
            {
                player.controllers.AddController(activeController, true);
            }
        }

        // Tints the skybox by how far the camera looks from the origin. At 0° the value 0.7 clamps
        // to 0.5, at 90° it gives 0.4, and at 180° it gives 0.1.
        float angle = Vector3.Angle(camera.forward, -camera.position);
        skyboxMaterial.SetColor("_Tint", Color.white * Mathf.Clamp(Mathf.Lerp(0.7f, 0.1f, angle / 180), 0.1f, 0.5f));

        //Break if any system has paused us
        if (CinemaCamera.cinemaMode || SteadyCam.isPaused || Time.timeScale == 0)
        {
            // Paused frames silence every joystick's rumble and skip the rest of Update.
            foreach (Rewired.Joystick j in player.controllers.Joysticks)
            {
                j.SetVibration(0, 0);
            }
            return;
        }

        if (selfDestructionInitiated)
        {
            return;
        }

        float deltaTime = Time.deltaTime;

        if (player.GetAnyButtonDown())
            Wakeup();

        // Refreshed every frame because the step, leap and turn coroutines read it.
        feetCenter = FeetCenter();
        forwardDir = hips.transform.forward;

        if (landedPlanet && !ConflictManager.Instance.conflictActive)
        {
            // gravDir is only refreshed while landed and no conflict is active, so during a
            // conflict the last value stays in use.
            gravDir = (landedPlanet.transform.position - body.transform.position).normalized;
            // sunAngle is the angle between origin→planet and body→planet. It reaches 90° or more
            // only when the robot is on the half of the planet facing away from the origin, giving
            // light intensity 0.5 to 1 (180° gives 1). Otherwise the light is off.
            Vector3 sunToPlanet = (landedPlanet.transform.position - Vector3.zero).normalized;
            float sunAngle = Vector3.Angle(sunToPlanet, gravDir);
            float alpha = 0;
            if (sunAngle >= 90)
                alpha = sunAngle / 180;
            autoLight.intensity = Mathf.Lerp(0, 1, alpha);
        }
        else
            autoLight.intensity = 0;

        // During system initialisation the frame ends before any input is read.
        if (SystemManager.isInit)
        {
            return;
        }
        if (EndGameManager.endCredits)
        {
            // During end credits the hips drift away from the planet and input is ignored.
            hipsRb.AddForce(-gravDir * 50 * Time.unscaledDeltaTime);
            return;
        }
        // The vertical stick is negated so pushing forward gives a positive yAxis.
        xAxis = player.GetAxis("xaxis");
        yAxis = -player.GetAxis("yaxis");
        wAxis = player.GetAxis("waxis");
        zAxis = player.GetAxis("zaxis");
        // L2 past 0.9 queues a leap for the next step. R2 is both the ground launch trigger and
        // the flight throttle.
        leapQueued = player.GetAxis("L2") > 0.9f;
        boostForce = player.GetAxis("R2");

        if (landedPlanet)
        {
            // Launch needs the trigger past half with both feet down, no conflict or dialog,
            // movement unlocked, launch enabled with sufficient fuel, and no end credits.
            if (boostForce > 0.5f && feetDown[0] && feetDown[1] &&
                !ConflictManager.Instance.conflictActive &&
                !RobotThoughts.waitForDialog &&
                !lockedMovement &&
                CanLaunch() && !EndGameManager.endCredits)
            {
                // The planet itself must also allow leaving.
                if (landedPlanet != null && stabilize && feetDown[0] && feetDown[1] && landedPlanet.GetComponent<PlanetoidSetup>().CanLeavePlanet())
                {
                    SteadyCam.Instance.ignoreFlux = true;
                    SteadyCam.Instance.zoomDistance += deltaTime * 10;
                    launchTimer += deltaTime;

                    foreach (Rewired.Joystick j in player.controllers.Joysticks)
                    {
                        // Rumble grows with the hold. With timeToLaunch 2, one second of holding
                        // gives (1/3)/2 + 0.25 ≈ 0.42.
                        float vibroPower = ((launchTimer / (timeToLaunch * 1.5f)) / 2) + 0.25f;
                        j.SetVibration(vibroPower, vibroPower);
                    }

                    foreach (GameObject foot in feet)
                    {
                        ParticleSystem launchPs = foot.GetComponent<RoboFoot>().launchParticles;
                        ParticleSystem smokePs = foot.GetComponent<RoboFoot>().smokeParticles;
                        ParticleSystem flightPs = foot.GetComponent<RoboFoot>().flightParticles;
                        // Emission scales with the hold time. At one second the smoke emits 25 per
                        // second and the launch particles 40.
                        smokePs.emissionRate = launchTimer * 25;
                        launchPs.emissionRate = launchTimer * 40;
                        // Particles and prep audio start only on the first frame of a hold,
                        // because holdForLaunch is set right after.
                        if (!holdForLaunch)
                        {
                            launchPs.Play();
                            flightPs.Play();
                        }
                        if (launchTimer > 0.1f)
                        {
                            flightPs.Stop();
                        }
                    }

                    if (!holdForLaunch)
                    {
                        holdForLaunch = true;
                        launchAudio = AudioManager.Instance.blastOffPrep.Play(feetCenter, -1f, 1f, 0f);
                    }

                    // launchTimer is zeroed before the rumble loop, so those motors are set to 0.
                    // StopAllCoroutines ends every coroutine on this component, including
                    // blinking, which is why BlinkRoutine is started again.
                    if (launchTimer >= timeToLaunch)
                    {
                        launchTimer = 0;

                        foreach (Rewired.Joystick j in player.controllers.Joysticks)
                        {
                            float vibroPower = launchTimer / (timeToLaunch * 1.5f);
                            j.SetVibration(vibroPower, vibroPower);
                        }
                        foreach (GameObject foot in feet)
                        {
                            ParticleSystem launchPs = foot.GetComponent<RoboFoot>().launchParticles;
                            ParticleSystem flightPs = foot.GetComponent<RoboFoot>().flightParticles;
                            if (launchPs.isPlaying)
                                launchPs.Stop();
                        }
                        StopAllCoroutines();
                        StartCoroutine(ExplosiveTakeoff());
                        currentBlinkRoutine = StartCoroutine(BlinkRoutine());
                        launchAudio = null;
                        holdForLaunch = false;
                    }
                }
            }
            else
            {
                // Releasing the trigger or losing a launch condition resets the countdown. If a
                // hold was in progress, it also stops shake, prep audio, rumble and particles.
                SteadyCam.Instance.ignoreFlux = false;
                launchTimer = 0;
                if (holdForLaunch)
                {
                    holdForLaunch = false;
                    SteadyCam.Instance.ResetShake();
                    launchAudio.Stop();
                    foreach (Rewired.Joystick j in player.controllers.Joysticks)
                    {
                        float vibroPower = launchTimer / (timeToLaunch * 1.5f);
                        j.SetVibration(vibroPower, vibroPower);
                    }
                    foreach (GameObject foot in feet)
                    {
                        ParticleSystem launchPs = foot.GetComponent<RoboFoot>().launchParticles;
                        ParticleSystem flightPs = foot.GetComponent<RoboFoot>().flightParticles;
                        launchPs.Stop();
                        flightPs.Stop();
                    }
                }
            }

            // Camera shake grows with the hold time, for example 2 s gives 2/15 ≈ 0.13.
            if(boostForce > 0f && canLaunch)
            {
                SteadyCam.Instance.constantShakeLevel = launchTimer / 15;
            }

            // A bumper press marks the zoom as player-set, so the running auto zoom-in below is
            // skipped until the stick returns to rest.
            if (player.GetButtonDown("L1") || player.GetButtonDown("R1"))
            {
                zoomOverride = true;
            }

            if (stabilize)
            {
                // Either stick axis past 0.3 starts a step when both feet are down, walking is
                // allowed, nothing blocks movement and the boost trigger is fully released.
                if ((Mathf.Abs(yAxis) > 0.3f && BothFeetDown() && !ConflictManager.Instance.conflictActive && !RobotThoughts.waitForDialog && !lockedMovement && readyToWalk && boostForce == 0 && !EndGameManager.endCredits) || (Mathf.Abs(xAxis) > 0.3f && BothFeetDown() && !ConflictManager.Instance.conflictActive && !RobotThoughts.waitForDialog && !lockedMovement && readyToWalk && boostForce == 0 && !EndGameManager.endCredits))
                {
                    Wakeup();
                    playerState = PlayerState.walking;
                    if (playerState != PlayerState.idleSpace)
                    {
                        // Alternates which foot moves.
                        stepIndex++;
                        stepIndex %= 2;

                        // A leap advances stepIndex a second time, so it starts from the same foot
                        // index as the previous step.
                        if (leapQueued && stepsToLeap <= 0)
                        {
                            stepIndex++;
                            stepIndex %= 2;
                            currentStep = StartCoroutine(TakeLeap(stepIndex, new Vector2(xAxis, yAxis)));
                        }
                        else
                        {
                            currentStep = StartCoroutine(TakeStep(stepIndex, new Vector2(xAxis, yAxis)));
                            // Only a near-full stick push speeds up the pace. With free movement,
                            // the two axes' absolute values must sum past 0.7. Otherwise the push
                            // must be forward past 0.7.
                            if ((SettingsManager.freeMovement && (Mathf.Abs(yAxis) + Mathf.Abs(xAxis) > 0.7f)) || (!SettingsManager.freeMovement && yAxis > 0.7f))
                            {
                                stepDuration -= stepRampAmount;
                                stepDuration = Mathf.Clamp(stepDuration, stepDurationMin + stepImpedence, stepDurationMax + stepImpedence);
                                // Each ramped step zooms in by 0.5 while the camera is beyond its
                                // auto-zoom maximum and the player has not overridden the zoom.
                                if (!zoomOverride && SteadyCam.Instance.zoomDistance > SteadyCam.Instance.autoZoomMax)
                                    SteadyCam.Instance.AdjustZoom(-0.5f);
                            }
                            else
                            {
                                stepDuration = stepDurationMax + stepImpedence;
                            }
                        }

                        walkingStepCount++;
                    }
                }
                else if (Mathf.Abs(yAxis) <= 0.3f && Mathf.Abs(xAxis) <= 0.3f)
                {
                    stepDuration = stepDurationMax + stepImpedence;
                    zoomOverride = false;
                    if (playerState != PlayerState.idle && playerState != PlayerState.sleeping && playerState != PlayerState.looking)
                    {
                        StartCoroutine(IdleAnims());
                        walkingStepCount = 0;
                    }
                    else
                    {                          
                        // While idle, the arms are pulled toward the planet each frame. During a
                        // conflict the pull is stronger and also draws them back from the hips'
                        // forward direction.
                        if (ConflictManager.Instance.conflictInitiated)
                        {
                            leftArm.GetComponent<Rigidbody>().AddForce((gravDir * 50) - (hips.transform.forward * 25));
                            rightArm.GetComponent<Rigidbody>().AddForce((gravDir * 50) - (hips.transform.forward * 25));
                        }
                        else
                        {
                            leftArm.GetComponent<Rigidbody>().AddForce((gravDir * 10));
                            rightArm.GetComponent<Rigidbody>().AddForce((gravDir * 10));
                        }
                    }
                }

                if (!ConflictManager.Instance.conflictActive && !RobotThoughts.waitForDialog)
                {

                    if (player.GetButtonDown("Cross"))
                    {
                        AudioManager.Instance.PlayWiggle(hips.transform);
                        // gravDir points into the planet, so −30 makes the hips hop up.
                        hipsRb.AddForce(gravDir * -30f, ForceMode.Impulse);
                    }
                    if (player.GetButtonDown("Circle"))
                    {
                        leftArm.GetComponent<Rigidbody>().AddForce(-gravDir * 5f, ForceMode.Impulse);
                        AudioManager.Instance.SwingArm(leftArm.transform);
                    }
                    if (player.GetButtonDown("Square"))
                    {
                        rightArm.GetComponent<Rigidbody>().AddForce(-gravDir * 5f, ForceMode.Impulse);
                        AudioManager.Instance.SwingArm(rightArm.transform);
                    }
                    if (player.GetButtonDown("Triangle"))
                    {
                        leftArm.GetComponent<Rigidbody>().AddForce(-gravDir * 5f, ForceMode.Impulse);
                        rightArm.GetComponent<Rigidbody>().AddForce(-gravDir * 5f, ForceMode.Impulse);
                        AudioManager.Instance.SwingArm(leftArm.transform);
                        AudioManager.Instance.SwingArm(rightArm.transform);
                    }

                    // D-pad moves need both feet down. Left stomps foot 1 and Right stomps foot 0,
                    // both with a shockwave.
                    if (landedPlanet != null && stabilize && BothFeetDown())
                    {
                        if (player.GetButtonDown("Left"))
                        {
                            StartCoroutine(StepInPlace(1, true));
                        }
                        else if (player.GetButtonDown("Right"))
                        {
                            StartCoroutine(StepInPlace(0, true));
                        }

                        if (player.GetButtonDown("Up"))
                        {
                            StartCoroutine(Jump());
                        }

                        if (player.GetButtonDown("Down"))
                        {
                            AudioManager.Instance.PlayWiggle(hips.transform);
                            // Positive gravDir pushes the hips down into a crouch, the opposite of
                            // the Cross hop.
                            hipsRb.AddForce(gravDir * 30f, ForceMode.Impulse);
                        }
                    }
                }
            }
        }
        else
        {
            // Beyond 3000 units from the origin, outside warps and credits, the camera is asked to
            // find the nearest target.
            float distance = Vector3.Distance(hips.transform.position, Vector3.zero);
            if (distance > 3000 && !SystemManager.isWarping && !EndGameManager.endCredits)
            {
                SteadyCam.Instance.ScanForNearestTarget();
            }

            if (playerState == PlayerState.idleSpace && !SystemManager.isWarping)
            {
                // While drifting in space the hips turn toward the camera, closing a fraction of
                // the gap each frame proportional to deltaTime.
                Quaternion goalRot = Quaternion.LookRotation(camera.position - hips.transform.position, camera.up);
                hips.transform.rotation = Quaternion.Slerp(hips.transform.rotation, goalRot, deltaTime);
            }
        }

        if (SystemManager.isWarping)
        {
            // During a warp the arms and feet are pulled outward and the feet downward.
            arms[0].GetComponent<Rigidbody>().AddForce(-hips.transform.right);
            arms[1].GetComponent<Rigidbody>().AddForce(hips.transform.right);

            feet[0].GetComponent<Rigidbody>().AddForce(-hips.transform.right - hips.transform.up);
            feet[1].GetComponent<Rigidbody>().AddForce(hips.transform.right - hips.transform.up);

            playerState = PlayerState.idleSpace;
            // The right stick rotates the hips at up to 90° per second. With the stick at rest
            // they turn back toward the camera.
            if (Mathf.Abs(wAxis) > 0.3f || Mathf.Abs(zAxis) > 0.3f)
            {
                hips.transform.Rotate(-zAxis * deltaTime * 90f, 0f, wAxis * deltaTime * 90f);
            }
            else
            {
                Quaternion goalRot = Quaternion.LookRotation(camera.position - hips.transform.position, camera.up);
                hips.transform.rotation = Quaternion.Slerp(hips.transform.rotation, goalRot, deltaTime);
            }

            bool danceDetected = false;
            DanceDirection danceDir = DanceDirection.Up;

            // Only the first pressed face button counts in a frame, checked in the order Square,
            // Cross, Circle, Triangle.
            if (player.GetButtonDown("Square"))
            {
                danceDir = DanceDirection.Left;
                danceDetected = true;
            }
            else if (player.GetButtonDown("Cross"))
            {
                danceDir = DanceDirection.Down;
                danceDetected = true;
            }
            else if (player.GetButtonDown("Circle"))
            {
                danceDir = DanceDirection.Right;
                danceDetected = true;
            }
            else if (player.GetButtonDown("Triangle"))
            {
                danceDir = DanceDirection.Up;
                danceDetected = true;
            }

            if (danceDetected)
            {
                StartCoroutine(WarpSong(danceDir));
            }
        }
    }

    /// <summary>
    /// Upward impulse on the hips along their own up axis.
    /// </summary>
    private void HipDance()
    {
        hipsRb.AddForce(hips.transform.up * 2, ForceMode.Impulse);
    }

    /// <summary>
    /// Small upward impulse on both arms, against gravity.
    /// </summary>
    public void ArmsDance()
    {
        leftArm.GetComponent<Rigidbody>().AddForce(-gravDir * 1f, ForceMode.Impulse);
        rightArm.GetComponent<Rigidbody>().AddForce(-gravDir * 1f, ForceMode.Impulse);
    }

    public bool BothFeetDown()
    {
        return feetDown[0] && feetDown[1];
    }

    /// <summary>
    /// Ignored during a conflict, or while the landing sequence has not finished and readyToWalk is
    /// false.
    /// </summary>
    public void ForcedTakeoff(bool useSpeedRamp = true)
    {
        if (ConflictManager.Instance.conflictActive || (RobotThoughts.waitForDialog && readyToWalk) || !readyToWalk)
            return;
        StartCoroutine(ExplosiveTakeoff(true, useSpeedRamp));
    }

    /// <summary>
    /// Setting the flag first makes Update and FixedUpdate return early for the rest of the
    /// sequence.
    /// </summary>
    public void InitiateSelfDestruction()
    {
        selfDestructionInitiated = true;
        StartCoroutine(SelfDestructionSequence());
    }

    /// <summary>
    /// Waits a second, then destroys the joints set by set, with explosion sound and particles for
    /// each joint. It hands the camera to DeathCamera, blasts every rigidbody apart, and after
    /// eight seconds fades the eyes out over four seconds before fading the screen.
    /// </summary>
    IEnumerator SelfDestructionSequence()
    {
        //crumple legs
        yield return new WaitForSeconds(1f);
        for (int i = 0; i < selfDestructJointSets.Length; i++)
        {
            foreach (CharacterJoint joint in selfDestructJointSets[i].joints)
            {
                AudioManager.Instance.shipExplosions.Play(joint.transform.position, -1f, 1f, 0f);
                ParticleManager.Instance.PlayBuildingExplosion(joint.transform);
                Destroy(joint);
                // Joints within a set break 0.1 s apart, and sets are separated by a further 0.5
                // s.
                yield return new WaitForSeconds(0.1f);
            }
            yield return new WaitForSeconds(0.5f);
        }
        GetComponentInChildren<RoboHead>().enabled = false;
        SteadyCam.Instance.GetComponent<DeathCamera>().enabled = true;
        SteadyCam.Instance.enabled = false;
        yield return new WaitForSeconds(0.5f);
        foreach (Rigidbody rb in GetComponentsInChildren<Rigidbody>())
        {
            rb.AddExplosionForce(10f, hips.transform.position, 10f);
        }
        Debug.Log("THE END");
        yield return new WaitForSeconds(8f);
        // Blinking is stopped so it cannot relight the eyes during the fade.
        StopCoroutine(currentBlinkRoutine);

        float timer = 0;
        while (timer < 1f)
        {
            timer += Time.deltaTime / 4f;
            eyeMat.color = Color.Lerp(Color.yellow, Color.black, timer);
            yield return null;
        }
        EndGameManager.Instance.FadeToBlack();
    }

    /// <summary>
    /// Leaves the planet. It cancels any step, spends fuel unless forced, and shatters the planet.
    /// It turns off stabilisation so FixedUpdate switches to flight, frees the feet from the ground
    /// and flings every rigidbody away from the planet. canBoost stays false until the last stage,
    /// so thrust cannot start mid-explosion.
    /// </summary>
    IEnumerator ExplosiveTakeoff(bool forced = false, bool useSpeedRamp = true)
    {
        StopCurrentStep();
        if (!forced)
            ResourceManager.Instance.UseLaunchFuel();
        NotificationUIManager.Instance.HideNotification();
        foreach (MagnetSapper magsap in GetComponentsInChildren<MagnetSapper>())
        {
            magsap.Detach();
        }
        // Aims the flight camera pivot at the current camera position, so flight starts from the
        // view the player already had.
        cameraPivot.LookAt(SteadyCam.Instance.transform.position, SteadyCam.Instance.transform.up);
        StatsManager.Instance.SaveStats();
        CollectionManager.Instance.DismissNotification();
        MusicManager.Instance.StartSpace();
        AudioManager.Instance.PlayBlastOff(feetCenter);
        if (useSpeedRamp)
            SteadyCam.Instance.SpeedRamp(0.5f, 0.3f, 1f, 1f);
        canBoost = false;
        canLaunch = false;
        stabilize = false;
        playerState = PlayerState.idleSpace;
        CameraFollow.Instance.floating = true;
        // Flight always starts from minimum boost power.
        boostPower = boostMin;
        upperBody.GetComponent<Rigidbody>().drag = 10f;

        if (landedPlanet != null)
        {
            // The planet is shattered at the feet centre, and landedPlanet is cleared so Update
            // treats the robot as in space.
            landedPlanet.GetComponent<PlanetoidSetup>().ShatterPlanet(feetCenter, !forced);
            landedPlanet = null;
        }


        foreach (GameObject foot in feet)
        {
            // stabilize is false by this point, so each foot's RoboFoot is disabled and the foot
            // becomes a light, non-kinematic rigidbody.
            foot.GetComponent<RoboFoot>().enabled = stabilize;
            if (!stabilize)
            {
                foot.GetComponent<Rigidbody>().isKinematic = false;
                foot.gameObject.GetComponent<Rigidbody>().mass = 1f;
            }
        }
        // Rotation is frozen so physics cannot spin the hips. Flight steering sets their up axis
        // directly.
        hipsRb.constraints = RigidbodyConstraints.FreezeRotation;
        GameObject takeoffExplosionParticles;
        if (!forced)
        {
            takeoffExplosionParticles = Instantiate(takeoffExplosionPrefab, (Vector3.Lerp(feet[0].transform.position, feet[1].transform.position, 0.5f)), Quaternion.identity) as GameObject;
        }
        else
        {
            takeoffExplosionParticles = Instantiate(takeoffExplosionForcedPrefab, (Vector3.Lerp(feet[0].transform.position, feet[1].transform.position, 0.5f)), Quaternion.identity) as GameObject;
        }
        takeoffExplosionParticles.transform.forward = -gravDir;
        takeoffExplosionParticles.GetComponent<ParticleSystem>().Play();
        GetComponent<PlayerColour>().TintHighlightForPlanet(Color.yellow);
        float power = 500;
        float radius = 10;
        Vector3 explosionPos = feetCenter;

        // The explosion plays for 0.15 s before the launch impulse, then the footprint list is
        // emptied. The decals themselves stay on the planet.
        yield return new WaitForSeconds(0.15f);

        foreach (Rigidbody rb in GetComponentsInChildren<Rigidbody>())
        {
            rb.AddForce(-gravDir*5f, ForceMode.Impulse);
        }
        footprints.Clear();

        yield return null;


        isLanded = false;

        head.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Discrete;

        AsteroidGenerator.Instance.ResetStardust();

        // After another half second the monster resets, boosting is allowed again and the launch
        // shake is cleared.
        yield return new WaitForSeconds(0.5f);

        ConflictManager.Instance.ResetMonster();

        canBoost = true;

        SteadyCam.Instance.constantShakeLevel = 0;

        AsteroidGenerator.Instance.LockAsteroidPhysics(false);
    }

    /// <summary>
    /// Resets the sleep counter on any activity. Only a sleeping robot is visibly woken: the eyes
    /// relight, the head shakes, the state returns to idle and a wake-up flicker plays.
    /// </summary>
    public void Wakeup()
    {
        beatsToSleep = 0;
        if (playerState == PlayerState.sleeping)
        {
            eyeMat.color = Color.yellow;
            GetComponentInChildren<RoboHead>().ShakeHead();
            playerState = PlayerState.idle;
            StartCoroutine(BlinkAwake());
        }
    }

    /// <summary>
    /// Three quick off–on flickers, each phase 0.05–0.1 s, ending with the eyes lit.
    /// </summary>
    IEnumerator BlinkAwake()
    {
        eyeMat.color = Color.yellow;
        yield return new WaitForSeconds(Random.Range(0.05f, 0.1f));
        eyeMat.color = Color.black;
        yield return new WaitForSeconds(Random.Range(0.05f, 0.1f));
        eyeMat.color = Color.yellow;
        yield return new WaitForSeconds(Random.Range(0.05f, 0.1f));
        eyeMat.color = Color.black;
        yield return new WaitForSeconds(Random.Range(0.05f, 0.1f));
        eyeMat.color = Color.yellow;
        yield return new WaitForSeconds(Random.Range(0.05f, 0.1f));
        eyeMat.color = Color.black;
        yield return new WaitForSeconds(Random.Range(0.05f, 0.1f));
        eyeMat.color = Color.yellow;
    }

    /// <summary>
    /// Reads the sticks into locals that shadow the fields Update uses, then either keeps the body
    /// upright on a planet or runs boost flight. While warping, it only ends any boost. Feet drag
    /// follows boost power at the end of every step.
    /// </summary>
    void FixedUpdate()
    {
        Vector3 heading;
        float xAxis;
        float yAxis;
        float zAxis;
        float wAxis;

        if (selfDestructionInitiated)
        {
            return;
        }

        if (Time.timeScale == 0)
            return;

        heading = Vector3.zero;
        xAxis = player.GetAxis("xaxis");
        yAxis = -player.GetAxis("yaxis");
        wAxis = player.GetAxis("waxis");
        zAxis = player.GetAxis("zaxis");


        if (stabilize)
        {
            if (landedPlanet)
            {
                // heading points at the planet centre, so the negative force holds the body up,
                // away from the surface.
                heading = (landedPlanet.transform.position - body.transform.position).normalized;                
                body.GetComponent<Rigidbody>().AddForce(heading * -stabilizeForce);
            }
        }
        else if (!SystemManager.isWarping)
        {
            // Half trigger or more boosts, while boosting is allowed.
            if (boostForce >= 0.5f && canBoost)
            {
                playerState = PlayerState.boosting;
                // First boost frame: resets power, starts trails, particles and the flight sound,
                // kicks the hips 100 along their up axis and rumbles.
                if (!boostActive)
                {
                    extraBoost = 0;
                    boostPower = boostMin;
                    boostActive = true;
                    SetupFeetTrails(true);
                    boostParticles.Play();
                    boostSFX = AudioManager.Instance.flightLoop.Play(hips.transform, -1f, 1f, 0f);
                    hipsRb.AddForce(hips.transform.up * 100, ForceMode.Impulse);

                    foreach (GameObject foot in feet)
                    {
                        foot.GetComponent<RoboFoot>().flightParticles.Play();
                    }
                    TriggerVibration(0.4f, 0.4f, 0.25f, 0.25f);
                }
                boostPower += boostAccelerationRate * Time.deltaTime;
                boostPower = Mathf.Clamp(boostPower, boostMin, boostMax);
                CameraFollow.Instance.boosting = boostActive;
                Vector3 camHeading = (CameraFollow.Instance.transform.position - hips.transform.position).normalized;
                // Outside a standard system the extra boost is fixed at 1500. Otherwise it is
                // collected stardust plus 500 per unit of fuel level.
                if (!SystemManager.Instance.IsStandardSystem())
                {
                    extraBoost = 1500;
                }
                else
                {
                    extraBoost = stardustBoost + (ResourceManager.Instance.GetFuelLevel() * 500);
                }
                // Thrust points away from the camera. At full trigger with power 300 and extra
                // 500, the force is 800.
                hipsRb.AddForce(-camHeading * boostForce * (boostPower + extraBoost));


                float interval = 75;
                // Boost ramp progress from 0 at 300 to 1 at 1500. It scales how strongly the body
                // tilts toward the steering direction.
                float intervalLerp = (boostPower - boostMin) / (boostMax - boostMin);

                // Particle rate grows with the cube of speed over 20. At speed 40 that is 2³ = 8
                // per second.
                boostParticles.emissionRate = Mathf.Pow(hipsRb.velocity.magnitude / 20, 3);
                stardustParticles.emissionRate = extraBoost / 200;

                boostSFX.InputParameter = hipsRb.velocity.magnitude / 100;

                xAxis *= SettingsManager.invertHorizontalFlight ? -1 : 1;
                yAxis *= SettingsManager.invertVerticalFlight ? -1 : 1;

                // Velocity keeps its speed but is laid along the line between the hips and the
                // camera, plus up to 75 units per axis of sideways and vertical strafe from the
                // stick.
                hipsRb.velocity = ((camHeading * hipsRb.velocity.magnitude) + (xAxis * camera.right * interval) + (yAxis * -camera.up * interval));


                Vector3 turnStrafe = (-camHeading) + (xAxis * camera.right * intervalLerp) + (yAxis * -camera.up * intervalLerp);
                hips.transform.up = Vector3.Lerp(hips.transform.up, turnStrafe, Time.deltaTime * 5 * intervalLerp);
            }
            else
            {
                // First frame without thrust: clears stardust and boost values, stops effects and
                // sound, and tells the camera follower boosting has ended.
                if (boostActive)
                {
                    AsteroidGenerator.Instance.ResetStardust();
                    extraBoost = 0;
                    stardustBoost = 0f;
                    boostPower = boostMin;
                    playerState = PlayerState.idleSpace;
                    SetupFeetTrails(false);
                    boostParticles.Stop();
                    boostSFX.Stop();
                    boostSFX = null;
                    stardustParticles.Stop();
                    boostActive = false;
                    CameraFollow.Instance.boosting = boostActive;
                    KillVelocity(1f);
                    foreach (GameObject foot in feet)
                    {
                        foot.GetComponent<RoboFoot>().flightParticles.Stop();
                    }
                }
            }
            if (!SteadyCam.Instance.overrideCameraControls)
            {
                // Right stick orbits the camera pivot, at three-quarter speed while boosting,
                // unless SteadyCam has taken over the controls.
                zAxis *= SettingsManager.invertVerticalFlightCam ? -1 : 1;
                wAxis *= SettingsManager.invertHorizontalFlightCam ? -1 : 1;
                if (boostActive)
                {
                    cameraPivot.localRotation *= Quaternion.Euler(new Vector3(zAxis * 0.75f, wAxis * 0.75f, 0f));
                }
                else
                {
                    cameraPivot.localRotation *= Quaternion.Euler(new Vector3(zAxis * 1f, wAxis * 1f, 0f));
                }
            }
        }
        else
        {
            // Entering a warp ends an active boost with the same cleanup as releasing the trigger.
            if (boostActive)
            {
                AsteroidGenerator.Instance.ResetStardust();
                extraBoost = 0;
                stardustBoost = 0f;
                boostPower = boostMin;
                playerState = PlayerState.idleSpace;
                SetupFeetTrails(false);
                boostParticles.Stop();
                boostSFX.Stop();
                boostSFX = null;
                stardustParticles.Stop();
                boostActive = false;
                CameraFollow.Instance.boosting = boostActive;
                KillVelocity(1f);
                foreach (GameObject foot in feet)
                {
                    foot.GetComponent<RoboFoot>().flightParticles.Stop();
                }
            }
        }

        foreach (GameObject foot in feet)
        {
            // Feet drag rises with boost progress. Power 900 gives (900−300)/1200 = 0.5 and drag
            // 1.
            foot.GetComponent<Rigidbody>().drag = Mathf.Lerp(0, 2, (boostPower - boostMin) / (boostMax - boostMin));
        }
    }

    /// <summary>
    /// Zeroes the camera pivot's local rotation.
    /// </summary>
    public void SetForWarp()
    {
        cameraPivot.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
    }

    public void FlightInterruption()
    {
        StartCoroutine(RebootBoosters());
    }

    /// <summary>
    /// Disables boosting for two seconds. Calls made while boosting is already off do nothing, so
    /// overlapping interruptions do not stack.
    /// </summary>
    IEnumerator RebootBoosters()
    {
        if (canBoost)
        {
            canBoost = false;
            float rebootTime = 2f;
            yield return new WaitForSeconds(rebootTime);
            canBoost = true;
        }
    }

    /// <summary>
    /// Divides the speed of the rigidbodies on direct children only. A magnitude of 20 leaves each
    /// at 5% of its speed.
    /// </summary>
    public void KillVelocity(float magnitude)
    {
        foreach (Transform child in transform)
        {
            Rigidbody childRb = child.GetComponent<Rigidbody>();
            if (childRb)
            {
                childRb.velocity = childRb.velocity / magnitude;
            }
        }
    }
    /// <summary>
    /// Enabling starts boost music and attaches a fresh trail to each foot at its origin. Disabling
    /// stops the music and unparents the first trail found under each foot, so it stays behind in
    /// the world.
    /// </summary>
    private void SetupFeetTrails(bool enable)
    {
        if (enable)
        {
            MusicManager.Instance.StartBoost();
            foreach (GameObject foot in feet)
            {
                GameObject tempTrail = Instantiate(feetTrailPrefab) as GameObject;
                tempTrail.transform.parent = foot.transform;
                tempTrail.transform.localPosition = Vector3.zero;
            }
        }
        else
        {
            MusicManager.Instance.StopBoost();
            foreach (GameObject foot in feet)
            {
                TrailRenderer feetTrail = foot.GetComponentInChildren<TrailRenderer>();
                if (feetTrail != null)
                {
                    feetTrail.transform.parent = null;
                }
            }
        }
    }

    /// <summary>
    /// Impulse of 3 on each arm, toward the hips' forward direction and away from the planet.
    /// </summary>
    public void ArmsUp()
    {
        for (int i = 0; i < arms.Length; i++)
        {
            arms[i].GetComponent<Rigidbody>().AddForce((hips.transform.forward + -gravDir) * 3, ForceMode.Impulse);
        }
    }

    /// <summary>
    /// Jolts the hips forward and the head slightly back.
    /// </summary>
    public void StruckByLightning()
    {
        hipsRb.AddForce(hips.transform.forward, ForceMode.Impulse);
        head.GetComponent<Rigidbody>().AddForce(-hips.transform.forward * 0.1f, ForceMode.Impulse);
    }

    /// <summary>
    /// Landing feedback for one foot. On a planet, it tints the dust particles with the planet's
    /// two colours and plays a splash or ground sound. It rumbles the controller motor whose index
    /// matches the foot, and shakes the camera by the given amount.
    /// </summary>
    public void Footstep(GameObject foot, float shakeMagnitude = 0.75f, float shakeDuration = 0.3f)
    {
        if(landedPlanet)
        {
            foot.GetComponent<RoboFoot>().footstepParticles.GetComponent<Renderer>().material.color = landedPlanet.GetComponent<Renderer>().material.color;
            foot.GetComponent<RoboFoot>().footstepParticles.GetComponent<Renderer>().material.SetColor("_Color2", landedPlanet.GetComponent<Renderer>().material.GetColor("_Color2"));
            foot.GetComponent<RoboFoot>().footstepParticles.Play();
        }
        foreach (Rewired.Joystick j in player.controllers.Joysticks)
        {
            for (int i = 0; i < feet.Length; i++)
            {
                if (foot == feet[i] && !SystemManager.isInit)
                {
                    // The first argument is the motor index, so foot 0 and foot 1 rumble different
                    // motors.
                    j.SetVibration(i, 0.1f, 0.25f);
                }
            }
        }

        if(landedPlanet)
            PlaySplash(foot.transform.position, landedPlanet.GetComponent<PlanetoidSetup>().waterColour);

        SteadyCam.Instance.ShakeCamera(shakeMagnitude, shakeDuration);
    }

    /// <summary>
    /// Starts landing on newPlanet. It records the planet, switches music and tint, bleeds off
    /// velocity, turns stabilisation back on and makes the feet heavy physics bodies.
    /// LandingSequence then walks them onto the surface.
    /// </summary>
    public void ExecuteLandingSequence(GameObject newPlanet)
    {
        NotificationUIManager.Instance.HideNotification();
        readyToWalk = false;
        landedPlanet = newPlanet;
        PlanetoidSetup localPlanetSetup = newPlanet.GetComponent<PlanetoidSetup>();
        MusicManager.Instance.StartNewTrack(localPlanetSetup.musicTrack);
        GetComponent<PlayerColour>().TintHighlightForPlanet(localPlanetSetup.planetColour);
        GetComponent<PlayerColour>().TintShadowForPlanet(localPlanetSetup.shadowColour);
        // Captured before boost values are reset. Full power 1500 plus extra 1500 gives 3000/1500
        // = 2, which later sets crater size.
        float impactModifier = (boostPower + extraBoost) / boostMax;

        // Cuts every child rigidbody's speed to a twentieth.
        KillVelocity(20);
        stabilize = true;
        stardustBoost = 0;
        extraBoost = 0;
        boostPower = boostMin;
        boostParticles.Stop();
        if (boostSFX != null)
        {
            boostSFX.Stop();
            boostSFX = null;
        }
        foreach (GameObject foot in feet)
        {
            foot.GetComponent<RoboFoot>().enabled = stabilize;
            foot.GetComponent<RoboFoot>().flightParticles.Stop();
            // Heavy, non-kinematic feet during the landing move. LandingSequence makes them
            // kinematic once planted.
            foot.gameObject.GetComponent<Rigidbody>().mass = 40;
            foot.GetComponent<Rigidbody>().isKinematic = false;
        }
        hipsRb.constraints = RigidbodyConstraints.None;
        feetDown[0] = false;
        feetDown[1] = false;

        StartCoroutine(LandingSequence(impactModifier));

        CameraFollow.Instance.floating = false;
    }

    /// <summary>
    /// Requires the post-landing launch flag, set two seconds after touchdown and cleared on
    /// takeoff, plus enough fuel.
    /// </summary>
    bool CanLaunch()
    {
        if (canLaunch && ResourceManager.Instance.SufficientFuel(true))
            return true;
        return false;
    }

    /// <summary>
    /// Moves both feet from their positions to ground points either side of the hips over
    /// landingSpeed seconds, then plants them. It adds the crater or battle-station effects and a
    /// stumble toward the camera. After two more seconds it allows launching, picks any landing
    /// dialog, and finally marks the robot ready to walk.
    /// </summary>
    IEnumerator LandingSequence(float impactModifer)
    {       
        SteadyCam.Instance.ResetShake();
        float landingTimer = 0;
        gravDir = (landedPlanet.transform.position - hips.transform.position).normalized;
        StartCoroutine(CameraFollow.Instance.TransitionToLand(landedPlanet));
        Vector3[] startFootPosition = new Vector3[] {
            feet[0].transform.position,
            feet[1].transform.position,
        };
        Vector3[] finalFootPosition = new Vector3[] { Vector3.zero, Vector3.zero };
        Vector3 perpendicular = -hips.transform.right;
        RaycastHit[] footTargetHits = new RaycastHit[2];
        // Rays are cast from one unit either side of the hips along gravDir. Among all hits, the
        // last non-trigger collider tagged "Planet" becomes that foot's target.
        RaycastHit[] hits = Physics.RaycastAll(hips.transform.position + (perpendicular * 1), gravDir, Mathf.Infinity, planetLayer);
        for (int i = 0; i < hits.Length; i++)
        {
            if (!hits[i].collider.isTrigger && hits[i].collider.tag == "Planet")
            {                
                finalFootPosition[0] = hits[i].point;
                footTargetHits[0] = hits[i];
            }
        }
        hits = Physics.RaycastAll(hips.transform.position + (perpendicular * -1), gravDir, Mathf.Infinity, planetLayer);
        for (int i = 0; i < hits.Length; i++)
        {
            if (!hits[i].collider.isTrigger && hits[i].collider.tag == "Planet")
            {
                finalFootPosition[1] = hits[i].point;
                footTargetHits[1] = hits[i];
            }
        }

        while (landingTimer < 1)
        {
            landingTimer += Time.deltaTime / landingSpeed;
            for (int i = 0; i < feet.Length; i++)
            {
                Vector3 footPos = Vector3.Lerp(startFootPosition[i], finalFootPosition[i], landingTimer);
                feet[i].GetComponent<Rigidbody>().MovePosition(footPos);
            }

            yield return null;
        }
        for (int i = 0; i < feet.Length; i++)
        {
            feet[i].GetComponent<Rigidbody>().MovePosition(finalFootPosition[i]);
            feet[i].transform.up = footTargetHits[i].normal;
        }

        for (int i = 0; i < feet.Length; i++)
        {
            // Feet become kinematic once planted, and both report down so walking input can move
            // them.
            feet[i].GetComponent<Rigidbody>().isKinematic = true;
            feetDown[i] = true;
        }

        TriggerVibration(1, 1, 0.5f, 0.5f);

        SetupFeetTrails(false);
        head.GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        upperBody.GetComponent<Rigidbody>().drag = 100f;

        GameObject landingExplosionParticles = Instantiate(landingExplosionPrefab, (Vector3.Lerp(finalFootPosition[0], finalFootPosition[1], 0.5f)), Quaternion.identity) as GameObject;
        landingExplosionParticles.transform.forward = -gravDir;
        landingExplosionParticles.transform.FindChild("Rubble").GetComponent<Renderer>().sharedMaterial = landedPlanet.GetComponent<Renderer>().sharedMaterial;
        landingExplosionParticles.GetComponent<ParticleSystem>().Play();

        // A battle station stops flying. Any other planet gets a crater at the feet centre, sized
        // by the impact modifier.
        if (landedPlanet.GetComponent<PlanetoidSetup>().battleStation)
        {
            landedPlanet.GetComponent<Warship>().flying = false;
        }
        else
        {
            landedPlanet.GetComponent<TerrainDeformation>().FormCrater(FeetCenter(), impactModifer);
        }
        
        AudioManager.Instance.PlayLanding(landingExplosionParticles.transform.position);

        boostActive = false;
        CameraFollow.Instance.boosting = boostActive;
        isLanded = true;
        Vector3 dirToTarget = -(feetCenter - CameraFollow.Instance.transform.position).normalized;
        // Waits until the end of the frame before stumbling toward the camera, so the feet are
        // settled and down when TriggerStumble checks them.
        yield return new WaitForEndOfFrame();
        TriggerStumble(dirToTarget);

        AsteroidGenerator.Instance.ClearStardust();		
        yield return new WaitForSeconds(2);
        // Launching becomes possible two seconds after landing.
        canLaunch = true;
        
        if (landedPlanet.GetComponent<PlanetoidSetup>().visits > 1)
        {
            //planet has been visited before
        }
        else if (SystemManager.Instance.initPlanet != null && landedPlanet == SystemManager.Instance.initPlanet.gameObject)
        {
            // On the initial planet, dialog waits until system initialisation has finished.
            while (SystemManager.isInit) // robot is waiting for initialization
                yield return null;
            if (!SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.ReturnGame))
                RobotThoughts.Instance.PlayOpeningThoughts();
            else
            {
                if (SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstSystemCompleted))
                    RobotThoughts.Instance.PlayReturningThoughts();
            }
        }
        else
        {
            if (!SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstSystemCompleted)) //first time playing game
            {
                if (landedPlanet.GetComponent<PlanetoidSetup>().bossPlanet)
                {
                    RobotThoughts.Instance.PlaySecondPlanetThoughts();
                }
                else
                {
                    RobotThoughts.Instance.PlayFirstPlanetThoughts();
                }
            }
            else if (landedPlanet.GetComponent<EnemyHomeworld>())
            {
            }
            else
            {
                if (firstPlanetSinceBoot)
                {
                    RobotThoughts.Instance.PlayLandedDefault();
                    firstPlanetSinceBoot = false;
                }
            }
            // Visit stats are counted only for planets that are neither revisits nor the initial
            // planet.
            StatsManager.Instance.IncrementStat(StatsManager.StatType.PlanetsVisited);
            MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_PlanetVisited, true);
        }
        // readyToWalk is set last, after the planet has been told landing is complete.
        landedPlanet.GetComponent<PlanetoidSetup>().LandingComplete();
        readyToWalk = true;
    }

    /// <summary>
    /// Places a footprint decal 0.05 above the surface facing the normal, flipped 180° about x, and
    /// parents it to the planet. Past ten footprints, all of them are merged into one baked mesh
    /// that replaces the list's contents.
    /// </summary>
    void AddFootprint(Vector3 point, Vector3 normal)
    {
        GameObject footprint = Instantiate(footprintDecal, point + normal * 0.05f, Quaternion.LookRotation(normal)) as GameObject;
        footprint.transform.localRotation *= Quaternion.Euler(180, 0, 0);
        footprints.Add(footprint);
        footprint.transform.parent = landedPlanet.transform;

        if (footprints.Count > 10)
        {
            List<MeshFilter> footprintMeshes = new List<MeshFilter>();
            foreach (GameObject prt in footprints)
            {
                // Entries that were destroyed elsewhere are skipped.
                if (prt) footprintMeshes.Add(prt.GetComponent<MeshFilter>());
            }
            CombineInstance[] combine = new CombineInstance[footprintMeshes.Count];
            for (int i = 0; i < footprintMeshes.Count; i++)
            {
                combine[i].mesh = footprintMeshes[i].sharedMesh;
                combine[i].transform = footprintMeshes[i].transform.localToWorldMatrix;
                // Each source object is destroyed once its mesh and world matrix are copied, so
                // only the baked mesh remains.
                Destroy(footprintMeshes[i].gameObject);
            }
            GameObject newFootprintMesh = new GameObject();
            newFootprintMesh.name = "BakedFootprints";
            newFootprintMesh.AddComponent<MeshFilter>();
            newFootprintMesh.transform.GetComponent<MeshFilter>().mesh = new Mesh();
            newFootprintMesh.transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
            newFootprintMesh.AddComponent<MeshRenderer>();
            newFootprintMesh.GetComponent<MeshRenderer>().material = footprintDecal.GetComponent<Renderer>().sharedMaterial;
            newFootprintMesh.transform.parent = landedPlanet.transform;
            footprints.Clear();
            // The baked mesh re-enters the list, so it is merged again the next time the list
            // passes ten.
            footprints.Add(newFootprintMesh);
        }
    }

    /// <summary>
    /// Endless blink loop. It waits a random 1–8 s counted in blinkTimer, closes the eyes for
    /// 0.05–0.1 s, then resets the timer. The eyes are left alone while sleeping or looking, and
    /// the close is skipped during a conflict. Adding to blinkTimer elsewhere shortens the wait.
    /// </summary>
    IEnumerator BlinkRoutine()
    {
        while (true)
        {
            if(playerState != PlayerState.sleeping && playerState != PlayerState.looking)
                eyeMat.color = Color.yellow;
            float timeToBlink = Random.Range(1f, 8f);
            while (blinkTimer < timeToBlink)
            {
                blinkTimer += Time.deltaTime;
                yield return null;
            }
            if(!ConflictManager.Instance.conflictActive && playerState != PlayerState.sleeping && playerState != PlayerState.looking)
                eyeMat.color = Color.black;
            yield return new WaitForSeconds(Random.Range(0.05f, 0.1f));
            blinkTimer = 0;
            if (playerState != PlayerState.sleeping && playerState != PlayerState.looking)
                eyeMat.color = Color.yellow;
            yield return null;
        }
    }

    /// <summary>
    /// Immediate blink outside the regular timer.
    /// </summary>
    public void TriggerBlink()
    {
        StartCoroutine(QuickBlink());
    }

    /// <summary>
    /// Does nothing while sleeping or looking, so it cannot relight closed eyes.
    /// </summary>
    IEnumerator QuickBlink()
    {
        if (playerState != PlayerState.sleeping && playerState != PlayerState.looking)
        {
            eyeMat.color = Color.black;
            yield return new WaitForSeconds(Random.Range(0.05f, 0.1f));
            eyeMat.color = Color.yellow;
        }
    }

    /// <summary>
    /// Chooses the footstep effect. Underwater points get a splash and shallow-water sound, and
    /// open water instead gets a wave and deep sound. Dry ground gets an earth footstep.
    /// </summary>
    void PlaySplash(Vector3 position, Color waterColor)
    {   
        PlanetoidSetup ps = landedPlanet.GetComponent<PlanetoidSetup>();
        if (ps.IsPointUnderWater(position, true))
        {
            //determine if this point is deep or shallow
            Vector3 posOnTop = ((position - landedPlanet.transform.position).normalized * (landedPlanet.transform.localScale.x / 2) * 0.95f);
            posOnTop += landedPlanet.transform.position; //local to global conversion
            splashParticles.transform.position = posOnTop;
            splashParticles.transform.up = -gravDir;
            ParticleSystem localSplash = splashParticles.GetComponentInChildren<ParticleSystem>();
            localSplash.startColor = waterColor;
            localSplash.Play();
            if (ps.IsPointUnderOpenWater(position))
            {
                GameObject waveObj = Instantiate(wavePrefab, posOnTop, Quaternion.identity) as GameObject;
                waveObj.transform.up = (position - landedPlanet.transform.position);
                waveObj.transform.position -= waveObj.transform.up * 0.5f;
                waveObj.GetComponent<Renderer>().material = ps.waterBody.GetComponent<Renderer>().material;
                waveObj.GetComponent<WaterWave>().PlayWave();
                AudioManager.Instance.splashesDeep.Play(posOnTop);
            }
            else
            {
                AudioManager.Instance.splashesShallow.Play(posOnTop);
            }
        }
        else
        {
            AudioManager.Instance.footstepEarth.Play(position);
        }
    }

    /// <summary>
    /// Sends timed rumble to every joystick, except during system initialisation.
    /// </summary>
    public void TriggerVibration(float leftForce, float rightForce, float leftDuration, float rightDuration)
    {
        if (SystemManager.isInit) return;
        foreach (Rewired.Joystick j in player.controllers.Joysticks)
        {
            j.SetVibration(leftForce, rightForce, leftDuration, rightDuration);
        }
    }

    /// <summary>
    /// Sets rumble on every joystick with no duration, so it lasts until changed.
    /// </summary>
    public void SetVibration(float leftForce, float rightForce)
    {
        foreach (Rewired.Joystick j in player.controllers.Joysticks)
        {
            j.SetVibration(leftForce, rightForce);
        }
    }
}
