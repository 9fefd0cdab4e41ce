using UnityEngine;
using Narration;

/// <summary>
/// Per planet: monitors specific game events and stores information for comment purposes
/// </summary>
public class PlanetContext : MonoBehaviour
{

	//tracking variables
	float timeSinceLanding = 0;
	int missileCount = 0;


	//system vars
	float randomCommentTime = 120;
	int destructionCommentLimit = 30;
	int missileCommentLimit = 50;

	//private reset vars
	int destructionCount = 9;

	void Update()
	{
		if (!TrackContext())
		{
			return;
		}

		timeSinceLanding += Time.deltaTime;

		// Only tracked time counts toward the 120-second wrap; the timer pauses whenever
		// TrackContext is false.
		if (timeSinceLanding > randomCommentTime)
		{
			timeSinceLanding = 0;
		}

	}

	public void BuildingDestroyed()
	{
		if (!TrackContext())
		{
			return;
		}
		destructionCount++;

		if (destructionCount >= destructionCommentLimit)
		{
			destructionCount = 0;
		}
	}

	public void MissileHit()
	{
		if (!TrackContext())
		{
			return;
		}
		missileCount++;

		if (missileCount >= missileCommentLimit)
		{
			missileCount = 0;
		}

	}

	//only track stats if the player is on the planet with this context
	bool TrackContext()
	{
		// Stats count only while the player is landed on this very planet, awake and ready to
		// walk, with no dialog or conflict running.
		if (WalkControl.Instance.landedPlanet == null || WalkControl.Instance.landedPlanet != gameObject || WalkControl.Instance.playerState == WalkControl.PlayerState.sleeping || RobotThoughts.waitForDialog || ConflictManager.Instance.conflictActive || !WalkControl.Instance.readyToWalk)
		{
			return false;
		}
		else
		{
			return true;
		}
	}

}
