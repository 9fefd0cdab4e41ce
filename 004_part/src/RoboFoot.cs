using UnityEngine;

// On each of the robot's feet. Enabled while the robot stands on a planet: a foot the physics moves is turned
// upright to the ground it last stepped on (localUp).
public class RoboFoot : MonoBehaviour
{
    public bool isStomping;
    public Vector3 localUp;
    public ParticleSystem launchParticles;
    public ParticleSystem smokeParticles;
    public ParticleSystem flightParticles;
    public ParticleSystem footstepParticles;

    Rigidbody r;

    void Awake()
    {
        r = GetComponent<Rigidbody>();
    }

    void OnEnable()
    {
        localUp = transform.up;
        if (WalkControl.Instance != null && WalkControl.Instance.landedPlanet != null)
        {
            localUp = (transform.position - WalkControl.Instance.landedPlanet.transform.position).normalized;
        }
    }

    void FixedUpdate()
    {
        if (r.isKinematic)
        {
            return;
        }
        Quaternion upright = Quaternion.FromToRotation(transform.up, localUp) * transform.rotation;
        transform.rotation = Quaternion.Slerp(transform.rotation, upright, Time.deltaTime * 10f);
    }
}
