// Stand-in for the Unity engine's object model: objects that compare equal to null once destroyed,
// game objects with components and a transform hierarchy, Awake on creation, cloning, and the
// registry of live objects that FindObjectOfType, scene loads and the frame loop walk.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name = "";
        internal bool Destroyed;

        public string name
        {
            get { return this is Component c && (object)c.gameObject != null ? c.gameObject.name : _name; }
            set { if(this is Component c && (object)c.gameObject != null) c.gameObject.name = value; else _name = value; }
        }

        private static bool IsNull(Object o) => (object)o == null || o.Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if(IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj)
        {
            // Destruction happens at once here: the object compares equal to null and leaves its
            // lists straight away. Unity's Destroy waits until after the current Update loop.
            if(IsNull(obj)) return;
            if(obj is GameObject go)
            {
                go.DestroyTree();
                return;
            }
            obj.Destroyed = true;
            if(obj is Component component) component.gameObject.Components.Remove(component);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Marks the root of the object's hierarchy. Unity honours DontDestroyOnLoad only for a
            // root object or a component on one, and warns otherwise.
            if(go != null) go.transform.Root().gameObject.KeptOverLoads = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.Live.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.Components.OfType<T>()).ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if(original is GameObject go) return (T)(Object)GameObject.Clone(go);
            if(original is Component component)
            {
                GameObject copy = GameObject.Clone(component.gameObject);
                return (T)(Object)copy.GetComponent(component.GetType());
            }
            throw new ArgumentException("Only game objects and components can be instantiated");
        }

        internal Object ShallowCopy() => (Object)MemberwiseClone();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        internal bool KeptOverLoads;
        private bool _active = true;

        public Transform transform { get; private set; }

        public GameObject(string name, params Type[] components) : this(name, typeof(RectTransform).IsAssignableFrom(components.FirstOrDefault() ?? typeof(object)))
        {
            foreach(Type type in components)
            {
                // A RectTransform listed after the first type is skipped here, leaving a plain
                // Transform. Unity swaps in a RectTransform wherever it is listed.
                if(!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        private GameObject(string name, bool rect)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            Components.Add(transform);
            Live.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && !Destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            _active = value;
            if(activeInHierarchy) AwakeTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Components.Add(component);
            // Only Awake runs here; Unity follows it with OnEnable for an enabled behaviour.
            if(activeInHierarchy) component.CallAwake();
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => Components.FirstOrDefault(type.IsInstanceOfType);

        internal void AwakeTree()
        {
            foreach(Component component in Components.ToArray()) component.CallAwake();
            foreach(Transform child in transform.Children.ToArray())
            {
                if(child.gameObject.activeSelf) child.gameObject.AwakeTree();
            }
        }

        internal void DestroyTree()
        {
            foreach(Transform child in transform.Children.ToArray()) child.gameObject.DestroyTree();
            foreach(Component component in Components) component.Destroyed = true;
            Destroyed = true;
            transform.parent?.Children.Remove(transform);
            Live.Remove(this);
        }

        // Clones a game object with its components and children, as Instantiate does: references
        // into the cloned tree point at the copies, lists and arrays are copied, and the copies wake.
        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(original, null, map);
            copy.name = original.name + "(Clone)";
            foreach(Object clone in map.Values.ToArray())
            {
                if(clone is Component component && !(clone is Transform)) Remap(component, map);
            }
            if(copy.activeInHierarchy) copy.AwakeTree();
            return copy;
        }

        private static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, original.transform is RectTransform) { _active = original._active };
            map[original] = copy;
            copy.transform.CopyLayout(original.transform);
            map[original.transform] = copy.transform;
            if(parent != null) copy.transform.SetParent(parent, false);
            foreach(Component component in original.Components)
            {
                if(component is Transform) continue;
                // Every field is copied memberwise here, private and unserialised ones too.
                // Unity's Instantiate carries over only serialised fields.
                var clone = (Component)component.ShallowCopy();
                clone.gameObject = copy;
                clone.Awoken = false;
                copy.Components.Add(clone);
                map[component] = clone;
            }
            foreach(Transform child in original.transform.Children) CloneTree(child.gameObject, copy.transform, map);
            return copy;
        }

        private static void Remap(Component component, Dictionary<Object, Object> map)
        {
            for(Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach(FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(component);
                    if(value is Object o && map.TryGetValue(o, out Object mapped))
                    {
                        field.SetValue(component, mapped);
                    }
                    else if(value is Array array)
                    {
                        var copied = (Array)array.Clone();
                        for(int i = 0; i < copied.Length; i++)
                        {
                            if(copied.GetValue(i) is Object item && map.TryGetValue(item, out Object m)) copied.SetValue(m, i);
                        }
                        field.SetValue(component, copied);
                    }
                    else if(value is IList list && value.GetType().IsGenericType)
                    {
                        var copied = (IList)Activator.CreateInstance(value.GetType());
                        foreach(object item in list) copied.Add(item is Object o2 && map.TryGetValue(o2, out Object m) ? m : item);
                        field.SetValue(component, copied);
                    }
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal bool Awoken;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for(Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if(found != null) return found;
            }
            return default;
        }

        // Unity calls a behaviour's Awake once, when its object is first active.
        internal void CallAwake()
        {
            if(Awoken) return;
            Awoken = true;
            Invoke("Awake");
        }

        internal void Invoke(string method)
        {
            for(Type type = GetType(); type != typeof(Component); type = type.BaseType)
            {
                MethodInfo info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if(info != null)
                {
                    try
                    {
                        info.Invoke(this, null);
                    }
                    catch(TargetInvocationException e)
                    {
                        // Awake's exception reaches whoever triggered the wake, such as
                        // AddComponent or SetActive. Unity logs it and carries on.
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    return;
                }
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }
}
