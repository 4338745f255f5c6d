// Stand-in for the Unity engine's player loop: Awake, OnEnable/OnDisable, Start, Update,
// coroutines, LateUpdate and scene loading, stepped frame by frame by the host and the tests.
// As in Unity, an exception thrown in a message or a coroutine is logged and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Transform> roots = new List<Transform>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static List<Action> nextFrame = new List<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Scene builders by scene name; the host registers them.</summary>
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static Scene activeScene;
        static string pendingScene;
        static AsyncOperation pendingLoad;
        static bool endOfFrame;

        /// <summary>Set by Application.Quit.</summary>
        public static bool quitRequested;

        public const float FrameTime = 1f / 30f;

        #region Frames
        /// <summary>Runs one frame of dt seconds of game time.</summary>
        public static void Step(float dt = FrameTime)
        {
            if (pendingScene != null) LoadPendingScene();
            List<Action> actions = nextFrame;
            nextFrame = new List<Action>();
            foreach (Action a in actions) Call(a);

            Time.Advance(dt);
            // No FixedUpdate message is sent in this loop, unlike Unity's player loop.
            MonoBehaviour[] live = behaviours.Where(b => b.live).ToArray();
            foreach (MonoBehaviour b in live)
            {
                if (b.live && !b.started) { b.started = true; Send(b, "Start"); }
            }
            foreach (MonoBehaviour b in live) if (b.live) Send(b, "Update");
            RunCoroutines();
            foreach (MonoBehaviour b in live) if (b.live) Send(b, "LateUpdate");
            endOfFrame = true;
            RunCoroutines();
            endOfFrame = false;
        }

        /// <summary>Runs frames until that much game time has passed.</summary>
        public static void Run(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / FrameTime); i++) Step();
        }

        /// <summary>Runs an action at the start of the next frame, as SDK callbacks arrive.</summary>
        public static void NextFrame(Action action) { nextFrame.Add(action); }

        /// <summary>Sends a message such as OnApplicationQuit to every active script.</summary>
        public static void Broadcast(string methodName, params object[] args)
        {
            foreach (MonoBehaviour b in behaviours.Where(b => b.live).ToArray()) Send(b, methodName, args);
        }

        /// <summary>Destroys everything, persistent objects too, and starts the clock and the stand-ins afresh, as a restarted game.</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects)
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
            objects.Clear(); roots.Clear(); behaviours.Clear(); coroutines.Clear(); nextFrame.Clear();
            pendingScene = null; pendingLoad = null; quitRequested = false;
            activeScene = new Scene();
            Resources.registry.Clear();
            Time.Reset();
            Application.isEditor = false;
            AudioListener.volume = 1f;
            SceneManager.Reset();
            Analytics.Analytics.events.Clear();
            Purchasing.StandInStore.Reset();
            Facebook.Unity.FB.Reset();
            IronSource.Reset();
            LocalNotifications.Reset();
        }
        #endregion

        #region Scenes
        internal static AsyncOperation RequestScene(string name)
        {
            pendingScene = name;
            pendingLoad = new AsyncOperation();
            return pendingLoad;
        }

        static void LoadPendingScene()
        {
            string name = pendingScene;
            AsyncOperation load = pendingLoad;
            pendingScene = null;
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (Transform root in roots.ToArray())
                if (!root.gameObject.dontDestroy) DestroyObject(root.gameObject);
            Scene previous = activeScene;
            activeScene = new Scene { name = name };
            Call(build);
            load.isDone = true;
            SceneManager.RaiseActiveSceneChanged(previous, activeScene);
        }
        #endregion

        #region Lifecycle
        internal static void Attach(GameObject g, Component c)
        {
            c.owner = g;
            g.components.Add(c);
            if (c is MonoBehaviour b) behaviours.Add(b);
        }

        /// <summary>Delivers Awake and OnEnable, or OnDisable, down an object tree whose active state changed.</summary>
        internal static void Activation(GameObject g, bool on)
        {
            if (g.destroyed || g.activeInHierarchy != on) return;
            foreach (Component c in g.components.ToArray())
            {
                if (!(c is MonoBehaviour b) || b.destroyed) continue;
                if (on)
                {
                    if (!g.activeInHierarchy) return;
                    if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
                    if (b.enabledFlag && !b.destroyed && g.activeInHierarchy) SetLive(b, true);
                }
                else
                {
                    SetLive(b, false);
                    StopCoroutines(b);
                }
            }
            foreach (Transform child in g.transform.children.ToArray())
                if (child.gameObject.activeFlag) Activation(child.gameObject, on);
        }

        internal static void SetLive(MonoBehaviour b, bool on)
        {
            if (b.live == on) return;
            b.live = on;
            Send(b, on ? "OnEnable" : "OnDisable");
        }

        internal static void DestroyObject(GameObject g)
        {
            if (g.destroyed) return;
            if (g.activeInHierarchy) { g.activeFlag = false; Activation(g, false); }
            foreach (Transform child in g.transform.children.ToArray()) DestroyObject(child.gameObject);
            foreach (Component c in g.components) { c.destroyed = true; if (c is MonoBehaviour b) behaviours.Remove(b); }
            g.destroyed = true;
            (g.transform.parent == null ? roots : g.transform.parent.children).Remove(g.transform);
            objects.Remove(g);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour b) { SetLive(b, false); StopCoroutines(b); behaviours.Remove(b); }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }
        #endregion

        #region Messages
        static MethodInfo Find(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name + args), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            return methods[(type, name + args)] = m;
        }

        static bool Send(MonoBehaviour b, string name, params object[] args)
        {
            MethodInfo m = Find(b.GetType(), name, args.Length);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(b, args);
                if (result is IEnumerator routine && b.live) StartCoroutine(b, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return true;
        }

        internal static void SendMessage(GameObject g, string name, object value, bool hasValue)
        {
            bool received = false;
            if (g.activeInHierarchy) foreach (MonoBehaviour b in g.GetComponents<MonoBehaviour>())
            {
                if (b.destroyed) continue;
                MethodInfo m = hasValue ? Find(b.GetType(), name, 1) : null;
                if (m != null)
                {
                    Type p = m.GetParameters()[0].ParameterType;
                    received |= Send(b, name, value == null || p.IsInstanceOfType(value) ? value : Convert.ChangeType(value, p));
                }
                else received |= Send(b, name);
            }
            if (!received) Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        static void Call(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines) if (co.owner == (object)owner) co.done = true;
        }

        /// <summary>Runs a coroutine to its next yield.</summary>
        static void Resume(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) co.done = true;
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
                co.waitFor = yielded;
                co.frame = Time.frameCount;
                co.atEndOfFrame = endOfFrame;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            if (co.waitFor is WaitForEndOfFrame) return endOfFrame && (co.frame < Time.frameCount || !co.atEndOfFrame);
            if (endOfFrame) return false;
            switch (co.waitFor)
            {
                case YieldInstruction y: return !y.keepWaiting;
                case CustomYieldInstruction c: return !c.keepWaiting;
                default: return co.frame < Time.frameCount;
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.owner.destroyed) co.done = true;
                if (!co.done && Ready(co)) Resume(co);
            }
            coroutines.RemoveAll(co => co.done);
        }
        #endregion

        #region Instantiate
        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { activeFlag = false };
            Clone(source, copy, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            return copy;
        }

        static void Clone(GameObject source, GameObject copy, Dictionary<Object, Object> map)
        {
            map[source] = copy;
            foreach (Component c in source.components)
            {
                Component target = c is Transform ? copy.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform)) Attach(copy, target);
                map[c] = target;
            }
            foreach (Transform child in source.transform.children)
            {
                var childCopy = new GameObject(child.name) { activeFlag = child.gameObject.activeFlag };
                childCopy.transform.SetParent(copy.transform, false);
                Clone(child.gameObject, childCopy, map);
            }
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Transform t)
            {
                Transform c = (Transform)to;
                c.localPosition = t.localPosition; c.localScale = t.localScale; c.localRotation = t.localRotation;
            }
            if (from is Behaviour b) ((Behaviour)to).enabledFlag = b.enabledFlag;
            // Every declared instance field is copied, private and non-serialized ones included;
            // Unity's Instantiate copies only serialized fields and leaves the rest at their
            // defaults.
            for (Type type = from.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Transform) && type != typeof(Component); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            // Other reference values, such as instances of plain serializable classes, are shared
            // between source and copy here; Unity gives the copy its own instances of serialized
            // class fields.
            return value;
        }
        #endregion
    }

    public class YieldInstruction
    {
        internal virtual bool keepWaiting { get { return false; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal int frame;
        internal bool atEndOfFrame, done;
        internal override bool keepWaiting { get { return !done; } }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        readonly float _until;
        /// <summary>
        /// The deadline is fixed when the object is built, not when it is yielded: one made at time
        /// 2 for 1 second and yielded at time 5 does not wait at all, so a cached WaitForSeconds
        /// yielded again returns at once, while Unity starts the wait each time it is yielded.
        /// </summary>
        public WaitForSeconds(float seconds) { _until = Time.time + seconds; }
        internal override bool keepWaiting { get { return Time.time < _until - 0.0001f; } }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get { return isDone ? 1f : 0f; } }
        /// <summary>
        /// Ignored here: a load always completes on the next frame and progress jumps from 0 to 1,
        /// while Unity holds a load at 0.9 progress until this is true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        internal override bool keepWaiting { get { return !isDone; } }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            // dt is taken as given here; Unity caps deltaTime at Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void Reset() { deltaTime = time = 0; timeScale = 1; }
    }
}
