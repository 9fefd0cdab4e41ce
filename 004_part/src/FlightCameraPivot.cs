/*
 * Keeps this pivot on the walker's hips. While CameraFollow is floating the pivot is unparented
 * and tracks position only; afterwards it re-parents once and copies the hips' rotation.
 */
using UnityEngine;

public class FlightCameraPivot : MonoBehaviour {

	// Update is called once per frame
	void Update ()
    {
        transform.position = WalkControl.Instance.hips.transform.position;
        if (CameraFollow.Instance.floating)
        {
            transform.parent = null;
        }
        else
        {
            if (transform.parent == null)
            {
                transform.parent = WalkControl.Instance.hips.transform;
                transform.rotation = WalkControl.Instance.hips.transform.rotation;
            }
        }
    }
}
