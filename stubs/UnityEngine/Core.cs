// Stand-in for the Unity engine's object model: objects, game objects, components, transforms,
// behaviours with their messages and coroutines, Instantiate's copying and Destroy. No renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string _name;

        public virtual string name { get { return _name; } set { _name = value; } }

        internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public static implicit operator bool(Object o) { return Alive(o); }

        public static bool operator ==(Object a, Object b)
        {
            bool aliveA = Alive(a), aliveB = Alive(b);
            if (!aliveA || !aliveB) return aliveA == aliveB;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !Alive(this); }

        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        /// <summary>
        /// Returns only the name; Unity's Object.ToString also adds the type in parentheses, such
        /// as "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, null, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, null, null); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, null, position, rotation); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, position, rotation); }

        public static void Destroy(Object obj)
        {
            if (Alive(obj)) Engine.pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var go in Engine.objects)
            {
                if (!go.activeInHierarchy) continue;
                if (go is T found) return found;
                foreach (var c in go.components)
                    if (c is T t && Alive(c)) return t;
            }
            return null;
        }
    }

    public class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal Transform _transform;
        [NonSerialized] internal bool _activeSelf = true;
        [NonSerialized] internal bool live;
        public string tag = "Untagged";

        public GameObject() : this("GameObject") { }

        public GameObject(string name, params Type[] componentTypes)
        {
            this.name = name;
            live = !Engine.MakingTemplates;
            bool rect = componentTypes.Contains(typeof(RectTransform));
            _transform = rect ? new RectTransform() : new Transform();
            _transform._go = this;
            components.Add(_transform);
            if (live) Engine.objects.Add(this);
            foreach (var t in componentTypes)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy { get { return _activeSelf && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Engine.Reconcile(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (_transform is RectTransform r) return r;
                var rect = new RectTransform();
                rect.CopyFrom(_transform);
                components[components.IndexOf(_transform)] = rect;
                _transform = rect;
                return rect;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = this;
            components.Add(c);
            Engine.Reconcile(this);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c) && Alive(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() { return components.Where(c => c is T && Alive(c)).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components)
                if (c is T t && Alive(c)) found.Add(t);
            foreach (var child in go._transform.children.ToArray())
                Collect(child.gameObject, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            // Walks up from this object whatever its active state; Unity's GetComponentInParent
            // without includeInactive skips components on inactive game objects.
            for (var t = _transform; t != null; t = t._parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            // The leading slash is trimmed and the first name is matched against every live
            // object, roots and children alike, so "/Panel" also finds a child named Panel; in
            // Unity a leading slash limits the match to root objects.
            var parts = name.Trim('/').Split('/');
            foreach (var go in Engine.objects)
            {
                if (go.name != parts[0] || !go.activeInHierarchy) continue;
                if (parts.Length == 1) return go;
                var found = go._transform.Find(string.Join("/", parts.Skip(1)));
                if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // Any tag string is accepted and one no object carries gives null; Unity throws a
            // UnityException when the tag is not defined in its tag manager.
            return Engine.objects.FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _go;

        public GameObject gameObject { get { return _go; } }
        public Transform transform { get { return _go._transform; } }
        public override string name { get { return _go.name; } set { _go.name = value; } }
        public string tag { get { return _go.tag; } set { _go.tag = value; } }

        public T GetComponent<T>() { return _go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _go.GetComponent(type); }
        public T[] GetComponents<T>() { return _go.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return _go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return _go.GetComponentInParent<T>(); }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        /// <summary>
        /// A plain field that is not combined with the parent's rotation; in Unity rotation is the
        /// world rotation, built from localRotation and every parent.
        /// </summary>
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Vector3 position
        {
            // World position is the sum of local positions up the chain, ignoring parents'
            // rotation and scale, which Unity applies: a parent at (10,0,0) scaled 2 with a child
            // at local (1,0,0) gives (11,0,0) here and (12,0,0) in Unity.
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var world = position;
            if (_parent != null) _parent.children.Remove(this);
            _parent = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays) position = world;
            Engine.Reconcile(gameObject);
        }

        internal void CopyFrom(Transform other)
        {
            _go = other._go;
            _parent = other._parent;
            children = other.children;
            foreach (var child in children) child._parent = this;
            if (_parent != null) _parent.children[_parent.children.IndexOf(other)] = this;
            localPosition = other.localPosition;
            rotation = other.rotation;
            localScale = other.localScale;
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part && Alive(c));
                if (current == null) return null;
            }
            return current;
        }

        public void Rotate(Vector3 axis, float angle) { rotation = rotation * Quaternion.AngleAxis(angle, axis); }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);

        /// <summary>
        /// Always centred, as with a pivot of (0.5, 0.5): sizeDelta (100,100) gives x -50, y -50,
        /// width 100, height 100; Unity's rect moves with the pivot.
        /// </summary>
        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool awoken, started, enabledCalled;
        [SerializeField] private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Engine.Reconcile(gameObject);
            }
        }

        public bool isActiveAndEnabled { get { return Alive(this) && _enabled && gameObject.activeInHierarchy; } }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float waitLeft;
        internal bool done;
        internal int yieldedFrame;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this };
            co.stack.Push(routine);
            Engine.coroutines.Add(co);
            Engine.Advance(co);
            return co;
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var method = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            var routine = (IEnumerator)method.Invoke(this, value == null ? null : new[] { value });
            return StartCoroutine(routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Sends neither Awake nor OnEnable, which Unity calls on a newly created ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)Activator.CreateInstance(typeof(T), true); }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute { }
    /// <summary>
    /// The required type is ignored, so AddComponent adds nothing extra; Unity adds a missing
    /// required component along with the one being added.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    /// <summary>Copies an object, or a game object with its hierarchy, as Instantiate does.</summary>
    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original is ScriptableObject)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var sourceGo = original is Component comp ? comp.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>();
            var root = CloneTree(sourceGo, map);
            foreach (var pair in map)
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map);
            root.name = sourceGo.name + "(Clone)";
            root._transform.localPosition = sourceGo._transform.localPosition;
            if (parent != null)
            {
                root._transform._parent = parent;
                parent.children.Add(root._transform);
            }
            if (position.HasValue) root._transform.position = position.Value;
            if (rotation.HasValue) root._transform.rotation = rotation.Value;
            Engine.Reconcile(root);
            return (Object)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var dst = new GameObject(src.name) { tag = src.tag, _activeSelf = src._activeSelf };
            if (!dst.live)
            {
                dst.live = true;
                Engine.objects.Add(dst);
            }
            if (src._transform is RectTransform srcRect)
            {
                var rect = (RectTransform)dst.AddComponent(typeof(RectTransform));
                rect.sizeDelta = srcRect.sizeDelta;
            }
            dst._transform.localPosition = src._transform.localPosition;
            dst._transform.rotation = src._transform.rotation;
            dst._transform.localScale = src._transform.localScale;
            map[src] = dst;
            map[src._transform] = dst._transform;
            foreach (var c in src.components)
            {
                if (c is Transform || !Object.Alive(c)) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._go = dst;
                dst.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src._transform.children)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy._transform._parent = dst._transform;
                dst._transform.children.Add(childCopy._transform);
            }
            return dst;
        }

        private static readonly Assembly EngineAssembly = typeof(Cloner).Assembly;

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var type = src.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsNotSerialized || field.IsInitOnly) continue;
                    var engineOwned = type.Assembly == EngineAssembly;
                    if (!engineOwned && !((field.IsPublic && field.GetCustomAttribute<NonSerializedAttribute>() == null) || field.GetCustomAttribute<SerializeField>() != null)) continue;
                    if (!engineOwned && !Serializable(field.FieldType)) continue;
                    field.SetValue(dst, Map(field.GetValue(src), map, engineOwned));
                }
            }
        }

        private static bool Serializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return Serializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(type.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface) return false;
            return type.IsValueType || type.IsSerializable || type.Assembly == EngineAssembly;
        }

        private static object Map(object value, Dictionary<object, object> map, bool engineOwned)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (var i = 0; i < array.Length; i++) copy.SetValue(Map(array.GetValue(i), map, engineOwned), i);
                return copy;
            }
            var type = value.GetType();
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(Map(item, map, engineOwned));
                return copy;
            }
            if (value is IDictionary dictionary)
            {
                // Dictionaries pass the Serializable check, so a clone gets a shallow copy of the
                // entries; Unity does not serialize dictionaries, so its clone keeps whatever the
                // field initializer assigned.
                var copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in dictionary) copy[entry.Key] = entry.Value;
                return copy;
            }
            if (value is ICloneableEvent unityEvent) return unityEvent.CloneEvent();
            // Any other value, such as an instance of a plain Serializable class, is shared by
            // reference between original and clone; Unity serializes such fields by value, so its
            // clone gets its own copy.
            return value;
        }
    }

    internal interface ICloneableEvent { object CloneEvent(); }
}
