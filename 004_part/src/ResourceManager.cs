using UnityEngine;

// The robot's fuel: a launch burns some, fuel cells, comets and rechargers add it, storm clouds drain it
public class ResourceManager : MonoBehaviour
{
    public static ResourceManager Instance;

    public float maxFuel = 9f;
    public float launchFuel = 3f;
    public float leechRate = 1f; // drained per second while a storm cloud holds the robot
    private float fuel;

    private void Awake()
    {
        Instance = this;
    }

    public void AddFuel(float amount)
    {
        fuel = Mathf.Min(fuel + amount, maxFuel);
    }

    public void AutoFillFuel()
    {
        fuel = maxFuel;
    }

    // enough for a launch; on a launch attempt the robot says it needs fuel
    public bool SufficientFuel(bool launchAttempt)
    {
        if (fuel >= launchFuel)
        {
            return true;
        }
        if (launchAttempt)
        {
            RobotThoughts.Instance.PlayExploredNeedFuel();
        }
        return false;
    }

    public void LeechFuel()
    {
        fuel = Mathf.Max(fuel - leechRate * Time.deltaTime, 0f);
    }

    public void UseLaunchFuel()
    {
        fuel = Mathf.Max(fuel - launchFuel, 0f);
    }

    // 0 when empty, 1 when full
    public float GetFuelLevel()
    {
        return fuel / maxFuel;
    }
}
