// Stand-in for the Unity engine (not Unity itself): objects, GameObjects, components and transforms.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal string objectName;

        internal virtual bool Alive => !destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || !x.Alive;
            bool yNull = (object)y == null || !y.Alive;
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => (object)exists != null && exists.Alive;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        // Destroy takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            if ((object)obj != null)
                Host.pendingDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if ((object)go != null && go.transform.parent == null)
                go.kept = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type) => Host.Find(type).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Host.Find(typeof(T)).Cast<T>().ToArray();

        // The game clones GameObjects (prefabs) only.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            GameObject clone = Host.CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            // The clone's Awake runs at once.
            Host.RunPendingAwakes(clone);
            return (T)(Object)clone;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool kept;
        internal bool asset;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            t.go = this;
            components.Add(t);
            transform = t;
            Host.objects.Add(this);
        }

        public string tag { get; set; } = "Untagged";
        public Transform transform { get; internal set; }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal GameObject root => transform.parent == null ? this : transform.parent.gameObject.root;
        internal bool InScene => Alive && !root.asset;

        /// <summary>
        /// Unlike Unity, SetActive sends no OnEnable or OnDisable here. Turning an object on during
        /// a frame only runs the Awakes that are still pending.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            if (value && Host.AwakeNow)
                Host.RunPendingAwakes();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (r.type == typeof(RectTransform))
                    UseRectTransform();
                else if (GetComponent(r.type) == null)
                    AddComponent(r.type);
            }
            if (Host.NeedsRectTransform(type))
                UseRectTransform();
            Component c = Host.NewComponent(this, type);
            if (c is MonoBehaviour && Host.AwakeNow)
                Host.RunPendingAwakes();
            return c;
        }

        // UI objects carry a RectTransform in place of the Transform.
        internal void UseRectTransform()
        {
            if (transform is RectTransform)
                return;
            var rt = new RectTransform();
            rt.go = this;
            rt.Take(transform);
            components[components.IndexOf(transform)] = rt;
            transform = rt;
        }

        internal Component GetComponent(Type type) => components.FirstOrDefault(c => c.Alive && type.IsInstanceOfType(c));

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T[] GetComponents<T>() => components.Where(c => c.Alive).OfType<T>().ToArray();

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
                return default;
            Component c = GetComponent(typeof(T));
            if (c != null)
                return (T)(object)c;
            foreach (Transform child in transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                Component c = t.gameObject.GetComponent(typeof(T));
                if (c != null)
                    return (T)(object)c;
            }
            return default;
        }

        /// <summary>
        /// Here a tag that was never defined gives an empty array, while Unity throws for an
        /// undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Host.objects.Where(g => g.InScene && g.tag == tag && g.activeInHierarchy).ToArray();

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        internal override bool Alive => !destroyed && (object)go != null && go.Alive;

        public override string name { get => go?.name; set => go.name = value; }
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = typeof(T).Name;
            return asset;
        }
    }

    // World position is kept on each transform; children are carried along when their parent moves.
    public class Transform : Component
    {
        [NonSerialized] internal Vector3 worldPosition;
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal List<Transform> children = new List<Transform>();

        /// <summary>
        /// Here setting localScale or rotation neither moves nor turns the children, unlike Unity,
        /// where children follow their parent's scale and rotation.
        /// </summary>
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            get => worldPosition;
            set
            {
                // Each child keeps its offset from the parent, as Unity's local position does: a child right
                // above its parent keeps exactly the parent's x.
                Vector3 old = worldPosition;
                worldPosition = value;
                foreach (Transform child in children)
                    child.position = value + (child.position - old);
            }
        }

        public Transform parent { get => parentTransform; set => SetParent(value); }

        internal Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScale;
                for (Transform p = parentTransform; p != null; p = p.parentTransform)
                    s = new Vector3(s.x * p.localScale.x, s.y * p.localScale.y, s.z * p.localScale.z);
                return s;
            }
        }

        public void SetParent(Transform p)
        {
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
        }

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Unity's Transform.Find also takes a path such as a/b. Here only a direct child whose
        /// name matches exactly is found.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

        internal void Take(Transform old)
        {
            worldPosition = old.worldPosition;
            localScale = old.localScale;
            rotation = old.rotation;
            children = old.children;
            foreach (Transform c in children)
                c.parentTransform = this;
            parentTransform = old.parentTransform;
            if (parentTransform != null)
                parentTransform.children[parentTransform.children.IndexOf(old)] = this;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        internal Type type;
        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute { }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Resources
    {
        public static Object Load(string path) => Host.resources.TryGetValue(path, out Object asset) ? asset : null;
    }
}
