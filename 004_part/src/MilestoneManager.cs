using UnityEngine;

public class MilestoneManager : MonoBehaviour
{
    // the names are the Steam achievement and stat names
    public enum MilestoneType
    {
        M_DestroyMonster,
        M_ClonesDestroyed,
        M_AllPartsCollected,
        M_LifeChoice,
        M_EnemyFactoryDestroyed,
        M_RockPileCleared,
        M_ForestFireCleared,
        M_StormCleared,
        M_MoonDestroyed,
        M_CometDestroyed,
        M_AllChaptersUnlocked,
        M_SunDive,
        M_SecretSystemReached,
        M_VolcanoLaunch,
        M_PlanetVisited
    }

    public static MilestoneManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    // increment: a counted stat goes up by one; otherwise the achievement is unlocked
    public void UpdateMilestone(MilestoneType milestoneType, bool increment = false)
    {
        if (SteamController.Instance)
        {
            SteamController.Instance.UpdateAchievement(milestoneType, increment);
        }
    }
}
