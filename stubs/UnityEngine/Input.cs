// Stand-in for the Unity engine: the keyboard, whose keys the start holds down and lets up.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None,
        Backspace,
        Tab,
        Space,
        Alpha1,
        A,
        D,
        E,
        F,
        G,
        Q,
        R,
        S,
        T,
        W,
        X,
        F1,
        F2,
        LeftShift,
        RightShift,
        LeftControl,
        RightControl,
        LeftAlt,
        RightAlt,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_heldLastFrame = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return s_held.Contains(key);
        }

        // True on the frame that the key went down.
        public static bool GetKeyDown(KeyCode key)
        {
            return s_down.Contains(key);
        }

        // True on the frame that the key came up.
        public static bool GetKeyUp(KeyCode key)
        {
            return s_up.Contains(key);
        }

        // The start's keyboard: the key is held from the next frame on, or let up.
        public static void SetKey(KeyCode key, bool isHeld)
        {
            if (isHeld)
            {
                // Unlike Unity, GetKey sees this at once; GetKeyDown and GetKeyUp change only at
                // the next BeginFrame.
                s_held.Add(key);
            }
            else
            {
                s_held.Remove(key);
            }
        }

        internal static void BeginFrame()
        {
            s_down.Clear();
            s_down.UnionWith(s_held);
            s_down.ExceptWith(s_heldLastFrame);
            s_up.Clear();
            s_up.UnionWith(s_heldLastFrame);
            s_up.ExceptWith(s_held);
            s_heldLastFrame.Clear();
            s_heldLastFrame.UnionWith(s_held);
        }

        internal static void Reset()
        {
            s_held.Clear();
            s_heldLastFrame.Clear();
            s_down.Clear();
            s_up.Clear();
        }
    }
}
