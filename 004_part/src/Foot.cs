/*
 * Mirrors this foot's contact with Ground-tagged objects into walker.footDown[index], true on
 * entering and false on leaving.
 */
using UnityEngine;

public class Foot : MonoBehaviour {
	public Walker walker;
	public int index;

	void OnCollisionEnter(Collision collision){
		if (collision.gameObject.tag == "Ground") {
			walker.footDown [index] = true;		}
	}

	void OnCollisionExit(Collision collision){
		if (collision.gameObject.tag == "Ground") {
			walker.footDown [index] = false;		}
	}
}
