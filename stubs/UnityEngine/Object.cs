// Stand-in for the Unity engine: objects, components and transforms, with only what the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public override bool Equals(object other) { return ReferenceEquals(this, other); }

        public override int GetHashCode() { return base.GetHashCode(); }

        // Unity's null: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(source, parent, map, source.name + "(Clone)");
            foreach (Object o in map.Values)
            {
                if (o is Component c && !(o is Transform)) Remap(c, map);
            }
            PlayerLoop.AwakeRunning(copy);
            return (T)map[original];
        }

        private static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map, string name)
        {
            List<Transform> children = source.transform.children.ToList();
            var copy = new GameObject(name) { tag = source.tag, layer = source.layer };
            copy.active = source.active;
            // The copy keeps the source's world position whatever parent it gets, while Unity's
            // Instantiate with a parent places it by its local position under that parent.
            copy.transform.position = source.transform.position;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.rotation = source.transform.rotation;
            copy.transform.parent = parent;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Skip(1))
            {
                Component clone = c.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in children)
            {
                Copy(child.gameObject, copy.transform, map, child.name);
            }
            return copy;
        }

        // A copied reference to an object inside the copied hierarchy points at its copy, as in the engine.
        private static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(c) is Object value && map.TryGetValue(value, out Object copy)) f.SetValue(c, copy);
                }
            }
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if ((object)obj != null) PlayerLoop.destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) c.OnRemoved();
                go.transform.parent = null;
                PlayerLoop.objects.Remove(go);
            }
            else if (!(obj is Transform))
            {
                ((Component)obj).OnRemoved();
                ((Component)obj).gameObject.components.Remove((Component)obj);
            }
            // A Transform passed alone is only marked destroyed and then equals null, while Unity
            // refuses to destroy a Transform and leaves it intact.
            obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.keep = true;
        }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        internal bool active = true;
        internal bool keep;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            PlayerLoop.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        // An object runs only while it and all its parents are active.
        public bool activeInHierarchy
        {
            get { return !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only sets the flag; Unity runs OnEnable or OnDisable during SetActive itself.
        /// </summary>
        public void SetActive(bool value) { active = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            // Nothing of the new component runs here, whereas Unity calls Awake and OnEnable at
            // once when the object is active.
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        internal virtual Component Clone() { return (Component)MemberwiseClone(); }
        internal virtual void OnRemoved() { destroyed = true; }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// A child keeps this value when its parent moves, unlike Unity, where the position follows
        /// the parent's transform.
        /// </summary>
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        // The z rotation in degrees, set by Rigidbody2D.MoveRotation.
        internal float rotation;

        public Vector3 up
        {
            get
            {
                double r = rotation * Math.PI / 180;
                return new Vector3((float)-Math.Sin(r), (float)Math.Cos(r), 0);
            }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if ((object)parentTransform != null) parentTransform.children.Remove(this);
                parentTransform = value;
                if ((object)value != null) value.children.Add(this);
            }
        }
    }
}
