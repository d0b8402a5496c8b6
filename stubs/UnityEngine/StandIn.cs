// Stand-in for Unity (UnityEngine): the engine's player loop, lifecycle, coroutines, scenes and cloning,
// plus the StandIn class through which the console player drives it. Written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// The player's side of the stand-in (not a Unity API): builds scenes, runs frames, reads scene roots.
    /// </summary>
    public static class StandIn
    {
        /// <summary>Name of the main scene (the one BuildMainScene fills).</summary>
        public const string MainSceneName = "Main";

        /// <summary>Forgets every object (all become destroyed, i.e. fake null), scene, scene builder, coroutine,
        /// invoke and timer; Time back to 0; quit flag off; Screen 1920x1080; PlayerPrefs kept in
        /// dataFolder/PlayerPrefs.json (read now if present; dataFolder null keeps them in memory only).</summary>
        public static void Reset(string dataFolder) => Engine.Reset(dataFolder);

        /// <summary>Folder that Resources.Load reads (e.g. src/Assets/Resources).</summary>
        public static string ResourcesFolder { get; set; }

        /// <summary>Registers the builder that SceneManager.LoadSceneAsync(name, ...) runs.</summary>
        public static void RegisterScene(string name, Action build) => Engine.builders[name] = build;

        /// <summary>Runs build as the main scene: objects made meanwhile belong to it; their Awake runs when build returns.</summary>
        public static void BuildMainScene(Action build) => Engine.RunBuild(Engine.mainScene, build);

        /// <summary>Takes go and its hierarchy out of every scene: no lifecycle calls, never found by
        /// FindObjectOfType; Object.Instantiate clones it into the live scene.</summary>
        public static void MakePrefab(GameObject go) => Engine.MakePrefab(go);

        /// <summary>One frame: advances Time, marks due async operations done, then runs pending Starts,
        /// Updates, coroutine steps and invokes that are due.</summary>
        public static void Frame(float deltaTime) => Engine.Frame(deltaTime);

        /// <summary>True when no scene or other async operation is pending, no web request is in flight, no
        /// coroutine is still running (whatever it waits on) and no Invoke is pending.</summary>
        public static bool IsIdle => Engine.IsIdle();

        /// <summary>Set by Application.Quit().</summary>
        public static bool QuitRequested => Engine.quitRequested;

        /// <summary>The live root GameObjects of the loaded scene(s) with that name (MainSceneName for the main scene).</summary>
        public static GameObject[] SceneRoots(string sceneName) => Engine.SceneRoots(sceneName);
    }

    /// <summary>
    /// Imitates Unity's player loop inside one process: nothing runs between calls except what
    /// StandIn.Frame drives, and all objects, behaviours, coroutines, invokes and async operations
    /// sit in static lists of Engine that StandIn.Reset clears. Differences from Unity that matter
    /// when changing game code: a destroyed object is gone at once rather than at the end of the
    /// frame, only Awake, Start and Update are sent as messages, a scene builder runs synchronously
    /// inside the load call, and Instantiate copies every instance field rather than only
    /// serialized ones.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Engine.CoroutineState state;
        internal Coroutine(Engine.CoroutineState state) { this.state = state; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal int doneFrame = int.MaxValue;

        public bool isDone { get { Poll(); return done; } }

        /// <summary>Checks whether the operation finished; returns true when it is done.</summary>
        internal virtual bool Poll()
        {
            if (!done && Engine.frameCount >= doneFrame) Complete();
            return done;
        }

        internal void Complete() => done = true;
    }

    internal static class Engine
    {
        internal sealed class SceneData
        {
            public string name;
            public bool loaded = true;
        }

        internal sealed class CoroutineState
        {
            public MonoBehaviour owner;
            public IEnumerator root;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Coroutine handle;
            public int waitFrame;
            public double waitTime;
            public AsyncOperation waitOp;
            public Coroutine waitCoroutine;
            public bool finished;
        }

        sealed class InvokeState
        {
            public MonoBehaviour owner;
            public string method;
            public double due;
            public int frame;
        }

        sealed class Messages
        {
            public MethodInfo awake, start, update;
        }

        internal static SceneData mainScene;
        internal static readonly List<SceneData> loadedScenes = new List<SceneData>();
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<CoroutineState> coroutines = new List<CoroutineState>();
        static readonly List<InvokeState> invokes = new List<InvokeState>();
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        static readonly HashSet<MonoBehaviour> pendingAwakeSet = new HashSet<MonoBehaviour>();
        static readonly Stack<SceneData> buildScenes = new Stack<SceneData>();
        static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        static int buildDepth;
        static int destroyedSinceCleanup;

        internal static int frameCount;
        internal static double time;
        internal static bool quitRequested;

        static Engine()
        {
            mainScene = new SceneData { name = StandIn.MainSceneName };
        }

        // ================= reset =================

        internal static void Reset(string dataFolder)
        {
            foreach (var go in objects)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            operations.Clear();
            pendingAwake.Clear();
            pendingAwakeSet.Clear();
            buildScenes.Clear();
            buildDepth = 0;
            foreach (var s in loadedScenes) s.loaded = false;
            loadedScenes.Clear();
            mainScene.loaded = false;
            mainScene = new SceneData { name = StandIn.MainSceneName };
            builders.Clear();
            frameCount = 0;
            time = 0;
            Time.deltaTime = 0f;
            quitRequested = false;
            Screen.width = 1920;
            Screen.height = 1080;
            Resources.ClearCache();
            PlayerPrefs.SetFolder(dataFolder);
        }

        // ================= objects and scenes =================

        static SceneData CurrentScene => buildScenes.Count > 0 ? buildScenes.Peek() : mainScene;

        internal static bool IsLive(GameObject go) => go != null && !go.destroyed && go.scene != null && go.scene.loaded;

        internal static void RegisterGameObject(GameObject go)
        {
            go.scene = CurrentScene;
            objects.Add(go);
        }

        static void ForSubtree(GameObject go, Action<GameObject> action)
        {
            action(go);
            foreach (var child in go.rect.children.ToArray()) ForSubtree(child.go, action);
        }

        static void SetScene(GameObject go, SceneData scene) => ForSubtree(go, g => g.scene = scene);

        internal static void RunBuild(SceneData scene, Action build)
        {
            if (scene != null) buildScenes.Push(scene);
            buildDepth++;
            try { build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                if (scene != null) buildScenes.Pop();
                EndBuild();
            }
        }

        static void EndBuild()
        {
            buildDepth--;
            if (buildDepth > 0) return;
            while (pendingAwake.Count > 0)
            {
                var list = pendingAwake.ToArray();
                pendingAwake.Clear();
                pendingAwakeSet.Clear();
                foreach (var mb in list) TryAwake(mb);
            }
        }

        internal static void MakePrefab(GameObject go)
        {
            if (go == null) return;
            if (go.rect.parentTransform != null)
            {
                go.rect.parentTransform.children.Remove(go.rect);
                go.rect.parentTransform = null;
            }
            SetScene(go, null);
            coroutines.RemoveAll(c => c.owner.go != null && c.owner.go.scene == null);
        }

        internal static GameObject[] SceneRoots(string sceneName)
        {
            var scenes = new List<SceneData>();
            if (sceneName == StandIn.MainSceneName) scenes.Add(mainScene);
            scenes.AddRange(loadedScenes.Where(s => s.name == sceneName));
            return objects.Where(g => !g.destroyed && g.rect.parentTransform == null && scenes.Contains(g.scene)).ToArray();
        }

        internal static AsyncOperation LoadScene(string name)
        {
            if (name == null || !builders.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var scene = new SceneData { name = name };
            loadedScenes.Add(scene);
            RunBuild(scene, build);
            return ScheduleOperation();
        }

        internal static AsyncOperation UnloadScene(string name)
        {
            var scene = loadedScenes.FirstOrDefault(s => s.name == name);
            if (scene == null)
            {
                Debug.LogError("Scene to unload is invalid: " + name);
                return null;
            }
            UnloadSceneData(scene);
            return ScheduleOperation();
        }

        static void UnloadSceneData(SceneData scene)
        {
            loadedScenes.Remove(scene);
            foreach (var go in objects.Where(g => !g.destroyed && g.scene == scene && g.rect.parentTransform == null).ToArray())
                Destroy(go);
            scene.loaded = false;
        }

        internal static AsyncOperation ScheduleOperation()
        {
            var op = new AsyncOperation { doneFrame = frameCount + 1 };
            operations.Add(op);
            return op;
        }

        internal static void TrackOperation(AsyncOperation op) => operations.Add(op);

        // ================= components =================

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go == null || go.destroyed) throw new NullReferenceException("AddComponent on a destroyed GameObject");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type)) return go.rect;

            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && go.GetComponent(req.m_Type0) == null) AddComponent(go, req.m_Type0);

            var c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                TryAwake(mb);
            }
            return c;
        }

        internal static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list, bool firstOnly)
        {
            if (go == null || go.destroyed) return;
            if (!includeInactive && !go.activeInHierarchy) return;
            Walk(go);

            bool Walk(GameObject g)
            {
                foreach (var c in g.components)
                    if (c is T t && !c.destroyed)
                    {
                        list.Add(t);
                        if (firstOnly) return true;
                    }
                foreach (var child in g.rect.children)
                    if (includeInactive || child.go.activeSelfFlag)
                        if (Walk(child.go)) return true;
                return false;
            }
        }

        internal static Object FindObjectOfType(Type type)
        {
            foreach (var go in objects)
            {
                if (!IsLive(go) || !go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) return go;
                foreach (var c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        internal static Camera MainCamera()
        {
            foreach (var go in objects)
            {
                if (!IsLive(go) || !go.activeInHierarchy || go.tag != "MainCamera") continue;
                var cam = go.GetComponent<Camera>();
                if (cam != null && cam.enabled) return cam;
            }
            return null;
        }

        // ================= hierarchy =================

        internal static void SetParent(Transform t, Transform parent)
        {
            if (t == null || t.destroyed) return;
            if (!ReferenceEquals(parent, null) && parent.destroyed) parent = null;
            if (ReferenceEquals(parent, t.parentTransform)) return;
            if (parent != null && parent.IsChildOf(t))
            {
                Debug.LogError("Cannot make " + t.name + " a child of its own descendant " + parent.name);
                return;
            }
            bool before = IsLive(t.go) && t.go.activeInHierarchy;
            t.parentTransform?.children.Remove(t);
            t.parentTransform = parent;
            if (parent != null)
            {
                parent.children.Add(t);
                SetScene(t.go, parent.go.scene);
            }
            HierarchyChanged(t.go, before);
        }

        internal static void ActivationChanged(GameObject go, bool wasActiveInHierarchy)
        {
            HierarchyChanged(go, IsLive(go) && wasActiveInHierarchy);
        }

        static void HierarchyChanged(GameObject go, bool wasLiveAndActive)
        {
            bool now = IsLive(go) && go.activeInHierarchy;
            if (now)
            {
                ForSubtree(go, g =>
                {
                    foreach (var c in g.components.ToArray())
                        if (c is MonoBehaviour mb) TryAwake(mb);
                });
            }
            else if (wasLiveAndActive)
            {
                // Unity stops the coroutines of behaviours whose object gets deactivated.
                coroutines.RemoveAll(c =>
                {
                    if (c.owner.go != null && !(IsLive(c.owner.go) && c.owner.go.activeInHierarchy))
                    {
                        c.finished = true;
                        return true;
                    }
                    return false;
                });
            }
        }

        // ================= destroy =================

        internal static void Destroy(Object obj)
        {
            // Marks the object, and for a GameObject its whole subtree, destroyed immediately, and
            // sends no OnDestroy. Unity's Object.Destroy waits until after the current Update loop
            // before destroying. The destroyed entries stay in the objects and behaviours lists
            // until the cleanup at the end of the next Frame.
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.rect.parentTransform != null)
                {
                    go.rect.parentTransform.children.Remove(go.rect);
                    go.rect.parentTransform = null;
                }
                ForSubtree(go, g =>
                {
                    g.destroyed = true;
                    foreach (var c in g.components) c.destroyed = true;
                });
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            else if (obj is Component comp)
            {
                comp.go?.components.Remove(comp);
                comp.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
            coroutines.RemoveAll(c => { if (c.owner.destroyed) { c.finished = true; return true; } return false; });
            invokes.RemoveAll(i => i.owner.destroyed);
            destroyedSinceCleanup++;
        }

        // ================= lifecycle =================

        static Messages GetMessages(Type type)
        {
            if (messageCache.TryGetValue(type, out var m)) return m;
            // Only Awake, Start and Update are looked up. OnEnable, OnDisable, OnDestroy,
            // LateUpdate, FixedUpdate and the other messages Unity sends are never called here,
            // not even on reactivation or destruction. A method with one of these three names
            // declared on a base class below MonoBehaviour still counts, because FindMethod walks
            // up the base types.
            m = new Messages { awake = FindMethod(type, "Awake"), start = FindMethod(type, "Start"), update = FindMethod(type, "Update") };
            messageCache[type] = m;
            return m;
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsGenericMethodDefinition) return mi;
            return null;
        }

        static void Call(MonoBehaviour mb, MethodInfo method)
        {
            if (method == null) return;
            try
            {
                var result = method.Invoke(mb, null);
                if (result is IEnumerator routine) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void TryAwake(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed) return;
            var go = mb.go;
            if (!IsLive(go) || !go.activeInHierarchy) return;
            if (buildDepth > 0)
            {
                if (pendingAwakeSet.Add(mb)) pendingAwake.Add(mb);
                return;
            }
            mb.awoken = true;
            Call(mb, GetMessages(mb.GetType()).awake);
        }

        static bool Runnable(MonoBehaviour mb) =>
            !mb.destroyed && mb.awoken && mb.enabledFlag && IsLive(mb.go) && mb.go.activeInHierarchy;

        internal static void Frame(float deltaTime)
        {
            frameCount++;
            time += deltaTime;
            Time.deltaTime = deltaTime;

            // async operations that are due
            foreach (var op in operations.ToArray())
                if (op.Poll()) operations.Remove(op);

            // Start, once, before the first Update
            for (int guard = 0; guard < 100; guard++)
            {
                var toStart = behaviours.Where(mb => !mb.started && Runnable(mb)).ToArray();
                if (toStart.Length == 0) break;
                foreach (var mb in toStart)
                {
                    if (mb.started || !Runnable(mb)) continue;
                    mb.started = true;
                    Call(mb, GetMessages(mb.GetType()).start);
                }
            }

            // Update
            foreach (var mb in behaviours.ToArray())
            {
                if (!mb.started || !Runnable(mb)) continue;
                var update = GetMessages(mb.GetType()).update;
                if (update != null) Call(mb, update);
            }

            // coroutines
            foreach (var c in coroutines.ToArray())
            {
                if (c.finished) continue;
                if (c.owner.destroyed || !IsLive(c.owner.go) || !c.owner.go.activeInHierarchy) { Finish(c); continue; }
                if (Ready(c)) Step(c);
            }

            // invokes
            foreach (var inv in invokes.ToArray())
            {
                if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
                if (frameCount <= inv.frame || time < inv.due) continue;
                invokes.Remove(inv);
                var mi = FindInvokeMethod(inv.owner.GetType(), inv.method);
                if (mi == null) continue;
                try { mi.Invoke(inv.owner, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                catch (Exception e) { Debug.LogException(e); }
            }

            if (destroyedSinceCleanup > 0)
            {
                destroyedSinceCleanup = 0;
                objects.RemoveAll(g => g.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
        }

        internal static bool IsIdle()
        {
            coroutines.RemoveAll(c =>
            {
                if (c.finished || c.owner.destroyed || !IsLive(c.owner.go) || !c.owner.go.activeInHierarchy) { c.finished = true; return true; }
                return false;
            });
            invokes.RemoveAll(i => i.owner.destroyed);
            foreach (var op in operations.ToArray())
                if (op.Poll()) operations.Remove(op);
            return operations.Count == 0 && coroutines.Count == 0 && invokes.Count == 0;
        }

        // ================= coroutines =================

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.destroyed || owner.go == null || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new CoroutineState { owner = owner, root = routine };
            c.handle = new Coroutine(c);
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c.handle;
        }

        static bool Ready(CoroutineState c)
        {
            if (frameCount <= c.waitFrame) return false;
            if (time < c.waitTime) return false;
            if (c.waitOp != null && !c.waitOp.isDone) return false;
            if (c.waitCoroutine != null && !c.waitCoroutine.state.finished) return false;
            return true;
        }

        static void Finish(CoroutineState c)
        {
            c.finished = true;
            coroutines.Remove(c);
        }

        static void Step(CoroutineState c)
        {
            c.waitOp = null;
            c.waitCoroutine = null;
            c.waitTime = double.NegativeInfinity;
            while (true)
            {
                if (c.finished) return;
                if (c.stack.Count == 0) { Finish(c); return; }
                var e = c.stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Finish(c);
                    return;
                }
                if (c.finished) return;
                if (!moved) { c.stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitFrame = frameCount;
                if (y is WaitForSeconds w) c.waitTime = time + w.seconds;
                else if (y is AsyncOperation op) c.waitOp = op;
                else if (y is Coroutine co) c.waitCoroutine = co;
                return;
            }
        }

        // ================= invoke =================

        static MethodInfo FindInvokeMethod(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsGenericMethodDefinition) return mi;
            return null;
        }

        internal static void Invoke(MonoBehaviour owner, string methodName, float delay)
        {
            if (FindInvokeMethod(owner.GetType(), methodName) == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            invokes.Add(new InvokeState { owner = owner, method = methodName, due = time + delay, frame = frameCount });
        }

        // ================= Instantiate =================

        internal static Object Instantiate(Object original, Transform parent)
        {
            if (ReferenceEquals(original, null) || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (!ReferenceEquals(parent, null) && parent.destroyed) throw new ArgumentException("The parent to instantiate under was destroyed.");

            GameObject srcRoot = original as GameObject ?? ((Component)original).go;

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            var scene = parent != null ? parent.go.scene : CurrentScene;
            buildDepth++;
            try
            {
                GameObject rootClone = CloneObject(srcRoot, map, pairs);
                rootClone.name = srcRoot.name + "(Clone)";

                var seen = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                foreach (var p in pairs) CopyFields(p.Key, p.Value, map, seen);

                SetScene(rootClone, scene);
                if (parent != null)
                {
                    rootClone.rect.parentTransform = parent;
                    parent.children.Add(rootClone.rect);
                }
                foreach (var p in pairs)
                    if (p.Value is MonoBehaviour mb)
                    {
                        behaviours.Add(mb);
                        TryAwake(mb);
                    }
                return (Object)map[original];
            }
            finally
            {
                EndBuild();
            }
        }

        static GameObject CloneObject(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var dst = new GameObject(src.name);
            dst.tag = src.tag;
            dst.activeSelfFlag = src.activeSelfFlag;
            dst.rect.CopyLayoutFrom(src.rect);
            map[src] = dst;
            map[src.rect] = dst.rect;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.go = dst;
                if (c is Behaviour b) ((Behaviour)nc).enabledFlag = b.enabledFlag;
                dst.components.Add(nc);
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (var child in src.rect.children)
            {
                if (child.go.destroyed) continue;
                var cc = CloneObject(child.go, map, pairs);
                cc.rect.parentTransform = dst.rect;
                dst.rect.children.Add(cc.rect);
            }
            return dst;
        }

        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static bool IsEngineBase(Type t) =>
            t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object);

        /// <summary>
        /// Copies every instance field declared below the engine base types, including private,
        /// readonly and [NonSerialized] ones, over the values the constructor set. Unity's
        /// Instantiate copies only serialized fields and leaves the rest as construction left them.
        /// So a clone here can carry runtime state that a Unity clone would not have.
        /// </summary>
        static void CopyFields(Component src, Component dst, Dictionary<object, object> map, Dictionary<object, object> seen)
        {
            for (var t = src.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
                foreach (var f in t.GetFields(InstanceFields))
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, seen));
        }

        static readonly Dictionary<Type, bool> structNeedsDeepCopy = new Dictionary<Type, bool>();

        static bool NeedsDeepCopy(Type t)
        {
            if (t.IsPrimitive || t.IsEnum) return false;
            if (!t.IsValueType) return true;
            if (structNeedsDeepCopy.TryGetValue(t, out bool r)) return r;
            structNeedsDeepCopy[t] = false; // guards recursion
            r = false;
            for (var bt = t; bt != null && bt != typeof(ValueType); bt = bt.BaseType)
                foreach (var f in bt.GetFields(InstanceFields))
                    if (NeedsDeepCopy(f.FieldType)) r = true;
            structNeedsDeepCopy[t] = r;
            return r;
        }

        static object CopyValue(object v, Dictionary<object, object> map, Dictionary<object, object> seen)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is string) return v;
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is decimal) return v;
            // Unity does not serialize plain delegate fields, so a Unity clone gets null for them.
            // Here the delegate is kept, and any target that was cloned in this call is swapped
            // for its clone.
            if (v is Delegate d) return RemapDelegate(d, map);
            if (v is UnityEventBase ev) return ev.CloneWith(x => RemapDelegate(x, map));
            // Sharing is kept through seen: two fields that point to one list, array or
            // [Serializable] object point to one shared copy in the clone. Unity's serializer
            // instead gives each such field its own copy unless SerializeReference is used.
            if (seen.TryGetValue(v, out var done)) return done;

            if (v is Array arr)
            {
                // Unity does not serialize multidimensional arrays at all; here such an array is
                // cloned shallowly, so its elements are shared with the original.
                if (arr.Rank != 1) return arr.Clone();
                var na = Array.CreateInstance(type.GetElementType(), arr.Length);
                seen[v] = na;
                for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), map, seen), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var nl = (IList)Activator.CreateInstance(type, src.Count);
                seen[v] = nl;
                foreach (var item in src) nl.Add(CopyValue(item, map, seen));
                return nl;
            }
            if (type.IsValueType)
            {
                if (!NeedsDeepCopy(type)) return v;
                var copy = RuntimeHelpers.GetUninitializedObject(type);
                for (var bt = type; bt != null && bt != typeof(ValueType); bt = bt.BaseType)
                    foreach (var f in bt.GetFields(InstanceFields)) f.SetValue(copy, CopyValue(f.GetValue(v), map, seen));
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !(type.Namespace ?? "").StartsWith("System"))
            {
                var copy = RuntimeHelpers.GetUninitializedObject(type);
                seen[v] = copy;
                for (var bt = type; bt != null && bt != typeof(object); bt = bt.BaseType)
                    foreach (var f in bt.GetFields(InstanceFields)) f.SetValue(copy, CopyValue(f.GetValue(v), map, seen));
                return copy;
            }
            // Any other reference, such as a Dictionary or a class without [Serializable], is
            // shared between original and clone. Unity does not serialize these, so its clone
            // would hold whatever the constructor set instead.
            return v;
        }

        static Delegate RemapDelegate(Delegate d, Dictionary<object, object> map)
        {
            if (d == null) return null;
            var parts = d.GetInvocationList();
            if (parts.Length > 1)
            {
                Delegate result = null;
                foreach (var p in parts) result = Delegate.Combine(result, RemapDelegate(p, map));
                return result;
            }
            if (d.Target != null && map.TryGetValue(d.Target, out var target))
            {
                try { return Delegate.CreateDelegate(d.GetType(), target, d.Method); }
                catch (ArgumentException) { return d; }
            }
            return d;
        }
    }
}
