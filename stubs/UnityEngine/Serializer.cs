// Stand-in for the Unity engine: the serializer rules that Instantiate and new components and assets follow.
#pragma warning disable SYSLIB0050 // the field and type flags are how Unity's serializer rules are read
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        // public and [SerializeField] instance fields of the class and its bases that Unity would save
        static FieldInfo[] Fields(Type type)
        {
            if (cache.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // Compiler-generated fields are skipped even with [field: SerializeField]; Unity saves
            // an auto-property's backing field marked that way.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(flags))
                    if (!f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        && !f.IsDefined(typeof(CompilerGeneratedAttribute)) && Serializable(f.FieldType))
                        list.Add(f);
            return cache[type] = list.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Single(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Single(t.GetGenericArguments()[0]);
            return Single(t);
        }

        static bool Single(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType) return t.Assembly == typeof(Object).Assembly || Marked(t);
            return Marked(t) && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly;
        }

        static bool Marked(Type t) => (t.Attributes & TypeAttributes.Serializable) != 0;

        // copies what Unity serialises; references found in the map point at their copies
        internal static void Copy(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
                f.SetValue(dst, Value(f.FieldType, f.GetValue(src), map, depth));
        }

        // null arrays, lists, strings and serializable classes become empty, as Unity's serializer makes them
        internal static void Fill(object o, int depth = 0)
        {
            foreach (FieldInfo f in Fields(o.GetType()))
                if (f.GetValue(o) == null) f.SetValue(o, Value(f.FieldType, null, null, depth));
        }

        static object Value(Type t, object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null)
            {
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (typeof(Object).IsAssignableFrom(t) || depth > 7) return null;
                object made = Activator.CreateInstance(t, true);
                Fill(made, depth + 1);
                return made;
            }
            if (v is Object o) return map != null && map.TryGetValue(o, out Object c) ? c : o;
            if (t.IsValueType || v is string) return v;
            if (v is Array a)
            {
                Type e = t.GetElementType();
                Array n = Array.CreateInstance(e, a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Value(e, a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (v is IList l)
            {
                Type e = t.GetGenericArguments()[0];
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object item in l) n.Add(Value(e, item, map, depth + 1));
                return n;
            }
            object copy = Activator.CreateInstance(t, true);
            Copy(v, copy, map, depth + 1);
            return copy;
        }
    }
}
