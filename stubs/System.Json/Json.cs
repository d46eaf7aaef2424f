// Stands in for System.Json (JsonValue, JsonObject, JsonArray, JsonPrimitive): the members and casts the client uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace System.Json
{
    public abstract class JsonValue
    {
        public virtual JsonValue this[string key]
        {
            get { throw new InvalidOperationException("not a JsonObject"); }
            set { throw new InvalidOperationException("not a JsonObject"); }
        }

        public abstract void Save(StringBuilder sb);

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Save(sb);
            return sb.ToString();
        }

        internal static void SaveValue(StringBuilder sb, JsonValue value)
        {
            if (value == null)
                sb.Append("null");
            else
                value.Save(sb);
        }

        /// <summary>
        /// Only strings convert implicitly to JsonValue here, and only string, int and bool convert
        /// back; System.Json also has these conversions for the other numeric types.
        /// </summary>
        public static implicit operator JsonValue(string value) { return new JsonPrimitive(value); }
        public static explicit operator string(JsonValue value) { return value == null ? null : Convert.ToString(((JsonPrimitive)value).Value, CultureInfo.InvariantCulture); }
        public static explicit operator int(JsonValue value) { return Convert.ToInt32(((JsonPrimitive)value).Value, CultureInfo.InvariantCulture); }
        public static explicit operator bool(JsonValue value) { return Convert.ToBoolean(((JsonPrimitive)value).Value, CultureInfo.InvariantCulture); }
    }

    public class JsonPrimitive : JsonValue
    {
        public object Value { get; }

        public JsonPrimitive(string value) { Value = value; }
        public JsonPrimitive(int value) { Value = value; }
        public JsonPrimitive(long value) { Value = value; }
        public JsonPrimitive(double value) { Value = value; }
        public JsonPrimitive(bool value) { Value = value; }

        public override void Save(StringBuilder sb)
        {
            if (Value is string s)
                sb.Append(System.Text.Json.JsonSerializer.Serialize(s));
            else if (Value is bool b)
                sb.Append(b ? "true" : "false");
            else
                sb.Append(Convert.ToString(Value, CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            return Value is string s ? s : base.ToString();
        }
    }

    public class JsonObject : JsonValue, IEnumerable<KeyValuePair<string, JsonValue>>
    {
        private readonly Dictionary<string, JsonValue> map = new Dictionary<string, JsonValue>();

        public override JsonValue this[string key]
        {
            get { return map[key]; }
            set { map[key] = value; }
        }

        public bool ContainsKey(string key) { return map.ContainsKey(key); }

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator() { return map.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public override void Save(StringBuilder sb)
        {
            sb.Append('{');
            string separator = "";
            foreach (KeyValuePair<string, JsonValue> pair in map)
            {
                sb.Append(separator).Append(System.Text.Json.JsonSerializer.Serialize(pair.Key)).Append(':');
                SaveValue(sb, pair.Value);
                separator = ",";
            }
            sb.Append('}');
        }
    }

    public class JsonArray : JsonValue, IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> items = new List<JsonValue>();

        public JsonValue this[int index]
        {
            get { return items[index]; }
        }

        public int Count { get { return items.Count; } }

        public void Add(JsonValue item) { items.Add(item); }

        public IEnumerator<JsonValue> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public override void Save(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                    sb.Append(',');
                SaveValue(sb, items[i]);
            }
            sb.Append(']');
        }
    }
}
