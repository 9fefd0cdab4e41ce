/*
 * A rigidbody boulder pulled toward gravCenter by a constant force. Each time it is enabled it may
 * pick a random mesh and its velocity is zeroed. Impacts faster than 5 play a boulder or dome
 * sound. After it has struck a direct child of the player's WalkControl, later hard impacts also
 * show effects and send BoulderHit to what they hit. Shockwaves and lazer hits push it away from
 * their source.
 */
using UnityEngine;

public class BoulderBall : MonoBehaviour
{
    public Vector3 gravCenter = Vector3.zero;

    public Mesh[] boulderMeshes;

    Rigidbody r;

    public bool randomizeMesh = true;

    void Awake()
    {
        r = GetComponent<Rigidbody>();
        r.velocity = Vector3.zero;
    }

    void OnEnable()
    {
        if (randomizeMesh)
        {
            Mesh randomMesh = boulderMeshes[Random.Range(0, boulderMeshes.Length)];
            GetComponent<MeshCollider>().sharedMesh = randomMesh;
            GetComponent<MeshFilter>().sharedMesh = randomMesh;
        }

        if (r != null)
            r.velocity = Vector3.zero;
    }

    void FixedUpdate()
    {
        Vector3 toGrav = (gravCenter - transform.position).normalized;

        // The direction is normalized, so the pull is 10 at any distance.
        r.AddForce(toGrav * 10);
    }

    bool kicked = false;

    void OnCollisionEnter(Collision collision)
    {
        float forceDelta = collision.relativeVelocity.magnitude;

        if (forceDelta > 5)
        {
            // The kicked check runs before kicked is set, so the hit that kicks the boulder does
            // not itself send BoulderHit.
            if (kicked)
            {
                ParticleManager.Instance.PlayImpact(collision);
                collision.gameObject.SendMessage("BoulderHit", SendMessageOptions.DontRequireReceiver);
            }
            if (collision.transform.parent == WalkControl.Instance.transform)
            {
                kicked = true;
            }


            
            // randomizeMesh also selects the sound: boulders play a boulder impact, fixed-mesh
            // objects play a dome impact.
            if (randomizeMesh)
            {
                AudioManager.Instance.PlayBoulderImpact(collision);
            }
            else
            {
                AudioManager.Instance.PlayDomeImpact(collision);
            }
        }
    }

    void Shockwave(Shockwave.ShockwaveType shockwaveType)
    {
        r.AddForce((transform.position - shockwaveType.source.transform.position).normalized * 4f + transform.up, ForceMode.Impulse);
    }

    void LazerHit(GameObject sender)
    {
        Shockwave(new Shockwave.ShockwaveType(sender, false));
    }
}
