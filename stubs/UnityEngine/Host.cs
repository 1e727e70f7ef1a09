// Stand-in for the Unity engine (not Unity itself): the player loop, and the few calls by which a host (the example,
// the tests) does what Unity's editor and scene files would do. The game's scripts never call these.
//
// Host calls:
//   Reset()                         forget every object, scene, asset, PlayerPrefs value, input and the clock
//   AddScene(name, build)           put a scene in the table (the build settings): build makes its objects
//   Load(name)                      load a scene now, before the frames run (its Awakes run at the next Step)
//   Asset(obj)                      take a GameObject out of the scene to serve as a prefab or asset
//   Resource(path, asset)           put an asset where Resources.Load(path) finds it
//   Step(frames), Run(seconds), RunUntil(condition, seconds)   run frames
//   Mouse(screen), MouseAt(world), Press(button), Release(button), Click(world, button), PressKey(key)   input
//   SetScreen(w, h), SetDeltaTime(dt), Seed(n), StateLength(animator, state, seconds)   settings
//   QuitRequested, OneShots(source), FadedAlpha(graphic)   what the engine was asked to do
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Component> components = new List<Component>();
        internal static List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
        internal static List<Object> pendingDestroy = new List<Object>();
        internal static Dictionary<string, Object> resources = new Dictionary<string, Object>();
        internal static List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        internal static string activeScene = "";
        internal static string pendingScene;
        static bool inFrame;
        static bool building;
        static GameObject hovered;
        static GameObject pressed;

        public static bool QuitRequested { get; internal set; }

        // A component added while the frames run gets its Awake at once; one the host adds waits for the next frame.
        internal static bool AwakeNow => inFrame && !building;

        public static void Reset()
        {
            objects.Clear();
            components.Clear();
            pendingAwake.Clear();
            pendingDestroy.Clear();
            resources.Clear();
            scenes.Clear();
            activeScene = "";
            pendingScene = null;
            inFrame = building = false;
            hovered = pressed = null;
            QuitRequested = false;
            PlayerPrefs.values.Clear();
            SceneManager.ClearHandlers();
            Time.time = 0;
            Time.deltaTime = 1f / 60;
            Input.Clear();
            Screen.width = 1920;
            Screen.height = 1080;
            AudioListener.volume = 1;
            Random.rng = new System.Random(0);
        }

        public static void AddScene(string name, Action build) => scenes.Add(new KeyValuePair<string, Action>(name, build));

        public static void Load(string name)
        {
            DestroyUnkept();
            Build(name);
        }

        public static T Asset<T>(T obj) where T : Object
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if ((object)go != null)
                go.asset = true;
            return obj;
        }

        public static void Resource(string path, Object asset) => resources[path] = asset;

        public static void SetScreen(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        public static void SetDeltaTime(float dt) => Time.deltaTime = dt;
        public static void Seed(int seed) => Random.rng = new System.Random(seed);
        public static void StateLength(Animator animator, string state, float seconds) => animator.lengths[state] = seconds;
        public static int OneShots(AudioSource source) => source.oneShots;
        public static float FadedAlpha(Graphic graphic) => graphic.fadedAlpha;

        public static void Mouse(Vector2 screen) => Input.mousePosition = screen;
        public static void MouseAt(Vector3 world) => Input.mousePosition = Camera.main.WorldToScreenPoint(world);
        public static void Press(int button) => Input.Press(button);
        public static void Release(int button) => Input.Release(button);

        // Moves the mouse over a world point, presses the button for one frame and releases it in the next.
        public static void Click(Vector3 world, int button = 0)
        {
            MouseAt(world);
            Press(button);
            Step();
            Release(button);
            Step();
        }

        public static void PressKey(KeyCode key)
        {
            Input.PressKey(key);
            Step();
        }

        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end - 1e-4f)
                Step();
        }

        public static bool RunUntil(Func<bool> condition, float seconds = 60)
        {
            float end = Time.time + seconds;
            while (!condition())
            {
                if (Time.time >= end)
                    return false;
                Step();
            }
            return true;
        }

        // One frame: pending Awakes, pending Starts, mouse messages, Updates, then the deferred destroys and a pending
        // scene load; then the clock advances.
        public static void Step(int frames = 1)
        {
            // Unlike Unity's player loop, a frame here sends no OnEnable, FixedUpdate, LateUpdate
            // or OnDisable and runs no coroutines; besides Awake, Start, the mouse messages and
            // Update, the only script message is OnLevelWasLoaded after a scene load.
            for (int f = 0; f < frames; f++)
            {
                inFrame = true;
                try
                {
                    RunPendingAwakes();
                    foreach (MonoBehaviour mb in Behaviours())
                    {
                        if (mb.awoken && !mb.started && mb.Alive && mb.enabled && mb.gameObject.activeInHierarchy)
                        {
                            mb.started = true;
                            Send(mb, "Start");
                        }
                    }
                    MouseMessages();
                    foreach (MonoBehaviour mb in Behaviours())
                    {
                        if (mb.started && mb.Alive && mb.enabled && mb.gameObject.activeInHierarchy)
                            Send(mb, "Update");
                    }
                    foreach (Component c in components.ToArray())
                    {
                        if (c.Alive && c.gameObject.activeInHierarchy && !c.gameObject.root.asset)
                        {
                            (c as AudioSource)?.Tick(Time.deltaTime);
                            (c as Animator)?.Tick(Time.deltaTime);
                        }
                    }
                    DestroyPending();
                    if (pendingScene != null)
                        LoadPending();
                }
                finally
                {
                    inFrame = false;
                    Input.EndFrame();
                    Time.time += Time.deltaTime;
                }
            }
        }

        static MonoBehaviour[] Behaviours() => components.OfType<MonoBehaviour>().Where(mb => mb.InScene()).ToArray();

        static bool InScene(this Component c) => c.Alive && c.gameObject.InScene;

        internal static IEnumerable<Object> Find(Type type) =>
            components.Where(c => type.IsInstanceOfType(c) && c.InScene() && c.gameObject.activeInHierarchy);

        internal static bool NeedsRectTransform(Type type) =>
            typeof(Graphic).IsAssignableFrom(type) || typeof(Selectable).IsAssignableFrom(type) ||
            typeof(ScrollRect).IsAssignableFrom(type) || typeof(Canvas).IsAssignableFrom(type);

        internal static Component NewComponent(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            EmptySerializedFields(c);
            go.components.Add(c);
            components.Add(c);
            if (c is MonoBehaviour mb)
                pendingAwake.Add(mb);
            return c;
        }

        // As Unity's serializer does, a game script's serialized string, array or list is never null: it starts empty.
        static void EmptySerializedFields(Component c)
        {
            for (Type t = c.GetType(); t.Assembly != typeof(Host).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.GetValue(c) != null || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        continue;
                    // Unity's serializer also gives a field of a serializable custom class a fresh
                    // instance; here such a field stays null, and only strings, arrays and List<T>
                    // are filled.
                    if (f.FieldType == typeof(string))
                        f.SetValue(c, "");
                    else if (f.FieldType.IsArray)
                        f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                        f.SetValue(c, Activator.CreateInstance(f.FieldType));
                }
            }
        }

        internal static void RunPendingAwakes(GameObject root = null)
        {
            while (true)
            {
                MonoBehaviour next = pendingAwake.FirstOrDefault(mb => !mb.Alive || mb.gameObject.activeInHierarchy && !mb.gameObject.root.asset
                    && (root == null || mb.gameObject.root == root));
                if ((object)next == null)
                    return;
                pendingAwake.Remove(next);
                if (next.Alive)
                {
                    next.awoken = true;
                    Send(next, "Awake");
                }
            }
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();

        // Messages are called by name, private methods too.
        internal static bool Send(Component target, string message, params object[] args)
        {
            var key = (target.GetType(), message, args.Length);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = target.GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[key] = method;
            }
            if (method == null)
                return false;
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }

        static void SendToObject(GameObject go, string message)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (mb.Alive && mb.enabled)
                    Send(mb, message);
            }
        }

        /// <summary>
        /// Unity raises these messages for 3D colliders as well. Here only a Physics2D hit under
        /// the mouse counts, and OnMouseUpAsButton is never sent.
        /// </summary>
        static void MouseMessages()
        {
            Camera cam = Camera.main;
            GameObject over = null;
            if (cam != null)
                over = Physics2D.Raycast(cam.ScreenToWorldPoint(Input.mousePosition), Vector2.zero).collider?.gameObject;
            if (hovered != over)
            {
                if (hovered != null)
                    SendToObject(hovered, "OnMouseExit");
                hovered = over;
                if (over != null)
                    SendToObject(over, "OnMouseEnter");
            }
            if (over != null)
                SendToObject(over, "OnMouseOver");
            if (Input.GetMouseButtonDown(0))
            {
                pressed = over;
                if (over != null)
                    SendToObject(over, "OnMouseDown");
            }
            else if (Input.GetMouseButton(0) && pressed != null)
                SendToObject(pressed, "OnMouseDrag");
            if (Input.GetMouseButtonUp(0) && pressed != null)
            {
                SendToObject(pressed, "OnMouseUp");
                pressed = null;
            }
        }

        static void DestroyPending()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch)
                    DestroyNow(o);
            }
        }

        /// <summary>
        /// Unlike Unity, destroying sends no OnDisable or OnDestroy to the object's scripts. They
        /// are only marked destroyed and dropped from the lists.
        /// </summary>
        static void DestroyNow(Object o)
        {
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                    DestroyNow(child.gameObject);
                go.transform.SetParent(null);
                foreach (Component c in go.components)
                    c.destroyed = true;
                objects.Remove(go);
                components.RemoveAll(c => c.gameObject == (object)go);
            }
            else if (o is Component c)
            {
                c.gameObject?.components.Remove(c);
                components.Remove(c);
            }
            o.destroyed = true;
        }

        static void DestroyUnkept()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.Alive && !go.asset && go.transform.parent == null && !go.kept)
                    DestroyNow(go);
            }
        }

        static void Build(string name)
        {
            int index = scenes.FindIndex(s => s.Key == name);
            if (index < 0)
                throw new ArgumentException("Scene '" + name + "' is not in the host's scene table.");
            activeScene = name;
            building = true;
            try
            {
                scenes[index].Value?.Invoke();
            }
            finally
            {
                building = false;
            }
        }

        static void LoadPending()
        {
            string name = pendingScene;
            pendingScene = null;
            GameObject[] kept = objects.Where(g => g.kept && g.Alive).ToArray();
            DestroyUnkept();
            Build(name);
            RunPendingAwakes();
            SceneManager.RaiseLoaded(SceneManager.GetActiveScene());
            foreach (GameObject root in kept)
            {
                foreach (MonoBehaviour mb in Behaviours().Where(b => b.gameObject.root == root && b.gameObject.activeInHierarchy))
                {
                    if (!Send(mb, "OnLevelWasLoaded", SceneManager.GetActiveScene().buildIndex))
                        Send(mb, "OnLevelWasLoaded");
                }
            }
        }

        // Instantiate: the tree is copied with its components; references to the original's own parts point at the copy's.
        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneObjects(source, map, pairs);
            foreach (var pair in pairs)
                CopyFields(pair.Key, pair.Value, map);
            return clone;
        }

        static GameObject CloneObjects(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var clone = new GameObject(source.name);
            clone.tag = source.tag;
            clone.active = source.active;
            map[source] = clone;
            if (source.transform is RectTransform rt)
            {
                clone.UseRectTransform();
                ((RectTransform)clone.transform).sizeDelta = rt.sizeDelta;
            }
            clone.transform.worldPosition = source.transform.position;
            clone.transform.localScale = source.transform.localScale;
            clone.transform.rotation = source.transform.rotation;
            map[source.transform] = clone.transform;
            foreach (Component c in source.components.Where(c => c.Alive && !(c is Transform)))
            {
                Component copy = NewComponent(clone, c.GetType());
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneObjects(child.gameObject, map, pairs);
                childClone.transform.SetParent(clone.transform);
            }
            return clone;
        }

        // Serialized fields are copied: public or [SerializeField] fields of the game's classes, all of the engine's own.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Host).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || !(engine || f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Array a:
                    var array = (Array)a.Clone();
                    for (int i = 0; i < array.Length; i++)
                        array.SetValue(Remap(array.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                        copy.Add(Remap(item, map));
                    return copy;
                // Here a dictionary is copied into the clone. Unity does not serialize
                // dictionaries, so there a clone keeps whatever its own field initializer made.
                case IDictionary d:
                    return Activator.CreateInstance(value.GetType(), d);
                case Events.UnityEventBase e:
                    return e.Copy();
                // Here a reference to any other class object is shared by the original and the
                // clone. Unity's Instantiate gives the clone its own copy of a serializable class.
                default:
                    return value;
            }
        }
    }
}
