// Stand-in for the Steamworks binding (Steamworks.NET's SteamUserStats and SteamRemoteStorage, and the SteamManager
// script that ships with it): achievements, stats and cloud files are kept on this machine, in SteamLocal.Folder.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Steamworks
{
    // The stand-in's own setting: the folder that plays Steam's servers (achievements.txt, stats.txt, remote/).
    // Default: "steam" under Application.persistentDataPath; tests and the start may point it elsewhere.
    public static class SteamLocal
    {
        static string folder;
        public static string Folder
        {
            get { return folder ?? Path.Combine(Application.persistentDataPath, "steam"); }
            set { folder = value; }
        }
        internal static string PathOf(string file) { Directory.CreateDirectory(Folder); return Path.Combine(Folder, file); }
    }

    // Set values live in memory until StoreStats sends them (to the folder); they are read back from it when needed.
    public static class SteamUserStats
    {
        static HashSet<string> achieved;
        static Dictionary<string, int> stats;
        static string loadedFrom;

        static void Load()
        {
            if (loadedFrom == SteamLocal.Folder) return;
            loadedFrom = SteamLocal.Folder;
            achieved = new HashSet<string>();
            stats = new Dictionary<string, int>();
            string a = SteamLocal.PathOf("achievements.txt"), s = SteamLocal.PathOf("stats.txt");
            if (File.Exists(a)) foreach (string l in File.ReadAllLines(a)) if (l.Length > 0) achieved.Add(l);
            if (File.Exists(s))
                foreach (string l in File.ReadAllLines(s))
                {
                    int i = l.LastIndexOf('=');
                    if (i > 0) stats[l.Substring(0, i)] = int.Parse(l.Substring(i + 1));
                }
        }

        public static bool SetAchievement(string pchName) { Load(); achieved.Add(pchName); return true; }
        public static bool GetAchievement(string pchName, out bool pbAchieved) { Load(); pbAchieved = achieved.Contains(pchName); return true; }
        public static bool GetStat(string pchName, out int pData) { Load(); stats.TryGetValue(pchName, out pData); return true; }
        public static bool SetStat(string pchName, int nData) { Load(); stats[pchName] = nData; return true; }
        public static bool StoreStats()
        {
            Load();
            List<string> s = new List<string>();
            foreach (KeyValuePair<string, int> kv in stats) s.Add(kv.Key + "=" + kv.Value);
            File.WriteAllLines(SteamLocal.PathOf("achievements.txt"), achieved);
            File.WriteAllLines(SteamLocal.PathOf("stats.txt"), s);
            return true;
        }
    }

    public static class SteamRemoteStorage
    {
        static string FilePath(string name) { Directory.CreateDirectory(SteamLocal.PathOf("remote")); return Path.Combine(SteamLocal.Folder, "remote", name); }

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            if (cubData < 0 || cubData > pvData.Length) return false;
            byte[] b = new byte[cubData];
            Array.Copy(pvData, b, cubData);
            File.WriteAllBytes(FilePath(pchFile), b);
            return true;
        }
        // Reads up to cubDataToRead bytes; the count read (0 for a missing file).
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            if (!FileExists(pchFile)) return 0;
            byte[] b = File.ReadAllBytes(FilePath(pchFile));
            int n = Math.Min(Math.Min(b.Length, cubDataToRead), pvData.Length);
            Array.Copy(b, pvData, n);
            return n;
        }
        public static int GetFileSize(string pchFile) { return FileExists(pchFile) ? (int)new FileInfo(FilePath(pchFile)).Length : 0; }
        public static bool FileExists(string pchFile) { return File.Exists(FilePath(pchFile)); }
        public static bool FileDelete(string pchFile)
        {
            if (!FileExists(pchFile)) return false;
            File.Delete(FilePath(pchFile));
            return true;
        }
    }
}

// As the binding's script: asking for Initialized makes the SteamManager object if there is none; it starts
// (here always successfully) in Awake and lives across scenes.
public class SteamManager : MonoBehaviour
{
    protected static SteamManager s_instance;
    protected bool m_bInitialized;

    protected static SteamManager Instance
    {
        get { return s_instance == null ? new GameObject("SteamManager").AddComponent<SteamManager>() : s_instance; }
    }
    public static bool Initialized { get { return Instance.m_bInitialized; } }

    protected virtual void Awake()
    {
        if (s_instance != null) { Destroy(gameObject); return; }
        s_instance = this;
        DontDestroyOnLoad(transform.root.gameObject);
        m_bInitialized = true;
    }

    protected virtual void OnDestroy()
    {
        if (s_instance != this) return;
        s_instance = null;
        m_bInitialized = false;
    }
}
