// Stand-in for the Unity player loop: the frame loop (EngineHost, driven by the stand-in player), the
// MonoBehaviour messages sent by reflection, coroutines and yield instructions, deferred Destroy,
// object cloning (Instantiate), the simulated clock (Time), Input and Debug logging.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class EngineHost
    {
        public static float FrameStep = 1f / 30f;
        public static int FrameCount { get; private set; }
        public static string PersistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-persistent");
        public static string DataPath = AppContext.BaseDirectory;
        public static string StreamingAssetsPath = System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static bool QuitRequested { get; internal set; }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        static List<(Object obj, float at)> toDestroy = new List<(Object, float)>();
        static readonly Queue<Action> posted = new Queue<Action>();
        static HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static double time, realtime;
        static bool quitSent;

        public static void Post(Action action) { lock (posted) posted.Enqueue(action); }
        public static void PressKey(KeyCode key) { lock (pendingKeys) pendingKeys.Add(key); }

        public static void Frame()
        {
            while (true)
            {
                Action a;
                lock (posted) { if (posted.Count == 0) break; a = posted.Dequeue(); }
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
            FrameCount++;
            time += FrameStep;
            realtime += FrameStep;
            lock (pendingKeys) { keysDown = pendingKeys; pendingKeys = new HashSet<KeyCode>(); }

            foreach (MonoBehaviour mb in behaviours.ToList())
                if (!mb.started && mb.awoken && mb.isActiveAndEnabled) { mb.started = true; Messages.Call(mb, "Start"); }
            // No FixedUpdate is sent in this loop; Unity calls it on its fixed timestep ahead of
            // Update.
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.started && mb.isActiveAndEnabled) Messages.Call(mb, "Update");
            RunCoroutines(false);
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.started && mb.isActiveAndEnabled) Messages.Call(mb, "LateUpdate");
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (mb.started && mb.isActiveAndEnabled) Messages.Call(mb, "OnGUI");
            RunCoroutines(true);
            foreach (var d in toDestroy.ToList())
                if (d.at <= Time.time + 1e-4f) { toDestroy.Remove(d); DestroyNow(d.obj); }
            behaviours.RemoveAll(b => b.destroyed);
            objects.RemoveAll(g => g.destroyed);
            if (QuitRequested) SendApplicationQuit();
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && !c.owner.isActiveOwner) c.done = true;
                else if (c.Ready(endOfFrame)) c.Advance();
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Sends OnApplicationQuit to every behaviour on an active object (once).</summary>
        public static void SendApplicationQuit()
        {
            if (quitSent) return;
            quitSent = true;
            SendToAll("OnApplicationQuit");
            // As in Unity, quitting then unloads the scene: every object is disabled and destroyed (OnDestroy).
            foreach (GameObject g in objects.ToList()) if (g && g.transform.parent == null) DestroyNow(g);
        }
        static void SendToAll(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) Messages.Call(mb, message);
        }

        /// <summary>Runs the static [RuntimeInitializeOnLoadMethod] methods of an assembly for the given load type.</summary>
        public static void RunRuntimeInitializers(Assembly assembly, RuntimeInitializeLoadType when = RuntimeInitializeLoadType.AfterSceneLoad)
        {
            foreach (Type t in assembly.GetTypes())
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { } a && a.loadType == when)
                        Messages.Invoke(null, m, null);
        }

        internal static void Write(LogType type, string message)
        {
            string tag = type == LogType.Log ? "Log" : type == LogType.Warning ? "Warning" : "Error";
            Console.Error.WriteLine("[" + tag + "] " + message);
        }

        internal static bool IsUiType(Type t)
        {
            for (; t != null; t = t.BaseType)
                if (t.Namespace == "UnityEngine.UI" || t.Namespace == "UnityEngine.EventSystems" || t.Namespace == "TMPro") return true;
            return false;
        }

        // ---- lifetime ----
        static IEnumerable<GameObject> ActiveBranch(GameObject root)
        {
            yield return root;
            foreach (Transform c in root.transform.children.ToList())
                if (c.gameObject.selfActive)
                    foreach (GameObject g in ActiveBranch(c.gameObject)) yield return g;
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            foreach (GameObject g in ActiveBranch(go).ToList())
                foreach (Behaviour b in g.components.OfType<Behaviour>().ToList())
                    if (now) Activate(b); else Deactivate(b);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is Behaviour b && c.gameObject.activeInHierarchy) Activate(b);
        }

        static void Activate(Behaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.awoken) { b.awoken = true; Messages.Call(b, "Awake"); }
            if (b.enabled && !b.onEnableSent && b.isActiveAndEnabled) { b.onEnableSent = true; Messages.Call(b, "OnEnable"); }
        }

        static void Deactivate(Behaviour b)
        {
            if (b.onEnableSent) { b.onEnableSent = false; Messages.Call(b, "OnDisable"); }
            if (b is MonoBehaviour mb) Coroutine.Stop(mb, c => true);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.go == null || !b.go.activeInHierarchy) return;
            if (b.enabled) Activate(b);
            else if (b.onEnableSent) { b.onEnableSent = false; Messages.Call(b, "OnDisable"); }
        }

        internal static void QueueDestroy(Object obj, float at) => toDestroy.Add((obj, at));

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                var all = go.Tree(true).ToList();
                foreach (GameObject g in all)
                    foreach (Behaviour b in g.components.OfType<Behaviour>().ToList()) Deactivate(b);
                foreach (GameObject g in all)
                    foreach (Behaviour b in g.components.OfType<Behaviour>().ToList()) if (b.awoken && !b.destroyed) Messages.Call(b, "OnDestroy");
                go.transform.parentT?.children.Remove(go.transform);
                go.transform.parentT = null;
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    Deactivate(b);
                    if (b.awoken) Messages.Call(b, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        internal static void ActivateTree(GameObject root)
        {
            if (root.activeInHierarchy) ActiveChanged(root, false);
        }
    }

    static class Messages
    {
        static readonly Dictionary<(Type, string, bool), MethodInfo> cache = new Dictionary<(Type, string, bool), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, bool withArg)
        {
            if (cache.TryGetValue((type, name, withArg), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                var ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && !x.IsGenericMethodDefinition).ToList();
                m = (withArg ? ms.FirstOrDefault(x => x.GetParameters().Length == 1) : null) ?? ms.FirstOrDefault(x => x.GetParameters().Length == 0);
            }
            return cache[(type, name, withArg)] = m;
        }

        internal static bool Call(Component target, string name, object arg = null)
        {
            MethodInfo m = Find(target.GetType(), name, arg != null);
            if (m == null) return false;
            object r = Invoke(target, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
            if (r is IEnumerator e && target is MonoBehaviour mb && mb) mb.StartCoroutine(e);
            return true;
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        internal static bool SendTo(GameObject g, string name, object arg)
        {
            bool any = false;
            foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                if (!mb.destroyed) any |= Call(mb, name, arg);
            return any;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        float until = -1;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until - 1e-4f) return true;
                until = -1;
                return false;
            }
        }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public class AsyncOperation : YieldInstruction
    {
        internal int doneFrame = EngineHost.FrameCount + 1;
        /// <summary>
        /// The operation counts as done from the next frame on, whatever it stands for; Unity
        /// finishes it only when the real work completes.
        /// </summary>
        public bool isDone => EngineHost.FrameCount >= doneFrame;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        float resumeAt;
        int lastFrame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (!owner.isActiveOwner)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            EngineHost.coroutines.Add(c);
            c.Advance();
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in EngineHost.coroutines.ToList())
                if (c.owner == (object)owner && which(c)) c.done = true;
        }

        internal bool Ready(bool endOfFrame)
        {
            if (done) return false;
            if (wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || EngineHost.FrameCount <= lastFrame) return false;
            if (wait is WaitForSeconds) return Time.time >= resumeAt - 1e-4f;
            if (wait is Coroutine c) return c.done;
            if (wait is AsyncOperation a) return a.isDone;
            return true;
        }

        internal void Advance()
        {
            lastFrame = EngineHost.FrameCount;
            while (!done)
            {
                if (stack.Count == 0) { done = true; return; }
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!more) { stack.Pop(); continue; }
                object cur = top.Current;
                if (cur is IEnumerator nested) { stack.Push(nested); continue; }
                wait = cur;
                if (cur is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }

    static class Cloner
    {
        static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };

        internal static Object Clone(Object original, Transform parent)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                // An object that is neither a GameObject nor a component is copied with
                // MemberwiseClone, so its reference fields are shared with the original; Unity's
                // Instantiate copies its serialized data instead.
                var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(src, map);
            root.name = src.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            if (parent != null) { root.transform.parentT = parent; parent.children.Add(root.transform); }
            EngineHost.ActivateTree(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name, src.transform is RectTransform, true) { tag = src.tag, layer = src.layer, selfActive = src.selfActive };
            map[src] = g;
            map[src.transform] = g.transform;
            for (Type t = src.transform.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.FieldType.IsValueType) f.SetValue(g.transform, f.GetValue(src.transform));
            foreach (Component comp in src.components)
            {
                if (comp is Transform || comp.destroyed) continue;
                var c = (Component)Activator.CreateInstance(comp.GetType(), true);
                c.go = g;
                g.components.Add(c);
                if (c is MonoBehaviour mb) EngineHost.behaviours.Add(mb);
                map[comp] = c;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cg = CloneTree(child.gameObject, map);
                cg.transform.parentT = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Behaviour)) ((Behaviour)dst).enabledRaw = ((Behaviour)src).enabled;
                if (engineBases.Contains(t)) continue;
                // Every instance field of a project class is copied, private and non-serialized
                // ones included; Unity's Instantiate copies only serialized fields.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(src);
                    // An object of a project class Unity cannot serialize is not copied: the copy keeps its own.
                    if (v != null && f.GetValue(dst) != null && Unserializable(v)) continue;
                    f.SetValue(dst, Remap(v, map));
                }
            }
        }

        static bool Unserializable(object v)
        {
            Type t = v.GetType();
            string ns = t.Namespace ?? "";
            return !(v is string || v is Object || v is Delegate || v is Array || t.IsValueType || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                || t.IsDefined(typeof(SerializableAttribute), false) || ns.StartsWith("System") || ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro"));
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (map.TryGetValue(v, out object mapped)) return mapped;
            if (v is Object) return v;
            Type t = v.GetType();
            if (v is Delegate d)
            {
                if (d.GetInvocationList().All(x => x.Target == null || !map.ContainsKey(x.Target))) return d;
                return Delegate.Combine(d.GetInvocationList().Select(x => x.Target != null && map.TryGetValue(x.Target, out object nt)
                    ? Delegate.CreateDelegate(x.GetType(), nt, x.Method) : x).ToArray());
            }
            if (v is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = copy;
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (object o in (IList)v) copy.Add(Remap(o, map));
                return copy;
            }
            string ns = t.Namespace ?? "";
            if ((t.IsDefined(typeof(SerializableAttribute), false) && !ns.StartsWith("System")) || ns.StartsWith("UnityEngine") || ns.StartsWith("TMPro"))
            {
                object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                map[v] = copy;
                CopyFields(v, copy, map);
                return copy;
            }
            return v;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Time.time grows by FrameStep every frame and ignores timeScale, while deltaTime does
        /// scale; in Unity both follow timeScale, so a timeScale of 0 freezes Time.time there but
        /// not here, and WaitForSeconds, measured on this clock, still elapses.
        /// </summary>
        public static float time => (float)EngineHost.time;
        public static float deltaTime => EngineHost.FrameCount == 0 ? 0f : EngineHost.FrameStep * timeScale;
        /// <summary>
        /// Follows the simulated frame clock rather than the wall clock, so it moves only when
        /// Frame runs, unlike Unity's real time since startup.
        /// </summary>
        public static float realtimeSinceStartup => (float)EngineHost.realtime;
        public static float timeScale { get; set; } = 1f;
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => EngineHost.keysDown.Contains(key);
        /// <summary>
        /// Reads the same one-frame set as GetKeyDown, so a key reports held only in the single
        /// frame after PressKey; Unity's GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => EngineHost.keysDown.Contains(key);
        /// <summary>
        /// Always zero in this stub; Unity returns the pointer's position in screen pixels.
        /// </summary>
        public static Vector3 mousePosition => Vector3.zero;
    }

    /// <summary>
    /// Only a few of Unity's key codes exist here, under Unity's numbers.
    /// </summary>
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, RightShift = 303, LeftShift = 304 }

    public static class Debug
    {
        /// <summary>
        /// Always false here; Unity gives true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => false;
        public static void Log(object message) => EngineHost.Write(LogType.Log, message?.ToString() ?? "Null");
        /// <summary>
        /// The context object is dropped; Unity uses it to link the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => EngineHost.Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => EngineHost.Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => EngineHost.Write(LogType.Exception, exception.ToString());
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition) { if (!condition) EngineHost.Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, string message) { if (!condition) EngineHost.Write(LogType.Assert, "Assertion failed: " + message); }
    }
}
