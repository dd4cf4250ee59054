// Stand-in for the Unity engine: drawing, sound and animation keep their values and draw or play nothing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }

    public class AudioSource : Component
    {
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        private GradientAlphaKey[] keys = new GradientAlphaKey[0];

        public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])keys.Clone(); } set { keys = (GradientAlphaKey[])value.Clone(); } }
    }

    public class LineRenderer : Component
    {
        private List<Vector3> points = new List<Vector3>();
        private Gradient gradient = new Gradient();

        public int positionCount
        {
            get { return points.Count; }
            set { points = points.Concat(Enumerable.Repeat(new Vector3(), System.Math.Max(0, value - points.Count))).Take(value).ToList(); }
        }

        public void SetPosition(int index, Vector3 position) { points[index] = position; }

        public Vector3 GetPosition(int index) { return points[index]; }

        public Gradient colorGradient
        {
            get { return new Gradient { alphaKeys = gradient.alphaKeys }; }
            set { gradient = new Gradient { alphaKeys = value.alphaKeys }; }
        }

        internal override Component Clone()
        {
            var copy = (LineRenderer)base.Clone();
            copy.points = new List<Vector3>(points);
            copy.colorGradient = gradient;
            return copy;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;

        public bool IsName(string name) { return state == name; }
    }

    // The controller is a scene asset: the host gives each transition, a bool set true or a state
    // played out (one frame, the clips being blank) leading to the state that it names.
    public class Animator : MonoBehaviour
    {
        public Dictionary<string, string> transitions = new Dictionary<string, string>();
        private string state;
        private bool entered;

        public void SetBool(string name, bool value)
        {
            if (value && transitions.TryGetValue(name, out string next)) Play(next);
        }

        public void Play(string stateName)
        {
            state = stateName;
            entered = true;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { state = state }; }

        private void Update()
        {
            if (entered) entered = false;
            else if (state != null && transitions.TryGetValue(state, out string next)) Play(next);
        }
    }
}
