using UnityEngine;

public class BuildingDummy : MonoBehaviour
{
    void Start()
    {
        this.gameObject.AddComponent<ScaleTransition>();
        this.gameObject.tag = "lazertarget";
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            ParticleManager.Instance.PlayImpact(collision);
            AudioManager.Instance.PlayCollision(collision, true);

            TriggerDestruction();

            if (WalkControl.Instance.readyToWalk)
            {
                if (!SaveGameManager.Instance.GetSaveDataBool(SaveGameManager.SaveData.FirstBuildingDestroy))
                {
                    RobotThoughts.Instance.PlayFirstBuildingDestroyed();
                    SaveGameManager.Instance.SetSaveDataBool(SaveGameManager.SaveData.FirstBuildingDestroy, true);
                }
                else
                {
                    RobotThoughts.Instance.PlayBuildingDestroyed();
                }

                RoboHead.Instance.LookAtNewTarget(transform);
            }
        }
    }

    /// <summary>
    /// The parent BuildingBase must be woken before DestroyBuilding so its pieces are active and
    /// dynamic when they explode.
    /// </summary>
    void TriggerDestruction(Vector3 destructionForce = new Vector3())
    {
        StatsManager.Instance.IncrementStat(StatsManager.StatType.BuildingsDestroyed);
        GetComponentInParent<BuildingBase>().WakeupBuilding(destructionForce);
        GetComponentInParent<BuildingBase>().DestroyBuilding();
        Destroy(gameObject);
    }

    void Shockwave(Shockwave.ShockwaveType shockwaveType)
    {

        // Pushes away from the source with strength 4, plus the dummy's up direction.
        Vector3 pushForce = (transform.position - shockwaveType.source.transform.position).normalized * 4f + transform.up;

        TriggerDestruction(pushForce);
    }

    void LazerHit(GameObject sender)
    {
        Shockwave(new Shockwave.ShockwaveType(sender, false));
    }

    public void BoulderHit()
    {
        TriggerDestruction();
    }
}
