/*
 * Update turns the missile toward its target and counts down its lifetime. Losing the target or
 * running out of time explodes it with no hit object. OnCollisionEnter decides whether a touch
 * explodes the missile, is ignored, or turns the missile back. Explode then knocks the robot or
 * damages a PlanetaryShip, depending on what was hit.
 */
using UnityEngine;

// A defense ship's missile: it homes in on its target and explodes there. Reaching the robot knocks it and counts
// on the planet's context; a swing of the robot's arm sends it back to its ship, which it brings down.
public class MissileRocket : MonoBehaviour
{
    public Transform parentShip;
    public float speed = 12f;
    public float turnSpeed = 3f;
    public float lifetime = 6f;

    Transform target;

    public void SetTarget(Transform newTarget)
    {
        target = newTarget;
    }

    void Update()
    {
        // lifetime is in seconds. At 6 and 60 fps, the missile explodes on its own after about 360
        // frames.
        float deltaTime = Time.deltaTime;
        lifetime -= deltaTime;
        if (target == null || lifetime <= 0)
        {
            Explode(null);
            return;
        }

        // turnSpeed*deltaTime is the slerp fraction. At 3 and 60 fps, each frame closes about 5%
        // of the remaining angle, while the missile keeps moving forward at its set speed.
        Quaternion toTarget = Quaternion.LookRotation(target.position - transform.position);
        transform.rotation = Quaternion.Slerp(transform.rotation, toTarget, turnSpeed * deltaTime);
        transform.position += transform.forward * speed * deltaTime;

        // Coming within half a unit counts as a hit, even without a physics collision.
        if (Vector3.Distance(transform.position, target.position) < 0.5f)
        {
            Explode(target.gameObject);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        GameObject other = collision.gameObject;
        // Only a missile not yet aimed at its own ship checks these. Touching its own ship is
        // ignored. Touching an object listed in WalkControl.arms sends it back to the ship without
        // exploding. Once it is retargeted, target equals parentShip, so its next collision, its
        // ship included, explodes it.
        if (parentShip != null && target != parentShip)
        {
            if (other.GetComponentInParent<PlanetaryShip>() != null && other.GetComponentInParent<PlanetaryShip>().transform == parentShip)
            {
                return;
            }
            if (System.Array.IndexOf(WalkControl.Instance.arms, other) >= 0)
            {
                target = parentShip;
                return;
            }
        }
        Explode(other);
    }

    void Explode(GameObject hitObject)
    {
        AudioManager.Instance.missileExplosion.Play(transform.position);
        ParticleManager.Instance.PlayBuildingExplosion(transform);
        // Destroy takes effect at the end of the frame, so the hit handling below still runs.
        Destroy(gameObject);

        if (hitObject == null)
        {
            return;
        }
        // The robot stumbles along the missile's heading. PlanetContext is told only when the
        // robot is landed on a planet that has one.
        if (hitObject.GetComponentInParent<WalkControl>() != null)
        {
            WalkControl.Instance.TriggerStumble(transform.forward, true);
            if (WalkControl.Instance.landedPlanet != null && WalkControl.Instance.landedPlanet.GetComponent<PlanetContext>() != null)
            {
                WalkControl.Instance.landedPlanet.GetComponent<PlanetContext>().MissileHit();
            }
        }
        else if (hitObject.GetComponentInParent<PlanetaryShip>() != null)
        {
            hitObject.GetComponentInParent<PlanetaryShip>().MissileHit();
        }
    }
}
