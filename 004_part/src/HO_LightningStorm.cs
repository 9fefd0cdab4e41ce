/*
 * Places a storm on a large planet cloud and clears it when the player collides with it. The first
 * Player-layer collision sets triggered, removes the hard collider and starts Explode. Explode
 * plays the effects and digs a crater at the player's feet. Half a second later it destroys the
 * cloud and records completion.
 */
using UnityEngine;
using System.Collections;

public class HO_LightningStorm : HeroOpportunity {
    public PlanetCloud attachedCloud;
    public ParticleSystem explosionParticles;
    public ParticleSystem ambientLightning;
    private bool triggered;
    private bool inside;
    private int shooCount = 0;
    public Collider hardCollider;
    public override void TrySetup()
    {
        Debug.Log("Attempting to setup a lightning storm");
        attachedCloud = transform.parent.GetComponentInChildren<PlanetCloud>();
        // Clouds of size 10 or less don't qualify, so the storm object is removed.
        if (attachedCloud != null && attachedCloud.cloudSize > 10)
        {
            transform.position = attachedCloud.transform.position;
            transform.up = attachedCloud.transform.up;
        }
        else
        {
            Destroy(this.gameObject);
            return;
        }
    }

	protected override void OnTriggerEnter(Collider other)
    {
        base.OnTriggerEnter(other);
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Player") && !triggered)
        {
            // The triggered flag blocks a second explosion while the coroutine waits.
            triggered = true;
            Destroy(hardCollider);
            StartCoroutine(Explode());
        }
    }

    IEnumerator Explode()
    {
        ambientLightning.Stop();
        explosionParticles.Play();
        AudioManager.Instance.lightningExplosion.Play(transform.position);
        WalkControl.Instance.landedPlanet.GetComponent<TerrainDeformation>().FormCrater(WalkControl.Instance.feetCenter, 1);
        yield return new WaitForSeconds(.5f);
        // If the player has left the planet, dialog is pending or a conflict is active at this
        // moment, nothing is cleared. With triggered already set, the storm cannot explode again.
        if (WalkControl.Instance.landedPlanet != null && !RobotThoughts.waitForDialog && !ConflictManager.Instance.conflictActive)
        {
            Destroy(attachedCloud.gameObject);
            base.Completed();
            MilestoneManager.Instance.UpdateMilestone(MilestoneManager.MilestoneType.M_StormCleared);
        }
    }
}
