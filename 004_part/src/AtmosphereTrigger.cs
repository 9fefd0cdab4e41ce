using UnityEngine;

public class AtmosphereTrigger : MonoBehaviour
{
    PlanetoidSetup planet;

    void Awake()
    {
        planet = GetComponentInParent<PlanetoidSetup>();
    }

    // The robot entering the atmosphere in flight lands on the planet
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.name == "LowerBody" && other.GetComponentInParent<WalkControl>() && !planet.exitCooldownActive && !SystemManager.isWarping)
        {
            TriggerLanding();
        }
    }

    // Leaving it again keeps it from landing the robot straight back
    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.name == "LowerBody" && other.GetComponentInParent<WalkControl>())
        {
            planet.StartCoroutine(planet.ExitCooldown());
        }
    }

    public void TriggerLanding()
    {
        if (WalkControl.Instance.landedPlanet == null)
        {
            WalkControl.Instance.ExecuteLandingSequence(planet.gameObject);
        }
    }
}
