// Stand-in for the Unity engine: objects, game objects, components and transforms.
// Destroyed objects compare equal to null, as in Unity. Engine.cs runs their lifecycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A Transform reaches the last branch of Destroy and is only flagged destroyed while its
    /// object stays, whereas Unity refuses to destroy a Transform and logs an error.
    /// </summary>
    public class Object
    {
        string _name = string.Empty;
        internal bool destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name; }

        public static void Destroy(Object obj)
        {
            if (obj is GameObject g) Engine.DestroyObject(g);
            else if (obj is Component c && !(c is Transform)) Engine.DestroyComponent(c);
            else if (!ReferenceEquals(obj, null)) obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject g = obj as GameObject ?? ((Component)obj).gameObject;
            while (g.transform.parent != null) g = g.transform.parent.gameObject;
            g.dontDestroy = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        /// <summary>Copies the object tree with its components and field values; references into the tree point into the copy.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = Engine.CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            copy.SetActive(source.activeSelf);
            return (T)map[original];
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool dontDestroy;

        public Transform transform { get; }
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            // Every new object gets a RectTransform in this stub, whereas Unity gives a plain
            // Transform.
            transform = new RectTransform();
            Engine.Attach(this, transform);
            Engine.objects.Add(this);
            Engine.roots.Add(transform);
        }

        public bool activeSelf { get { return activeFlag; } }
        public bool activeInHierarchy { get { return activeFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            bool was = activeInHierarchy;
            activeFlag = value;
            if (was != activeInHierarchy) Engine.Activation(this, !was);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default(T);
        }

        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Engine.Attach(this, c);
            if (activeInHierarchy) Engine.Activation(this, true);
            return c;
        }

        /// <summary>The first active object with this name.</summary>
        public static GameObject Find(string name)
        {
            // Only the name is matched here, whereas Unity also reads a name containing '/' as a
            // path through the hierarchy.
            return Engine.objects.FirstOrDefault(g => !g.destroyed && g.name == name && g.activeInHierarchy);
        }

        public void SendMessage(string methodName) { Engine.SendMessage(this, methodName, null, false); }
        public void SendMessage(string methodName, object value) { Engine.SendMessage(this, methodName, value, true); }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public void SendMessage(string methodName) { owner.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { owner.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && owner.activeInHierarchy) Engine.SetLive(mb, value);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }

        public static void print(object message) { Debug.Log(message); }
    }

    public class Transform : Component, IEnumerable
    {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        /// <summary>World position: the parent's world position plus the local one.</summary>
        public Vector3 position
        {
            // Parent rotation and scale are ignored in this stub, whereas Unity's world position
            // applies both.
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Transform parent { get { return _parent; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            bool was = owner.activeInHierarchy;
            Vector3 world = position;
            Siblings.Remove(this);
            _parent = parent;
            Siblings.Add(this);
            if (worldPositionStays) position = world;
            if (was != owner.activeInHierarchy) Engine.Activation(owner, !was);
        }

        List<Transform> Siblings { get { return _parent == null ? Engine.roots : _parent.children; } }

        /// <summary>A child by name, or by a path of names such as "A/B".</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public int GetSiblingIndex() { return Siblings.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = Siblings;
            siblings.Remove(this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        public void LookAt(Transform target, Vector3 worldUp) { rotation = Quaternion.LookRotation(target.position - position, worldUp); }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);

        /// <summary>Bottom-left, top-left, top-right, bottom-right, around the world position.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            // The corners here are centred on the position and ignore pivot and rotation, whereas
            // Unity builds them from the rect, its pivot and the full world transform.
            float w = sizeDelta.x * localScale.x / 2, h = sizeDelta.y * localScale.y / 2;
            Vector3 p = position;
            corners[0] = p + new Vector3(-w, -h, 0);
            corners[1] = p + new Vector3(-w, h, 0);
            corners[2] = p + new Vector3(w, h, 0);
            corners[3] = p + new Vector3(w, -h, 0);
        }
    }
}
