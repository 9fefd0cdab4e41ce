/*
 * Crater object that, after two end-of-frame waits, optionally takes its parent's material and
 * pushes nearby rigidbodies outward, skipping any under a WalkControl; until then its trigger
 * sends a Shockwave message to whatever enters it.
 */
using System.Collections;
using UnityEngine;

public class Crater : MonoBehaviour {
    private IEnumerator Start() {
        if (copyMat) {
            GetComponentInChildren<Renderer>().sharedMaterial = transform.parent.GetComponent<Renderer>().sharedMaterial;
        }

        // The two waits keep initialized false across these frames, so objects entering the
        // trigger meanwhile get the Shockwave message; entries after that are ignored.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        initialized = true;

        var explosionPos = transform.position;
        var radius = 20.0f;
        var power = 500.0f;
        var colliders = Physics.OverlapSphere(explosionPos, radius);
        foreach (var hit in colliders) {
            var rb = hit.GetComponent<Rigidbody>();
            if (rb != null && rb.transform.GetComponentInParent<WalkControl>() == null)
                rb.AddExplosionForce(power, explosionPos, radius);
        }
    }

    void OnTriggerEnter(Collider other) {
        if (!initialized) {
            other.SendMessage("Shockwave", new Shockwave.ShockwaveType(gameObject, true), SendMessageOptions.DontRequireReceiver);
        }
    }

    private bool initialized;
    public bool noWater;

    public bool copyMat = true;
}
