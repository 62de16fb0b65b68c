// Stand-in for the Unity engine: an object of the scene with its components and its place in the hierarchy.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GameObject : Object
    {
        readonly List<Component> m_components = new List<Component>();
        bool m_active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Engine.Track(this);
        }

        public Transform transform { get; }

        public bool activeSelf
        {
            get { return m_active; }
        }

        // A child of an inactive object counts as inactive.
        public bool activeInHierarchy
        {
            get { return m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Only the flag changes here, unlike Unity, where SetActive also calls OnEnable or
            // OnDisable on the object's scripts.
            m_active = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            // The new() constraint requires a public parameterless constructor, which Unity's
            // AddComponent does not ask of T.
            var component = new T();
            Attach(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var component in m_components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return null;
        }

        // Unity's Find: the first active object of that name.
        public static GameObject Find(string name)
        {
            return Engine.Find(name);
        }

        internal GameObject CopyTree(Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(name);
            copy.m_active = m_active;
            copy.transform.position = transform.position;
            copy.transform.rotation = transform.rotation;
            copy.transform.localScale = transform.localScale;
            copies[this] = copy;
            copies[transform] = copy.transform;
            foreach (var component in m_components)
            {
                if (component != transform)
                {
                    var componentCopy = component.Copy();
                    copy.Attach(componentCopy);
                    copies[component] = componentCopy;
                }
            }
            for (int i = 0; i < transform.childCount; i += 1)
            {
                transform.GetChild(i).gameObject.CopyTree(copies).transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        void Attach(Component component)
        {
            component.gameObject = this;
            m_components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.Register(behaviour);
            }
        }
    }
}
