// Stand-in for the Unity engine: scene loading. Scenes are built by the host's registered builders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static string pending;

        // Takes effect at the end of the frame.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { pending = sceneName; }

        internal static void LoadPending()
        {
            if (pending == null) return;
            string sceneName = pending;
            pending = null;
            foreach (GameObject root in PlayerLoop.objects.Where(o => (object)o.transform.parent == null && !o.keep).ToList())
            {
                Object.DestroyNow(root);
            }
            builders[sceneName]();
            foreach (GameObject go in PlayerLoop.objects.ToList()) PlayerLoop.AwakeRunning(go);
        }
    }
}
