/*
 * One stacked piece of a building. The first player-layer collision on a piece wakes and destroys
 * the whole building. ShockwaveBounce lifts and twists the piece along its up axis by an amount
 * scaled by floorIndex, so higher floors bounce further.
 */
using UnityEngine;
using System.Collections;

public class BuildingPart : MonoBehaviour
{
    bool queuePlayed = false;
    bool destructionImminent = false;
    public bool isObjective = false;

    bool isBouncing = false;

    public int floorIndex = 0;

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Player") && !destructionImminent)
        {
            GetComponentInParent<BuildingBase>().WakeupBuilding();
            GetComponentInParent<BuildingBase>().DestroyBuilding();
            // Set after the calls so later player contacts with this piece are ignored; it also
            // blocks shockwave bounces.
            destructionImminent = true;
        }
    }

    IEnumerator DestructionSequence()
    {
        yield return new WaitForSeconds(Random.Range(2f, 3f));

        while (!queuePlayed)
        {
            yield return null;
        }

        ParticleManager.Instance.PlayBuildingExplosion(transform);
        Destroy(gameObject);
    }

    public void ShockwaveBounce(float shockwaveStrength)
    {
        if (!destructionImminent)
            StartCoroutine(ShockwaveBounceStep(shockwaveStrength));
    }
    
    IEnumerator ShockwaveBounceStep(float shockwaveStrength)
    {
        // isBouncing makes a second bounce request during an active one end at once.
        if(!isBouncing)
        {
            isBouncing = true;

            float bounceTimer = 0;
            float bounceDuration = Random.Range(0.3f, 0.5f);

            Vector3 basePosition = transform.position;

            float randomRotation = Random.value - 0.5f;

            while(bounceTimer < 1)
            {
                // The timer can overshoot 1 on the last frame, evaluating the curve slightly past
                // its end before the reset below.
                bounceTimer += Time.deltaTime / bounceDuration;
                // For example, with a curve value of 1, floorIndex 3 and shockwaveStrength 5, the
                // lift is 3 × 5 / 5 = 3 units. A stronger shockwave value gives a smaller lift.
                transform.position = basePosition + transform.up * BuildingManager.Instance.bounceCurve.Evaluate(bounceTimer) * (float)floorIndex * 5 / shockwaveStrength;
                transform.RotateAround(transform.position, transform.up, 2f * randomRotation * 5f / shockwaveStrength);
                yield return null;
            }

            // Only the position is restored; the twist from RotateAround remains.
            transform.position = basePosition;

            isBouncing = false;
        }

    }

    void OnDestroy()
    {
    }
}
