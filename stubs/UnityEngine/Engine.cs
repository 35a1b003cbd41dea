// Stand-in for the Unity engine (not the engine): the one stand-in-only class. A host or a test
// runs frames with Frame(deltaTime), sends OnApplicationPause, starts an empty world and quits.
// It calls the scripts' messages the way the engine does: Awake, OnApplicationPause(false) and
// OnEnable on activation, Start before the first Update, then Update, Invoke timers, coroutines and
// LateUpdate each frame, and destruction at the end of the frame with OnDisable/OnDestroy.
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
        internal sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public float repeat;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Action> endOfFrame = new List<Action>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            RunStarts();
            foreach (var b in behaviours.ToList())
                if (b.started && b.isActiveAndEnabled) Send(b, "Update");
            RunInvokes();
            foreach (var c in coroutines.ToList())
                if (Ready(c)) Step(c);
            foreach (var b in behaviours.ToList())
                if (b.started && b.isActiveAndEnabled) Send(b, "LateUpdate");
            foreach (var a in endOfFrame.ToList()) { endOfFrame.Remove(a); a(); }
            foreach (var o in destroyQueue.ToList()) { destroyQueue.Remove(o); DestroyNow(o); }
            Input.EndFrame();
        }

        /// <summary>Runs frames of deltaTime until the given engine time has passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            double end = Time.timeAsDouble + seconds - 1e-6;
            while (Time.timeAsDouble < end) Frame(deltaTime);
        }

        /// <summary>Sends OnApplicationPause(paused) to every active script.</summary>
        public static void Pause(bool paused)
        {
            foreach (var b in behaviours.ToList())
                if (b.isActiveAndEnabled) Send(b, "OnApplicationPause", paused);
        }

        /// <summary>Ends the run: OnApplicationQuit, PlayerPrefs saved, every object destroyed.</summary>
        public static void Quit()
        {
            foreach (var b in behaviours.ToList())
                if (b.isActiveAndEnabled) Send(b, "OnApplicationQuit");
            PlayerPrefs.Save();
            foreach (var go in objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            destroyQueue.Clear();
        }

        /// <summary>Starts an empty world: no objects, time 0, no input, PlayerPrefs read again from disk.</summary>
        public static void NewWorld()
        {
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear();
            destroyQueue.Clear(); endOfFrame.Clear();
            Time.Reset(); Input.Reset(); PlayerPrefs.Reload(); SceneManager.Reset();
        }

        #region Messages

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (methodCache.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
                if (found != null) break;
            }
            return methodCache[key] = found;
        }

        internal static void Send(Component target, string message, params object[] args)
        {
            var m = FindMethod(target.GetType(), message, args.Length);
            if (m == null) return;
            // The return value is dropped. A Start or other message declared as returning
            // IEnumerator therefore only builds its iterator here and never runs, whereas the
            // engine runs such a Start as a coroutine.
            try { m.Invoke(target, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        #endregion

        #region Lifecycle

        internal static void Attach(Component c)
        {
            if (!(c is Behaviour b)) return;
            behaviours.Add(b);
            if (c.gameObject.activeInHierarchy) Wake(b);
        }

        static void Wake(Behaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); Send(b, "OnApplicationPause", false); }
            if (b.enabled && !b.enableSent && !b.destroyed && b.gameObject.activeInHierarchy) SendEnable(b, true);
        }

        internal static void SendEnable(Behaviour b, bool enable)
        {
            if (b.enableSent == enable) return;
            b.enableSent = enable;
            Send(b, enable ? "OnEnable" : "OnDisable");
        }

        /// <summary>Sends Awake/OnEnable or OnDisable through a subtree whose activity may have changed.</summary>
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now) Activate(go); else Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var b in go.components.OfType<Behaviour>().ToList()) Wake(b);
            foreach (Transform child in go.transform) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (var b in go.components.OfType<Behaviour>().ToList())
            {
                if (b.enableSent) SendEnable(b, false);
                if (b is MonoBehaviour mb) StopCoroutines(mb, c => true);
            }
            foreach (Transform child in go.transform) Deactivate(child.gameObject);
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var b in behaviours.ToList())
                {
                    if (b.started || !b.isActiveAndEnabled) continue;
                    b.started = any = true;
                    Send(b, "Start");
                }
            }
        }

        internal static void QueueDestroy(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                DestroyTree(go);
                if (go.transform._parent != null) go.transform._parent.children.Remove(go.transform);
            }
            else if (o is Component c && !(c is Transform))
            {
                if (c is Behaviour b)
                {
                    if (b.enableSent) SendEnable(b, false);
                    if (b is MonoBehaviour mb) StopCoroutines(mb, x => true);
                    if (b.awoken) Send(b, "OnDestroy");
                    behaviours.Remove(b);
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
            foreach (var c in go.components.ToList())
            {
                if (c is Behaviour b && b.awoken) Send(b, "OnDestroy");
                if (c is Behaviour b2) behaviours.Remove(b2);
                if (c is MonoBehaviour mb) { StopCoroutines(mb, x => true); invokes.RemoveAll(i => i.owner == mb); }
                c.destroyed = true;
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        #endregion

        #region Coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner && match(c)).ToList())
            {
                c.finished = true;
                coroutines.Remove(c);
            }
        }

        static bool Ready(Coroutine c)
        {
            if (c.finished) return false;
            if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.finished = true; coroutines.Remove(c); return false; }
            if (c.lastFrame == Time.frameCount) return false;
            switch (c.current)
            {
                case WaitForSeconds _: return Time.timeAsDouble >= c.waitUntil - 1e-5;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.finished;
                default: return true;
            }
        }

        static void Step(Coroutine c)
        {
            c.lastFrame = Time.frameCount;
            while (!c.finished)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); moved = false; c.stack.Clear(); }
                if (!moved)
                {
                    if (c.stack.Count > 0) c.stack.Pop();
                    if (c.stack.Count == 0) { c.finished = true; coroutines.Remove(c); }
                    continue;
                }
                c.current = top.Current;
                if (c.current is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (c.current is WaitForSeconds w) c.waitUntil = Time.timeAsDouble + w.seconds;
                return;
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new Invocation { owner = owner, method = method, due = Time.timeAsDouble + time, repeat = repeat });
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.OrderBy(x => x.due).ToList())
            {
                if (!invokes.Contains(i) || Time.timeAsDouble < i.due - 1e-5) continue;
                if (i.repeat > 0) i.due += i.repeat; else invokes.Remove(i);
                if (i.owner) Send(i.owner, i.method);
            }
        }

        #endregion

        #region Instantiate

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original is GameObject || original is Component)
            {
                var srcGo = original is GameObject g ? g : ((Component)original).gameObject;
                var map = new Dictionary<Object, Object>();
                var clone = CloneTree(srcGo, map);
                clone.name = srcGo.name + "(Clone)";
                clone.sceneHandle = parent != null ? parent.gameObject.sceneHandle : SceneManager.activeHandle;
                foreach (var pair in map.ToList())
                    if (pair.Key is Component sc) CopyFields(sc, (Component)pair.Value, map);
                var t = clone.transform;
                t.localPosition = srcGo.transform.localPosition;
                t.localRotation = srcGo.transform.localRotation;
                t.localScale = srcGo.transform.localScale;
                if (parent != null)
                {
                    t._parent = parent;
                    parent.children.Add(t);
                    if (worldPositionStays) { t.position = srcGo.transform.position; t.rotation = srcGo.transform.rotation; }
                }
                AttachTree(clone, clone.sceneHandle);
                return map[original];
            }
            return original.CloneObject();
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false) { tag = src.tag, layer = src.layer, _activeSelf = src._activeSelf };
            map[src] = go;
            foreach (var c in src.components)
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                if (c is Behaviour b) ((Behaviour)copy)._enabled = b._enabled;
                if (c is RectTransform r)
                {
                    var rc = (RectTransform)copy;
                    rc.anchorMin = r.anchorMin; rc.anchorMax = r.anchorMax; rc.pivot = r.pivot; rc.sizeDelta = r.sizeDelta;
                }
                if (c is Transform) go.AddTransform((Transform)copy); else go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform._parent = go.transform;
                go.transform.children.Add(cc.transform);
                cc.transform.localPosition = child.localPosition;
                cc.transform.localRotation = child.localRotation;
                cc.transform.localScale = child.localScale;
            }
            return go;
        }

        static void AttachTree(GameObject go, int sceneHandle)
        {
            go.sceneHandle = sceneHandle;
            objects.Add(go);
            foreach (var c in go.components.ToList()) Attach(c);
            foreach (Transform child in go.transform) AttachTree(child.gameObject, sceneHandle);
        }

        /// <summary>Copies the serialized fields, pointing references into the original hierarchy at the clone.</summary>
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // UnityEvent fields keep whatever the clone's constructor gave them, so
                    // listeners stored on the original are not carried over, unlike the engine's
                    // Instantiate, which copies them.
                    if (!IsSerialized(f) || typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            return !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when v.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in list) copy.Add(CopyValue(e, map));
                    return copy;
            }
            var type = v.GetType();
            // An object of a class without [Serializable] is assigned as the same reference, so
            // the original and the clone share it. The engine does not copy such fields, and its
            // clone keeps its own initial value.
            if (type.IsPrimitive || type.IsEnum || !type.IsDefined(typeof(SerializableAttribute), false)) return v;
            var clone = Activator.CreateInstance(type, true);
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (IsSerialized(f)) f.SetValue(clone, CopyValue(f.GetValue(v), map));
            return clone;
        }

        #endregion
    }
}
