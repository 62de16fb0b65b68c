// Stand-in for the Unity engine: the base of everything in a scene, and the copying of objects.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static readonly Dictionary<Type, FieldInfo[]> s_referenceFields = new Dictionary<Type, FieldInfo[]>();

        public string name;

        // Copies the object with its children and components; the copies' references point to each other.
        public static GameObject Instantiate(GameObject original)
        {
            // The copy keeps the original's exact name, unlike Unity, which appends "(Clone)".
            var copies = new Dictionary<Object, Object>();
            var copy = original.CopyTree(copies);
            foreach (var pair in copies)
            {
                if (pair.Value is MonoBehaviour behaviour)
                {
                    PointReferencesAtCopies(behaviour, copies);
                }
            }
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = Instantiate(original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        static void PointReferencesAtCopies(MonoBehaviour behaviour, Dictionary<Object, Object> copies)
        {
            foreach (var field in ReferenceFields(behaviour.GetType()))
            {
                if (field.GetValue(behaviour) is Object original && copies.TryGetValue(original, out var copy))
                {
                    field.SetValue(behaviour, copy);
                }
            }
        }

        static FieldInfo[] ReferenceFields(Type type)
        {
            if (!s_referenceFields.TryGetValue(type, out var fields))
            {
                var found = new List<FieldInfo>();
                for (var t = type; t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    // Private fields are remapped too, and only in scripts; Unity remaps
                    // serialized fields in every kind of component.
                    foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (typeof(Object).IsAssignableFrom(field.FieldType))
                        {
                            found.Add(field);
                        }
                    }
                }
                fields = found.ToArray();
                s_referenceFields[type] = fields;
            }
            return fields;
        }
    }
}
