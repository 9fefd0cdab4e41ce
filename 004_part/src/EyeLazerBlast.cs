/*
 * Runs a laser projectile that advances 30 units per second along its forward axis. On any
 * collision it sends the target a LazerHit message, plays an explosion and deactivates; it also
 * deactivates after two seconds. OnEnable resets velocities and lifetime so a reactivated instance
 * starts fresh.
 */
using UnityEngine;

public class EyeLazerBlast: MonoBehaviour
{
    private Transform t;
    private Rigidbody r;

    private float lifetime = 2f;

    void Reset()
    {
        r = GetComponent<Rigidbody>();
        t = transform;
        r.velocity = Vector3.zero;
        r.angularVelocity = Vector3.zero;
    }

    void OnEnable()
    {
        Reset();
        lifetime = 2f;
    }

    void OnCollisionEnter(Collision collision)
    {
        Debug.Log("Lazer collided with " + collision.gameObject.name);

        // DontRequireReceiver lets the laser hit objects that have no LazerHit method.
        collision.gameObject.SendMessage("LazerHit", gameObject, SendMessageOptions.DontRequireReceiver);
        ParticleManager.Instance.PlayLazerExplosion(t, false);
		
		gameObject.SetActive (false);
    }

	// Update is called once per frame
    void Update()
    {
        float deltaTime = Time.deltaTime;
        r.MovePosition(t.position + t.forward * (deltaTime * 30f));

        lifetime -= deltaTime;

        if (lifetime <= 0)
        {
            gameObject.SetActive(false);
        }
    }
}
