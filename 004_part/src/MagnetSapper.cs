using UnityEngine;
using System.Collections;

// A magnet that sticks to the robot (a mine it steps on, or a snare shot at it): while stuck it weighs the steps
// down and saps fuel, until a jump or a launch shakes it off.
public class MagnetSapper : MonoBehaviour
{
    public Transform target;

    bool attached = false;
    float flightTime = 3f;
    float flightSpeed = 10f;
    float impedence = 0.05f;

    void Update()
    {
        if (attached)
        {
            ResourceManager.Instance.LeechFuel();
        }
        else if (target != null)
        {
            transform.position = Vector3.MoveTowards(transform.position, target.position, flightSpeed * Time.deltaTime);
            flightTime -= Time.deltaTime;
            if (Vector3.Distance(transform.position, target.position) < 0.5f)
            {
                Attach(target);
            }
            else if (flightTime <= 0)
            {
                Destroy(gameObject);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!attached && !other.isTrigger && other.GetComponentInParent<WalkControl>() && WalkControl.Instance.landedPlanet != null)
        {
            Attach(other.transform);
        }
    }

    void Attach(Transform robotPart)
    {
        attached = true;
        target = null;
        transform.parent = robotPart;
        WalkControl.Instance.stepImpedence += impedence;
        AudioManager.Instance.impactsHeavy.Play(transform.position);
    }

    public void Detach()
    {
        if (!attached)
        {
            return;
        }
        attached = false;
        GetComponent<Collider>().enabled = false; // falling away, it must not stick again
        WalkControl.Instance.stepImpedence -= impedence;
        transform.parent = null;
        StartCoroutine(FallAway((transform.position - WalkControl.Instance.hips.transform.position).normalized));
    }

    IEnumerator FallAway(Vector3 direction)
    {
        Vector3 startScale = transform.localScale;
        float timer = 0;
        while (timer < 1)
        {
            timer += Time.deltaTime;
            transform.position += direction * 5f * Time.deltaTime;
            transform.localScale = Vector3.Lerp(startScale, Vector3.zero, timer);
            yield return null;
        }
        Destroy(gameObject);
    }
}
