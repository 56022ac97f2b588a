// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform),
// written here from what PoisonGuns and the game stand-in call; not Unity's code. Every GameObject lives
// in one scene list that the frame loop, Physics and FindObjectsOfType walk.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661 // equality is by reference, as in Unity; only == also knows destroyed objects
    public class Object
    {
        [NonSerialized] internal bool m_Destroyed;

        public virtual string name { get; set; }

        // Unity's destroyed-object equality: a destroyed object equals null.
        public static bool operator ==(Object a, Object b)
        {
            bool aGone = (object)a == null || a.m_Destroyed, bGone = (object)b == null || b.m_Destroyed;
            return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Only a GameObject is copied here. Unity also accepts a component and returns the
        /// matching component on the copy.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var copy = Copy(original as GameObject);
            copy.transform.SetParent(parent, false);
            Engine.Wake(copy);
            return (T)(Object)copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = Copy(original as GameObject);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Engine.Wake(copy);
            return (T)(Object)copy;
        }

        /// <summary>
        /// Unity destroys at the end of the frame. Here the object is destroyed at once, along with
        /// its children for a GameObject, so == null holds right after the call. No OnDestroy is
        /// sent.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                go.transform.SetParent(null, false);
                Remove(go);
            }
            else if (obj is Component component)
            {
                component.m_Destroyed = true;
                component.gameObject.m_Components.Remove(component);
            }
            else obj.m_Destroyed = true;
        }

        public static void DestroyImmediate(Object obj) => Destroy(obj);

        // No scene is ever unloaded here, so everything outlives a load already.
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.s_Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.m_Components).OfType<T>().ToArray();

        static void Remove(GameObject go)
        {
            foreach (Transform child in go.transform) Remove(child.gameObject);
            foreach (var component in go.m_Components) component.m_Destroyed = true;
            go.m_Destroyed = true;
            GameObject.s_Scene.Remove(go);
        }

        // Copies the hierarchy, then every component's fields, re-pointing references into the copy.
        static GameObject Copy(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var root = Clone(original, map);
            root.name = original.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
            return root;
        }

        static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { m_Active = source.m_Active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.m_Components.Skip(1))
            {
                var made = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(made);
                map[component] = made;
            }
            foreach (Transform child in source.transform)
                Clone(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            // Every field not marked NonSerialized is copied, including private fields without
            // SerializeField, which Unity leaves at their defaults. Unity objects, arrays and
            // generic lists are remapped or copied, but any other reference-type value is shared
            // between original and copy, where Unity deep-copies serializable class fields.
            for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsNotSerialized) field.SetValue(to, Remap(field.GetValue(from), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj) return obj != null && map.TryGetValue(obj, out var mapped) ? mapped : obj;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_Scene = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Active = true;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            s_Scene.Add(this);
        }

        public Transform transform => (Transform)m_Components[0];
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only Awake is sent here. Unity also sends OnEnable on activation and OnDisable on
        /// deactivation.
        /// </summary>
        public void SetActive(bool value)
        {
            m_Active = value;
            if (value) Engine.Wake(this);
        }

        internal void Attach(Component component)
        {
            component.m_GameObject = this;
            m_Components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            Engine.Wake(this);
            return component;
        }

        public T GetComponent<T>() => m_Components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.m_Components.OfType<T>());
            foreach (Transform child in go.transform) Collect(child.gameObject, includeInactive, found);
        }

        /// <summary>
        /// Inactive objects are searched too. Unity's GetComponentInParent skips them unless
        /// includeInactive is true.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        // Calls the method of that name, private ones too, on every component of this object.
        public void SendMessage(string methodName, object value)
        {
            foreach (var component in m_Components.ToArray()) Engine.Call(component, methodName, value);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;
        public override string name { get => m_GameObject.name; set => m_GameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field, so setting it sends no OnEnable or OnDisable, unlike Unity's
        /// enabled property.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Awoken, m_Started;
    }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;
        [NonSerialized] Transform m_Parent;
        [NonSerialized] readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        public Transform parent { get => m_Parent; set => SetParent(value); }
        public Transform root => m_Parent == null ? this : m_Parent.root;
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public int GetSiblingIndex() => m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this);
        /// <summary>
        /// This finds only a direct child by exact name. Unity's Find also takes a slash-separated
        /// path to deeper descendants.
        /// </summary>
        public Transform Find(string childName) => m_Children.FirstOrDefault(c => c.name == childName);
        public IEnumerator GetEnumerator() => m_Children.ToList().GetEnumerator();

        Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.position + m_Parent.rotation * Vector3.Scale(m_Parent.lossyScale, m_LocalPosition);
            set
            {
                if (m_Parent == null) { m_LocalPosition = value; return; }
                var scale = m_Parent.lossyScale;
                var local = Quaternion.Inverse(m_Parent.rotation) * (value - m_Parent.position);
                m_LocalPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
            }
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            var turn = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * turn;
            else rotation = turn * rotation;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var oldPosition = position;
            var oldRotation = rotation;
            if ((object)m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = newParent;
            if ((object)newParent != null) newParent.m_Children.Add(this);
            if (!worldPositionStays) return;
            position = oldPosition;
            rotation = oldRotation;
        }
    }
}
