// Stands in for UnityEngine.JsonUtility: writes and reads the serialized fields (public or [SerializeField], not
// [NonSerialized]) of a class or struct as JSON: numbers, bools, strings, enums (as numbers), arrays and List<T>,
// nested [Serializable] classes and structs. Fields missing from the text keep their values; unknown names are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            StringBuilder sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object target = New(type);
            FromJsonOverwrite(json, ref target);
            return target;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            FromJsonOverwrite(json, ref objectToOverwrite);
        }
        static void FromJsonOverwrite(string json, ref object target)
        {
            if (string.IsNullOrEmpty(json)) return;
            Reader r = new Reader(json);
            if (!(r.ReadValue() is Dictionary<string, object> map)) throw new ArgumentException("JSON parse error: the text is not an object.");
            Fill(target, map);
        }

        static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return FormatterServices.GetUninitializedObject(t); }
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            foreach (FieldInfo f in Cloner.SerializedFields(t))
                if (Supported(f.FieldType)) yield return f;
        }
        /// <summary>
        /// Nested containers pass this check, so a field of type int[][] or
        /// List&lt;List&lt;int&gt;&gt; is written and read here. Unity's serializer leaves such
        /// fields out of the JSON.
        /// </summary>
        static bool Supported(Type t)
            => t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
               || (t.IsArray && t.GetArrayRank() == 1 && Supported(t.GetElementType()))
               || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Supported(t.GetGenericArguments()[0]))
               || ((t.IsValueType || (t.IsClass && !t.IsAbstract && t != typeof(object))) && t.IsSerializable
                   && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t));

        // --- writing ---
        static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
        {
            sb.Append('{');
            bool first = true;
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                NewLine(sb, pretty, depth + 1);
                WriteString(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                WriteValue(sb, f.GetValue(obj), f.FieldType, pretty, depth + 1);
            }
            if (!first) NewLine(sb, pretty, depth);
            sb.Append('}');
        }
        static void NewLine(StringBuilder sb, bool pretty, int depth)
        {
            if (pretty) sb.Append('\n').Append(' ', depth * 4);
        }
        static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int depth)
        {
            if (type == typeof(string)) { WriteString(sb, (string)value ?? ""); return; }
            if (type == typeof(bool)) { sb.Append((bool)value ? "true" : "false"); return; }
            if (type.IsEnum) { sb.Append(System.Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture)); return; }
            if (type == typeof(char)) { sb.Append((int)(char)value); return; }
            if (type == typeof(float)) { sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (type == typeof(double)) { sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture)); return; }
            if (type.IsPrimitive) { sb.Append(System.Convert.ToString(value, CultureInfo.InvariantCulture)); return; }
            if (typeof(Object).IsAssignableFrom(type))
            {
                sb.Append("{\"instanceID\":").Append(value is Object o && o != null ? o.GetInstanceID() : 0).Append('}');
                return;
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                sb.Append('[');
                bool first = true;
                if (value != null)
                    foreach (object item in (IEnumerable)value)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        NewLine(sb, pretty, depth + 1);
                        WriteValue(sb, item, element, pretty, depth + 1);
                    }
                if (!first) NewLine(sb, pretty, depth);
                sb.Append(']');
                return;
            }
            WriteObject(sb, value ?? New(type), pretty, depth);
        }
        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        // --- reading ---
        static void Fill(object target, Dictionary<string, object> map)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
                if (map.TryGetValue(f.Name, out object raw) && !typeof(Object).IsAssignableFrom(f.FieldType))
                    f.SetValue(target, Convert(raw, f.FieldType, f.GetValue(target)));
        }
        static object Convert(object raw, Type type, object existing)
        {
            if (type == typeof(string)) return raw as string ?? raw?.ToString();
            if (type == typeof(bool)) return raw is bool b ? b : raw is double d && d != 0;
            if (type.IsEnum) return Enum.ToObject(type, raw is double e ? (long)e : 0L);
            if (type == typeof(char)) return (char)(raw is double c ? c : 0);
            if (type.IsPrimitive) return System.Convert.ChangeType(raw is double n ? n : 0.0, type, CultureInfo.InvariantCulture);
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                List<object> items = raw as List<object> ?? new List<object>();
                IList list = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    object v = Convert(items[i], element, null);
                    if (type.IsArray) list[i] = v; else list.Add(v);
                }
                return list;
            }
            object obj = existing ?? New(type);
            if (raw is Dictionary<string, object> map) Fill(obj, map);
            return obj;
        }

        sealed class Reader
        {
            readonly string s;
            int i;
            internal Reader(string text) { s = text; }

            internal object ReadValue()
            {
                Skip();
                if (i >= s.Length) throw new ArgumentException("JSON parse error: unexpected end.");
                char c = s[i];
                if (c == '{')
                {
                    Dictionary<string, object> map = new Dictionary<string, object>();
                    i++;
                    Skip();
                    if (s[i] == '}') { i++; return map; }
                    while (true)
                    {
                        Skip();
                        string key = ReadString();
                        Skip();
                        Expect(':');
                        map[key] = ReadValue();
                        Skip();
                        if (s[i] == ',') { i++; continue; }
                        Expect('}');
                        return map;
                    }
                }
                if (c == '[')
                {
                    List<object> list = new List<object>();
                    i++;
                    Skip();
                    if (s[i] == ']') { i++; return list; }
                    while (true)
                    {
                        list.Add(ReadValue());
                        Skip();
                        if (s[i] == ',') { i++; continue; }
                        Expect(']');
                        return list;
                    }
                }
                if (c == '"') return ReadString();
                if (s.Substring(i).StartsWith("true")) { i += 4; return true; }
                if (s.Substring(i).StartsWith("false")) { i += 5; return false; }
                if (s.Substring(i).StartsWith("null")) { i += 4; return null; }
                int start = i;
                while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
                if (start == i) throw new ArgumentException("JSON parse error: invalid value at " + i + ".");
                return double.Parse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            string ReadString()
            {
                Expect('"');
                StringBuilder sb = new StringBuilder();
                while (s[i] != '"')
                {
                    char c = s[i++];
                    if (c != '\\') { sb.Append(c); continue; }
                    char e = s[i++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u': sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
                        default: sb.Append(e); break;
                    }
                }
                i++;
                return sb.ToString();
            }
            void Skip()
            {
                while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
            }
            void Expect(char c)
            {
                if (i >= s.Length || s[i] != c) throw new ArgumentException("JSON parse error: expected '" + c + "' at " + i + ".");
                i++;
            }
        }
    }
}
