// Stand-in for the Unity engine: components, the transform hierarchy and the scripts' base classes.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component Copy()
        {
            return (Component)MemberwiseClone();
        }
    }

    // Positions are kept as they are set: nothing is drawn, so no parent offsets are composed.
    public class Transform : Component
    {
        readonly List<Transform> m_children = new List<Transform>();
        Transform m_parent;

        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        /// <summary>
        /// worldPositionStays is ignored here, while Unity uses it to choose between keeping the
        /// world position or the local one.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (m_parent != null)
            {
                m_parent.m_children.Remove(this);
            }
            m_parent = parent;
            if (parent != null)
            {
                parent.m_children.Add(this);
            }
        }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled != value)
                {
                    m_enabled = value;
                    OnEnabledChanged();
                }
            }
        }

        internal virtual void OnEnabledChanged()
        {
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool isAwake;
        internal bool isStarted;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(routine);
        }

        // OnEnable and OnDisable run only once the scene has woken the behaviour.
        internal override void OnEnabledChanged()
        {
            if (isAwake)
            {
                // Unlike Unity, this sends OnEnable without checking that the object is active.
                Engine.Send(this, enabled ? "OnEnable" : "OnDisable");
            }
        }
    }

    public sealed class Coroutine
    {
        readonly IEnumerator m_routine;
        Coroutine m_waitingFor;

        internal Coroutine(IEnumerator routine)
        {
            m_routine = routine;
        }

        internal bool isFinished { get; private set; }

        internal bool isWaiting
        {
            get { return m_waitingFor != null && !m_waitingFor.isFinished; }
        }

        // Runs the routine up to its next yield.
        internal void Advance()
        {
            if (m_routine.MoveNext())
            {
                // Only a yielded Coroutine is waited for; any other value, WaitForSeconds
                // included, resumes next frame, unlike Unity.
                m_waitingFor = m_routine.Current as Coroutine;
            }
            else
            {
                isFinished = true;
            }
        }
    }
}
