// Stand-in for Unity (UnityEngine): Object, GameObject, Component, Behaviour and MonoBehaviour,
// written from the game's calls. Lifecycle bookkeeping lives in StandIn.cs (class Engine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value ?? ""; }

        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Unity's fake null: a destroyed object equals null.</summary>
        public override bool Equals(object other)
        {
            if (other == null) return destroyed;
            if (!(other is Object o)) return false;
            return Same(this, o);
        }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        static bool Same(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an && bn) return true;
            if (an || bn) return false;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b) => Same(a, b);
        public static bool operator !=(Object a, Object b) => !Same(a, b);
        public static implicit operator bool(Object exists) => !IsNull(exists);

        // ---- Instantiate ----

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Instantiate(original, parent);

        // ---- Destroy ----

        /// <summary>Destroys at once (Unity waits for the end of the frame; the game does not rely on that).</summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj);

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object => (T)Engine.FindObjectOfType(typeof(T));
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal RectTransform rect;
        internal bool activeSelfFlag = true;
        internal Engine.SceneData scene;
        string tagName = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            rect = new RectTransform();
            rect.go = this;
            components.Add(rect);
            Engine.RegisterGameObject(this);
        }

        /// <summary>Every GameObject's transform is a RectTransform, so UI code finds one everywhere.</summary>
        public Transform transform => rect;

        /// <summary>
        /// Any string is accepted as a tag here, and null becomes "Untagged"; Unity throws when the
        /// tag is not defined in the project.
        /// </summary>
        public string tag { get => tagName; set => tagName = value ?? "Untagged"; }
        public bool CompareTag(string tag) => tagName == tag;

        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = rect; t != null; t = t.parentTransform)
                    if (!t.go.activeSelfFlag) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool before = activeInHierarchy;
            activeSelfFlag = value;
            Engine.ActivationChanged(this, before);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t && !c.destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Engine.CollectInChildren(this, includeInactive, list, true);
            return list.Count > 0 ? list[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Engine.CollectInChildren(this, includeInactive, list, false);
            return list.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go?.rect;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.CompareTag(tag);

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        /// <summary>
        /// Only flips the flag; unlike Unity, changing it calls no OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get => enabledFlag; set => enabledFlag = value; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        /// <summary>Runs the routine to its first yield at once; the player loop resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        /// <summary>Calls the parameterless method methodName after time seconds of game time.</summary>
        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Vector3 localScl = Vector3.one;
        internal Vector3 localEuler;

        public Transform parent => parentTransform;

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Moves this object under parent (at the end of its children); the bool is ignored.</summary>
        public void SetParent(Transform parent, bool worldPositionStays) => Engine.SetParent(this, parent);

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            var list = parentTransform.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parentTransform) if (t == parent) return true;
            return false;
        }

        /// <summary>
        /// Enumerates a copy of the child list taken when the loop starts, so a child moved
        /// elsewhere during a foreach is still visited. Unity's enumerator reads children by index
        /// as it goes.
        /// </summary>
        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();

        /// <summary>Translation only: the parent's position plus localPosition.</summary>
        public Vector3 position
        {
            get => parentTransform == null ? localPos : parentTransform.position + localPos;
            set => localPos = parentTransform == null ? value : value - parentTransform.position;
        }
        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 localEulerAngles { get => localEuler; set => localEuler = value; }
        /// <summary>
        /// Adds the parent's angles axis by axis and never wraps them. Unity composes rotations and
        /// reports angles in 0 to 360, so a parent at z 350 with a child at local z 20 gives 370
        /// here and 10 in Unity.
        /// </summary>
        public Vector3 eulerAngles
        {
            get => parentTransform == null ? localEuler : parentTransform.eulerAngles + localEuler;
            set => localEuler = parentTransform == null ? value : value - parentTransform.eulerAngles;
        }

        internal virtual void CopyLayoutFrom(Transform other)
        {
            localPos = other.localPos;
            localScl = other.localScl;
            localEuler = other.localEuler;
        }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        /// <summary>Size from sizeDelta, placed around the pivot.</summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        /// <summary>
        /// Writes size straight into sizeDelta, which rect then reports because rect here ignores
        /// anchors. Unity subtracts the parent's span between the anchors: with anchors at 0 and 1
        /// in an 800-wide parent, a size of 800 gives sizeDelta.x 0 in Unity but 800 here.
        /// </summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta.x = size;
            else sizeDelta.y = size;
        }

        internal override void CopyLayoutFrom(Transform other)
        {
            base.CopyLayoutFrom(other);
            if (other is RectTransform r)
            {
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                anchoredPosition = r.anchoredPosition;
                sizeDelta = r.sizeDelta;
                pivot = r.pivot;
            }
        }
    }
}
