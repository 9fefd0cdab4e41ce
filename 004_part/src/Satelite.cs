/*
 * Moves a comet-like body around the world origin. Start gives it a sideways impulse and fixes a
 * pull strength, FixedUpdate pulls it toward the origin, and an ambient sound loop follows it
 * until it is destroyed. When it hits anything but an asteroid it explodes. Hitting the player
 * also grants fuel and records the kill, and hitting the planet the player is on leaves a crater.
 */
using UnityEngine;

public class Satelite : MonoBehaviour
{
    private GravitySphere[] gravityInfluences;
    private MHandle sfxLoop;

    private Rigidbody r;

    float rewardThreshold = 0.75f;

    float gravityStrength = 1f;
    Vector3 vector3zero = Vector3.zero;

    private void Start()
    {
        r = GetComponent<Rigidbody>();

        Vector3 toSun = -(transform.position - Vector3.zero).normalized;
        // The impulse is perpendicular to both the direction to the origin and world up, so the
        // motion is tangential. A body directly above or below the origin gets no push.
        Vector3 newcross = Vector3.Cross(toSun, Vector3.up);
        r.AddForce(newcross * 100, ForceMode.Impulse);

        sfxLoop = AudioManager.Instance.cometAmbientLoop.Play(transform);

        // Strength is sun scale divided by starting distance, times ten, and is never recomputed.
        // A sun scale of 50 at distance 250 gives 50 / 250 × 10 = 2.
        gravityStrength = SunControl.Instance.transform.localScale.x / Vector3.Distance(transform.position, Vector3.zero);
        gravityStrength *= 10;
    }

    private void FixedUpdate()
    {
        Vector3 dir = (vector3zero - transform.position).normalized;
        r.AddForce(dir * gravityStrength);
    }

    private void OnDestroy()
    {
        if (sfxLoop != null)
        {
            sfxLoop.Stop();
            sfxLoop = null;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.GetComponent<Asteroid>() != null)
        {

        }
        else
        {
            ParticleManager.Instance.PlayAsteroidExplosion(transform);

            if (collision.gameObject.GetComponentInParent<WalkControl>() != null)
            {
                MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_CometDestroyed, false);
                StatsManager.Instance.IncrementStat(StatsManager.StatType.CometsDestroyed);
                WalkControl.Instance.TriggerVibration(0.5f, 0.5f, 0.5f, 0.5f);
                AudioManager.Instance.cometExplode.Play(transform.position);
                ResourceManager.Instance.AddFuel(9);

                if (Random.value > rewardThreshold)
                {
                } 
            }

            PlanetoidSetup p = collision.gameObject.GetComponentInParent<PlanetoidSetup>();
            if (p != null)
            {
                // A crater forms only on the landed planet, at the first contact point, with
                // radius 1.5.
                if(WalkControl.Instance.landedPlanet != null && p.gameObject == WalkControl.Instance.landedPlanet)
                {
                    AudioManager.Instance.cometExplode.Play(transform.position);
                    p.GetComponent<TerrainDeformation>().FormCrater(collision.contacts[0].point, 1.5f);
                }
            }

            Destroy(gameObject);
        }
    }
}
