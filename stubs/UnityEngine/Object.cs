// Stand-in for Unity's object model: Object (destroyed objects compare equal to null), GameObject, Component,
// Behaviour, MonoBehaviour (coroutines, messages), ScriptableObject, and the inspector attributes the scripts carry.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        static int nextId;
        internal bool destroyed;
        internal int id = ++nextId;
        string objName = "";
        public virtual string name { get { return objName; } set { objName = value ?? ""; } }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && destroyed; }
        public override int GetHashCode() { return id; }

        static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = Dead(a), bn = Dead(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !Dead(o); }

        // Shallow copy for assets (materials, meshes...); GameObjects and components clone their hierarchy.
        internal virtual Object CloneAsset() { Object o = (Object)MemberwiseClone(); o.id = ++nextId; return o; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            T t = (T)Cloner.Clone(original, parent, false, Vector3.zero, Quaternion.identity, worldPositionStays);
            return t;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, true, position, rotation);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, true, position, rotation);
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!Dead(obj)) Engine.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (!Dead(obj)) Engine.DestroyNow(obj); }
        /// <summary>
        /// allowAssets is ignored and assets are destroyed like any object; Unity refuses to
        /// destroy an asset unless allowAssets is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowAssets) { DestroyImmediate(obj); }
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj is Component ? ((Component)obj).gameObject : null);
            if (go != null) go.transform.root.gameObject.keep = true;
        }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { Object[] a = FindObjectsOfType(type); return a.Length > 0 ? a[0] : null; }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            Object[] a = FindObjectsOfType(typeof(T));
            T[] r = new T[a.Length];
            for (int i = 0; i < a.Length; i++) r[i] = (T)a[i];
            return r;
        }
        // Active scene objects only, as Unity's.
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> r = new List<Object>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) r.Add(go);
                foreach (Component c in go.components) if (type.IsInstanceOfType(c) && !c.destroyed) r.Add(c);
            }
            return r.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool on = true, asset, keep;
        int objLayer;
        string objTag = "Untagged";

        public GameObject() : this("GameObject") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] types) : this(name, false, types) { }
        internal GameObject(string name, bool asAsset, Type[] types)
        {
            this.name = name;
            asset = asAsset;
            bool rect = types != null && Array.IndexOf(types, typeof(RectTransform)) >= 0;
            tr = rect ? new RectTransform() : new Transform();
            tr.go = this;
            components.Add(tr);
            Engine.Register(this);
            if (types != null) foreach (Type t in types) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return on; } }
        public bool activeInHierarchy { get { return on && (tr.parent == null || tr.parent.gameObject.activeInHierarchy); } }
        internal bool IsAsset { get { return tr.root.gameObject.asset; } }
        internal bool Alive { get { return !destroyed && activeInHierarchy && !IsAsset; } }
        [Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        /// <summary>
        /// Any int is stored here; Unity logs an error for a layer outside 0 to 31 and does not set
        /// it.
        /// </summary>
        public int layer { get { return objLayer; } set { objLayer = value; } }
        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get { return objTag; } set { objTag = value; } }
        public bool CompareTag(string t) { return objTag == t; }
        /// <summary>
        /// Always returns the active scene; Unity returns the scene the object actually belongs to,
        /// such as the DontDestroyOnLoad scene for kept objects.
        /// </summary>
        public UnityEngine.SceneManagement.Scene scene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene(); } }

        public void SetActive(bool value)
        {
            if (on == value) return;
            bool was = Alive;
            on = value;
            Engine.Refresh(this, was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(tr is RectTransform)) return Transform.MakeRect(this);
            if (type == typeof(Transform) || type == typeof(RectTransform)) return tr;
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            c.name = name;
            components.Add(c);
            c.OnAdded();
            if (c is MonoBehaviour) { if (Alive) Engine.Awaken((MonoBehaviour)c); }
            else Engine.SyncAlive(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in components) if (c.GetType().Name == type && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>() { return Collect<T>(false, true, false).ToArray(); }
        public Component[] GetComponents(Type type)
        {
            List<Component> r = new List<Component>();
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) r.Add(c);
            return r.ToArray();
        }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> l = Collect<T>(true, includeInactive, false);
            return l.Count > 0 ? l[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(true, includeInactive, false).ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { result.Clear(); result.AddRange(Collect<T>(true, includeInactive, false)); }
        public T GetComponentInParent<T>()
        {
            List<T> l = Collect<T>(false, false, true);
            return l.Count > 0 ? l[0] : default(T);
        }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return Collect<T>(false, includeInactive, true).ToArray(); }

        // Depth-first over self then children (or self then parents); inactive objects skipped unless asked for.
        internal List<T> Collect<T>(bool children, bool includeInactive, bool parents)
        {
            List<T> r = new List<T>();
            if (parents)
            {
                for (Transform t = tr; t != null; t = t.parent)
                    if (includeInactive || t.gameObject.activeInHierarchy) AddOwn(t.gameObject, r);
                return r;
            }
            Walk(this, r, children, includeInactive);
            return r;
        }
        static void Walk<T>(GameObject g, List<T> r, bool children, bool includeInactive)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            AddOwn(g, r);
            if (children) foreach (Transform c in g.tr.children.ToArray()) Walk(c.gameObject, r, true, includeInactive);
        }
        static void AddOwn<T>(GameObject g, List<T> r)
        {
            foreach (Component c in g.components) if (c is T && !c.destroyed) r.Add((T)(object)c);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool got = false;
            if (activeInHierarchy)
                foreach (Component c in components.ToArray())
                    if (c is MonoBehaviour && !c.destroyed && Engine.Send(c, methodName, value)) got = true;
            if (!got && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int s = path.IndexOf('/');
                foreach (GameObject g in Engine.SceneObjects())
                    if (g.tr.parent == null && g.name == path.Substring(0, s) && g.activeInHierarchy)
                    {
                        Transform t = g.tr.Find(path.Substring(s + 1));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            foreach (GameObject g in Engine.SceneObjects()) if (g.name == name && g.activeInHierarchy) return g;
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go == null ? null : go.transform; } }
        public override string name { get { return go == null ? base.name : go.name; } set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public bool CompareTag(string t) { return go.CompareTag(t); }
        internal bool alive;
        // Called once the component sits on its GameObject (before any Awake): stand-ins set up their state here.
        internal virtual void OnAdded() { }
        // Engine components (not scripts): their object came alive (active in the scene) or stopped being so,
        // incl. when added to or cloned onto an alive object, and before destroy.
        internal virtual void OnAliveChanged(bool alive) { }
        // Called on destroy, and on a clone once Instantiate has copied the original's fields into it.
        internal virtual void OnRemoved() { }
        internal virtual void AfterClone(Component original) { }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public Component GetComponent(string type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { go.GetComponentsInChildren(includeInactive, result); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>() { return go.GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return go.GetComponentsInParent<T>(includeInactive); }
        public void SendMessage(string methodName) { go.SendMessage(methodName); }
        public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour) Engine.Sync((MonoBehaviour)this);
                else OnEnabledChanged();
            }
        }
        internal virtual void OnEnabledChanged() { }
        public bool isActiveAndEnabled { get { return on && go != null && go.Alive; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awakened, started, live;


        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.Alive)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Engine.StartRoutine(this, routine);
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            object r = Engine.Call(this, methodName, value);
            Coroutine c = StartCoroutine((IEnumerator)r);
            if (c != null) c.methodName = methodName;
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { Engine.StopRoutines(this, c => c.Root == routine); }
        public void StopCoroutine(string methodName) { Engine.StopRoutines(this, c => c.methodName == methodName); }
        public void StopAllCoroutines() { Engine.StopRoutines(this, c => true); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type t)
        {
            ScriptableObject s = (ScriptableObject)Activator.CreateInstance(t, true);
            Engine.Call(s, "Awake", null);
            Engine.Call(s, "OnEnable", null);
            return s;
        }
    }

    // Inspector attributes: they only carry what the editor would show.
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    public class TextAreaAttribute : Attribute
    {
        public readonly int minLines, maxLines;
        public TextAreaAttribute() { minLines = 3; maxLines = 3; }
        public TextAreaAttribute(int minLines, int maxLines) { this.minLines = minLines; this.maxLines = maxLines; }
    }
}
