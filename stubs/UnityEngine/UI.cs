// Stand-in for the Unity engine: the UI controls and their events. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = string.Empty;
    }

    public class Button : Behaviour
    {
        public bool interactable { get; set; } = true;
        public UnityEvent onClick { get; private set; } = new UnityEvent();

        // A copy starts with no listeners.
        internal override Component Copy()
        {
            var copy = (Button)base.Copy();
            copy.onClick = new UnityEvent();
            return copy;
        }
    }

    public class InputField : Behaviour
    {
        /// <summary>
        /// Setting text here leaves onValueChanged silent, unlike Unity, where a changed text
        /// raises it.
        /// </summary>
        public string text { get; set; } = string.Empty;
        public UnityEvent<string> onValueChanged { get; } = new UnityEvent<string>();
    }

    public class Slider : Behaviour
    {
        float m_value;

        // Held between the slider's ends, 0 and 1.
        public float value
        {
            get { return m_value; }
            // Setting the value raises no event, while Unity's Slider invokes its onValueChanged.
            set { m_value = Mathf.Clamp01(value); }
        }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> m_listeners = new List<Action>();

        public void AddListener(Action call)
        {
            m_listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        public void Invoke()
        {
            foreach (var listener in m_listeners.ToArray())
            {
                listener();
            }
        }
    }

    public class UnityEvent<T>
    {
        readonly List<Action<T>> m_listeners = new List<Action<T>>();

        public void AddListener(Action<T> call)
        {
            m_listeners.Add(call);
        }

        public void Invoke(T argument)
        {
            foreach (var listener in m_listeners.ToArray())
            {
                listener(argument);
            }
        }
    }
}
