/*
 * Moves a carriage along a chain of track segments. Entering a segment's trigger queues that
 * segment's first child as the next waypoint, and MoveToNextTrack glides toward it at about one
 * unit per second while Reorientate turns the car to the waypoint's rotation. When a move ends
 * with no newer waypoint, the car returns to its station if the last segment is an end station.
 * Otherwise it is marked wrecked, becomes a physical body pulled toward its planet, and explodes
 * and is destroyed on touching it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrainCar : MonoBehaviour
{
    public Transform currentTarget;
    public Transform nextTarget;
    bool wrecked;
    public Transform station;
    Vector3 lastPosition;
    float progress;
    Transform homePlanet;

    private void OnEnable()
    {
        // Clearing nextTarget on enable lets the next track trigger start movement again.
        lastPosition = transform.position;
        nextTarget = null;
    }

    private void Update()
    {
        if (wrecked)
        {
            if (homePlanet == null)
            {
                // The planet is found once, the first time the wrecked car needs it, and then
                // cached.
                homePlanet = GetComponentInParent<PlanetoidSetup>().transform;
            }

            Vector3 dir = (homePlanet.position - transform.position).normalized;
            GetComponent<Rigidbody>().AddForce((dir) * 10f);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.transform == homePlanet)
        {
            AudioManager.Instance.tankExplosions.Play(transform.position, -1f, 1f, 0f);
            ParticleManager.Instance.PlayBuildingExplosion(transform);
            Destroy(gameObject);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (wrecked)
            return;

        if (other.GetComponent<TrainTrackSegment>() != null)
        {
            if (nextTarget == null)
            {
                // A move is started only when none is queued; while moving, the newest segment
                // just replaces the queued target, which the running coroutine picks up when it
                // finishes.
                nextTarget = other.transform.GetChild(0);

                StartCoroutine(MoveToNextTrack(nextTarget));
            }
            else
            {
                nextTarget = other.transform.GetChild(0);
            }
        }
    }

    IEnumerator Reorientate(Transform newOrientationGuide)
    {
        Quaternion currentRot = transform.rotation;
        Quaternion targetRot = newOrientationGuide.rotation;

        float timer = 0f;

        while (timer < 1f)
        {
            // Dividing by 0.3 makes the turn complete in 0.3 seconds.
            timer += Time.deltaTime / 0.3f;

            transform.rotation = Quaternion.Lerp(currentRot, targetRot, timer);

            yield return null;
        }
    }

    IEnumerator MoveToNextTrack(Transform trackTarget)
    {
        currentTarget = trackTarget;

        StartCoroutine(Reorientate(trackTarget));

        Vector3 startPos = transform.position;
        float distanceToTarget = Vector3.Distance(startPos, trackTarget.position);

        float timer = 0f;

        while (timer < 1f)
        {

            // Dividing by the distance gives a speed of one unit per second, e.g. a waypoint 3.5
            // units away takes 3.5 seconds.
            timer += Time.deltaTime / distanceToTarget;

            // A waypoint destroyed mid-move ends the glide early, leaving the car where it
            // stopped.
            if (trackTarget == null)
                break;

            transform.position = Vector3.Lerp(startPos, trackTarget.position, timer);

            yield return null;
        }

        if (nextTarget != null && currentTarget != nextTarget)
        {
            StartCoroutine(MoveToNextTrack(nextTarget));
        }

        else
        {
            if (currentTarget != null && currentTarget.GetComponentInParent<TrainTrackSegment>().endStation)
            {
                nextTarget = null;
                // Reaching an end station teleports the car back to its station and clears the
                // queue, so the next trigger starts a fresh trip.
                transform.position = station.position;
            }
            else
            {
                Debug.Log("The track has been broken!");
                wrecked = true;
                // Clearing the trigger and kinematic flags hands the car to physics, where
                // Update's pull toward the planet and the collision handler take over.
                GetComponent<Collider>().isTrigger = false;
                GetComponent<Rigidbody>().isKinematic = false;
            }
        }


    }
}
