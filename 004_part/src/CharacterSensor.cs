/*
 * Starts a conflict when a hostile monster's upper body enters this trigger while the player is
 * landed. If dialog is pending, the monster is held in queuedMonster until Update sees the dialog
 * finish.
 */
using UnityEngine;

public class CharacterSensor : MonoBehaviour {

	/// <summary>
	/// Holds one monster at a time; a later assignment replaces it, and Update clears it once its
	/// conflict starts.
	/// </summary>
	private Monster queuedMonster;

	void OnTriggerEnter(Collider other){

		if(other.gameObject.layer == LayerMask.NameToLayer("Monster") && other.gameObject.name == "UpperBody"){
			if(WalkControl.Instance.isLanded){

				Monster monsterScript = other.GetComponentInParent<Monster>();
				if(monsterScript.docile){
					return;
				}

				// A gravity angle over 90 degrees means the monster stands on a different side of
				// the planet from the player, so it is rejected.
				float dirDiff =  Vector3.Angle(WalkControl.Instance.gravDir, monsterScript.gravDir);
				Debug.Log("GravDirAngleDiff = " + dirDiff);
				if(dirDiff > 90){
					Debug.Log("Monster triggered the sensor but it must have exploded...");
					Debug.Break();
					return;
				}

				Debug.Log("A monster has entered combat range");
				if(ConflictManager.Instance.currentEnemy == null){

					if(RobotThoughts.waitForDialog){
						queuedMonster = monsterScript;
					}
					else{
						StartConflict(monsterScript);
					}

					// The monster enters its standoff at once, even when the conflict itself is
					// queued.
					monsterScript.EnterStandoff();
				}
			}
		}
	}

	private void StartConflict(Monster other){
		ConflictManager.Instance.StartConflict(other);
	}

	void Update(){
		if(queuedMonster != null && !RobotThoughts.waitForDialog){
			StartConflict(queuedMonster);
			queuedMonster = null;
		}
	}
}
