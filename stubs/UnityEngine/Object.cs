// Stand-in for Unity's object model: Object (destroyed objects equal null), GameObject, Component,
// Behaviour, MonoBehaviour and coroutines. The engine work behind them is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Every GameObject joins Engine.objects when built, and the lookups walk that list, skipping
    /// objects that are destroyed, inactive in their hierarchy or under a prefab root; == treats a
    /// destroyed object as null, and SetActive hands the tree to Engine.StopTree before switching
    /// off or to Engine.AwakeTree after switching on.
    /// </summary>
    public class Object
    {
        static int counter;
        [NonSerialized] internal int id = ++counter;
        [NonSerialized] internal bool destroyed;
        string nm = "";

        public virtual string name { get { return nm; } set { nm = value; } }

        internal static bool Dead(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool x = Dead(a), y = Dead(b);
            return x || y ? x && y : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o == null ? destroyed : o is Object u && this == u; }
        public override int GetHashCode() { return id; }

        // Destroyed at the end of the frame (or of the first frame t seconds on).
        public static void Destroy(Object obj, float t = 0f) { if (!Dead(obj)) Engine.QueueDestroy(obj, t); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.go;
            if (!Dead(g)) g.tr.Root.go.keep = true;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Engine.Clone(original, true, position, rotation);
        }

        // The T components (or GameObjects) on active scene objects.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var l = new List<T>();
            foreach (GameObject g in Engine.objects)
            {
                if (!g.Live) continue;
                if (g is T t) l.Add(t);
                foreach (Component c in g.comps) if (c is T x) l.Add(x);
            }
            return l.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> comps = new List<Component>();
        internal Transform tr;
        internal bool self = true, prefab, keep;

        public string tag { get; set; } = "Untagged";

        public GameObject(string name) : this(name, false, typeof(Transform)) { }

        internal GameObject(string name, bool prefab, Type transformType)
        {
            this.name = name;
            this.prefab = prefab;
            tr = (Transform)Activator.CreateInstance(transformType, true);
            tr.go = this;
            comps.Add(tr);
            Engine.objects.Add(this);
        }

        public Transform transform { get { return tr; } }
        public bool activeSelf { get { return self; } }
        public bool activeInHierarchy { get { return self && (tr.par is null || tr.par.go.activeInHierarchy); } }

        // In the loaded scene (not part of a prefab made by Engine.Prefab).
        internal bool InScene { get { return !tr.Root.go.prefab; } }
        internal bool Live { get { return !destroyed && activeInHierarchy && InScene; } }

        public void SetActive(bool value)
        {
            if (self == value) return;
            if (!value) Engine.StopTree(this);
            self = value;
            if (value) Engine.AwakeTree(this);
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public T GetComponent<T>()
        {
            foreach (Component c in comps) if (c is T t) return t;
            return default(T);
        }

        public T AddComponent<T>() where T : Component { return (T)Engine.Add(this, typeof(T)); }

        public void SendMessage(string methodName, object value = null)
        {
            if (!Engine.Send(this, methodName, value, value != null))
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public AudioSource audio { get { return GetComponent<AudioSource>(); } }

        /// <summary>
        /// Only an exact name matches here, while Unity's Find also follows a path written with
        /// '/'.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject g in Engine.objects) if (g.name == name && g.Live) return g;
            return null;
        }

        /// <summary>
        /// An undefined tag gives null here, whereas Unity throws for it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject g in Engine.objects) if (g.tag == tag && g.Live) return g;
            return null;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.tr; } }
        public override string name { get { return go.name; } set { go.name = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public void SendMessage(string methodName, object value = null) { go.SendMessage(methodName, value); }

        // Unity 4 shortcuts.
        public AudioSource audio { get { return go.GetComponent<AudioSource>(); } }
        public Rigidbody rigidbody { get { return go.GetComponent<Rigidbody>(); } }
        public Collider collider { get { return go.GetComponent<Collider>(); } }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        // Runs the routine to its first yield at once; it then resumes after the frame's Updates.
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCo(this, routine); }

        // Stops the routine started with this very enumerator (not a new one from the same method).
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Engine.coroutines)
                if (ReferenceEquals(c.owner, this) && ReferenceEquals(c.e, routine)) c.done = true;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, this)) routine.done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator e;
        internal bool done;
        internal int frame;               // resumes no earlier than this frame
        internal double until;            // nor before this time
        internal Coroutine() { }
    }
}
