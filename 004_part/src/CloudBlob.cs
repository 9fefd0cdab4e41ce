/*
 * Plays the cloud push sound where the player collides with this cloud.
 */
using UnityEngine;

public class CloudBlob : MonoBehaviour {

	void OnCollisionEnter(Collision collision){
		if(collision.gameObject.layer == LayerMask.NameToLayer("Player")){
			AudioManager.Instance.cloudPush.Play(transform.position);
		}
	}
}
