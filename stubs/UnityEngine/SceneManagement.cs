// Stand-in for Unity's UnityEngine.SceneManagement: no scene files here. LoadScene, at the start of the next frame,
// destroys what DontDestroyOnLoad does not keep and asks the game's start (sceneLoader) to build the named scene.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string sceneName;
        internal int index;
        public string name { get { return sceneName; } }
        public int buildIndex { get { return index; } }
    }

    public static class SceneManager
    {
        // Set by the game's start: builds the named scene's objects.
        public static Action<string> sceneLoader;
        // The scenes in build order (the start's list), for LoadScene(int) and Scene.buildIndex.
        public static string[] scenesInBuild = new string[0];
        static Scene active;

        public static Scene GetActiveScene() { return active; }
        public static void LoadScene(string sceneName) { Engine.sceneToLoad = sceneName; }
        public static void LoadScene(int sceneBuildIndex)
        {
            Engine.sceneToLoad = sceneBuildIndex < scenesInBuild.Length ? scenesInBuild[sceneBuildIndex] : sceneBuildIndex.ToString();
        }

        internal static void Reset() { active = new Scene(); }

        internal static void DoLoad()
        {
            string name = Engine.sceneToLoad;
            Engine.sceneToLoad = null;
            foreach (GameObject g in Engine.SceneObjects())
                if (g.tr.par == null && !g.keep && !g.destroyed) Engine.DestroyNow(g);
            active = new Scene { sceneName = name, index = Array.IndexOf(scenesInBuild, name) };
            if (sceneLoader != null) sceneLoader(name);
        }
    }
}
