/*
 * A tree with a kinematic rigidbody and a hinge joint. It turns physical only while a
 * CharacterSensor is inside its trigger, and it creaks when the WalkControl character's parts hit
 * it hard. On its first shockwave it is torn off its hinge, flung away from the source, counted in
 * the stats, shrunk to nothing and destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tree : MonoBehaviour
{
    bool uprooted;
    private Rigidbody r;

    private void Awake()
    {
        r = GetComponent<Rigidbody>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.transform.parent == WalkControl.Instance.transform)
        {
            // Only impacts faster than 5 units per second relative to the tree play the creak.
            if (collision.relativeVelocity.magnitude > 5f)
            {
                //SFX
                AudioManager.Instance.PlayTreeCreak(transform.position);


            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<CharacterSensor>() != null)
        {
            r.isKinematic = false;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // The uprooted check leaves a flying tree physical after the sensor leaves.
        if (other.GetComponent<CharacterSensor>() != null && !uprooted)
        {
            r.isKinematic = true;
        }
    }

    void Shockwave(Shockwave.ShockwaveType shockwaveType)
    {
        // Later shockwaves are ignored, so each tree counts once in TreesDestroyed.
        if (uprooted)
        {
            return;
        }

        StatsManager.Instance.IncrementStat(StatsManager.StatType.TreesDestroyed);

        Destroy(GetComponent<HingeJoint>());
        Vector3 dir = (transform.position - shockwaveType.source.transform.position).normalized;
        // The push is 4 along the direction away from the source plus one unit along the tree's
        // up, so it lifts as it is thrown.
        GetComponent<Rigidbody>().AddForce(dir * 4f + transform.up, ForceMode.Impulse);
        GetComponent<Rigidbody>().AddTorque(dir * 300f, ForceMode.Impulse);

        uprooted = true;

        AudioManager.Instance.treeUproots.Play(transform, -1f, 1f, 0f);
        
        StartCoroutine(ShrinkAway());
    }

    IEnumerator ShrinkAway()
    {
        yield return new WaitForSeconds(1f);

        Vector3 startScale = transform.localScale;

        float timer = 0f;

        while(timer < 1f)
        {
            timer += Time.deltaTime;
            // After a one-second pause, the scale shrinks linearly to zero over one second.
            transform.localScale = Vector3.Lerp(startScale, Vector3.zero, timer);
            yield return null;
        }


        Destroy(gameObject);
    }

    private void OnDisable()
    {
        // An uprooted tree that gets disabled is destroyed at once instead of staying part-shrunk.
        if (uprooted)
        {
            Destroy(gameObject);
        }
    }
}
