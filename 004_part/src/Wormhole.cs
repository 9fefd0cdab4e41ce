using UnityEngine;

public class Wormhole : MonoBehaviour
{
    public ParticleSystem ringFx;
    public bool toEnemySystem;

    // The robot flying into the wormhole starts the warp to the next system
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.name == "LowerBody" && other.GetComponentInParent<WalkControl>() && !SystemManager.isWarping)
        {
            SystemManager.WarpType warpType = SystemManager.WarpType.Standard;
            if (toEnemySystem)
            {
                // the second wormhole leads to the enemy's homeworld once it is found, until then to the secret system
                warpType = SystemManager.Instance.enemyHomeworldAvailable ? SystemManager.WarpType.EnemySystem : SystemManager.WarpType.SystemX;
            }
            WalkControl.Instance.SetForWarp();
            SystemManager.Instance.InitiateWarp(warpType);
        }
    }
}
