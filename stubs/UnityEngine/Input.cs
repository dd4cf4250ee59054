// Stand-in for the Unity engine: keyboard and phone-stick input, fed by the host.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None, Return, Space, A, D, S, W, UpArrow, DownArrow, RightArrow, LeftArrow }

    public static class Input
    {
        private static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        // Called by the host before each frame with the keys held in it; a key not held before is down.
        public static void SetKeys(IEnumerable<KeyCode> keys)
        {
            var now = new HashSet<KeyCode>(keys);
            down = new HashSet<KeyCode>(now.Except(held));
            held = now;
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
    }
}

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly HashSet<string> buttonsDown = new HashSet<string>();

        public static void SetAxis(string name, float value) { axes[name] = value; }

        public static float GetAxis(string name) { return axes.TryGetValue(name, out float value) ? value : 0; }

        // Down for the next frame only.
        public static void SetButtonDown(string name) { buttonsDown.Add(name); }

        public static bool GetButtonDown(string name) { return buttonsDown.Contains(name); }
    }
}
