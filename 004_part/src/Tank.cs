/*
 * Drives an enemy tank over its home planet's surface and shoots at the player. While the player
 * is in range and landed, each InternalUpdate snaps the tank onto the ground with a raycast toward
 * the planet centre. It then picks a drive direction that keeps the tank 5 to 8 units from the
 * player, turns toward it and aims the gun. FixedUpdate applies drive and gravity forces from the
 * adjustPosition flag and gravDir that InternalUpdate last set. SetHomePlanet must run before the
 * tank is updated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tank : PlanetChildObject
{
    public Transform homePlanet;
    PlanetoidSetup planetScript;
    float proximityToEngage = 12f;

    Vector3 gravDir;
    Vector3 currentWaypoint;
    Vector3 surfaceParallel;

    Transform player;
    Vector3 playerDirection;
    public float carSpeed = 15;
    public float shotInterval = 2f;
    Vector3 driveDirection;

    public bool readyToEngage;
    float shotTimer;

    public Transform gun;
    public Transform gunTip;

    bool wasHit = false;
    bool adjustPosition = true;
    bool clearPath = true;
    bool mustMove = false;
    float veer;
    bool useReverse;

    Rigidbody r;

    void Awake()
    {
        player = WalkControl.Instance.hips.transform;
        r = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Binds the tank to a planet and swaps the meshes of children named TankBody and TankHead for
    /// that planet's tank meshes.
    /// </summary>
    public void SetHomePlanet(Transform newPlanet)
    {
        homePlanet = newPlanet;
        planetScript = newPlanet.GetComponent<PlanetoidSetup>();


        MeshFilter[] meshes = transform.GetComponentsInChildren<MeshFilter>();

        foreach (MeshFilter mf in meshes)
        {
            if (mf.gameObject.name == "TankBody")
            {
                mf.mesh = planetScript.localTankBottom;
            }
            if (mf.gameObject.name == "TankHead")
            {
                mf.mesh = planetScript.localTankTop;
            }
        }
    }

    public override void InternalUpdate(float deltaTime)
    {
        if (wasHit)
        {
            adjustPosition = false;
            Vector3 dir = (homePlanet.position - transform.position).normalized;
            r.AddForce(dir * deltaTime * 10);
            return;
        }

        float distToPlayer = Vector3.Distance(player.transform.position, transform.position);
        // Engagement needs the player both within range and landed; losing either sends the tank
        // idle until the next update re-enters range.
        if (distToPlayer > proximityToEngage || WalkControl.Instance.landedPlanet == null)
        {
            readyToEngage = false;
        }
        else if (distToPlayer < proximityToEngage && !readyToEngage)
        {
            r.isKinematic = false;
            readyToEngage = true;
        }
        if (!readyToEngage)
        {
            adjustPosition = false;
            return;
        }

        Quaternion startRot = transform.rotation;
        gravDir = (homePlanet.transform.position - transform.position).normalized;
        Vector3 surfaceNormal = transform.up;
        RaycastHit hit;
        // Casts from 5 units above the tank toward the centre, filtered by the layer mask. It
        // snaps the tank onto the hit so it hugs the terrain, and the hit normal drives steering
        // and aiming.
        if (Physics.Raycast(transform.position - (gravDir * 5f), gravDir, out hit, Mathf.Infinity, 512))
        {
            surfaceNormal = hit.normal;
            transform.position = hit.point;

            if (adjustPosition)
            {
                transform.up = hit.normal;
            }
        }

        playerDirection = (player.transform.position + player.transform.up * 4f - transform.position).normalized;

        // If the ground 3 units toward the player is under water, the tank freezes as a kinematic
        // body instead of driving in.
        if (planetScript.IsPointUnderWater(transform.position + playerDirection * 3f))
        {
            r.isKinematic = true;
            adjustPosition = false;
        }

        else
        {
            // Closer than 5 units it drives away, beyond 8 it drives toward the player, and in
            // between it parks; at distance 6.5 it stops and starts counting toward a shot. veer
            // shifts the target along the tank's right axis.
            if (distToPlayer < 5)
            {
                driveDirection = ((transform.position + transform.right * veer) - player.transform.position).normalized;
                adjustPosition = true;
                r.isKinematic = false;
            }
            else if (distToPlayer > 8)
            {
                driveDirection = (player.transform.position - transform.position + transform.right * veer).normalized;
                adjustPosition = true;
                r.isKinematic = false;
            }
            else
            {
                r.isKinematic = true;
                adjustPosition = false;
            }
        }

        if (adjustPosition) // adjust our rotation if we actually want to move
        {
            transform.rotation = Quaternion.FromToRotation(transform.up, surfaceNormal);
        }
        
        // Removes the drive direction's component along the normal, v - n(v·n), so LookRotation
        // gets a forward lying flat on the ground.
        Vector3 tankForwardToPlanet = driveDirection - surfaceNormal * Vector3.Dot(driveDirection, surfaceNormal);
        Quaternion driveRot = Quaternion.LookRotation(tankForwardToPlanet, surfaceNormal);
        if (adjustPosition)
        {
            // With deltaTime 0.02 the tank turns 4% of the way toward the drive rotation per
            // update.
            transform.rotation = Quaternion.Lerp(startRot, driveRot, deltaTime / .5f);
        }

        Quaternion gunRotationToPlayer = Quaternion.LookRotation(playerDirection, surfaceNormal);
        gun.transform.rotation = gunRotationToPlayer;

        // The timer resets whenever the tank moves, so it fires only after standing still for more
        // than shotInterval seconds in a row.
        shotTimer += deltaTime;
        if (adjustPosition)
            shotTimer = 0;

        if (shotTimer > shotInterval)
        {
            shotTimer = 0;
            FireCannon();
        }
    }

    void FireCannon()
    {
        if (ConflictManager.Instance.conflictActive) 
            return;

        AudioManager.Instance.PlayCannonFire(gunTip.position);
        GetComponentInChildren<ParticleSystem>().Play();

        GameObject shell = Instantiate(ConflictManager.Instance.tankShellPrefab);
        shell.GetComponent<TankShell>().planet = homePlanet;
        shell.transform.position = gunTip.position;
        shell.transform.forward = gun.forward;
        float shellSpeed = UnityEngine.Random.Range(1, 1.5f);
        shell.GetComponent<Rigidbody>().AddForce(gun.forward * 8 * shellSpeed, ForceMode.Impulse);
    }

    void FixedUpdate()
    {
        if (adjustPosition)
        {
            float mod = useReverse ? -1 : 1; 
            // While driving, pushes along forward at carSpeed, reversed while backing up, plus a
            // 0.25 lift against gravity; Acceleration mode ignores mass.
            r.AddForce(transform.forward * carSpeed * mod + -gravDir * .25f, ForceMode.Acceleration);
        }
        r.AddForce(gravDir);
    }

    void OnCollisionEnter(Collision other)
    {
        // Only a stomping RoboFoot destroys the tank, and only the first contact counts because
        // wasHit is then set.
        if (!wasHit && other.gameObject.GetComponent<RoboFoot>() != null && other.gameObject.GetComponent<RoboFoot>().isStomping)
        {
            ParticleManager.Instance.PlayImpact(other);
            AudioManager.Instance.PlayCollision(other);

            GetComponent<BoxCollider>().isTrigger = false;
            r.isKinematic = false;
            wasHit = true;
            StartCoroutine(TriggerDestruction());
        }
    }

    void Shockwave(Shockwave.ShockwaveType shockwaveType)
    {
        if (!wasHit)
            StartCoroutine(TriggerDestruction());
        
        GetComponent<BoxCollider>().isTrigger = false;
        r.isKinematic = false;
        r.AddForce(((transform.position - shockwaveType.source.transform.position).normalized * 4) + transform.up, ForceMode.Impulse);
        r.AddTorque(transform.right * 300, ForceMode.Impulse);

        wasHit = true;
    }

    void LazerHit(GameObject sender)
    {
        Destroy();
    }

    /// <summary>
    /// Counts the kill, unlocks all rigidbody axes so the tank can tumble, then explodes it after
    /// 1.5 seconds.
    /// </summary>
    IEnumerator TriggerDestruction()
    {
        StatsManager.Instance.IncrementStat(StatsManager.StatType.TanksDestroyed);

        r.constraints = RigidbodyConstraints.None;
        yield return new WaitForSeconds(1.5f);
        Destroy();
    }

    public void Destroy()
    {
        AudioManager.Instance.tankExplosions.Play(transform.position);

        ParticleManager.Instance.PlayBuildingExplosion(transform);
        Destroy(gameObject);
    }

    /// <summary>
    /// Tests a box just ahead for solid obstacles, ignoring triggers, the home planet, itself,
    /// objects named Water and shells. On the first blocker it starts BackUp and returns false.
    /// </summary>
    bool isPathClear()
    {
        Collider[] colliders = Physics.OverlapBox(transform.position + transform.forward * .25f, GetComponent<BoxCollider>().size, transform.rotation);
        foreach(Collider col in colliders)
        {
            if (!col.isTrigger
                && col.gameObject != homePlanet.gameObject
                && col.gameObject != gameObject
                && col.gameObject.name != "Water"
                && col.gameObject.GetComponent<TankShell>() == null)
            {
                StartCoroutine(BackUp());
               
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Reverses for 1 to 1.5 seconds and sets veer to 30–59 units left or right (int Range excludes
    /// 60); veer keeps that value afterwards.
    /// </summary>
    IEnumerator BackUp()
    {
        useReverse = true;
        veer = Random.Range(30, 60);
        if (Random.value > .5f)
            veer *= -1;
        yield return new WaitForSeconds(Random.Range(1f,1.5f));
        useReverse = false;
    }
}
