/*
 * A boat on a planetoid that aims its turret at the player and fires physics shells. Aiming and
 * firing happen while it is within 12 units of the player's hips and before it has been hit.
 * InternalUpdate, an override of PlanetChildObject, drives the aiming. Touching the player's body
 * or a WaterWave trigger starts TriggerDestruction. That unlocks the rigidbody, knocks the boat
 * away, and after 1.5 s calls Destroy, which counts the stat, plays explosion effects and removes
 * the object. A lazer hit calls Destroy at once.
 */
using UnityEngine;
using System.Collections;

public class Boat : PlanetChildObject
{
    public AnimationCurve bobCurve;
    public AnimationCurve rockCurve;
    float bobTimer = 0;

    float proximityToEngage = 12f;

    public Transform homePlanet;
    public GameObject turret;

    public Transform gunTip;

    Transform player;

    public float shotInterval = 2f;


    bool wasHit;

    void Start()
    {
        // Requires a PlanetoidSetup on an ancestor. The turret takes that planetoid's localTankTop
        // mesh, so boats match the planet's tanks.
        homePlanet = GetComponentInParent<PlanetoidSetup>().transform;

        player = WalkControl.Instance.hips.transform;

        baseRotation = transform.localRotation;

        turret.GetComponent<MeshFilter>().mesh = homePlanet.GetComponent<PlanetoidSetup>().localTankTop;
    }

    float shotTimer = 0;

    Quaternion baseRotation;

    public override void InternalUpdate(float deltaTime)
    {
        if (!wasHit)
        {
            float distToPlayer = Vector3.Distance(player.transform.position, transform.position);

            if (distToPlayer < proximityToEngage)
            {
                // Points from the boat toward the planet's centre and serves as the up hint for
                // the turret rotation.
                Vector3 upVector = (homePlanet.position - transform.position).normalized;

                // Aims 4 units above the hips along the player's up axis.
                Vector3 toPlayerFlat = (player.transform.position + player.transform.up * 4f - transform.position).normalized;

                Quaternion targetRotation = Quaternion.LookRotation(toPlayerFlat, upVector);

                turret.transform.rotation = targetRotation;
                shotTimer += deltaTime;
                // The timer only advances while the player is in range, so partial time carries
                // over if the player leaves and returns.
                if (shotTimer > shotInterval)
                {
                    // The timer resets before FireCannon checks for an active conflict, so a
                    // skipped shot still costs a full interval.
                    shotTimer = 0;
                    FireCannon();
                }
            }
        }
    }

    void FireCannon()
    {
        if (ConflictManager.Instance.conflictActive)
            return;

        AudioManager.Instance.PlayCannonFire(gunTip.position);

        GetComponentInChildren<ParticleSystem>().Play();

        GameObject go = GameObject.Instantiate(ConflictManager.Instance.tankShellPrefab);
        go.GetComponent<TankShell>().planet = homePlanet;

        go.transform.position = gunTip.position;

        go.transform.forward = turret.transform.forward;

        float  randomStrengthMod = Random.Range(1f, 1.5f);

        // The impulse strength ranges from 8 to 12 along the turret's forward.
        go.GetComponent<Rigidbody>().AddForce(turret.transform.forward * 8f * randomStrengthMod, ForceMode.Impulse);
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.GetComponentInParent<WalkControl>())
        {
            ParticleManager.Instance.PlayImpact(collision);
            AudioManager.Instance.PlayCollision(collision, true);

            // The impact effect and sound play on every player contact; wasHit keeps destruction
            // from starting twice.
            if (!wasHit)
                StartCoroutine(TriggerDestruction(collision.contacts[0].point));
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<WaterWave>() && !wasHit)
        {
            StartCoroutine(TriggerDestruction(other.transform.position));
        }
    }


    IEnumerator TriggerDestruction(Vector3 hitOrigin)
    {
        wasHit = true;

        // The body stays kinematic until hit, so only now do the forces below move it.
        GetComponent<Rigidbody>().isKinematic = false;

        Vector3 pushDirection = (transform.position - hitOrigin).normalized;

        GetComponent<Rigidbody>().AddForce(pushDirection * 4f + transform.up, ForceMode.Impulse);

        GetComponent<Rigidbody>().AddTorque(transform.right * 300, ForceMode.Impulse);

        yield return new WaitForSeconds(1.5f);

        // Calls this class's parameterless Destroy, not Object.Destroy.
        Destroy();
    }

    void LazerHit(GameObject other)
    {
        Destroy();
    }


    public void Destroy()
    {
        
        StatsManager.Instance.IncrementStat(StatsManager.StatType.BoatsDestroyed);

        AudioManager.Instance.tankExplosions.Play(transform.position);

        ParticleManager.Instance.PlayBuildingExplosion(transform);
        Destroy(gameObject);

    }
}
