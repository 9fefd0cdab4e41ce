/*
 * Controls a drone that waits by its home planet until the player's head comes within 8 units. It
 * then flies at a fixed height above the planet near the player and fires lasers at the head at
 * random intervals. Patrol ends whenever the player is not landed on the home planet. A drone
 * struck by the player is wrecked and is destroyed when it next touches its home planet.
 */
using UnityEngine;
using System.Collections;

public class Drone : PlanetChildObject 
{
	#region Variables
    [HideInInspector]
    public Transform homePlanet;
	/// <summary>
	/// Taken in Awake, so WalkControl.Instance and its head must exist by then.
	/// </summary>
	Transform target;
	Transform thisTransform;
	Rigidbody r;

	[HideInInspector]
	public bool activePatrol = false;

    public GameObject lazerPrefab;

    float smoothTime = 1f;
    Vector3 smoothRef;

    Vector3 moveTargetPosition;

    /// <summary>
    /// Distance from the planet centre the drone flies at, set on activation.
    /// </summary>
    float relativeHeight;
    float targetHeight = 4f;
    float targetDistance = 5f;
    float lazerTimer = 0;
    float activationDistance = 8f;

    float lazerInterval = 2f;

    Vector3 randomOffset;
    bool wrecked = false;
	#endregion
	
	#region Methods
	void Awake()
    {
        r = GetComponent<Rigidbody>();

        target = WalkControl.Instance.head.transform;

        thisTransform = transform;
    }
	#endregion

    void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.gameObject.GetComponentInParent<WalkControl>() != null)
        {
            ParticleManager.Instance.PlayImpact(collision);
            AudioManager.Instance.PlayCollision(collision, true);
            wrecked = true;
            
        }

        // Once wrecked, the next contact with the home planet destroys the drone.
        if (wrecked && collision.collider.transform == homePlanet)
        {
            Destroy();
        }

		if (!activePatrol && collision.collider.transform == homePlanet)
		{
			// Set things back to kinematic
			r.isKinematic = true;
		}
	}

    /// <summary>
    /// This parameterless Destroy is the drone's own death routine; Destroy(gameObject) inside it
    /// calls Unity's Object.Destroy.
    /// </summary>
    void Destroy()
    {
		StatsManager.Instance.IncrementStat(StatsManager.StatType.DronesDestroyed);

		AudioManager.Instance.tankExplosions.Play(transform.position);
		ParticleManager.Instance.PlayBuildingExplosion(thisTransform);
        Destroy(gameObject);
    }

    void LazerHit(GameObject sender)
    {
        Destroy();
    }

    public override void InternalUpdate(float deltaTime)
    {
		// Not being landed on the home planet ends the patrol and stops the offset coroutine.
		if (WalkControl.Instance.landedPlanet == null || WalkControl.Instance.landedPlanet.transform != homePlanet)
		{
			activePatrol = false;
			StopAllCoroutines();
		}

		Vector3 targetPosition = target.position;
        Vector3 ourPosition = thisTransform.position;
		
        if (activePatrol && !wrecked)
        {
            Vector3 dir = (targetPosition - ourPosition).normalized;
            // The goal is a point 5 units short of the head along the line from the drone, pushed
            // out to relativeHeight from the planet centre and jittered by randomOffset.
            moveTargetPosition = targetPosition - dir * targetDistance;

            Vector3 dirToHome = (homePlanet.position - moveTargetPosition).normalized;

            moveTargetPosition = homePlanet.transform.position - dirToHome * relativeHeight;
            moveTargetPosition += randomOffset;

            thisTransform.position = Vector3.SmoothDamp(thisTransform.position, moveTargetPosition, ref smoothRef, smoothTime);

            var planetUp = -(homePlanet.position - thisTransform.position).normalized;
            thisTransform.LookAt(targetPosition, planetUp);

            // Handle lazer shooting
            lazerTimer += deltaTime;

            if (lazerTimer >= lazerInterval)
            {
                ShootLazer();
            }
        }
        else
        {
            // Pull toward home
            if (!r.isKinematic)
            {
                Vector3 dir = (homePlanet.position - ourPosition).normalized;
                // This force is applied each update without scaling by deltaTime.
                r.AddForce(dir * 10);
            }


            // Search for target
            float distance = Vector3.Distance(ourPosition, targetPosition);

            // Activation sets relativeHeight to half the planet's x scale plus 4, so a planet of x
            // scale 20 gives 14 units from its centre.
            if (distance < activationDistance && !activePatrol)
            {
                StartCoroutine(AdjustOffset());
                activePatrol = true;
                r.isKinematic = false;

                // Set flying height relative to home planet
                relativeHeight = homePlanet.localScale.x / 2 + targetHeight;
            }
        }
    }

    IEnumerator AdjustOffset()
    {
        while (true)
        {
            // Picks a new point inside the unit sphere every 1 to 2 seconds until stopped.
            randomOffset = Random.insideUnitSphere;
            yield return new WaitForSeconds(Random.Range(1f, 2f));
        }
    }

    void ShootLazer()
    {
        lazerTimer = 0;
        lazerInterval = Random.Range(1f, 3f);

        // The timer and next interval are reset before this check, so during a conflict shots are
        // skipped on the same schedule rather than fired when it ends.
        if (ConflictManager.Instance.conflictActive)
        {
            return;
        }

		AudioManager.Instance.PlayDroneLazer(transform.position);

		GameObject lazer = Instantiate(lazerPrefab, transform.position, Quaternion.identity);
        lazer.transform.forward = WalkControl.Instance.head.transform.position - transform.position;
    }
}
