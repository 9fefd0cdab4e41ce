/*
 * Runs an escape pod that waits on a planet until the player's feet come within proxToLaunch or a
 * crater-forming shockwave arrives, then launches. Launch makes the body dynamic, moves the pod
 * under the planet's parent, and starts particles and a sound loop. InternalUpdate then pushes it
 * along its up axis with a growing force and removes it once its speed passes 500. A laser hit, or
 * touching the planet after a crash with the player, destroys it once with a stat, sound and
 * explosion. LaunchSequence is a separate timed two-stage push ending in removal.
 */
using UnityEngine;
using System.Collections;
using Rewired;
using System.Collections.Generic;
using Moona;

public class EscapePod : PlanetChildObject
{
    private Transform planet;
    private Rigidbody r;


    private bool destroyed = false;
    public bool isLaunched = false;
    public bool crashed;

    private MHandle sfxLoop;

    /// <summary>
    /// Distance in world units from WalkControl's feet center that triggers a launch.
    /// </summary>
    public float proxToLaunch = 3f;

    /// <summary>
    /// Grows by 50 per second after launch: after 2 seconds it is 300, and the sound parameter
    /// blastForce / 300 reaches 1.
    /// </summary>
    private float blastForce = 200f;

    public ParticleSystem launchParticles;

	// Use this for initialization
	void Start ()
    {
        planet = GetComponentInParent<PlanetoidSetup>().transform;
        r = GetComponent<Rigidbody>();
	}

    private void OnDisable()
    {
        // sfxLoop is set only by Launch, so a pod that never launched has nothing to stop.
        if(sfxLoop != null)
        {
            sfxLoop.Stop();
        }
    }

    public override void InternalUpdate(float deltaTime)
    {
        if (!isLaunched)
        {
            // Proximity is checked only before launch; Launch's own guard keeps it from running
            // twice.
            float prox = Vector3.Distance(WalkControl.Instance.feetCenter, transform.position);
            if (prox < proxToLaunch)
            {
                RoboHead.Instance.LookAtNewTarget(transform);
                Launch();
            }
        }
        else
        {
            blastForce += (deltaTime * 50f);
            r.AddForce(transform.up * (blastForce * deltaTime));
            // Launch assigns sfxLoop in the same call that sets isLaunched, so the handle exists
            // by the time this branch runs.
            sfxLoop.InputParameter = (blastForce / 300f);

            if (r.velocity.magnitude > 500)
            {
                // Unity's Destroy is called directly here, so flying out of range skips the stat
                // and explosion in the pod's own Destroy.
                Destroy(gameObject);
            }
        }
    }

    IEnumerator LaunchSequence()
    {
        transform.parent = null;
        float launchTimer = 0f;
        // First stage: 3.5 seconds of force against its up axis. The second stage turns the
        // collider off and pushes along its negative right axis for one second, then removes the
        // pod.
        while(launchTimer < 3.5f)
        {
            launchTimer += Time.deltaTime;

            GetComponent<Rigidbody>().AddForce(transform.up * -3f);

            yield return null;
        }

        GetComponent<Collider>().enabled = false;
        launchTimer = 0f;
        while (launchTimer < 1f)
        {
            launchTimer += Time.deltaTime;
            GetComponent<Rigidbody>().AddForce(transform.right * -500);
            yield return null;
        }

        Destroy(gameObject);
    }

    public void Launch()
    {
        if (!isLaunched)
        {
            isLaunched = true;
            GetComponent<Rigidbody>().isKinematic = false;

            launchParticles.Play();
            // The pod leaves the planet's hierarchy and becomes a sibling of the planet.
            transform.parent = planet.parent;

            sfxLoop = AudioManager.Instance.escapePodLoop.Play(transform);
        }
    }

    /// <summary>
    /// The destroyed flag makes this run once even if a laser hit and a crash both arrive; the
    /// object is removed 0.25 s later.
    /// </summary>
    void Destroy()
    {
        if (!destroyed)
        {
            destroyed = true;
            StatsManager.Instance.IncrementStat(StatsManager.StatType.SpaceshipsDestroyed);
            AudioManager.Instance.shipExplosions.Play(transform.position);
            ParticleManager.Instance.PlayMediumBuildingExplosion(transform);
            Destroy(gameObject, 0.25f);
        }
    }

    /// <summary>
    /// Receives the LazerHit message that EyeLazerBlast sends to whatever it collides with.
    /// </summary>
    void LazerHit(GameObject sender)
    {
        Destroy();
    }

    void Shockwave(Shockwave.ShockwaveType shockwaveType)
    {
        if (shockwaveType.formsCrater)
        {
            Launch();
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // A contact from any collider whose parent is the WalkControl transform counts as a crash.
        // It frees all constraints, stops running coroutines such as LaunchSequence, and applies
        // the relative velocity as an impulse.
        if (!crashed && collision.transform.parent == WalkControl.Instance.transform)
        {
            ParticleManager.Instance.PlayImpact(collision);
            GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
            AudioManager.Instance.PlayCollision(collision);
            Debug.Log("Escape pod is hit!");
            StopAllCoroutines();
            GetComponent<Rigidbody>().AddForce(collision.relativeVelocity, ForceMode.Impulse);

            crashed = true;
        }

        // Once crashed, a contact with anything on the Planet layer destroys the pod.
        if (crashed && collision.gameObject.layer == LayerMask.NameToLayer("Planet"))
        {
            Destroy();
        }
    }
}
