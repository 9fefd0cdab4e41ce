/*
 * Reports the first solid collider under a WalkControl hierarchy to the parent Warship, once per
 * engine.
 */
using UnityEngine;

public class WarshipEngine : MonoBehaviour {
	bool destroyed = false;

	void OnTriggerEnter(Collider other) {
		if(!other.isTrigger){
			if(other.gameObject.GetComponentInParent<WalkControl>() != null){
				Debug.Log("Just took out one of the engines!");
				// Stops repeat contacts from lowering the engine count again.
				if(!destroyed){
					destroyed = true;
					GetComponentInParent<Warship>().EngineDamaged(gameObject);
				}
			}
		}
	}
}
