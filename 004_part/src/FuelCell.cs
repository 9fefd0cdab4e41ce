using UnityEngine;

// A fuel cell floating over a planet (PlanetoidSetup.SpawnFuelCells): the robot touching it collects its fuel,
// and says so once it has enough for a launch.
public class FuelCell : MonoBehaviour
{
    public float fuelAmount = 3f;
    bool collected;

    void OnTriggerEnter(Collider other)
    {
        if (collected || other.GetComponentInParent<WalkControl>() == null)
        {
            return;
        }
        collected = true;
        bool hadFuel = ResourceManager.Instance.SufficientFuel(false);
        ResourceManager.Instance.AddFuel(fuelAmount);
        ParticleManager.Instance.PlayFuelCollect(transform);
        Destroy(gameObject);
        if (!hadFuel && ResourceManager.Instance.SufficientFuel(false))
        {
            RobotThoughts.Instance.PlayFuelAcquired();
        }
    }
}
