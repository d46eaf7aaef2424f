// Stand-in for UnityEngine.GameObject: components, activation (Awake/OnEnable/OnDisable), tags, layers, lookup, hierarchy cloning.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;
        internal bool inScene;
        bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        GameObject(string name, bool register, Type transformType = null)
        {
            this.name = name;
            var t = (Transform)Activator.CreateInstance(transformType ?? typeof(Transform), true);
            t.gameObject = this;
            components.Add(t);
            inScene = register;
            if (register)
            {
                Engine.objects.Add(this);
            }
        }

        internal static GameObject CreateAsset(string name)
        {
            return new GameObject(name, false);
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is accepted here, while Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            Engine.RefreshHierarchy(transform);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(r.m_Type0) == null)
                {
                    AddComponent(r.m_Type0);
                }
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return transform.ReplaceWith(componentType);
            }
            Component c = CreateComponent(componentType);
            c.OnAdded();
            if (c is MonoBehaviour b && inScene)
            {
                Engine.Refresh(b);
            }
            return c;
        }

        internal Component CreateComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b && inScene)
            {
                Engine.behaviours.Add(b);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && IsAlive(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t && IsAlive(c))
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(transform, includeInactive, list);
            return list.ToArray();
        }

        static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return;
            }
            list.AddRange(t.gameObject.GetComponents<T>());
            for (int i = 0; i < t.childCount; i++)
            {
                CollectInChildren(t.GetChild(i), includeInactive, list);
            }
        }

        /// <summary>
        /// A name that begins with '/' matches nothing here, since both branches need the slash
        /// past index 0, whereas Unity reads it as a path from a root object.
        /// </summary>
        public static GameObject Find(string name)
        {
            int slash = name.IndexOf('/');
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (slash < 0 && go.name == name)
                {
                    return go;
                }
                if (slash > 0 && go.transform.parent == null && go.name == name.Substring(0, slash))
                {
                    Transform t = go.transform.Find(name.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        internal override void DestroyNow()
        {
            // Kept before the components go: the Transform is one of them.
            Transform t = transform;
            for (int i = t.childCount - 1; i >= 0; i--)
            {
                t.GetChild(i).gameObject.DestroyNow();
            }
            for (int i = components.Count - 1; i >= 0; i--)
            {
                components[i].DestroyNow();
            }
            if (t.parent != null)
            {
                t.parent.children.Remove(t);
            }
            Engine.objects.Remove(this);
            base.DestroyNow();
        }

        internal GameObject CloneHierarchy(Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name, true, transform.GetType());
            copy.tag = tag;
            copy.layer = layer;
            copy.active = active;
            map[this] = copy;
            map[transform] = copy.transform;
            CopyFields(transform, copy.transform);
            copy.transform.parentTransform = null;
            copy.transform.children = new List<Transform>();
            if (parent != null)
            {
                copy.transform.parentTransform = parent;
                parent.children.Add(copy.transform);
            }
            foreach (Component c in components.ToArray())
            {
                if (c is Transform || !IsAlive(c))
                {
                    continue;
                }
                Component cc = copy.CreateComponent(c.GetType());
                map[c] = cc;
                CopyFields(c, cc);
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.CloneHierarchy(copy.transform, map);
            }
            return copy;
        }

        /// <summary>
        /// Public fields are copied even when marked NonSerialized, which Unity's Instantiate
        /// skips. Plain serializable class values other than arrays, generic lists and events are
        /// shared by reference, where Unity gives the clone its own copy.
        /// </summary>
        static void CopyFields(Component from, Component to)
        {
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engineType || f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                    {
                        f.SetValue(to, CopyValue(f.GetValue(from)));
                    }
                }
            }
            if (from is Behaviour b)
            {
                ((Behaviour)to).enabledFlag = b.enabledFlag;
            }
        }

        static object CopyValue(object value)
        {
            // A UnityEvent comes back as a new empty event, which drops persistent listeners that
            // Unity's Instantiate would copy to the clone.
            if (value is Events.UnityEventBase)
            {
                return Activator.CreateInstance(value.GetType(), true);
            }
            if (value is Array a)
            {
                return a.Clone();
            }
            if (value is System.Collections.IList list && value.GetType().IsGenericType)
            {
                return Activator.CreateInstance(value.GetType(), list);
            }
            return value;
        }

        internal void RemapAndWake(Dictionary<Object, Object> map)
        {
            foreach (Object o in map.Values)
            {
                if (o is Component c)
                {
                    Remap(c, map);
                }
            }
            Engine.RefreshHierarchy(transform);
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(c);
                    if (v is Object o && map.TryGetValue(o, out Object mapped))
                    {
                        f.SetValue(c, mapped);
                    }
                    else if (v is System.Collections.IList list && !(v is string))
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i] is Object e && map.TryGetValue(e, out Object m))
                            {
                                list[i] = m;
                            }
                        }
                    }
                }
            }
        }
    }
}
