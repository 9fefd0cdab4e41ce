/*
 * Runs a grounded defence ship that launches when the landed player comes within proxToLaunch.
 * Once readyToEngage is set, it steers toward the player with forces and fires missiles when a
 * raycast sees the player. When the player leaves, it sinks back and turns kinematic so it can
 * launch again. Five hard player collisions start a crashed fall that ends on contact with the
 * planet.
 */
using System;
using UnityEngine;
using System.Collections;

public class PlanetaryShip : PlanetChildObject
{
	Transform player;
	public Transform planet;
	float planetSize;
	public bool isLaunched;
	public float safeDistance = 5f;
	public float attractMultiplier = 20f;
	public float repulseMultiplier = -20f;
	public float planetSafeDistance = 5f;
	public float playerOffset = 10f;
	public float rotSpeed = 5f;

	public float proxToLaunch = 8f;
	public bool readyToEngage;
	float randomSpeedMod = 1;
	/// <summary>
	/// Recomputed at launch by lerping from 8 to 2 seconds by threat level, so a modifier of 0.5
	/// gives 5 seconds.
	/// </summary>
	float shotIntervals = 8f;
	float baseShotIntervals = 8f;
	float minShotIntervals = 2f;
	public GameObject shipLazerPrefab;
	public GameObject missilePrefab;
	public ParticleSystem smokeDump;
	public ParticleSystem smokeDeath;
	float shotTimer = 0;
	int hitPoints = 5;

	bool crashed;
	bool destroyed;

	Vector3 directionToPlayer = Vector3.zero;

	Rigidbody r;

	MHandle shipSFX;

	Vector3 vector3zero = Vector3.zero;

	void Start()
	{
		r = GetComponent<Rigidbody>();
		player = WalkControl.Instance.head.transform;
		planetSize = planet.transform.localScale.x;
		randomSpeedMod = UnityEngine.Random.Range(0.75f, 1.25f);
	}

	void ShootMissile(Vector3 directionToPlayer)
	{
		if (ConflictManager.Instance.conflictActive)
		{
			return;
		}

		if (CheckPlayerVisibility(directionToPlayer))
		{
			smokeDump.Play();

			directionToPlayer.Normalize();
			var missile = Instantiate(missilePrefab, transform.position + (transform.up * 1f), Quaternion.LookRotation(directionToPlayer));
			missile.GetComponent<MissileRocket>().SetTarget(WalkControl.Instance.head.transform);
			missile.GetComponent<MissileRocket>().parentShip = transform;

			AudioManager.Instance.PlayMissileLaunch(transform.position);
		}

	}

	/// <summary>
	/// Returns true only when the first collider along the ray is on the Player layer.
	/// </summary>
	public bool CheckPlayerVisibility(Vector3 dirToPlayer)
	{
		RaycastHit hit;
		if (Physics.Raycast(transform.position, dirToPlayer, out hit, Mathf.Infinity)){
			if(hit.collider.gameObject.layer == LayerMask.NameToLayer("Player"))
			{
				return true;
			}
		}

		return false;

	}

	void Launch()
	{
		if(!isLaunched)
		{
			r.isKinematic = false;
			isLaunched = true;

			shipSFX = AudioManager.Instance.shipLoop.Play(transform, -1, 1, 0);

			StartCoroutine(LaunchSequence());
		}
	}

	/// <summary>
	/// Pushes along −up for about 2 seconds, and InternalUpdate's steering branch stays idle until
	/// readyToEngage is set.
	/// </summary>
	IEnumerator LaunchSequence()
	{
		float launchTimer = 0f;

		while(launchTimer < 2f){
			launchTimer += Time.deltaTime;
			r.AddForce(transform.up * -5f);
			yield return null;
		}
		readyToEngage = true;
	}

	void QuickLaunch()
	{
		if (!isLaunched)
		{
			isLaunched = true;
			r.isKinematic = false;
			readyToEngage = true;
			shipSFX = AudioManager.Instance.shipLoop.Play(transform, -1, 1, 0);
		}
	}

	public override void InternalUpdate(float deltaTime)
	{
		//dirty hack to fix launching on pause
		if (deltaTime == 0)
		{
			return;
		}

		Vector3 playerPos = player.position;
		Vector3 shipPos = transform.position;

		// Launch is considered only while the player is landed and the ship is still grounded.
		if (!isLaunched && WalkControl.Instance.landedPlanet != null)
		{
			float dist = Vector3.Distance(playerPos, shipPos);
			if (dist < proxToLaunch)
			{
				shotIntervals = Mathf.Lerp(baseShotIntervals, minShotIntervals, planet.GetComponent<PlanetoidSetup>().threatLevelModifier);
				RoboHead.Instance.LookAtNewTarget(transform);
				Launch();
			}
		}
		else if (readyToEngage)
		{
			// Faces the player with local up toward the planet centre, and at 60 fps rotSpeed 5
			// closes about 8% of the remaining angle each frame.
			Vector3 gravDir = (shipPos - planet.position).normalized;

			directionToPlayer = playerPos - shipPos;

			Quaternion normalRot = Quaternion.LookRotation(directionToPlayer, -gravDir);

			transform.rotation = Quaternion.Lerp(transform.rotation, normalRot, rotSpeed * deltaTime);

			//movement
			Vector3 moveVelocity = vector3zero;
			float dist = Vector3.Distance(shipPos, playerPos);

			// Outside safeDistance the ship thrusts forward at 10 × randomSpeedMod, while inside
			// it also adds a small sideways push and a unit vector toward the player. At exactly
			// safeDistance no force applies.
			if (dist > safeDistance)
			{
				//goal is safe distance
				moveVelocity = transform.forward * 10 * randomSpeedMod;
			}
			else if (dist < safeDistance)
			{
				moveVelocity = transform.forward * 10 * randomSpeedMod + transform.right * 0.5f + directionToPlayer * (1 / dist);
			}

			r.AddForce(moveVelocity);


			//fire lazers
			shotTimer += deltaTime;
			// The timer resets even when ShootMissile declines to fire, so a blocked shot waits a
			// full interval.
			if (shotTimer >= shotIntervals)
			{
				ShootMissile(directionToPlayer);
				shotTimer = 0;
			}

			//ships leave once the player takes off
			if (WalkControl.Instance.landedPlanet == null)
			{
				// Reset clears readyToEngage before its first yield, so this branch starts it only
				// once.
				StartCoroutine(Reset());
			}

			if (shipSFX != null)
			{
				// Volume is speed / 2 capped at 1, and the parameter is 1 when velocity matches
				// the thrust direction and 0 when it is opposite.
				shipSFX.SetVolume(Mathf.Clamp((r.velocity.magnitude / 2), 0f, 1f));
				shipSFX.InputParameter = (180 - Vector3.Angle(r.velocity, moveVelocity)) / 180;
			}

		}

		if (crashed)
		{
			//maintain them falling
			Vector3 fallDir = (planet.position - shipPos).normalized;
			// Keeps pulling toward the planet centre until contact with the Planet layer destroys
			// the ship.
			r.AddForce(fallDir * 4);

			if (shipSFX != null)
			{
				shipSFX.InputParameter = 1 - Mathf.Clamp(r.velocity.magnitude, 0f, 1f);
			}

		}

	}

	/// <summary>
	/// Stops the sound, then pulls toward the planet for about 3 seconds, because timer gains
	/// deltaTime / 3, before going kinematic and unlaunched.
	/// </summary>
	IEnumerator Reset()
	{
		if (shipSFX != null)
		{
			shipSFX.Stop(-1);
			shipSFX = null;
		}


		readyToEngage = false;
		float timer = 0;
		while(timer < 1)
		{
			timer += Time.deltaTime / 3;
			Vector3 gravDir = (planet.position - transform.position).normalized;
			GetComponent<Rigidbody>().AddForce(gravDir * 20f);
			yield return null;
		}
		GetComponent<Rigidbody>().isKinematic = true;
		isLaunched = false;
	}

	public void Destroy()
	{
		if (!destroyed)
		{
			// The flag keeps the stat and the effects to a single time.
			destroyed = true;

			//tracking for achievements
			StatsManager.Instance.IncrementStat(StatsManager.StatType.SpaceshipsDestroyed);

			AudioManager.Instance.shipExplosions.Play(transform.position);
			ParticleManager.Instance.PlayMediumBuildingExplosion(transform);

			Destroy(gameObject, 0.25f);
			smokeDeath.Stop();
			// Detaching the smoke lets it outlive the 0.25-second destroy of the ship, and it is
			// removed 4 seconds later.
			smokeDeath.transform.parent = null;
			Destroy(smokeDeath.gameObject, 4f);
		}
	}

	//make our life easier when implementing ship crash sequence into the game
	public void MissileHit()
	{
		// Freeing all constraints lets the ship tumble, and crashed then drives both the fall
		// force and the destroy on planet contact.
		smokeDeath.Play();
		GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
		Debug.Log("Defense ship is hit!");
		readyToEngage = false;
		crashed = true;
	}

	void LazerHit(GameObject sender)
	{
		Destroy();
	}

	void Shockwave(Shockwave.ShockwaveType shockwaveType)
	{
		if (shockwaveType.formsCrater)
		{
			QuickLaunch();
		}

	}

	/// <summary>
	/// While the ship is engaged, each player hit adds an impulse equal to the relative velocity,
	/// and hits faster than 5 cost one of five hit points.
	/// </summary>
	void OnCollisionEnter(Collision collision)
	{
		if (!crashed && readyToEngage)
		{
			if(collision.gameObject.GetComponentInParent<WalkControl>() != null)
			{
				GetComponent<Rigidbody>().AddForce(collision.relativeVelocity, ForceMode.Impulse);
				AudioManager.Instance.PlayCollision(collision, false);
				ParticleManager.Instance.PlayImpact(collision);

				if (collision.relativeVelocity.magnitude > 5)
				{
					hitPoints--;
					if (hitPoints <= 0)
					{
						MissileHit();
					}
				}
			}
		}

		if (crashed && collision.gameObject.layer == LayerMask.NameToLayer("Planet"))
		{
			Destroy();
		}
	}

	void OnDisable(){
		//mainly for debug purposes - if things get destroyed mid-sound 
		if (shipSFX != null)
		{
			shipSFX.Stop(-1);
			shipSFX = null;
		}
	}

}
