// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform). The engine is not rebuilt here: this holds only what the
// game's scripts and the example host call, with Unity's rules for lifetime, messages, cloning and
// the layout of rects that are not rotated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Num = System.Numerics;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        string objectName;
        internal bool destroyed;
        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object b ? this == b : o == null && !this;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(source, parent, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
            if (clone.InScene && clone.activeInHierarchy) Engine.AwakeTree(clone);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name) { tag = source.tag, active = source.active };
            if (parent) clone.transform.SetParent(parent, false);
            clone.transform.CopyLayout(source.transform);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var component in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.gameObject = clone;
                clone.components.Add(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.children) CloneTree(child.gameObject, clone.transform, map);
            return clone;
        }

        // Copies what Unity serializes: public fields, with references into the cloned hierarchy
        // pointing at the clones.
        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            for (Type type = from.GetType(); type != typeof(Component) && type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    // Only public fields are copied, so a private field marked SerializeField
                    // keeps its constructor value in the clone, while Unity copies it.
                    if (field.IsInitOnly || field.IsNotSerialized) continue;
                    field.SetValue(to, Remap(field.GetValue(from), map));
                }
            }
        }

        internal static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (map.TryGetValue(value, out object mapped)) return mapped;
            if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            if (value is Events.UnityEvent unityEvent) return unityEvent.Remapped(map);
            // Any other value, a public List or an array of non-Object elements included, is
            // shared by reference between original and clone, where Unity gives the clone its own
            // copy of a serializable list or array.
            return value;
        }

        public static void Destroy(Object o)
        {
            // Destroying a component here destroys its whole GameObject, while Unity removes only
            // that component.
            if (o) Engine.doomed.Add(o as GameObject ?? ((Component)o).gameObject);
        }

        public static void DontDestroyOnLoad(Object o)
        {
            if (o) Engine.kept.Add((o as GameObject ?? ((Component)o).gameObject).transform.Root.gameObject);
        }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        internal bool active = true;
        internal bool isPrefab;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name) : this(name, false) { }

        GameObject(string name, bool prefab)
        {
            this.name = name;
            isPrefab = prefab;
            // Every new object gets a RectTransform here, while Unity's new GameObject starts with
            // a plain Transform.
            components.Add(new RectTransform { gameObject = this });
            if (!prefab) Engine.roots.Add(this);
        }

        /// <summary>A template outside the scene: never updated or found, only cloned.</summary>
        public static GameObject Prefab(string name) => new GameObject(name, true);

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool InScene => !transform.Root.gameObject.isPrefab && !destroyed;
        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable is sent, and a first Awake waits for the
        /// next Engine.Frame, while Unity sends these at once.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T GetComponent<T>()
        {
            foreach (var component in components) if (component is T found) return found;
            return default;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // The new behaviour is not awoken until the next Engine.Frame, while Unity calls Awake
            // inside AddComponent on an active object.
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public static GameObject Find(string name) => Engine.Objects().FirstOrDefault(g => g.name == name);
        /// <summary>
        /// Any tag is matched, and one that no object has gives null, while Unity throws for a tag
        /// that is not defined in its tag list.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Engine.Objects().FirstOrDefault(g => g.tag == tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);

        public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Send(new[] { this }, method, value, options);
        public void SendMessage(string method, SendMessageOptions options) => SendMessage(method, null, options);

        public void SendMessageUpwards(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            var chain = new List<GameObject>();
            for (Transform t = transform; t != null; t = t.parent) chain.Add(t.gameObject);
            Send(chain, method, value, options);
        }
        public void SendMessageUpwards(string method, SendMessageOptions options) => SendMessageUpwards(method, null, options);

        public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => Send(Engine.Tree(this, true).ToList(), method, value, options);
        public void BroadcastMessage(string method, SendMessageOptions options) => BroadcastMessage(method, null, options);

        static void Send(IList<GameObject> targets, string method, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (var target in targets)
            {
                if (!target.activeInHierarchy) continue;
                foreach (var behaviour in target.components.OfType<MonoBehaviour>().ToArray())
                {
                    MethodInfo info = Engine.Receiver(behaviour.GetType(), method, value);
                    if (info == null) continue;
                    received = true;
                    Engine.Invoke(behaviour, info, info.GetParameters().Length == 0 ? null : new[] { value });
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + method + " has no receiver!");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessage(method, value, options);
        public void SendMessage(string method, SendMessageOptions options) => gameObject.SendMessage(method, null, options);
        public void SendMessageUpwards(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.SendMessageUpwards(method, value, options);
        public void SendMessageUpwards(string method, SendMessageOptions options) => gameObject.SendMessageUpwards(method, null, options);
        public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObject.BroadcastMessage(method, value, options);
        public void BroadcastMessage(string method, SendMessageOptions options) => gameObject.BroadcastMessage(method, null, options);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);

        public Coroutine StartCoroutine(string methodName)
        {
            var info = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)info.Invoke(this, null));
        }
    }

    /// <summary>
    /// Every object of this UI game has a RectTransform, so the layout lives here and Transform is
    /// the same object seen by the scripts as either type.
    /// </summary>
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchoredPosition;
        float positionZ;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        internal Transform Root => parentTransform == null ? this : parentTransform.Root;

        public Transform Find(string childName)
        {
            // Only direct children are matched, by whole name, so a path such as "a/b" finds
            // nothing here, while Unity's Find follows such paths.
            foreach (var child in children) if (child.gameObject.name == childName) return child;
            return null;
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);
        public void DetachChildren() { foreach (var child in children.ToList()) child.SetParent(null); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Num.Matrix4x4 world = World();
            if (parentTransform != null) parentTransform.children.Remove(this);
            else Engine.roots.Remove(gameObject);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            else Engine.roots.Add(gameObject);
            if (!worldPositionStays) return;
            Num.Matrix4x4.Invert(newParent == null ? Num.Matrix4x4.Identity : newParent.World(), out Num.Matrix4x4 inverse);
            if (Num.Matrix4x4.Decompose(world * inverse, out Num.Vector3 scale, out Num.Quaternion rotation, out Num.Vector3 position))
            {
                localScale = new Vector3(scale.X, scale.Y, scale.Z);
                localRotation = new Quaternion(rotation);
                localPosition = new Vector3(position.X, position.Y, position.Z);
            }
        }

        Rect ParentRect => parentTransform == null ? new Rect(0, 0, Screen.width, Screen.height) : parentTransform.rect;

        public Rect rect
        {
            get
            {
                Rect outer = ParentRect;
                float width = outer.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float height = outer.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * width, -pivot.y * height, width, height);
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                Rect outer = ParentRect;
                return new Vector2(outer.x + outer.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                    outer.y + outer.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
            }
        }

        public Vector3 localPosition
        {
            get { Vector2 p = AnchorReference + anchoredPosition; return new Vector3(p.x, p.y, positionZ); }
            set { anchoredPosition = (Vector2)value - AnchorReference; positionZ = value.z; }
        }

        public Vector3 anchoredPosition3D
        {
            get => new Vector3(anchoredPosition.x, anchoredPosition.y, positionZ);
            set { anchoredPosition = value; positionZ = value.z; }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += new Vector2(offset.x * (1 - pivot.x), offset.y * (1 - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1 - pivot.x), sizeDelta.y * (1 - pivot.y));
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += new Vector2(offset.x * pivot.x, offset.y * pivot.y);
            }
        }

        public Vector3 forward => (Vector3)Num.Vector3.Transform(Num.Vector3.UnitZ, World().Rotation());

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));

        internal Num.Matrix4x4 World()
        {
            Num.Matrix4x4 local = Num.Matrix4x4.CreateScale(localScale.x, localScale.y, localScale.z)
                * Num.Matrix4x4.CreateFromQuaternion(localRotation.value)
                * Num.Matrix4x4.CreateTranslation(localPosition.x, localPosition.y, localPosition.z);
            return parentTransform == null ? local : local * parentTransform.World();
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Num.Matrix4x4.Invert(World(), out Num.Matrix4x4 inverse);
            return (Vector3)Num.Vector3.Transform(point, inverse);
        }

        /// <summary>The rect on the screen: the bounds of its corners in world (screen) units.</summary>
        public Rect ScreenRect
        {
            get
            {
                Rect r = rect;
                Num.Matrix4x4 world = World();
                var corners = new[] { (r.x, r.y), (r.x + r.width, r.y), (r.x, r.y + r.height), (r.x + r.width, r.y + r.height) }
                    .Select(c => Num.Vector3.Transform(new Num.Vector3(c.Item1, c.Item2, 0), world)).ToArray();
                float left = corners.Min(c => c.X), bottom = corners.Min(c => c.Y);
                return new Rect(left, bottom, corners.Max(c => c.X) - left, corners.Max(c => c.Y) - bottom);
            }
        }

        internal void CopyLayout(Transform from)
        {
            anchorMin = from.anchorMin; anchorMax = from.anchorMax; pivot = from.pivot; sizeDelta = from.sizeDelta;
            anchoredPosition = from.anchoredPosition; positionZ = from.positionZ;
            localScale = from.localScale; localRotation = from.localRotation;
        }
    }

    public class RectTransform : Transform { }

    static class MatrixExtensions
    {
        internal static Num.Quaternion Rotation(this Num.Matrix4x4 m)
            => Num.Matrix4x4.Decompose(m, out _, out Num.Quaternion q, out _) ? q : Num.Quaternion.Identity;
    }
}
