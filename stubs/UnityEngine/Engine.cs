// Stand-in for Unity's engine core: Engine (stand-in-only API: frame loop, scenes, prefabs), messages to
// scripts, coroutines, destruction and Instantiate's cloning; plus Time and Application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public static float frameTime = 1f / 60f;
        public static bool quit;

        internal static double now;
        internal static int frameCount;
        internal static int loaded = -1;
        internal static string loadedName = "";
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> rigidbodies = new List<Rigidbody>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, double>> doomed = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<string, Scene> byName = new Dictionary<string, Scene>();
        static readonly Dictionary<int, Scene> byIndex = new Dictionary<int, Scene>();
        static Scene load;
        static readonly Assembly Asm = typeof(Engine).Assembly;

        class Scene { public string name; public int index; public Action build; }

        public static void RegisterScene(string name, int buildIndex, Action build)
        {
            var s = new Scene { name = name, index = buildIndex, build = build };
            byName[name] = s;
            byIndex[buildIndex] = s;
        }

        // Destroys every object; Time, Input, quit and the loaded level start over.
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray())
                if (g.tr.par is null && !g.prefab) DestroyGO(g);
            objects.Clear(); behaviours.Clear(); colliders.Clear(); rigidbodies.Clear();
            pending.Clear(); coroutines.Clear(); doomed.Clear();
            PhysicsStep.Clear();
            Input.Clear();
            load = null;
            now = 0; frameCount = 0; quit = false;
            loaded = -1; loadedName = "";
        }

        public static GameObject Prefab(string name) { return new GameObject(name, true, typeof(Transform)); }

        public static void Run(float seconds)
        {
            int n = (int)Math.Ceiling(seconds / frameTime - 1e-4);
            for (int i = 0; i < n; i++) Frame();
        }

        public static void Frame()
        {
            frameCount++;
            now += frameTime;
            RunStarts();
            // FixedUpdate is sent exactly once per frame, before the physics step and with the
            // same step as Update, unlike Unity, where it runs zero or more times per frame on its
            // own fixed timestep; Frame also sends no LateUpdate, which Unity sends after Update.
            foreach (MonoBehaviour b in behaviours.ToArray()) if (Running(b)) Call(b, "FixedUpdate");
            PhysicsStep.Step(frameTime);
            foreach (MonoBehaviour b in behaviours.ToArray()) if (Running(b)) Call(b, "Update");
            ResumeCoroutines();
            ProcessDestroys();
            if (load != null) { Scene s = load; load = null; DoLoad(s); }
        }

        public static void SendApplicationPause(bool pause)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.awoken && !b.destroyed && b.go.Live) Invoke(b, "OnApplicationPause", pause, true);
        }

        static bool Running(MonoBehaviour b) { return b.started && !b.destroyed && b.enabled && b.go.Live; }

        static void RunStarts()
        {
            bool again = true;
            while (again)
            {
                again = false;
                for (int i = 0; i < pending.Count; i++)
                {
                    MonoBehaviour b = pending[i];
                    if (b.started || b.destroyed || !b.enabled || !b.go.Live) continue;
                    b.started = again = true;
                    Call(b, "Start");
                }
                pending.RemoveAll(b => b.started || b.destroyed);
            }
        }

        // ---- scenes ----

        internal static void RequestLoad(string name, int index)
        {
            Scene s;
            if (name != null ? byName.TryGetValue(name, out s) : byIndex.TryGetValue(index, out s)) load = s;
            else Debug.LogError("Level '" + (name ?? index.ToString(CultureInfo.InvariantCulture)) + "' couldn't be loaded (not registered)");
        }

        static void DoLoad(Scene s)
        {
            foreach (GameObject g in objects.ToArray())
                if (g.tr.par is null && !g.keep && !g.prefab && !g.destroyed) DestroyGO(g);
            // Prefabs of the old scene are let go (not destroyed: kept objects may still clone them).
            objects.RemoveAll(g => g.destroyed || !g.InScene);
            behaviours.RemoveAll(b => b.destroyed || !b.go.InScene);
            colliders.RemoveAll(c => c.destroyed || !c.go.InScene);
            rigidbodies.RemoveAll(r => r.destroyed || !r.go.InScene);
            pending.RemoveAll(b => b.destroyed || !b.go.InScene);
            loaded = s.index;
            loadedName = s.name;
            s.build();
        }

        // ---- components and activation ----

        internal static Component Add(GameObject g, Type t)
        {
            if (typeof(Transform).IsAssignableFrom(t))
            {
                if (t == typeof(RectTransform)) EnsureRect(g);
                return g.tr;
            }
            if (typeof(UI.Graphic).IsAssignableFrom(t)) EnsureRect(g);
            var c = (Component)Activator.CreateInstance(t, true);
            c.go = g;
            g.comps.Add(c);
            Register(c);
            if (c is MonoBehaviour b)
            {
                FillDefaults(b);
                if (g.Live) Awake(b);
            }
            return c;
        }

        static void Register(Component c)
        {
            if (c is MonoBehaviour b) behaviours.Add(b);
            else if (c is Collider k) colliders.Add(k);
            else if (c is Rigidbody r) rigidbodies.Add(r);
        }

        // A UI graphic's object gets a RectTransform in place of its Transform.
        static void EnsureRect(GameObject g)
        {
            Transform old = g.tr;
            if (old is RectTransform) return;
            var rt = new RectTransform { go = g, lp = old.lp, lr = old.lr, ls = old.ls, par = old.par, kids = old.kids };
            foreach (Transform k in rt.kids) k.par = rt;
            if (!(rt.par is null)) rt.par.kids[rt.par.kids.IndexOf(old)] = rt;
            g.comps[0] = rt;
            g.tr = rt;
        }

        // Public arrays and lists left unset become empty, public strings "".
        static void FillDefaults(MonoBehaviour b)
        {
            foreach (FieldInfo f in b.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (f.IsInitOnly || f.DeclaringType.Assembly == Asm || f.GetValue(b) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(b, "");
                else if (t.IsArray) f.SetValue(b, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(b, Activator.CreateInstance(t));
            }
        }

        static void Awake(MonoBehaviour b)
        {
            b.awoken = true;
            pending.Add(b);
            Call(b, "Awake");
        }

        // Wakes the scripts of an object and its children once they are active in the scene.
        internal static void AwakeTree(GameObject g)
        {
            if (!g.Live) return;
            for (int i = 0; i < g.comps.Count; i++)
                if (g.comps[i] is MonoBehaviour b && !b.awoken && !b.destroyed) Awake(b);
            for (int i = 0; i < g.tr.kids.Count; i++) AwakeTree(g.tr.kids[i].go);
        }

        // Deactivation stops the coroutines of the object's scripts and its children's.
        internal static void StopTree(GameObject g)
        {
            foreach (Coroutine c in coroutines)
                for (Transform t = c.owner.go.tr; !(t is null); t = t.par)
                    if (ReferenceEquals(t.go, g)) { c.done = true; break; }
        }

        // ---- messages ----

        class Msg { public MethodInfo m; public Type p; }
        static readonly Dictionary<(Type, string), Msg[]> cache = new Dictionary<(Type, string), Msg[]>();

        // The script methods of that name (any access, base classes too; overrides once).
        static Msg[] Methods(Type type, string name)
        {
            Msg[] r;
            if (cache.TryGetValue((type, name), out r)) return r;
            var l = new List<Msg>();
            var seen = new HashSet<MethodInfo>();
            for (Type t = type; t != null && t.Assembly != Asm; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || !seen.Add(m.GetBaseDefinition())) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length <= 1) l.Add(new Msg { m = m, p = ps.Length == 1 ? ps[0].ParameterType : null });
                }
            return cache[(type, name)] = l.ToArray();
        }

        static void Call(MonoBehaviour b, string name) { Invoke(b, name, null, false); }

        // Calls one method of that name on the script; false if it has none.
        internal static bool Invoke(MonoBehaviour b, string name, object arg, bool hasArg)
        {
            Msg[] ms = Methods(b.GetType(), name);
            if (ms.Length == 0) return false;
            Msg pick = null;
            object[] args = null;
            if (hasArg)
                foreach (Msg m in ms)
                    if (m.p != null && (arg == null ? !m.p.IsValueType : m.p.IsInstanceOfType(arg))) { pick = m; args = new[] { arg }; break; }
            if (pick == null) pick = ms.FirstOrDefault(m => m.p == null);
            if (pick == null) { pick = ms[0]; args = new[] { ToParam(arg, pick.p) }; }
            try { pick.m.Invoke(b, args); }
            catch (TargetInvocationException x) { LogException(x.InnerException ?? x); }
            catch (ArgumentException x) { LogException(x); }
            return true;
        }

        static object ToParam(object arg, Type p)
        {
            if (arg == null) return p.IsValueType ? Activator.CreateInstance(p) : null;
            if (p.IsInstanceOfType(arg)) return arg;
            try { return Convert.ChangeType(arg, p, CultureInfo.InvariantCulture); }
            catch (Exception) { return arg; }
        }

        // Sends the message to every script on the object.
        internal static bool Send(GameObject g, string name, object arg, bool hasArg)
        {
            bool any = false;
            foreach (Component c in g.comps.ToArray())
                if (c is MonoBehaviour b && !b.destroyed && Invoke(b, name, arg, hasArg)) any = true;
            return any;
        }

        static void LogException(Exception x) { Debug.LogError(x.ToString()); }

        // ---- coroutines ----

        internal static Coroutine StartCo(MonoBehaviour b, IEnumerator e)
        {
            if (e == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (!b.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + b.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = b, e = e };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            object y;
            try
            {
                if (!c.e.MoveNext()) { c.done = true; return; }
                y = c.e.Current;
            }
            catch (Exception x) { c.done = true; LogException(x); return; }
            // null or any other value: the next frame.
            c.frame = frameCount + 1;
            c.until = double.NegativeInfinity;
            if (y is WaitForSeconds w) c.until = now + w.seconds;
        }

        static void ResumeCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.done = true; continue; }
                if (frameCount < c.frame || now + 1e-5 < c.until) continue;
                Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object o, float t) { doomed.Add(new KeyValuePair<Object, double>(o, now + t)); }

        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = doomed.Where(d => d.Value <= now + 1e-5).ToList();
                if (due.Count == 0) break;
                doomed.RemoveAll(d => d.Value <= now + 1e-5);
                foreach (var d in due) DestroyNow(d.Key);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g) DestroyGO(g);
            else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'. Destroy the GameObject instead.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour b && b.awoken) Call(b, "OnDestroy");
                c.destroyed = true;
                c.go.comps.Remove(c);
                Unregister();
            }
            else o.destroyed = true;
        }

        static void DestroyGO(GameObject g)
        {
            var all = new List<GameObject>();
            Gather(g.tr, all);
            foreach (GameObject x in all)
                foreach (Component c in x.comps.ToArray())
                    if (c is MonoBehaviour b && b.awoken && !b.destroyed) Call(b, "OnDestroy");
            foreach (GameObject x in all)
            {
                x.destroyed = true;
                foreach (Component c in x.comps) c.destroyed = true;
            }
            if (!(g.tr.par is null)) g.tr.par.kids.Remove(g.tr);
            objects.RemoveAll(x => x.destroyed);
            Unregister();
        }

        static void Gather(Transform t, List<GameObject> all)
        {
            all.Add(t.go);
            foreach (Transform k in t.kids) Gather(k, all);
        }

        static void Unregister()
        {
            behaviours.RemoveAll(b => b.destroyed);
            colliders.RemoveAll(c => c.destroyed);
            rigidbodies.RemoveAll(r => r.destroyed);
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if (Object.Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src is null) throw new NotSupportedException("Instantiate: only GameObjects and components are cloned");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Transform root = CloneTree(src.tr, null, map);
            foreach (var kv in map.ToArray())
                if (kv.Key is Component c) CopyFields(c, kv.Value, map);
            root.go.name = src.name + "(Clone)";
            root.lp = place ? position : src.tr.position;
            root.lr = place ? rotation.Normalized() : src.tr.rotation;
            root.ls = src.tr.ls;
            AwakeTree(root.go);
            return (Object)map[original];
        }

        static Transform CloneTree(Transform s, Transform parent, Dictionary<object, object> map)
        {
            GameObject sg = s.go;
            var g = new GameObject(sg.name, false, s.GetType()) { tag = sg.tag, self = sg.self };
            map[sg] = g;
            map[s] = g.tr;
            if (!(parent is null)) { g.tr.par = parent; parent.kids.Add(g.tr); }
            for (int i = 1; i < sg.comps.Count; i++)
            {
                var c = (Component)Activator.CreateInstance(sg.comps[i].GetType(), true);
                c.go = g;
                g.comps.Add(c);
                Register(c);
                map[sg.comps[i]] = c;
            }
            foreach (Transform k in s.kids) CloneTree(k, g.tr, map);
            return g.tr;
        }

        // Engine types copy all their state; scripts their public serializable fields.
        static void CopyFields(object s, object d, Dictionary<object, object> map, int depth = 0)
        {
            for (Type t = s.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool eng = t.Assembly == Asm;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || (!eng && !(f.IsPublic && !f.IsInitOnly && Serializable(f.FieldType)))) continue;
                    f.SetValue(d, CloneValue(f.GetValue(s), map, depth));
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.Assembly == Asm) return t.IsValueType || typeof(Events.UnityEvent).IsAssignableFrom(t);
            return (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly);
        }

        // References into the cloned hierarchy point at the clones; collections and plain data are copied.
        static object CloneValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) { object m; return map.TryGetValue(o, out m) ? m : o; }
            Type t = v.GetType();
            if (t.IsValueType || v is string || v is Delegate || v is Type || depth > 8) return v;
            if (v is Array a)
            {
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (v is IList l && t.IsGenericType)
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (object x in l) r.Add(CloneValue(x, map, depth + 1));
                return r;
            }
            object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }

    public static class Time
    {
        public static float time { get { return (float)Engine.now; } }
        /// <summary>
        /// deltaTime is always the fixed Engine.frameTime here, unlike Unity, where it is the
        /// measured length of the previous frame.
        /// </summary>
        public static float deltaTime { get { return Engine.frameTime; } }
    }

    public static class Application
    {
        public static int loadedLevel { get { return Engine.loaded; } }
        public static string loadedLevelName { get { return Engine.loadedName; } }

        // Both take effect at the end of the frame.
        public static void LoadLevel(string name) { Engine.RequestLoad(name, -1); }
        public static void LoadLevel(int index) { Engine.RequestLoad(null, index); }

        /// <summary>
        /// Quit only raises Engine.quit for whoever drives the frame loop to check, unlike Unity's
        /// player, which closes the application.
        /// </summary>
        public static void Quit() { Engine.quit = true; }
        /// <summary>
        /// OpenURL only prints the URL to the console, unlike Unity, which hands it to the system
        /// to open.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine(url); }
    }
}
