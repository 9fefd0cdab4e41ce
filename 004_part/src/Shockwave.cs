/*
 * Plays a sound, grows a trigger from zero to maxSize over lifetime seconds, then destroys itself,
 * messaging each collider it enters.
 */
using UnityEngine;
using System.Collections;

public class Shockwave : MonoBehaviour {

	public class ShockwaveType {
		public GameObject source;
		public bool formsCrater;

		public ShockwaveType ( GameObject newSource, bool formCrater = false ) {
			source = newSource;
			formsCrater = formCrater;
		}
	}
	public float lifetime = 0.5f;
	public float maxSize = 1;

	IEnumerator Start () {
		AudioManager.Instance.stepShockwave.Play( transform.position, -1, 1 );

		float timer = 0;
		while( timer < 1 ) {
			// Dividing by lifetime makes timer reach 1 after lifetime seconds, so 0.5 doubles the
			// growth rate.
			timer += Time.deltaTime / lifetime;
			transform.localScale = Vector3.one * timer * maxSize;
			yield return null;
		}

		Destroy( gameObject );
	}

	void OnTriggerEnter ( Collider other ) {
		other.SendMessage("Shockwave", new ShockwaveType(gameObject), SendMessageOptions.DontRequireReceiver);
	}
}
