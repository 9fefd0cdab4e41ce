/*
 * Driven by the planet's InternalUpdate rather than its own Update, the turret aims at the robot's
 * hips and fires every shotInterval seconds, but only while the robot is landed, no conflict runs
 * and the hips are within 12 units. A shot plays the cannon sound and spawns a magnet sapper one
 * unit in front of the turret, with the hips as its target.
 */
using UnityEngine;

// A planet's snare: its turret follows the robot while it is close and shoots magnet sappers at it.
public class SnareTurret : PlanetChildObject
{
    public GameObject turret;
    public float shotInterval = 4f;

    float proximityToEngage = 12f;
    float shotTimer = 0;
    Transform player;

    void Start()
    {
        player = WalkControl.Instance.hips.transform;
    }

    public override void InternalUpdate(float deltaTime)
    {
        if (WalkControl.Instance.landedPlanet == null || ConflictManager.Instance.conflictActive || Vector3.Distance(player.position, transform.position) > proximityToEngage)
        {
            shotTimer = 0;
            return;
        }

        turret.transform.rotation = Quaternion.LookRotation(player.position - turret.transform.position, transform.up);

        shotTimer += deltaTime;
        if (shotTimer > shotInterval)
        {
            shotTimer = 0;
            FireSnare();
        }
    }

    void FireSnare()
    {
        AudioManager.Instance.PlayCannonFire(turret.transform.position);

        GameObject snare = Instantiate(PlanetGenerator.Instance.magnetSapperPrefab, turret.transform.position + turret.transform.forward, turret.transform.rotation);
        snare.GetComponentInChildren<MagnetSapper>().target = player;
    }
}
