// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform):
// plain objects in a hierarchy, no rendering. Positions add up along the parents; rotation and scale are kept, not applied.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Only a GameObject can be copied here; Unity also takes a component and returns the
        /// matching component of the copy.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject copy = (original as GameObject).Clone();
            copy.transform.position = position;
            copy.transform.localRotation = rotation;
            return copy as T;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            // With no delay the object is destroyed at once here, whereas Unity destroys it at the
            // end of the current frame.
            if (t > 0f) { Engine.DestroyLater(obj, t); return; }
            if (obj is GameObject go) go.DestroyNow();
            else if (obj != null) obj.destroyed = true;
        }

        public static T FindObjectOfType<T>() where T : Object => Engine.Find<T>();

        public static void DontDestroyOnLoad(Object target) => Engine.Keep(target);

        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        bool active = true;
        readonly List<Component> components = new List<Component>();
        public Transform transform { get; private set; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            // Every object gets a RectTransform here, where Unity gives a plain Transform to
            // objects that are not UI.
            transform = new RectTransform();
            Attach(transform);
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public bool GetActive() => active;
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        Component Attach(Component c)
        {
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            Engine.Register(c);
            return c;
        }

        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.Find(c => type.IsInstanceOfType(c));

        /// <summary>
        /// Inactive children are searched too here, unlike Unity's default, which skips inactive
        /// objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
                found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            return found;
        }

        internal GameObject Clone()
        {
            GameObject copy = new GameObject(name) { tag = tag, active = active };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component c in components)
                if (c != transform) copy.Attach(c.CopyFor());
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.Clone().transform.SetParent(copy.transform, false);
            return copy;
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            transform.parent = null;
            MarkDestroyed();
        }

        void MarkDestroyed()
        {
            destroyed = true;
            foreach (Component c in components) c.destroyed = true;
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.MarkDestroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        internal Component CopyFor() { Component c = (Component)MemberwiseClone(); c.destroyed = false; return c; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Transform : Component
    {
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform is null ? value : value - parentTransform.position;
        }

        public Quaternion rotation { get => localRotation; set => localRotation = value; }

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetSiblingIndex(int index)
        {
            if (parentTransform is null) return;
            List<Transform> siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Math.Min(Math.Max(index, 0), siblings.Count), this);
        }

        /// <summary>
        /// Only direct children are matched by exact name; Unity's Find also follows paths such as
        /// "a/b".
        /// </summary>
        public Transform Find(string childName) => children.Find(c => c.gameObject.name == childName);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot;
    }
}
