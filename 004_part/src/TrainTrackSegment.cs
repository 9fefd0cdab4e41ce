/*
 * Holds one track piece's placement data. The piece drops out of the line by becoming a
 * non-kinematic physics body when an object named SpineCollider passes through its trigger or a
 * crater-forming shockwave reaches it.
 */
using UnityEngine;

public class TrainTrackSegment : MonoBehaviour
{
    public float heightFromPlanetCore;
    public float anglePerUnit;
    public bool endStation;

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.name == "SpineCollider")
        {
            AudioManager.Instance.impactsHeavy.Play(transform.position, -1f, 1f, 0f);
            Debug.Log("Destroy this piece of track now that we have walked through it");
            Destroy();

        }
    }

    void Shockwave(Shockwave.ShockwaveType shockwaveType)
    {
        // Shockwaves that do not form craters leave the track in place.
        if (shockwaveType.formsCrater)
        {
            Debug.Log("Train track hit by crater shockwave");
            Destroy();
        }
    }

    void Destroy()
    {
        GetComponent<Rigidbody>().isKinematic = false;
    }
}
