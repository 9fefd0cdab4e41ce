/*
 * Camera that trails the walker's head, easing toward a point five units in front of it and
 * turning to look at it with the head's up direction.
 */
using UnityEngine;

public class DeathCamera : UnityEngine.MonoBehaviour {
private Transform head;
	private Vector3 posSmoothing = Vector3.zero;
	private Vector3 rotSmoothing = Vector3.zero;

	void Awake(){
		head = WalkControl.Instance.head.transform;
	}

	void Update () {
		Vector3 newpos;
		newpos = head.position + (head.forward * 5);
		transform.position = Vector3.SmoothDamp (transform.position, newpos, ref posSmoothing,2f);
		
		
		// LookAt computes the target rotation, which is then blended from the previous one so the
		// turn is gradual.
		Quaternion rot = transform.rotation;
        transform.LookAt (head.position, head.up);
		transform.rotation = Quaternion.Lerp(rot, transform.rotation, Time.deltaTime*2);
	}
}
