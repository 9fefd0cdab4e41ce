/*
 * Tells the parent PlanetoidSetup the first time a non-trigger collider tagged Player enters this
 * trigger.
 */
using UnityEngine;

public class PlanetCheckpoint : MonoBehaviour
{
    /// <summary>
    /// Set on the first hit, so each checkpoint reports at most once.
    /// </summary>
    bool hit = false;
    void OnTriggerEnter(Collider other)
    {
        if (!other.isTrigger) {
            if (other.gameObject.tag == "Player") {
                if (!hit) {
                    hit = true;
                    GetComponentInParent<PlanetoidSetup> ().HitCheckpoint ();
                }
            }
        }
    }
}
