using UnityEngine;

public class StatsManager : MonoBehaviour
{
    public enum StatType
    {
        BoatsDestroyed,
        BuildingsDestroyed,
        MonstersDestroyed,
        ConflictsLost,
        PartsUnlocked,
        DronesDestroyed,
        SpaceshipsDestroyed,
        CometsDestroyed,
        SystemsVisited,
        TanksDestroyed,
        TreesDestroyed,
        PlanetsVisited
    }

    public static StatsManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    // the counters live in the save data, under the stat's name
    public void IncrementStat(StatType stat)
    {
        SaveGameManager.Instance.UpdateSaveDataInt(stat.ToString(), 1);
    }

    // writes the save file and its Steam Cloud copy
    public void SaveStats()
    {
        SaveGameManager.Instance.UpdateSaveFile();
    }
}
