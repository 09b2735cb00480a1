/*
 * Stand-in for Unity's object model (not Unity's code): Object, GameObject, Component, Behaviour,
 * MonoBehaviour and the inspector attributes, written from the calls the game's scripts make. A
 * destroyed object equals null; Instantiate copies serialized fields and points references inside
 * the copied hierarchy at the copy. Engine.cs runs the lifecycle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        readonly int id = nextId++;
        internal bool destroyed;
        string objectName = string.Empty;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other) || (other == null && destroyed);
        }

        public override int GetHashCode()
        {
            return id;
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static void Destroy(Object obj)
        {
            if (obj)
            {
                Engine.QueueDestroy(obj);
            }
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go)
            {
                go.transform.root.gameObject.keepOnLoad = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static Object Instantiate(Object original)
        {
            if (original is Component component)
            {
                GameObject copy = (GameObject)Instantiate(component.gameObject);
                return copy.GetComponent(component.GetType());
            }
            if (original is GameObject go)
            {
                return Cloner.CloneHierarchy(go);
            }
            return Cloner.CopyObject(original);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.Components.Where(c => c is T && c.gameObject.activeInHierarchy).Cast<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool keepOnLoad;

        public Transform transform { get; private set; }
        public string tag = "Untagged";

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            bool rect = types.Contains(typeof(RectTransform));
            transform = rect ? new RectTransform() : new Transform();
            transform.Attach(this);
            components.Add(transform);
            Engine.Register(this);
            foreach (Type t in types)
            {
                if (t != typeof(RectTransform) && t != typeof(Transform))
                {
                    AddComponent(t);
                }
            }
        }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy
        {
            get
            {
                return activeSelfValue && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
            }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            if (activeInHierarchy != wasActive)
            {
                Engine.ActiveChanged(this, activeInHierarchy);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.Attach(this);
            Cloner.FillSerializedDefaults(c);
            components.Add(c);
            Engine.Register(c);
            if (activeInHierarchy)
            {
                Engine.Awaken(c);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        }

        public Component GetComponent(string type)
        {
            return components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return;
            }
            found.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t)
            {
                Collect(child, includeInactive, found);
            }
        }

        public static GameObject Find(string name)
        {
            // Matches the name exactly. Unity's GameObject.Find also reads '/' as a path separator
            // through the hierarchy, but this stub does not.
            return Engine.GameObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        GameObject owner;

        internal void Attach(GameObject go)
        {
            owner = go;
        }

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return owner?.transform; } }

        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            set { if (owner != null) { owner.name = value; } else { base.name = value; } }
        }

        public string tag { get { return owner.tag; } }

        public T GetComponent<T>()
        {
            return owner == null ? default(T) : owner.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField]
        bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            // Only the flag changes here. Unity also calls OnEnable or OnDisable when the value
            // flips on an active object, and this setter never does.
            set { enabledValue = value; }
        }
    }

    public class Coroutine
    {
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.StopCoroutine(this, routine);
        }
    }

    /// <summary>
    /// What Unity's serializer does for Instantiate and for a scene's objects: copies public and
    /// [SerializeField] fields, deep-copies lists, arrays, curves and [Serializable] classes, and
    /// fills null serializable fields with empty values.
    /// </summary>
    internal static class Cloner
    {
        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute)))
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField));
        }

        static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f))
                    {
                        yield return f;
                    }
                }
            }
        }

        static bool IsSerializableClass(Type t)
        {
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t)
                && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null;
        }

        public static void FillSerializedDefaults(object target)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null)
                {
                    continue;
                }
                Type t = f.FieldType;
                if (t == typeof(string))
                {
                    f.SetValue(target, string.Empty);
                }
                else if (t.IsArray && t.GetArrayRank() == 1)
                {
                    f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                }
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    f.SetValue(target, Activator.CreateInstance(t));
                }
                else if (t == typeof(AnimationCurve))
                {
                    f.SetValue(target, new AnimationCurve());
                }
                else if (IsSerializableClass(t))
                {
                    object inner = Activator.CreateInstance(t);
                    FillSerializedDefaults(inner);
                    f.SetValue(target, inner);
                }
            }
        }

        public static GameObject CloneHierarchy(GameObject original)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            if (copy.activeInHierarchy)
            {
                Engine.ActiveChanged(copy, true);
            }
            return copy;
        }

        static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(parent == null ? original.name + "(Clone)" : original.name,
                original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.activeSelfValue = false;
            copy.tag = original.tag;
            map[original] = copy;
            map[original.transform] = copy.transform;
            Transform ot = original.transform;
            copy.transform.CopyPose(ot);
            if (parent != null)
            {
                copy.transform.SetParent(parent, false);
            }
            if (ot is RectTransform or && copy.transform is RectTransform cr)
            {
                CopyFields(or, cr, map);
            }
            foreach (Component c in original.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component cc = (Component)Activator.CreateInstance(c.GetType());
                cc.Attach(copy);
                copy.components.Add(cc);
                Engine.Register(cc);
                map[c] = cc;
            }
            foreach (Transform child in ot)
            {
                if (!child.gameObject.destroyed)
                {
                    CopyTree(child.gameObject, copy.transform, map);
                }
            }
            copy.activeSelfValue = original.activeSelfValue;
            return copy;
        }

        public static Object CopyObject(Object original)
        {
            Object copy = (Object)Activator.CreateInstance(original.GetType());
            // Only serialized fields are carried over. A copied Material therefore starts with an
            // empty vectors table, because that table is readonly, whereas Unity's Instantiate
            // copies all of a material's properties.
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            Type t = value.GetType();
            if (t.IsArray)
            {
                Array a = (Array)value;
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    copy.SetValue(CopyValue(a.GetValue(i), map), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map));
                }
                return list;
            }
            if (value is AnimationCurve curve)
            {
                return new AnimationCurve(curve.keys);
            }
            if (IsSerializableClass(t))
            {
                object copy = Activator.CreateInstance(t);
                CopyFields(value, copy, map);
                return copy;
            }
            // Anything else, such as a Dictionary in a public field, comes back as the same
            // reference, so the original and the copy share it. Unity does not serialize
            // dictionaries, so its copy keeps the field's initial value instead.
            return value;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is discarded, so AddComponent adds no required component in this stub. Unity
        /// adds the required types automatically.
        /// </summary>
        public RequireComponent(Type type)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DisallowMultipleComponent : Attribute
    {
    }
}
