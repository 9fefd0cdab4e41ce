/*
 * Runs a volcano that erupts at random intervals while enabled, with a looping sound that stops on
 * disable. Each eruption plays particles and sound, pushes nearby rigidbodies and launches the
 * player when its hips are inside the blast.
 */
using UnityEngine;
using System.Collections;

public class Volcano : MonoBehaviour
{
	public ParticleSystem explosionParticles;
	public AnimationCurve eruptionTime;

	MHandle sfxLoop;
	Coroutine behaviour;

	void Awake()
	{
		gameObject.AddComponent<Crater>().copyMat = false;
	}

	void OnEnable()
	{
		sfxLoop = AudioManager.Instance.volcanoLoop.Play( transform.position );
		// Stops any earlier loop so only one eruption coroutine runs.
		if( behaviour != null ) StopCoroutine( behaviour );
		behaviour = StartCoroutine( VolcanoBehaviour() );
	}

	void OnDisable()
	{
		if( sfxLoop != null )
		{
			sfxLoop.Stop();
			sfxLoop = null;
		}
	}

	IEnumerator VolcanoBehaviour()
	{
		while( true )
		{
			// Random.value lies in [0,1], so the curve's shape over that range sets how waits are
			// distributed.
			float waitTimer = eruptionTime.Evaluate( Random.value );
			yield return new WaitForSeconds( waitTimer );
			Erupt();
		}
	}
	
	void Erupt()
	{
		explosionParticles.Play();
		AudioManager.Instance.volcanoErupt.Play( transform.position );
		Vector3 center = transform.position + transform.up;
		float radius = 2;
		float power = 500;
		Collider[] colliders = Physics.OverlapSphere(center, radius);
		foreach( Collider hit in colliders )
		{
			Rigidbody rb = hit.GetComponent<Rigidbody>();
			// Player bodies are skipped here; ForcedTakeoff below launches the player instead.
			if( rb != null && rb.transform.GetComponentInParent<WalkControl>() == null ) rb.AddExplosionForce( power, center, radius );
			
			if( hit.gameObject == WalkControl.Instance.hips && !hit.isTrigger )
			{
				MilestoneManager.Instance.UpdateMilestone( MilestoneManager.MilestoneType.M_VolcanoLaunch, false );
				WalkControl.Instance.ForcedTakeoff( true );
			}
		}
	}

	/// <summary>
	/// Any shockwave type triggers an immediate eruption outside the timed loop.
	/// </summary>
	void Shockwave( Shockwave.ShockwaveType shockwave )
	{
		Erupt();
	}
}
