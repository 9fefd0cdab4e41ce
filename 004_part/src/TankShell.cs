/*
 * Steers a tank shell along its velocity, pulls it toward its planet, and on any collision
 * explodes it, knocking the player into a stumble if struck.
 */
using UnityEngine;
public class TankShell : MonoBehaviour
{
    public Transform planet;

    void Update()
    {
        transform.forward = GetComponent<Rigidbody>().velocity.normalized;
    }

    void FixedUpdate()
    {
        Vector3 planetDir = (planet.position - transform.position).normalized;
        GetComponent<Rigidbody>().AddForce(planetDir * 9f);
    }

    private void OnCollisionEnter(Collision collision)
    {
        AudioManager.Instance.missileExplosion.Play(transform.position);
        ParticleManager.Instance.PlayBuildingExplosion(transform);
        // The trail is detached and kept for one second so it fades out after the shell is gone.
        if (GetComponentInChildren<TrailRenderer>())
        {
            GameObject trail = GetComponentInChildren<TrailRenderer>().gameObject;
            trail.transform.parent = null;
            Destroy(trail, 1f);
        }

        Destroy(gameObject);

        if (collision.gameObject.GetComponentInParent<WalkControl>() != null)
        {
            // The stumble points against the collision's relative velocity.
            WalkControl.Instance.TriggerStumble(-collision.relativeVelocity.normalized, true);
        }
    }
}
