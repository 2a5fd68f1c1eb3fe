// Stand-in for Unity's object model, which cannot be had here: game objects, components,
// transforms without rotation, and a frame runner for the player loop. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static void DontDestroyOnLoad(Object target) { }   // There are no scenes to unload.

        /// <summary>
        /// Deactivates a game object at once and ignores a component. Unity destroys either at the
        /// end of the frame, and the object then compares equal to null.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // A destroyed object is never active again, so its behaviours never run.
            if (obj is GameObject go) go.SetActive(false);
        }

        // Copies a game object and its components, deep-copying serializable fields as Unity does.
        public static GameObject Instantiate(GameObject original)
        {
            GameObject go = new GameObject(original.name + "(Clone)");
            foreach (Component c in original.Components)
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType());
                CopyFields(c, copy);
                go.Attach(copy);
            }
            return go;
        }

        private static void CopyFields(object from, object to)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, CopyValue(f.GetValue(from)));
        }

        private static object CopyValue(object v)
        {
            if (v == null || v is Object || v is string || v.GetType().IsValueType || !v.GetType().IsDefined(typeof(SerializableAttribute), false)) return v;
            object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
            CopyFields(v, copy);
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
        }

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            Components.Add(c);
            if (c is MonoBehaviour mb) { Engine.Behaviours.Add(mb); if (activeInHierarchy) mb.Wake(); }
            return c;
        }

        public T GetComponent<T>() where T : Component => (T)Components.Find(c => c is T);

        // A component added while its object was inactive wakes when the object is activated.
        public void SetActive(bool value)
        {
            _active = value;
            if (!activeInHierarchy) return;
            foreach (Component c in Components.ToArray())
                if (c is MonoBehaviour mb) mb.Wake();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken { get; private set; }

        internal void Wake()
        {
            if (Awoken) return;
            Awoken = true;
            Engine.Call(this, "Awake");
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 position => TransformPoint(Vector3.zero);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?._children.Remove(this);
            parent = p;
            p?._children.Add(this);
        }

        public void SetAsFirstSibling()
        {
            parent._children.Remove(this);
            parent._children.Insert(0, this);
        }

        // Finds a descendant by a path of names separated by '/'.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
                if ((t = t._children.Find(c => c.gameObject.name == part)) == null) return null;
            return t;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            return parent == null ? v : parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 w)
        {
            Vector3 v = (parent == null ? w : parent.InverseTransformPoint(w)) - localPosition;
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }
    }

    // The anchored position is plainly the local position; the rect comes from pivot
    // and size, since nothing here lays out anchors.
    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = value; }
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector2(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector2(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector2(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector2(r.xMax, r.yMin));
        }
    }

    public class Texture2D : Object
    {
        public static readonly Texture2D whiteTexture = new Texture2D();
    }

    // Nothing is drawn, so a sprite keeps only its name.
    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public static class Time
    {
        public static float time, deltaTime, unscaledTime, unscaledDeltaTime;
    }

    // Stands in for Unity's player loop: one call runs one frame.
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();

        /// <summary>
        /// Runs only Update, with no Start before the first Update and no LateUpdate, unlike
        /// Unity's player loop.
        /// </summary>
        public static void RunFrame(float dt)
        {
            Time.deltaTime = Time.unscaledDeltaTime = dt;
            Time.time += dt;
            Time.unscaledTime += dt;
            foreach (MonoBehaviour b in Behaviours.ToArray())
                if (b.Awoken && b.enabled && b.gameObject.activeInHierarchy) Call(b, "Update");
        }

        internal static void Call(MonoBehaviour b, string method)
        {
            b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
        }
    }
}
