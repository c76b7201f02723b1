// Stand-in for the Unity engine (part 1: objects): Object, GameObject, Component, Transform, RectTransform,
// Behaviour, MonoBehaviour, ScriptableObject, coroutines and the serialization attributes.
// Written for this project from the callers in src/; not Unity's code. The life cycle itself lives in Runtime.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal readonly int instanceId = ++lastId;
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName ?? ""; set => objectName = value; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => $"{name} ({GetType().FullName})";

        // As in Unity, a destroyed object compares equal to null.
        internal static bool Alive(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool deadA = !Alive(a), deadB = !Alive(b);
            return deadA || deadB ? deadA && deadB : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object other) => other is null || other is Object ? this == (Object)other : false;
        public override int GetHashCode() => instanceId;

        // A copy of the object with its hierarchy (see Runtime.Clone); a scene object at once awake and enabled.
        public static T Instantiate<T>(T original) where T : Object
            => (T)Runtime.Clone(original, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Runtime.Clone(original, (position, rotation));

        // Destroyed at the end of the frame (after t seconds if given).
        public static void Destroy(Object obj, float t = 0f) => Runtime.QueueDestroy(obj, t);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool isPrefabRoot;
        string tagName = "Untagged";
        Transform transformComponent;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            Init(name, Array.IndexOf(components, typeof(RectTransform)) >= 0);
            Runtime.AddRoot(this);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, bool rect) { Init(name, rect); } // detached: the caller places it

        void Init(string goName, bool rect)
        {
            name = goName;
            transformComponent = rect ? new RectTransform() : new Transform();
            transformComponent.owner = this;
            components.Add(transformComponent);
        }

        public GameObject gameObject => this;
        public Transform transform => transformComponent;
        internal void SetTransform(Transform t) => transformComponent = t;
        public int layer { get; set; }
        /// <summary>
        /// In this stub any string becomes the tag and null gives Untagged, whereas Unity throws
        /// for a tag that is not defined in the project's tag list.
        /// </summary>
        public string tag { get => tagName; set => tagName = value ?? "Untagged"; }
        public bool CompareTag(string t) => tagName == t;
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => activeSelfFlag && (transformComponent.parentTransform is null || transformComponent.parentTransform.owner.activeInHierarchy);
        internal bool IsPrefabPart => transformComponent.root.owner.isPrefabRoot;

        public void SetActive(bool value) => Runtime.SetActive(this, value);

        public static GameObject Find(string name) => Runtime.Find(name);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Runtime.AddComponent(this, type);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        // Depth first, self first, in hierarchy order; inactive objects only with includeInactive.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return GetComponent<T>();  // Unity searches the object itself, active or not
            foreach (GameObject go in Runtime.Walk(this, includeInactive))
                foreach (Component c in go.components) if (c is T t) return t;
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            foreach (GameObject go in Runtime.Walk(this, includeInactive))
                foreach (Component c in go.components) if (c is T t) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transformComponent; t is not null; t = t.parentTransform)
                if (t.owner.activeInHierarchy && t.owner.GetComponent(typeof(T)) is T found) return found;
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner is null ? base.name : owner.name; set { if (owner is null) base.name = value; else owner.name = value; } }
        public string tag { get => owner?.tag; set => owner.tag = value; }
        public bool CompareTag(string t) => owner is not null && owner.CompareTag(t);

        public T GetComponent<T>() => owner is null ? default : owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner?.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner is null ? default : owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner?.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner is null ? default : owner.GetComponentInParent<T>();
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentTransform is null ? m_LocalPosition : parentTransform.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform is null ? m_LocalRotation : parentTransform.rotation * m_LocalRotation;
            set => m_LocalRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// The scales are multiplied axis by axis and the parents' rotations are ignored; Unity's
        /// lossyScale also takes rotation into account, so the two differ when a rotated parent has
        /// non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => parentTransform is null ? m_LocalScale : Vector3.Scale(parentTransform.lossyScale, m_LocalScale);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 r = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + m_LocalPosition;
            return parentTransform is null ? r : parentTransform.TransformPoint(r);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentTransform is not null) p = parentTransform.InverseTransformPoint(p);
            Vector3 q = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Div(q.x, m_LocalScale.x), Div(q.y, m_LocalScale.y), Div(q.z, m_LocalScale.z));
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTransform)) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            Runtime.Reparent(this, p);
            if (worldPositionStays)
            {
                rotation = rot; position = pos;
                Vector3 ps = p is null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
        }

        public Transform root { get { Transform t = this; while (t.parentTransform is not null) t = t.parentTransform; return t; } }
        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException in this stub, while
        /// Unity throws a UnityException reporting the child as out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        // Child by name, or by a path of names separated by '/'; inactive children too.
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.Find(c => c.owner.name == part);
                if (t is null) return null;
            }
            return t;
        }
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);

        // No anchors: the anchored position is the local position's x and y.
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; if (this is MonoBehaviour mb) Runtime.EnabledChanged(mb); }
        }
        public bool isActiveAndEnabled => m_Enabled && owner is not null && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Life-cycle state, kept by Runtime.
        internal bool awoken, running, started;
        internal Action[] messages;

        public MonoBehaviour() { }

        // Runs at once up to the first yield; stops when the object is deactivated or destroyed.
        public Coroutine StartCoroutine(IEnumerator routine) => Runtime.StartCoroutine(this, routine);

        public void Invoke(string methodName, float time) => Runtime.AddInvoke(this, methodName, time);
        public void CancelInvoke() => Runtime.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => Runtime.CancelInvoke(this, methodName);
    }

    public class ScriptableObject : Object
    {
        // Unity's serializer never leaves a serialized list, array or string null: neither does the stand-in.
        public ScriptableObject() { Runtime.FillDefaults(this); }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal long resumeFrame;
        internal double resumeTime;
        internal Coroutine waitFor;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    // AddComponent adds the required component first, as Unity does (the UI components get a RectTransform).
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Only one required type is kept; Unity's RequireComponent also has m_Type1 and m_Type2
        /// and constructors that take two or three types.
        /// </summary>
        public readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
