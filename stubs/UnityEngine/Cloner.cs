// Stand-in for Unity's Instantiate: clones a GameObject's whole hierarchy with its components' field values.
// References to objects inside the original hierarchy are pointed at their clones; outside objects and assets stay
// shared. Scripts' fields are copied as Unity's serializer would (public or [SerializeField], of serializable
// types; lists, arrays and [Serializable] classes copied deep), the engine's own components copy all their state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool place, Vector3 pos, Quaternion rot, bool worldStays = true)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (src == null)
            {
                Object a = original.CloneAsset();
                a.name = original.name + "(Clone)";
                Engine.Call(a, "Awake", null);
                return a;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(new Same());
            GameObject root = Copy(src, map);
            root.name = src.name + "(Clone)";
            foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(map))
                if (kv.Key is Component) Fill((Component)kv.Key, (Component)kv.Value, map);
            foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(map))
                if (kv.Key is Component) ((Component)kv.Value).AfterClone((Component)kv.Key);

            Transform t = root.tr;
            if (place) { t.lp = pos; t.lr = rot; }
            else if (parent == null || worldStays) { t.lp = src.tr.position; t.lr = src.tr.rotation; t.ls = src.tr.lossyScale; }
            if (parent != null)
            {
                if (place || worldStays)
                {
                    Vector3 ps = parent.lossyScale;
                    t.lp = parent.InverseTransformPoint(t.lp);
                    t.lr = Quaternion.Inverse(parent.rotation) * t.lr;
                    t.ls = new Vector3(t.ls.x / ps.x, t.ls.y / ps.y, t.ls.z / ps.z);
                }
                t.par = parent;
                parent.children.Add(t);
            }
            // come alive: Awake and OnEnable on every active script of the clone, parents first
            root.asset = false;
            Engine.Refresh(root, false);
            return original is GameObject ? (Object)root : (Object)map[original];
        }

        static GameObject Copy(GameObject src, Dictionary<object, object> map)
        {
            GameObject g = new GameObject(src.name, true, src.tr is RectTransform ? new[] { typeof(RectTransform) } : null);
            g.on = src.on;
            g.layer = src.layer;
            g.tag = src.tag;
            map[src] = g;
            map[src.tr] = g.tr;
            g.tr.lp = src.tr.lp; g.tr.lr = src.tr.lr; g.tr.ls = src.tr.ls;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g;
                g.components.Add(n);
                map[c] = n;
                n.OnAdded();
            }
            foreach (Transform ch in src.tr.children)
            {
                GameObject cg = Copy(ch.gameObject, map);
                cg.asset = false;
                cg.tr.par = g.tr;
                g.tr.children.Add(cg.tr);
            }
            return g;
        }

        static bool Engines(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static void Fill(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Behaviour) ((Behaviour)to).enabled = ((Behaviour)from).enabled;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (Engines(t) ? !f.IsDefined(typeof(NonSerializedAttribute), false) : Serialized(f)) f.SetValue(to, Value(f.GetValue(from), map, Engines(t)));
        }

        static bool Serialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return Serializable(f.FieldType);
        }
        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]);
            if (Engines(t)) return true;
            return !t.IsGenericType && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
        }
        static bool Element(Type t) { return !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && Serializable(t); }

        // A field's value in the clone: inner objects remapped, collections and serializable classes copied.
        static object Value(object v, Dictionary<object, object> map, bool engine)
        {
            // A null field stays null in this stub, even one of a [Serializable] class type,
            // unlike Unity, whose serializer gives such a field a new instance of the class in the
            // clone.
            if (v == null || v is string || v is Type) return v;
            object m;
            if (map.TryGetValue(v, out m)) return m;
            if (v is Object) return v;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t.IsPointer) return v;
            if (t.IsValueType)
            {
                FieldInfo[] fs = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (Array.TrueForAll(fs, f => f.FieldType.IsValueType && (f.FieldType.IsPrimitive || Engines(f.FieldType)))) return v;
                object copy = v;
                foreach (FieldInfo f in fs) f.SetValue(copy, Value(f.GetValue(v), map, engine));
                return copy;
            }
            Array arr = v as Array;
            if (arr != null)
            {
                Array c = (Array)arr.Clone();
                map[v] = c;
                Type e = t.GetElementType();
                if (e.IsPrimitive || e.IsEnum || e.IsValueType && Engines(e)) return c;
                for (int i = 0; i < c.Length; i++) c.SetValue(Value(arr.GetValue(i), map, engine), i);
                return c;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)v, c = (IList)Activator.CreateInstance(t);
                map[v] = c;
                foreach (object o in src) c.Add(Value(o, map, engine));
                return c;
            }
            if (typeof(Delegate).IsAssignableFrom(t) || !(t.IsDefined(typeof(SerializableAttribute), false) || Engines(t)) || t.Namespace != null && t.Namespace.StartsWith("System")) return v;
            object n = Engines(t) ? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t) : Activator.CreateInstance(t, true);
            // This stub keeps one copy for each original object, so two fields that share one
            // [Serializable] instance, or a cycle of them, still share that copy in the clone.
            // Unity's serializer writes such instances inline, so each field gets its own copy.
            map[v] = n;
            // Inside a [Serializable] class, this stub copies private fields without
            // [SerializeField] and fields of types Unity cannot serialize. Unity copies only the
            // public or [SerializeField] fields of serializable types and leaves the rest at their
            // defaults.
            for (Type x = t; x != null && x != typeof(object); x = x.BaseType)
                foreach (FieldInfo f in x.GetFields(Fields))
                    if (!f.IsLiteral && (engine || Engines(x) || !f.IsDefined(typeof(NonSerializedAttribute), false))) f.SetValue(n, Value(f.GetValue(v), map, engine));
            return n;
        }

        class Same : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object o) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o); }
        }
    }
}
