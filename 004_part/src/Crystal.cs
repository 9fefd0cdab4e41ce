/*
 * Breakable crystal that shatters when the walker touches it, when a crater-forming shockwave
 * reaches it or when it gets a LazerHit message, swapping its mesh for a particle burst shaped
 * like it.
 */
using UnityEngine;

public class Crystal : MonoBehaviour {
    public float crystalScale;

    void OnCollisionEnter(Collision collision) {
        if (collision.gameObject.GetComponentInParent<WalkControl>() != null)
            Destroy();
    }

    void Shockwave(Shockwave.ShockwaveType shockwaveType) {
        if (shockwaveType.formsCrater)
            Destroy();
    }

    void LazerHit(GameObject sender) {
        Destroy();
    }

    /// <summary>
    /// The collider is turned off first, so collision callbacks stop. Without a child
    /// ParticleSystem nothing else happens and the object stays. Otherwise the burst is scaled by
    /// crystalScale, takes the crystal's mesh and material, and the object is removed three seconds
    /// later so the particles can play out.
    /// </summary>
    void Destroy() {
        GetComponent<Collider>().enabled = false;

        var ps = GetComponentInChildren<ParticleSystem>();
        if (ps != null) {
            var pss = ps.shape;
            var psm = ps.main;

            ps.transform.localScale = new Vector3(crystalScale, crystalScale, crystalScale);
            pss.mesh = GetComponentInChildren<MeshFilter>().sharedMesh;
            ps.GetComponentInChildren<Renderer>().sharedMaterial = GetComponentInChildren<MeshRenderer>().sharedMaterial;
            GetComponentInChildren<MeshRenderer>().enabled = false;
            ps.Play();

            AudioManager.Instance.crystalCrumble.Play(transform.position, -1,1,0);

            Destroy(gameObject, 3);
        }
    }

    void OnDestroy() {
        // The mesh read through MeshFilter.mesh is destroyed explicitly because destroying the
        // GameObject does not free it.
        Destroy(GetComponentInChildren<MeshFilter>(true).mesh);
    }
}
