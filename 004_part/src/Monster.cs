/*
 * Runs a physics-driven creature standing on a planet: it walks by moving one foot rigidbody at a
 * time along animation curves to ground found by raycast, turns a rebuilt head toward the player,
 * animates its jaw and snaps the whole rig upright when it topples. Gravity is recomputed each
 * frame as the unit vector from the feet's midpoint to the home planet's centre, and stepping,
 * head aiming, recovery and upward forces all read that shared gravDir. Awake records every
 * child's pose relative to the hips, and RecoverRig later rebuilds the rig from those poses.
 * Stepping is gated by canStep and feetDown, which TakeStep and StepInPlace clear and restore.
 * EnterStandoff, ResetToIdle and LazerImpact switch the combat state, and Disintegrate ends it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Monster : MonoBehaviour {
    public GameObject homePlanet;
    public GameObject[] feet;
    public GameObject[] arms;
    public GameObject head;
    public GameObject headRotator;
    public GameObject torso;
    public GameObject hips;

    /// <summary>
    /// One flag per foot (index 0 and 1); a new step starts only while both are true, so only one
    /// foot is lifted at a time.
    /// </summary>
    public bool[] feetDown = {true,true};

    /// <summary>
    /// Each curve is sampled over a step's normalised 0..1 time: zStep blends start to target,
    /// yStep lifts the foot along its up and xStep pushes it sideways, both scaled by strideLength
    /// in TakeStep.
    /// </summary>
    public AnimationCurve yStep;
    public AnimationCurve xStep;
    public AnimationCurve zStep;

    /// <summary>
    /// Seconds per step: the step timer advances by deltaTime / strideSpeed, so 0.5 gives a
    /// half-second step.
    /// </summary>
    public float strideSpeed = 0.5f;
    public float strideLength = 0.5f;

    public bool canStep = true;

    public Transform mouth;

    public Color monsterColour;
    public Color secondaryMonsterColour;

    public Font monsterFont;

    public float tintOffset;

    /// <summary>
    /// Update and FixedUpdate do nothing until this is set; OnEnable sets it only when there is no
    /// WalkControl, otherwise MoveToFarSideOfPlanet does.
    /// </summary>
    public bool readyToGo = false;

    public Vector3 gravDir;
    /// <summary>
    /// Toggles between 0 and 1 so successive TakeStep calls move alternate feet.
    /// </summary>
    private int stepIndex = 0;

    public string monsterName = "Monster";

    public bool isDefeated = false;

	void Awake()
	{
		// Clones keep their existing name and font.
		if (StoryManager.Instance && !jettomeroClone)
		{
			monsterName = StoryManager.Instance.NewMonsterName();
			// The int overload of Random.Range excludes its maximum, so any index of the font
			// array can be picked.
			monsterFont = ConflictManager.Instance.monsterFonts[Random.Range(0,ConflictManager.Instance.monsterFonts.Length)];
		}

		// Hips are found before the loop so they can be left out of the recorded parts.
		hips = transform.Find("LowerBody").gameObject;
		
		foreach(Transform child in transform)
		{
			if (child != hips.transform)
			{
				rigParts.Add(child);
				// The offset is stored in the hips' local frame, so RecoverRig can rotate it by
				// whatever orientation the hips get later.
				Vector3 offset = Quaternion.Inverse(hips.transform.rotation) * (child.position - hips.transform.position);
				rigRelPos.Add(offset);
			}
		}
	}
    /// <summary>
    /// Parallel lists: rigRelPos[i] is the recorded offset of rigParts[i].
    /// </summary>
    public List<Transform> rigParts = new List<Transform>();
    public List<Vector3> rigRelPos = new List<Vector3>();

    void RecoverRig()
    {
        Debug.Log("Reset the monster");
        // Starts 10 units outside the surface on the monster's side, treating half of localScale.x
        // as the radius; with scale 100 the origin is 60 from the centre and the 20-unit ray
        // reaches 40, crossing the surface at 50.
        Vector3 origin = homePlanet.transform.position - gravDir * ((homePlanet.transform.localScale.x / 2f) + 10f);
        RaycastHit[] hits = Physics.RaycastAll(origin, gravDir, 20, MonsterGenerator.Instance.planetLayer);
        Vector3 centerPoint = Vector3.zero;
        for (int i = 0; i < hits.Length; i++)
        {

            if (hits[i].collider.gameObject == homePlanet)
            {
                centerPoint = hits[i].point;
                break;
            }
        }
        // Vector3.zero doubles as the marker for no hit on the home planet.
        if (centerPoint == Vector3.zero)
        {
            Debug.LogError("Raycast to reset the monster has failed somehow...");
        }

        // Hips are placed two stride lengths above the ground point and stood up along the planet
        // normal before the other parts are placed around them.
        hips.transform.position = centerPoint - gravDir * (strideLength * 2);
        hips.transform.up = -gravDir;
        Rigidbody hipsRb = hips.GetComponent<Rigidbody>();
        hipsRb.velocity = Vector3.zero;
        hipsRb.angularVelocity = Vector3.zero;

        hipsRb.Sleep();


        for (int i = 0; i < rigParts.Count; i++)
        {
            // Rotating the stored offset by the hips' new rotation reverses the inverse applied in
            // Awake, so each part keeps its original layout around the upright hips.
            rigParts[i].position = hips.transform.position + hips.transform.rotation*rigRelPos[i];
            rigParts[i].transform.up = -gravDir;
            Rigidbody rigRb = rigParts[i].GetComponent<Rigidbody>();
            rigRb.Sleep();
            rigRb.velocity = Vector3.zero;
            rigRb.angularVelocity = Vector3.zero;
        }
    }

	/// <summary>
	/// Recomputes gravity and stands both feet on the planet normal, then resets the stepping flags
	/// so an unfinished step cannot leave canStep or a foot flag false.
	/// </summary>
	void OnEnable () {
		if (homePlanet != null)
		{
			feetCenter = FeetCenter();
			gravDir = GravityDirection();
			feet[0].transform.up = -gravDir;
			feet[1].transform.up = -gravDir;
		}
		

        canStep = true;
        feetDown[0] = true;
        feetDown[1] = true;

        if (!WalkControl.Instance)
        {
            readyToGo = true;
        }
        if (ConflictManager.Instance)
        {
            StartCoroutine(MouthMovement());
        }
	}

    /// <summary>
    /// Jaw pitch in degrees that Update eases the jaw toward every frame.
    /// </summary>
    float monsterJawTargetAngle;
    public AnimationCurve monsterMouthAnim;
    public bool jettomeroClone = false;

    /// <summary>
    /// Before a conflict, the idle mouth curve loops over a one-second cycle; once conflictActive
    /// turns true the jaw goes to -10 for 1 s, 10 for 0.5 s, back to -10 until conflictInitiated,
    /// and finally 10, after which the coroutine ends.
    /// </summary>
    IEnumerator MouthMovement()
    {
        float idleTimer = 0;
        monsterMouthAnim = MonsterGenerator.Instance.mouthAnim;
        while (!ConflictManager.Instance.conflictActive)
        {
            idleTimer += Time.deltaTime;
            // Wraps the timer into 0..1, e.g. 0.98 + 0.05 becomes 0.03.
            idleTimer %= 1;
            monsterJawTargetAngle = monsterMouthAnim.Evaluate(idleTimer);
            yield return null;
        }
        monsterJawTargetAngle = -10f;
        yield return new WaitForSeconds(1);
        monsterJawTargetAngle = 10f;
        yield return new WaitForSeconds(0.5f);
        monsterJawTargetAngle = -10f;

        while (!ConflictManager.Instance.conflictInitiated)
        {
            yield return null;
        }

        monsterJawTargetAngle = 10f;
        
    }

    void OnDisable()
    {
        readyToGo = false;
    }

    /// <summary>
    /// Puts the monster on the side of its planet facing away from the player (or a random
    /// direction), then drops it onto the ground and marks it ready.
    /// </summary>
    public void MoveToFarSideOfPlanet(bool random = false)
    {
        // Activating first lets OnEnable run before gravity is recomputed below.
        gameObject.SetActive(true);
        Vector3 toPlayer;
        if (random)
        {
            toPlayer = SystemManager.RandomVector3();
        }
        else
        {
            toPlayer = (WalkControl.Instance.hips.transform.position - homePlanet.transform.position).normalized;
        }
        feetCenter = FeetCenter();
        gravDir = GravityDirection();
        
        // A 180-degree turn about the sum of two unit vectors swaps them, so the old gravity
        // direction is carried onto toPlayer: afterwards the feet-to-centre direction points
        // toward the player, leaving the monster on the opposite side.
        Vector3 axis = gravDir + toPlayer;
        transform.RotateAround(homePlanet.transform.position, axis, 180);
        
        
        feetCenter = FeetCenter();
        gravDir = GravityDirection();

        Vector3 offset = Vector3.zero;
        RaycastHit hit;
        // Casts from 10 units outside feetCenter down through the planet, using the same 512 layer
        // mask as the stepping rays, and shifts the whole monster so feetCenter lands on the hit.
        if (Physics.Raycast(feetCenter - gravDir*10, gravDir, out hit, 100, 512))
        {
            offset = hit.point - feetCenter;
        }
        transform.position += offset;

        readyToGo = true;
    }

    public bool isIdleCombat = false;
    public bool isAttacking =false;

    public Vector3 feetCenter;
    /// <summary>
    /// Height along the ground normal at which a stepping foot is placed above the raycast hit.
    /// </summary>
    public float footToGroundOffset;

    public bool isIntroduced = false;
	/// <summary>
	/// Per frame: destroy if the planet is gone, skip when not ready or defeated, rebuild the head
	/// once, ease the jaw, update gravity and look direction, step or sway, then run the
	/// topple-recovery timer.
	/// </summary>
	void Update ()
    {
        if (homePlanet == null)
        {
            Destroy(gameObject);
            return;
        }

        if (!readyToGo)
		{
			return;
		}

        if (isDefeated)
        {
            return;
        }

        // On the first ready frame the head is duplicated as a visible model without physics,
        // while the original head keeps its joint and rigidbody but loses its mesh components; the
        // model sits under HeadPivot/HeadRotator so LookAtRobot can turn it without moving the
        // physics head.
        if (!configured)
        {
            
            GameObject headModel = Instantiate(head, head.transform.position, head.transform.rotation);
            Destroy(headModel.GetComponent<CharacterJoint>());
            Destroy(headModel.GetComponent<Rigidbody>());

            foreach (MeshRenderer renderer in head.GetComponentsInChildren<MeshRenderer>())
            {
                Destroy(renderer);
            }
            foreach (MeshFilter filter in head.GetComponentsInChildren<MeshFilter>())
            {
                Destroy(filter);
            }

            GameObject headPivot = new GameObject("HeadPivot");
            headPivot.transform.parent = head.transform;
            SystemManager.ZeroOutTransform(headPivot.transform);

            headRotator = new GameObject("HeadRotator");
            headRotator.transform.parent = headPivot.transform;
            SystemManager.ZeroOutTransform(headRotator.transform);

            headModel.transform.parent = headRotator.transform;
            SystemManager.ZeroOutTransform(headModel.transform);
            headModel.transform.localRotation = Quaternion.Euler(0, 0, 180);
            headModel.AddComponent<BoxCollider>();

            // Update eases jaw straight after this block, so the model needs a child named
            // "HeadLower".
            mouth = headModel.transform.FindChild("Mouth");
            
            jaw = headModel.transform.FindChild("HeadLower");
            
            // Colours and tint come from the nearest PlanetoidSetup among the parents, when there
            // is one.
            if (GetComponentInParent<PlanetoidSetup>())
            {
                monsterColour = GetComponentInParent<PlanetoidSetup>().monsterColour;
                secondaryMonsterColour = GetComponentInParent<PlanetoidSetup>().localMonsterMaterial.GetColor("_Color2");
                tintOffset = GetComponentInParent<PlanetoidSetup>().monsterTintOffset;
            }


            torso = transform.FindChild("UpperBody").gameObject;
            hips = transform.FindChild("LowerBody").gameObject;

            configured = true;
			
        }

        // A lerp factor of deltaTime × 5 moves about 8% of the remaining angle per frame at 60
        // fps.
        jaw.localRotation = Quaternion.Lerp(jaw.localRotation, Quaternion.Euler(monsterJawTargetAngle, 0, 0), Time.deltaTime * 5f);

        feetCenter = FeetCenter();
		gravDir = GravityDirection();
	
		bool awayFromPlayer = false;
        if (WalkControl.Instance)
        {
            Vector3 playerHeadPos = WalkControl.Instance.head.transform.position;
            // Docile monsters, and clones while the player is not landed, look along their first
            // foot's forward; otherwise they look at the player's head.
            if ((jettomeroClone && WalkControl.Instance.landedPlanet == null) || docile)
            {
                dirToPlayer = feet[0].transform.forward;
            }
            else
            {
                
                dirToPlayer = (playerHeadPos - head.transform.position).normalized;
            }
            // A docile monster stops stepping while the player's head is within 10 units.
            if (docile)
            {
                float distToPlayer = Vector3.Distance(head.transform.position, playerHeadPos);
                if (distToPlayer < 10)
                {
                    awayFromPlayer = true;
                }
            }
        }
        else
        {
            dirToPlayer = hips.transform.forward;
        }
		LookAtRobot();

		// StartCoroutine runs TakeStep up to its first yield at once, so feetDown is cleared
		// before the next frame; if its ground ray misses, nothing is cleared and the next frame
		// tries the other foot.
		if (canStep && !isAttacking && !awayFromPlayer)
		{
			if (feetDown[0] && feetDown[1])
			{
				steppingRoutine = StartCoroutine(TakeStep());
			}
		}
        else if (isAttacking && !isIdleCombat)
        {
            StartCoroutine(IdleSway());
        }

        // Arms moving faster than 100 count double time toward recovery, a head tilted over 45
        // degrees from the planet normal counts real time, and both together add 3 per second,
        // reaching the 2-second limit in about 0.67 s.
        if (arms[0].GetComponent<Rigidbody>().velocity.magnitude > 100)
        {
            recoverTimer += Time.deltaTime * 2;
        }

        if (Vector3.Angle(head.transform.up, -gravDir) > 45f)
        {
            recoverTimer += Time.deltaTime;
        }
        else if (arms[0].GetComponent<Rigidbody>().velocity.magnitude <= 100)
        {
            recoverTimer = 0;
        }
        if (recoverTimer > 2f)
        {
            RecoverRig();
            recoverTimer = 0;
        }  
    }

    float recoverTimer = 0f;

    private Vector3 dirToPlayer = Vector3.zero;

    /// <summary>
    /// Aims the head by setting a world look rotation, reading back the local angles, clamping
    /// them, and easing from the previous local rotation toward the clamped one.
    /// </summary>
    void LookAtRobot()
    {
        Quaternion fromRotation = headRotator.transform.localRotation;
        headRotator.transform.rotation = Quaternion.LookRotation(dirToPlayer, -gravDir);

        float rotationX = headRotator.transform.localRotation.eulerAngles.x;
        float rotationY = headRotator.transform.localRotation.eulerAngles.y;
        // eulerAngles are always 0..360, so the sign is -1 exactly when the angle exceeds 180.
        float dirX = (headRotator.transform.localRotation.eulerAngles.x < 0 || headRotator.transform.localRotation.eulerAngles.x > 180) ? -1 : 1;
        float dirY = (headRotator.transform.localRotation.eulerAngles.y < 0 || headRotator.transform.localRotation.eulerAngles.y > 180) ? -1 : 1;

        // Angles above 180 become 360 minus the angle, a positive magnitude; the sign is restored
        // after clamping, e.g. 350 gives 10 then -10, and 300 gives 60, clamped to 30, then -30.
        rotationX = Mathf.Abs(headRotator.transform.localRotation.eulerAngles.x) > 180 ? 
            -(Mathf.Abs(headRotator.transform.localRotation.eulerAngles.x) - 360) : 
            headRotator.transform.localRotation.eulerAngles.x;

        rotationY = Mathf.Abs(headRotator.transform.localRotation.eulerAngles.y) > 180 ?
            -(Mathf.Abs(headRotator.transform.localRotation.eulerAngles.y) - 360) :
            headRotator.transform.localRotation.eulerAngles.y;

        

        if (jettomeroClone)
        {
            rotationX = Mathf.Clamp(rotationX, -15, 15);
            rotationY = Mathf.Clamp(rotationY, -60, 60);
        }
        else
        {
            rotationX = Mathf.Clamp(rotationX, -30, 30);
            rotationY = Mathf.Clamp(rotationY, -60, 60);
        }
        rotationX *= dirX;
        rotationY *= dirY;

        
        

        // The Z of 180 matches the model's 180-degree roll under HeadRotator; easing from
        // fromRotation overrides the instant look rotation set above within the same frame.
        headRotator.transform.localRotation = Quaternion.Lerp(fromRotation, Quaternion.Euler(rotationX, rotationY, 180), Time.deltaTime * 5f);
    }

    /// <summary>
    /// True with no player controller or when the player has landed on this monster's planet;
    /// TakeStep then aims steps toward the player.
    /// </summary>
    bool IsDefendingPlanet()
    {
        if (!WalkControl.Instance)
        {
            return true;
        }
        if (WalkControl.Instance.landedPlanet == homePlanet)
        {
            return true;
        }
        return false;
    }

	void FixedUpdate()
	{
        if (!readyToGo)
        {
            return;
        }
        if (isDefeated)
        {
            return;
        }

        // A constant upward push on the head each physics step, away from the planet centre.
        head.GetComponent<Rigidbody>().AddForce(-gravDir * 500);
	}

    /// <summary>
    /// While attacking, alternates every second between pushing the head forward with the arms
    /// pulled toward the planet and pushing the head back with the arms thrown outward; isAttacking
    /// is checked only at the top of each two-second cycle.
    /// </summary>
    private IEnumerator IdleSway()
    {
        isIdleCombat = true;
        while(isAttacking)
        {
            yield return null;
            head.GetComponent<Rigidbody>().AddForce(head.transform.forward * 80);
            yield return new WaitForSeconds(1);
            for (int i = 0; i < arms.Length; i++)
            {
                arms[i].GetComponent<Rigidbody>().AddForce(gravDir * 1, ForceMode.Impulse);
            }
            head.GetComponent<Rigidbody>().AddForce(-head.transform.forward * 80);
            yield return new WaitForSeconds(1);
            for (int i = 0; i < arms.Length; i++)
            {
                arms[i].GetComponent<Rigidbody>().AddForce(gravDir * -3, ForceMode.Impulse);
            }
            
        }
        isAttacking = false;
        isIdleCombat = false;
    }

    /// <summary>
    /// Same gate as Update's walking, but without the attacking and docile checks.
    /// </summary>
    public void ProceedForward()
    {
        if (canStep && feetDown[0] && feetDown[1])
        {
            steppingRoutine = StartCoroutine(TakeStep());
        }
    }

    private Vector3 FeetCenter()
    {
        // Midpoint of two points, each raised strideLength along its own foot's up.
        return Vector3.Lerp(feet[0].transform.position + feet[0].transform.up*strideLength, feet[1].transform.position + feet[1].transform.up * strideLength, 0.5f);
    }
    private Vector3 GravityDirection()
    {
        // Radial direction toward the planet centre, not a ground normal from physics.
        return (homePlanet.transform.position - FeetCenter()).normalized;
    }
    

    private IEnumerator TakeStep()
    {
        
        // Toggling first means the first step after start moves foot 1.
        stepIndex++;
        stepIndex %= 2;

        int footIndex = stepIndex;
        GameObject oppositeFoot = feet[(footIndex + 1) % 2];
        Rigidbody footrb = feet[footIndex].GetComponent<Rigidbody>();
        float stepAnimTimer = 0;

        // Foot 1 steps toward its right side, foot 0 toward its left.
        float lateralDir = footIndex == 1 ? 1 : -1;

        // By default the step follows the other foot's heading; when defending, it heads toward
        // the ground point the head sees along dirToPlayer, or along dirToPlayer itself when that
        // ray misses.
        Vector3 dirToTarget = oppositeFoot.transform.forward;

        if (IsDefendingPlanet())
        {
            RaycastHit targetPos;
            if (Physics.Raycast(head.transform.position, dirToPlayer, out targetPos, 100, 512))
            {
                dirToTarget = (targetPos.point - head.transform.position).normalized;
            }
            else
            {
                dirToTarget = dirToPlayer;
            }
        }

        // Probe start: half a stride ahead of the other foot, strideLength / 1.4 to the side and 8
        // units up; strideLength 0.5 gives 0.25 ahead and about 0.36 aside.
        Vector3 raycastStartPos = oppositeFoot.transform.position + 
            dirToTarget* (strideLength / 2) +
            (footrb.transform.right * lateralDir * (strideLength / 1.4f))
            + (footrb.transform.up * 8);
            
        RaycastHit stepCheckHit;
        if (Physics.Raycast(raycastStartPos, -feet[footIndex].transform.up, out stepCheckHit, Mathf.Infinity, 512))
        {
            canStep = false;
            feetDown[footIndex] = false;
            
            Vector3 targetPos = stepCheckHit.point + footToGroundOffset * stepCheckHit.normal;

            Vector3 startPos = feet[footIndex].transform.position;
            while (stepAnimTimer < 1f)
            {
                // With strideSpeed 0.5 and deltaTime 0.02 the timer gains 0.04 per frame, taking
                // 25 frames; the final MovePosition puts the foot exactly on target despite
                // overshoot.
                stepAnimTimer += Time.deltaTime / strideSpeed;
                    
                Vector3 posThisFrame = Vector3.Lerp(startPos, targetPos, zStep.Evaluate(stepAnimTimer))
                    + footrb.transform.up * yStep.Evaluate(stepAnimTimer) * strideLength
                    + footrb.transform.right * lateralDir * xStep.Evaluate(stepAnimTimer) * strideLength;
                footrb.MovePosition(posThisFrame);
                    
                yield return null;
            }
            footrb.MovePosition(targetPos);
            Vector3 footUp = -gravDir;
            // Removes the vertical part of dirToTarget so LookRotation gets a forward lying in the
            // ground plane.
            Vector3 proj = dirToTarget - Vector3.Dot(dirToTarget, footUp) * footUp;
            footrb.transform.rotation = Quaternion.LookRotation(proj, footUp);

            yield return new WaitForSeconds(0.05f);
            canStep = true;
            feetDown[footIndex] = true;
            
        }
        else
        {
            Debug.Log("Missed the raycast...");
        }
        yield return null;


        steppingRoutine = null;
        
    }

    

    public void ArmsUp()
    {
        for (int i = 0; i < arms.Length; i++)
        {
            arms[i].GetComponent<Rigidbody>().AddForce((hips.transform.forward + -gravDir) * 3, ForceMode.Impulse);
        }
    }

    /// <summary>
    /// Always lifts foot 0; since start and target are equal only yStep moves it, unscaled by
    /// strideLength, over 0.375 s.
    /// </summary>
    public void StartStepInPlace()
    {
        if (feetDown[0] && feetDown[1])
        {
            steppingRoutine = StartCoroutine(StepInPlace(0));
        }
    }

    private IEnumerator StepInPlace(int footIndex)
    {
        Rigidbody footrb = feet[footIndex].GetComponent<Rigidbody>();
        float stepAnimTimer = 0;

        feetDown[footIndex] = false;
        Vector3 targetPos = feet[footIndex].transform.position;
        
        Vector3 startPos = feet[footIndex].transform.position;
        while (stepAnimTimer < 1f)
        {
            stepAnimTimer += Time.deltaTime / 0.375f;

            Vector3 posThisFrame = Vector3.Lerp(startPos, targetPos, zStep.Evaluate(stepAnimTimer))
                + footrb.transform.up * yStep.Evaluate(stepAnimTimer);
            footrb.MovePosition(posThisFrame);
            yield return null;
        }
        footrb.MovePosition(targetPos);
        yield return null;
        // Leaves canStep false, so walking stays off until OnEnable, or ResetToIdle during a
        // standoff, sets it again.
        canStep = false;
        feetDown[footIndex] = true;
        yield return null;
        steppingRoutine = null;

    }
    public static int monsterSpawnTestCount = 0;

    public bool configured = false;
    private Coroutine steppingRoutine;

    bool isRetreating = false;

    /// <summary>
    /// The first hit returns the monster to idle, then marks it retreating; later hits do nothing
    /// and EnterStandoff is blocked, since nothing in this class clears the flag.
    /// </summary>
    public void LazerImpact()
    {
        if (!isRetreating)
        {
            ResetToIdle();
        }
        isRetreating = true;
    }

    public void EnterStandoff()
    {
        if (!isRetreating)
        {
            Debug.Log("Enter standoff");
            isAttacking = true;
        }
        
    }

    /// <summary>
    /// Acts only during a standoff; clearing isAttacking also makes a running IdleSway exit at its
    /// next loop check.
    /// </summary>
    public void ResetToIdle()
    {
        if (isAttacking)
        {
            Debug.Log("Exit standoff");
            isIdleCombat = false;
            isAttacking = false;
            canStep = true;
        }
    }

    public bool docile = false;
    public Transform jaw;

    public void Disintegrate()
    {
        // Clones become loose physics debris: every rigidbody turns non-kinematic with drag 0 and
        // mass 1, gets a box collider if it has none, and loses its joint.
        if (jettomeroClone)
        {
            isDefeated = true;
            foreach (Rigidbody rb in this.GetComponentsInChildren<Rigidbody>())
            {
                
                rb.isKinematic= false;
                rb.drag = 0f;
                rb.mass = 1f;
                if (!rb.GetComponent<Collider>())
                {
                    rb.gameObject.AddComponent<BoxCollider>();
                }
                CharacterJoint joint = rb.GetComponent<CharacterJoint>();
                if (joint)
                {
                    Destroy(joint);
                }
            }
        }
        else
        {
            GameObject backup = SystemManager.BakedMesh(gameObject, true);

            // The baked copy is parented under an object posed like the head, the same pose the
            // particle system is spawned with, before it is baked again as the particles' shape
            // mesh.
            GameObject meshTransformer = new GameObject("LocalMonsterBaker");
            meshTransformer.transform.position = head.transform.position;
            meshTransformer.transform.rotation = head.transform.rotation;

            backup.transform.parent = meshTransformer.transform;
            GameObject finalMesh = SystemManager.BakedMesh(meshTransformer);
            Destroy(meshTransformer);

            finalMesh.SetActive(false);

            GameObject particles = Instantiate(ParticleManager.Instance.monsterDissolve, head.transform.position, head.transform.rotation);
            ParticleSystem ps = particles.GetComponent<ParticleSystem>();
            ParticleSystem.ShapeModule psSM = ps.shape;
            psSM.meshRenderer = finalMesh.GetComponent<MeshRenderer>();
            particles.GetComponent<Renderer>().sharedMaterial = finalMesh.GetComponent<Renderer>().sharedMaterial;
            Vector3 launchDir = (head.transform.position - WalkControl.Instance.head.transform.position).normalized;
            ParticleSystem.VelocityOverLifetimeModule psVOLT = ps.velocityOverLifetime;
            // Each axis speed is random between one and two times the launch direction, e.g. a Y
            // of 0.6 gives 0.6 to 1.2, carrying particles away from the player's head.
            psVOLT.x = new ParticleSystem.MinMaxCurve(launchDir.x * 1, launchDir.x * 2);
            psVOLT.y = new ParticleSystem.MinMaxCurve(launchDir.y * 1, launchDir.y * 2);
            psVOLT.z = new ParticleSystem.MinMaxCurve(launchDir.z * 1, launchDir.z * 2);
            ps.Play();
        }
    }
}
