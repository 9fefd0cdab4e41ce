/*
 * Stores persistent progress as string-keyed integers, with booleans kept as 1 or 0, plus
 * enum-keyed overloads that use the SaveData member name as the key. Awake fixes the local path.
 * Start loads Steam Cloud data when Steam is initialized and falls back to the local file only
 * when no cloud data came back. Set, Update and Get change only the in-memory dictionary; nothing
 * reaches disk or the cloud until UpdateSaveFile rewrites both from the whole dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SaveGameManager : MonoBehaviour
{
    public static SaveGameManager Instance;
    string pathToSaveFile;

    public Dictionary<string, int> saveDataDict = new Dictionary<string, int>();

    public enum SaveData
    {
        ReturnGame,
        TutorialComplete,
        FirstPartCollected,
        StorySegmentsCollected,
        SavedColourIndex,
        StormTutorialCompleted,
        StardustTutorialCompleted,
        PartsTutorialCompleted,
        CombatTutorialCompleted,
        CombatLostTutorialCompleted,
        DecoderTutorialCompleted,
        FuelTutorialCompleted,
        PartLocatorFound,
        FirstSystemCompleted,
        FirstBuildingDestroy,
        FirstMissileHit,
        FirstEndingCompleted,
        ClonesDefeated,
        EnemyPlanetDestroyed,
    }

    private void Awake()
    {
        Instance = this;
        pathToSaveFile = PlatformManager.Instance.GetPlatformSpecificSaveLocation() + "/SaveData.txt";
    }

    private void Start()
    {
        LoadSaveFile();
    }

    private void LoadSaveFile()
    {
        string steamCloudData = null;
        if (SteamManager.Initialized)
        {
            steamCloudData = SteamController.Instance.LoadFromSteamCloud("savedata.txt");
            
            Debug.Log("Loaded cloud save file reads:" + steamCloudData);

            if (!string.IsNullOrEmpty(steamCloudData))
            {
                // Cloud data joins key:value pairs with '|', as in
                // "ClonesDefeated:3|FirstSystemCompleted:1|". The empty entry after the trailing
                // bar is removed, and a repeated key keeps its last value.
                string[] pairs = steamCloudData.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);
                for(int i  = 0; i < pairs.Length; i++)
                {
                    string[] split = pairs[i].Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries);
                    SetSaveDataInt(split[0], int.Parse(split[1]));
                }
            }
        }

        // The local file holds one key:value pair per line and is read only when the cloud gave
        // nothing.
        if (string.IsNullOrEmpty(steamCloudData) && System.IO.File.Exists(pathToSaveFile))
        {
            Debug.Log("No cloud save found, loading from disk: " + pathToSaveFile);
            string[] lines = System.IO.File.ReadAllLines(pathToSaveFile);
            for(int i = 0; i < lines.Length; i++)
            {
                string[] split = lines[i].Split(new char[] { ':' }, System.StringSplitOptions.RemoveEmptyEntries);
                SetSaveDataInt(split[0], int.Parse(split[1]));
            }
        }
    }

    public void SetSaveDataBool(string data, bool value)
    {
        if (saveDataDict.ContainsKey(data))
        {
            saveDataDict[data] = value ? 1 : 0;
        } else
        {
            saveDataDict.Add(data, value ? 1 : 0);
        }
    }

    /// <summary>
    /// Adds change to the stored value. A missing key counts as zero, so it is stored as change.
    /// </summary>
    public void UpdateSaveDataInt(string data, int change)
    {
        if (saveDataDict.ContainsKey(data))
        {
            int value = 0;
            saveDataDict.TryGetValue(data, out value);
            saveDataDict[data] = value + change;
        }
        else
        {
            saveDataDict.Add(data, change);
        }
    }

    public void SetSaveDataInt(string data, int value)
    {
        if (saveDataDict.ContainsKey(data))
        {
            saveDataDict[data] = value;
        }
        else
        {
            saveDataDict.Add(data, value);
        }
    }

    /// <summary>
    /// Only exactly 1 reads as true; a missing key or any other value reads as false.
    /// </summary>
    public bool GetSaveDataBool(string data)
    {
        int returnValue = 0;
        saveDataDict.TryGetValue(data, out returnValue);
        return returnValue == 1;
    }

    /// <summary>
    /// Returns defaultVal for a missing key.
    /// </summary>
    public int GetSaveDataInt(string data, int defaultVal = 0)
    {
        int returnValue = defaultVal;
        if (saveDataDict.TryGetValue(data, out returnValue))
        {
            return returnValue;
        }
        return defaultVal;
    }

    /// <summary>
    /// Keys are enum names, so renaming a SaveData member orphans any value saved under the old
    /// name.
    /// </summary>
    public void SetSaveDataBool(SaveData data, bool value)
    {
        SetSaveDataBool(data.ToString(), value);
    }

    public void UpdateSaveDataInt(SaveData data, int change)
    {
        UpdateSaveDataInt(data.ToString(), change); 
    }

    public void SetSaveDataInt(SaveData data, int value)
    {
        SetSaveDataInt(data.ToString(), value);
    }

    public bool GetSaveDataBool(SaveData data)
    {
        return GetSaveDataInt(data.ToString(), 0) == 1;
    }

    public int GetSaveDataInt(SaveData data)
    {
        return GetSaveDataInt(data.ToString(), 0);
    }

    /// <summary>
    /// Writes every pair to the local file, one per line, and the same pairs joined with '|' to
    /// Steam Cloud when a SteamController is present.
    /// </summary>
    public void UpdateSaveFile()
    {
        Debug.Log("Updating save file!");
        string[] lines = new string[saveDataDict.Count];
        for(int i = 0; i < lines.Length; i++)
        {
            string key = saveDataDict.Keys.ElementAt(i);
            lines[i] = key;
            lines[i] += ":";
            int val = 0;
            saveDataDict.TryGetValue(key, out val);
            lines[i] += val.ToString();
        }

        string saveCloudString = string.Empty;
        for(int i = 0; i < lines.Length; i++)
        {
            saveCloudString += lines[i] + "|";
        }

        System.IO.File.WriteAllLines(pathToSaveFile, lines);
        if(SteamController.Instance)
        {
            SteamController.Instance.SaveToSteamCloud(saveCloudString, "savedata.txt");
        }
    }
}
