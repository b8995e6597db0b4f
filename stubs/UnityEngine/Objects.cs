// A stand-in for Unity's object model: the scene, GameObjects, components and the messages Unity
// sends them. There is no frame loop: the host calls what the engine would call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// Two distinct destroyed objects compare equal here. Unity also treats a destroyed object
        /// as equal to null, but compares two non-null references by instance ID, so distinct
        /// objects are never equal.
        /// </summary>
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || ((a?.m_destroyed ?? true) && (b?.m_destroyed ?? true));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Objects in the scene whose GameObject is active, disabled components included.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.s_scene.Where(go => go.activeInHierarchy).SelectMany(go => go.m_components).OfType<T>().ToArray();
        }

        /// <summary>
        /// Copies the tree of original's GameObject under parent, keeping local values, and returns
        /// the copy of original. References inside the tree point at the copies.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copies = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = Copy(source, copies);
            foreach (var pair in copies.Where(p => p.Key is Component))
            {
                for (var type = pair.Key.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsInitOnly)
                        {
                            var value = field.GetValue(pair.Key);
                            // A list or array in a field is assigned as is, so the copy shares it
                            // with the original. Unity gives the copy its own.
                            field.SetValue(pair.Value, value is Object o && copies.TryGetValue(o, out var copy) ? copy : value);
                        }
                    }
                }
            }

            GameObject.Change(root, () =>
            {
                root.transform.SetParent(parent);
                GameObject.s_scene.AddRange(root.Tree());
            });
            return (T)copies[original];
        }

        private static GameObject Copy(GameObject source, Dictionary<Object, Object> copies)
        {
            // Every copy keeps its source's name. Unity names the instantiated root "name(Clone)".
            var go = new GameObject(source.name, false);
            go.SetActive(source.activeSelf);
            copies[source] = go;
            foreach (var component in source.m_components)
            {
                copies[component] = go.Attach((Component)Activator.CreateInstance(component.GetType(), true));
            }
            foreach (var child in source.transform.m_children)
            {
                Copy(child.gameObject, copies).transform.SetParent(go.transform);
            }

            return go;
        }

        /// <summary>
        /// Takes the object out of the scene at once, then sends OnDisable and OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // A Transform passed here is removed like any other component, after which transform
            // reads whatever component is now first, or throws. Unity refuses to destroy a
            // Transform and logs an error instead.
            if (obj is Component component)
            {
                var wasActive = component is Behaviour b && b.isActiveAndEnabled;
                component.gameObject.m_components.Remove(component);
                if (wasActive)
                {
                    component.Send("OnDisable");
                }
                component.Send("OnDestroy");
                component.m_destroyed = true;
                return;
            }

            var root = (GameObject)obj;
            var tree = root.Tree().ToList();
            GameObject.Change(root, () =>
            {
                root.transform.m_parent?.m_children.Remove(root.transform);
                root.transform.m_parent = null;
                tree.ForEach(go => GameObject.s_scene.Remove(go));
            });
            foreach (var go in tree)
            {
                foreach (var c in go.m_components)
                {
                    c.Send("OnDestroy");
                    c.m_destroyed = true;
                }
                go.m_destroyed = true;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_scene = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_activeSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        /// <summary>
        /// An asset (a loaded prefab) is created outside the scene.
        /// </summary>
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            Attach(new Transform());
            if (inScene)
            {
                s_scene.Add(this);
            }
        }

        public Transform transform => (Transform)m_components[0];
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && s_scene.Contains(this) && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            Change(this, () => m_activeSelf = value);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.m_Type0) == null)
                {
                    AddComponent(required.m_Type0);
                }
            }

            Component component = null;
            // Only OnEnable is sent here, through Change. Unity sends Awake before OnEnable when a
            // component is added to an active object or instantiated.
            Change(this, () => component = Attach((Component)Activator.CreateInstance(type, true)));
            return component;
        }

        /// <summary>
        /// A Transform replaces the current one, keeping its parent, children and local values.
        /// </summary>
        internal Component Attach(Component component)
        {
            component.m_gameObject = this;
            if (component is Transform t && m_components.Count > 0)
            {
                var old = transform;
                t.m_parent = old.m_parent;
                t.m_parent?.m_children.Insert(t.m_parent.m_children.IndexOf(old), t);
                t.m_parent?.m_children.Remove(old);
                t.m_children.AddRange(old.m_children);
                t.m_children.ForEach(child => child.m_parent = t);
                (t.localPosition, t.localRotation, t.localScale) = (old.localPosition, old.localRotation, old.localScale);
                m_components[0] = t;
                old.m_destroyed = true;
                return t;
            }

            m_components.Add(component);
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => m_components.FirstOrDefault(type.IsInstanceOfType);

        /// <summary>
        /// Calls the named method, whatever its access, on every component that has it.
        /// </summary>
        public void SendMessage(string methodName)
        {
            // A method name that no component declares is ignored silently. Unity's SendMessage by
            // default logs an error that the message has no receiver.
            foreach (var component in m_components.ToList())
            {
                component.Send(methodName);
            }
        }

        internal IEnumerable<GameObject> Tree() => new[] { this }.Concat(transform.m_children.SelectMany(child => child.gameObject.Tree()));

        /// <summary>
        /// Runs a change to the scene, then sends OnEnable or OnDisable to each behaviour below root
        /// whose active and enabled state it changed.
        /// </summary>
        internal static void Change(GameObject root, Action change)
        {
            var before = root.Tree().SelectMany(go => go.m_components).OfType<Behaviour>().ToDictionary(b => b, b => b.isActiveAndEnabled, ReferenceEqualityComparer.Instance);
            change();
            foreach (var b in root.Tree().SelectMany(go => go.m_components).OfType<Behaviour>())
            {
                if (before.GetValueOrDefault(b) != b.isActiveAndEnabled)
                {
                    b.Send(b.isActiveAndEnabled ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }
        public Transform transform => m_gameObject.transform;

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();

        /// <summary>
        /// The first T on this object or one of its parents.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            // Inactive parents are searched too. Unity's GetComponentInParent without
            // includeInactive skips components on inactive GameObjects.
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default;
        }

        internal void Send(string methodName)
        {
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    // An exception thrown by the method reaches whatever caused the message, such
                    // as SetActive or AddComponent. Unity logs exceptions from the messages it
                    // sends and carries on.
                    method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    public class Behaviour : Component
    {
        [SerializeField]
        private bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set => GameObject.Change(gameObject, () => m_enabled = value);
        }

        public bool isActiveAndEnabled => m_enabled && !m_destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs the coroutine to its end at once: each operation it yields is already done.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
                if (routine.Current is IEnumerator nested)
                {
                    StartCoroutine(nested);
                }
            }
        }
    }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        [SerializeField]
        private Vector3 m_localPosition;
        [SerializeField]
        private Quaternion m_localRotation = Quaternion.identity;
        [SerializeField]
        private Vector3 m_localScale = Vector3.one;

        public Transform parent => m_parent;
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];

        /// <summary>
        /// The descendant at a path of child names such as "Crumbs/Crumb", or null.
        /// </summary>
        public Transform Find(string path) => path.Split('/').Aggregate(this, (t, name) => t?.m_children.FirstOrDefault(c => c.gameObject.name == name));

        public virtual Vector3 localPosition
        {
            get => m_localPosition;
            set => m_localPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_localRotation;
            set => m_localRotation = value;
        }

        public Vector3 localScale
        {
            get => m_localScale;
            set => m_localScale = value;
        }

        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        /// <summary>
        /// Keeps the local values, as Unity does with worldPositionStays false.
        /// </summary>
        public void SetParent(Transform parent)
        {
            GameObject.Change(gameObject, () =>
            {
                m_parent?.m_children.Remove(this);
                m_parent = parent;
                m_parent?.m_children.Add(this);
            });
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            var local = localPosition + localRotation * Vector3.Scale(m_localScale, position);
            return m_parent == null ? local : m_parent.TransformPoint(local);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}
