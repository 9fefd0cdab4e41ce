using UnityEngine;

// The scan's trail: it races from the robot to the nearest target and vanishes there.
public class WaypointTrail : MonoBehaviour
{
    public Transform target;
    public float speed = 150f;

    float lifetime = 5f;

    void Update()
    {
        lifetime -= Time.deltaTime;
        if (target == null || lifetime <= 0)
        {
            Destroy(gameObject);
            return;
        }

        transform.position = Vector3.MoveTowards(transform.position, target.position, speed * Time.deltaTime);
        if (Vector3.Distance(transform.position, target.position) <= target.lossyScale.x / 2f)
        {
            Destroy(gameObject);
        }
    }
}
