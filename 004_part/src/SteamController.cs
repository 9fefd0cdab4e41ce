/*
 * Connects game code to Steam. A single instance persists across scenes and reports milestones as
 * achievements or counted stats. It also writes and reads string saves in Steam Cloud. Each call
 * except ResetSteamCloudSave first checks SteamManager.Initialized and returns quietly when Steam
 * is not ready. Saves are encoded as UTF-16 bytes on write and decoded the same way on read.
 */
using Steamworks;
using UnityEngine;

public class SteamController : MonoBehaviour
{
    private void Awake()
    {
        // The first instance becomes the shared one and survives scene loads; any later copy
        // destroys its own GameObject.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
    public static SteamController Instance;
    /// <summary>
    /// The milestone enum name is used directly as the Steam achievement or stat name. With
    /// increment, the stat is read and written back one higher (for example 4 becomes 5), and
    /// StoreStats then submits the change.
    /// </summary>
    public void UpdateAchievement(MilestoneManager.MilestoneType milestoneType, bool increment = false)
    {
        if (!SteamManager.Initialized)
        {
            Debug.Log("Steam Manager is not initialized!");
            return;
        }

        if (!increment)
        {
            SteamUserStats.SetAchievement(milestoneType.ToString());
        }
        else
        {
            int stat = 0;
            SteamUserStats.GetStat(milestoneType.ToString(),out stat);
            SteamUserStats.SetStat(milestoneType.ToString(), stat + 1);
        }

        bool success = SteamUserStats.StoreStats();
        if (success)
        {
            Debug.Log("Submitted stats to Steam");
        }
    }

    public void SaveToSteamCloud(string data, string name)
    {
        if (!SteamManager.Initialized)
        {
            Debug.Log("Steam manager is not initialized");
            return;
        }

        // Encoding.Unicode is UTF-16 at two bytes per character, so "abc" is written as 6 bytes;
        // LoadFromSteamCloud must decode with the same encoding.
        var byteArray = System.Text.Encoding.Unicode.GetBytes(data);


        Debug.Log("Attempting cloud save to "+ name +" of " + byteArray.Length + " bytes");

        bool success = SteamRemoteStorage.FileWrite(name, byteArray, byteArray.Length);

        if (success)
        {
            Debug.Log("Saved to cloud " + data);
        }
        else
        {
            Debug.Log("Cloud save failed...");
        }
    }

    public void ResetSteamCloudSave()
    {
        SteamRemoteStorage.FileDelete("partdata.txt");
        SteamRemoteStorage.FileDelete("savedata.txt");
    }

    public string LoadFromSteamCloud(string name)
    {
        if (!SteamManager.Initialized)
        {
            return null;
        }
        int size = SteamRemoteStorage.GetFileSize(name);
        Debug.Log("Loading file: " + size + " bytes");
        // The buffer is sized from the reported file size, and only the byte count FileRead
        // returns is decoded.
        byte[] byteArray = new byte[size];
        int read = SteamRemoteStorage.FileRead(name, byteArray, byteArray.Length);
        string data = System.Text.Encoding.Unicode.GetString(byteArray, 0, read);
        Debug.Log("Loaded data from steam cloud... " + data);

        return data;
    }
}
