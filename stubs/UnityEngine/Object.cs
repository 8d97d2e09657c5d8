// Stand-in for Unity's UnityEngine.Object (no registry serves UnityEngine): names, ids, Unity null semantics, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }
        /// <summary>
        /// Ids count up from 1 here, while Unity gives objects made at run time negative ids.
        /// </summary>
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // A destroyed Object equals null and is false, as in Unity.
        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is null ? IsNull(this) : other is Object o && this == o;
        public override int GetHashCode() => id;

        public static Object Instantiate(Object original) => Clone(original, false, default(Vector3), default(Quaternion));
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, true, position, rotation);

        // Queued; Host carries it out at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj))
            {
                Host.toDestroy.Add(obj);
            }
        }

        // ---- cloning ----

        static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                // Unity also instantiates other Objects, such as ScriptableObjects and materials,
                // but this stub throws for them.
                throw new ArgumentException("Instantiate supports GameObjects and Components only: " + original);
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(source, null, map);
            root.name = source.name + "(Clone)";
            root.transform.localPosition = placed ? position : source.transform.position;
            root.transform.localRotation = placed ? rotation : source.transform.rotation;
            foreach (var pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            if (!Host.holding && root.Live)
            {
                Host.ActivateTree(root);
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            Transform st = source.transform;
            var go = new GameObject(source.name);
            go.tag = source.tag;
            go.layer = source.layer;
            go.activeSelfField = source.activeSelf;
            if (st is RectTransform srt)
            {
                var rt = (RectTransform)go.Attach(new RectTransform());
                rt.rect = srt.rect;
                rt.offsetMin = srt.offsetMin;
                rt.offsetMax = srt.offsetMax;
            }
            Transform t = go.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (!(parent is null))
            {
                t.parentT = parent;
                parent.children.Add(t);
            }
            map[source] = go;
            map[st] = t;
            foreach (Component c in source.comps)
            {
                if (!(c is Transform))
                {
                    map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
                }
            }
            foreach (Transform child in st.children)
            {
                CloneTree(child.gameObject, t, map);
            }
            return go;
        }

        // Serialized fields of scripts (public or [SerializeField]); every field of an engine component (this assembly).
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b)
            {
                ((Behaviour)to).enabledField = b.enabled;
            }
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                CopyDeclaredFields(t, from, to, map);
            }
        }

        static void CopyDeclaredFields(Type t, object from, object to, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            bool engine = t.Assembly == typeof(Object).Assembly;
            foreach (FieldInfo f in t.GetFields(flags))
            {
                bool visible = engine || f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                if (visible && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && Serializable(f.FieldType))
                {
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static bool Serializable(Type t)
        {
            // Every value type passes here, while Unity's serializer skips structs without
            // [Serializable] (its own built-in ones aside) and nullable types, so such fields
            // reach clones here but are reset in Unity.
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(t.GetGenericArguments()[0]);
            }
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false)
                && t.Assembly != typeof(object).Assembly && !typeof(IEnumerable).IsAssignableFrom(t)
                && !typeof(Delegate).IsAssignableFrom(t);
        }

        // Arrays and lists are new containers; Objects inside the cloned hierarchy point at their copies; a [Serializable] class
        // is copied by value (its serialized fields only, as Unity's serializer does); anything else is shared.
        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out Object copy) ? copy : o;
            }
            if (value is Array array)
            {
                Array result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    result.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return result;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var result = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    result.Add(CopyValue(item, map));
                }
                return result;
            }
            // A null field stays null here, while Unity's serializer gives a clone a new instance
            // of a [Serializable] class field that was null. The copy also keeps the value's
            // runtime type, where Unity keeps only the declared type's fields.
            if (value != null && value.GetType().IsClass && !(value is string) && Serializable(value.GetType()))
            {
                Type type = value.GetType();
                object result = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                for (Type t = type; t != typeof(object); t = t.BaseType)
                {
                    CopyDeclaredFields(t, value, result, map);
                }
                return result;
            }
            return value;
        }
    }
}
