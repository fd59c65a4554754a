// Part of the plain stand-in for Unity used to build and run the project without Unity.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    // Base of scene objects and assets. A destroyed object compares equal to null.
    public class Object
    {
        private string objectName = "";
        internal bool destroyed;
        internal bool pendingDestroy;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // Equals stays reference identity; declared only because == is.
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return !IsAlive(a) && !IsAlive(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return IsAlive(o);
        }

        // Takes effect at the end of the current (or next) Host.Frame.
        public static void Destroy(Object obj)
        {
            Host.Destroy(obj);
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<GameObject> children = new List<GameObject>();
        internal GameObject parentObject;
        private Transform currentTransform;
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            currentTransform = new Transform();
            currentTransform.owner = this;
            components.Add(currentTransform);
            Host.roots.Add(this);
        }

        public Transform transform
        {
            get { return currentTransform; }
        }

        internal bool activeSelf
        {
            get { return active; }
        }

        internal bool activeInHierarchy
        {
            get { return active && (parentObject == null || parentObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Unlike Unity, only Awake can follow from this; no OnEnable or OnDisable message is
            // sent.
            active = value;
            Wake();
        }

        // As in Unity: behaviours get Awake once their object is active in the hierarchy.
        internal void Wake()
        {
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                behaviour.Wake();
            }
            foreach (GameObject child in children.ToArray())
            {
                child.Wake();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        private Component AddComponent(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return type == typeof(RectTransform) ? UseRectTransform() : currentTransform;
            }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new ArgumentException("not a component type: " + type);
            }
            Component c = null;
            try
            {
                c = (Component)Activator.CreateInstance(type);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            c.owner = this;
            components.Add(c);
            Host.components.Add(c);
            MonoBehaviour behaviour = c as MonoBehaviour;
            if (behaviour != null)
            {
                behaviour.Wake();
            }
            return c;
        }

        // Swaps the plain Transform for a RectTransform in the same place.
        private RectTransform UseRectTransform()
        {
            RectTransform rt = currentTransform as RectTransform;
            if (rt != null)
            {
                return rt;
            }
            rt = new RectTransform();
            rt.owner = this;
            rt.localEulerAngles = currentTransform.localEulerAngles;
            components[components.IndexOf(currentTransform)] = rt;
            currentTransform.destroyed = true;
            currentTransform = rt;
            return rt;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found)
                {
                    return found;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T one)
                {
                    found.Add(one);
                }
            }
            return found.ToArray();
        }

        // The list this object sits in: its parent's children, or the roots.
        internal List<GameObject> SiblingList
        {
            get { return parentObject == null ? Host.roots : parentObject.children; }
        }

        internal void SetParentObject(GameObject parent)
        {
            for (GameObject up = parent; up != null; up = up.parentObject)
            {
                if (ReferenceEquals(up, this))
                {
                    throw new InvalidOperationException("a GameObject cannot be its own ancestor");
                }
            }
            SiblingList.Remove(this);
            parentObject = parent;
            SiblingList.Add(this);
            Wake();
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            foreach (GameObject child in children.ToArray())
            {
                child.DestroyNow();
            }
            foreach (Component c in components.ToArray())
            {
                if (!(c is Transform))
                {
                    c.DestroyNow();
                }
            }
            currentTransform.DestroyNow();
            SiblingList.Remove(this);
            parentObject = null;
            destroyed = true;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            set
            {
                if (owner != null)
                {
                    owner.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        /// <summary>
        /// Unlike Unity, no OnDestroy message is sent to a MonoBehaviour removed here.
        /// </summary>
        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            destroyed = true;
            if (owner != null)
            {
                owner.components.Remove(this);
            }
            Host.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag here: unlike Unity, setting it sends no OnEnable or OnDisable message.
        /// </summary>
        public bool enabled { get; set; } = true;
    }
}
