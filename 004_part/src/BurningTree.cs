/*
 * Calls TreeRemoved on its forest fire when destroyed, but only while the player has landed on a
 * planet.
 */
using UnityEngine;

public class BurningTree : MonoBehaviour
{
    public HO_ForestFire forestFire;

    void OnDestroy()
    {
        if (WalkControl.Instance.landedPlanet != null)
            forestFire.TreeRemoved();
    }
}
