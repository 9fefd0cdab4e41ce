/*
 * Moves a laser bolt forward at 25 units per second for one second, then holds it in place until
 * it is removed at 1.5 seconds. If it first touches a solid collider on the player, a major bolt
 * makes the player stumble and a minor one makes the player blink.
 */
using UnityEngine;

public class DroneLazer : MonoBehaviour 
{
	#region Variables
    public bool majorLazer = false;

    float lifeTimer = 0;

    bool hit = false;
    #endregion

    #region Methods
    // Update is called once per frame
    void Update () 
	{
        // Once hit, movement and the lifetime timer stop, and the delayed Destroy from
        // OnTriggerEnter removes the bolt.
        if (!hit)
        {
            float deltaTime = Time.deltaTime;

            lifeTimer += deltaTime;

            if (lifeTimer < 1)
            {
                base.GetComponent<Rigidbody>().MovePosition(base.transform.position + base.transform.forward * (deltaTime * 25));
            }

            if (lifeTimer >= 1.5f)
            {
                Destroy(gameObject);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Trigger colliders and anything not under WalkControl are ignored, and hit stops a second
        // collider from applying the effect again.
        if (!hit && !other.isTrigger && other.transform.GetComponentInParent<WalkControl>() != null)
        {
            if (majorLazer)
            {
                AudioManager.Instance.lazerExplosionLarge.Play(transform.position);
                ParticleManager.Instance.PlayLazerExplosion(transform, true);

                // Stumble
                Vector3 impactDir = (WalkControl.Instance.hips.transform.position - transform.position).normalized;
                // The stumble pushes along the line from the bolt to the player's hips.
                WalkControl.Instance.TriggerStumble(impactDir, true);
            }
            else
            {
                AudioManager.Instance.lazerExplosion.Play(transform.position);
                ParticleManager.Instance.PlayLazerExplosion(transform, false);

                WalkControl.Instance.TriggerBlink();
            }

            hit = true;
            Destroy(gameObject, 0.2f);
        }
    }
    #endregion
}
