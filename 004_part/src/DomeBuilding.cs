/*
 * Keeps a dome building fixed until the player hits it or a crater-forming shockwave reaches it.
 * BreakFree then plays an explosion, removes the base after half a second and hands the body to
 * physics, and InternalUpdate pulls it toward the planet centre.
 */
using UnityEngine;
using Rewired;

public class DomeBuilding : PlanetChildObject 
{
	bool kickedFree = false;
	public GameObject domeBase;
	
	Rigidbody r;
	Transform planet;

	#region Methods
	void Start() 
	{
		r = GetComponent<Rigidbody>();
		planet = GetComponentInParent<PlanetoidSetup>().transform;
	}

	override public void InternalUpdate(float deltaTime)
	{
		if (kickedFree)
		{
			// The pull scales with deltaTime, at 500 force units per second toward the planet
			// centre.
			Vector3 dir = (planet.position - transform.position).normalized;
			r.AddForce(dir * (500 * deltaTime));
		}
	}

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            ParticleManager.Instance.PlayImpact(collision);
            BreakFree();
        }
        else if (collision.gameObject.layer != LayerMask.NameToLayer("Planet"))
        {
            ParticleManager.Instance.PlayImpact(collision);
            // Other non-planet objects it strikes receive a Shockwave message from it; receivers
            // without a handler are ignored.
            collision.gameObject.SendMessage("Shockwave", new Shockwave.ShockwaveType(gameObject, false), SendMessageOptions.DontRequireReceiver);
        }

        AudioManager.Instance.PlayDomeImpact(collision);
    }

	void Shockwave(Shockwave.ShockwaveType shockwaveType)
	{
		if (shockwaveType.formsCrater)
		{
			BreakFree();
		}
	}
	
	void BreakFree()
	{
		// kickedFree makes every hit or shockwave after the first do nothing.
		if (!kickedFree)
		{
			kickedFree = true;

			ParticleManager.Instance.PlayMediumBuildingExplosion(transform.parent);
			AudioManager.Instance.mediumExplosion.Play(transform.position);
			
			Destroy(domeBase, 0.5f);
			r.isKinematic = false;

		}
	}
	#endregion

}
