// Stand-in for Unity's serialization (Unity is not served here), as cloning and level loading use it: a clone's
// component is made by its constructor, then its serialized fields are copied; null strings and null
// [Serializable] objects in those fields become "" and new instances.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Clones a GameObject tree the way Instantiate does. CloneTree rebuilds each object and builds
    /// each component with its constructor. It records each original against its clone in a map
    /// keyed by reference. CopyFields then copies the serialized fields, swapping any Object
    /// reference inside the tree for its clone. After that come beforeAwake, the filling of nulls
    /// and Awake, in that order.
    /// </summary>
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldsOf = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<string, Type> scripts = new Dictionary<string, Type>();

        // Public (or [SerializeField]) fields of a serializable type.
        static FieldInfo[] Fields(Type type)
        {
            if (fieldsOf.TryGetValue(type, out FieldInfo[] fields)) return fields;
            return fieldsOf[type] = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && Serializable(f.FieldType))
                .ToArray();
        }

        static bool Serializable(Type type)
        {
            if (type.IsArray) return type.GetArrayRank() == 1 && Serializable(type.GetElementType());
            // Unity also serializes List<T> fields and the game's own [Serializable] structs. This
            // stub takes neither, so a clone keeps whatever its constructor gave such fields.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || (type.IsValueType && type.Namespace == "UnityEngine") || PlainClass(type);
        }

        // A [Serializable] class of the game's own, copied deep.
        static bool PlainClass(Type type)
        {
            return type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(type);
        }

        internal static Type ScriptType(string className)
        {
            if (scripts.TryGetValue(className, out Type type)) return type;
            type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == className && typeof(Component).IsAssignableFrom(t));
            if (type == null) throw new ArgumentException("Can't add component because class '" + className + "' doesn't exist!");
            return scripts[className] = type;
        }

        // Clones the original's whole object into the running copy. beforeAwake sees the clone's objects first.
        internal static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Action<List<GameObject>> beforeAwake)
        {
            GameObject source = original is GameObject go ? go : ((Component)original).gameObject;
            Game game = Game.Current;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<GameObject> made = new List<GameObject>();
            if (game != null) game.building++;
            try
            {
                GameObject clone = CloneTree(source, null, map, made);
                clone.name = source.name + "(Clone)";
                foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component).ToList())
                    CopyFields(pair.Key, pair.Value, map, 0);
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            finally
            {
                if (game != null) game.building--;
            }
            beforeAwake?.Invoke(made);
            List<Component> components = made.SelectMany(g => g.components).ToList();
            foreach (Component component in components) FillNulls(component);
            if (game != null)
                foreach (Component component in components) game.Awake(component);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<GameObject> made)
        {
            GameObject clone = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
            made.Add(clone);
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.parent = parent;
            clone.transform.localPos = source.transform.localPos;
            clone.transform.localRot = source.transform.localRot;
            foreach (Component component in source.components.Skip(1))
                map[component] = clone.Attach((Component)Activator.CreateInstance(component.GetType(), true));
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, clone.transform, map, made);
            return clone;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo field in Fields(source.GetType()))
                field.SetValue(target, Copy(field.GetValue(source), map, depth));
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value is Object reference) return map.TryGetValue(reference, out Object clone) ? clone : reference;
            if (value is System.Array array)
            {
                System.Array copy = System.Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map, depth), i);
                return copy;
            }
            if (value != null && PlainClass(value.GetType()) && depth < 7)
            {
                object copy = Activator.CreateInstance(value.GetType(), true);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }

        internal static void FillNulls(object target) { FillNulls(target, 0); }

        static void FillNulls(object target, int depth)
        {
            if (depth >= 7) return;
            foreach (FieldInfo field in Fields(target.GetType()))
            {
                object value = field.GetValue(target);
                Type type = field.FieldType;
                if (type == typeof(string) && value == null) field.SetValue(target, "");
                else if (PlainClass(type))
                {
                    if (value == null) field.SetValue(target, value = Activator.CreateInstance(type, true));
                    FillNulls(value, depth + 1);
                }
                else if (value is System.Array array && PlainClass(type.GetElementType()))
                    for (int i = 0; i < array.Length; i++)
                    {
                        if (array.GetValue(i) == null) array.SetValue(Activator.CreateInstance(type.GetElementType(), true), i);
                        FillNulls(array.GetValue(i), depth + 1);
                    }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
