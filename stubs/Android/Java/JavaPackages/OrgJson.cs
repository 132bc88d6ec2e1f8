// Stands in for Org.Json (JSONObject, JSONArray, JSONException) over System.Text.Json, with org.json's coercions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Android.Runtime;

namespace Org.Json
{
    public partial class JSONException : Java.Lang.Exception
    {
        public JSONException(string s) : base(s)
        {
        }

        public JSONException(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public partial class JSONObject : Java.Lang.Object
    {
        readonly JsonObject node;

        public JSONObject()
        {
            node = new JsonObject();
        }

        public JSONObject(string json)
        {
            node = Parse(json) as JsonObject ?? throw new JSONException("Value " + json + " cannot be converted to JSONObject");
        }

        internal JSONObject(JsonObject node)
        {
            this.node = node;
        }

        internal static JsonNode Parse(string json)
        {
            if (json == null)
            {
                throw new JSONException("End of input at character 0 of ");
            }
            try
            {
                return JsonNode.Parse(json);
            }
            catch (JsonException e)
            {
                throw new JSONException(e.Message + " of " + json);
            }
        }

        public int Length()
        {
            return node.Count;
        }

        public bool Has(string name)
        {
            return name != null && node.ContainsKey(name);
        }

        public bool IsNull(string name)
        {
            return !Has(name) || node[name] == null;
        }

        JsonNode Value(string name)
        {
            if (name == null || !node.TryGetPropertyValue(name, out JsonNode value))
            {
                throw new JSONException("No value for " + name);
            }
            // A key that holds JSON null throws here, so GetString fails in this stub, while
            // Android's org.json returns the text "null" for it.
            if (value == null)
            {
                throw new JSONException("Value null at " + name + " is null.");
            }
            return value;
        }

        internal static string Text(JsonNode value)
        {
            if (value is JsonValue v && v.TryGetValue(out string s))
            {
                return s;
            }
            return value == null ? "null" : value.ToJsonString();
        }

        public string GetString(string name)
        {
            return Text(Value(name));
        }

        public string OptString(string name)
        {
            return OptString(name, string.Empty);
        }

        public string OptString(string name, string fallback)
        {
            // An explicit JSON null gives the fallback in this stub, while Android's org.json
            // returns "null" for it.
            return Has(name) && node[name] != null ? Text(node[name]) : fallback;
        }

        internal static bool Bool(JsonNode value, string where)
        {
            if (value is JsonValue v)
            {
                if (v.TryGetValue(out bool b))
                {
                    return b;
                }
                if (v.TryGetValue(out string s))
                {
                    if (string.Equals(s, "true", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                    if (string.Equals(s, "false", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }
                }
            }
            throw new JSONException("Value " + Text(value) + " at " + where + " of type " + value.GetType().Name + " cannot be converted to boolean");
        }

        internal static double Number(JsonNode value, string where)
        {
            if (value is JsonValue v)
            {
                if (v.TryGetValue(out double d))
                {
                    return d;
                }
                if (v.TryGetValue(out string s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                {
                    return d;
                }
            }
            throw new JSONException("Value " + Text(value) + " at " + where + " cannot be converted to a number");
        }

        public bool GetBoolean(string name)
        {
            return Bool(Value(name), name);
        }

        public bool OptBoolean(string name)
        {
            // A value that is neither a boolean nor a "true"/"false" string throws in this stub,
            // while Android's optBoolean returns false.
            return Has(name) && node[name] != null && Bool(node[name], name);
        }

        public int GetInt(string name)
        {
            return (int)Number(Value(name), name);
        }

        public long GetLong(string name)
        {
            return (long)Number(Value(name), name);
        }

        public double GetDouble(string name)
        {
            return Number(Value(name), name);
        }

        public JSONObject GetJSONObject(string name)
        {
            if (Value(name) is JsonObject o)
            {
                return new JSONObject(o);
            }
            throw new JSONException("Value " + Text(node[name]) + " at " + name + " cannot be converted to JSONObject");
        }

        public JSONArray GetJSONArray(string name)
        {
            if (Value(name) is JsonArray a)
            {
                return new JSONArray(a);
            }
            throw new JSONException("Value " + Text(node[name]) + " at " + name + " cannot be converted to JSONArray");
        }

        public JSONObject Put(string name, string value)
        {
            // A null string is stored as JSON null and the key stays, while Android's put removes
            // the key for a null value.
            node[name] = value;
            return this;
        }

        public JSONObject Put(string name, bool value)
        {
            node[name] = value;
            return this;
        }

        public JSONObject Put(string name, int value)
        {
            node[name] = value;
            return this;
        }

        public JSONObject Put(string name, long value)
        {
            node[name] = value;
            return this;
        }

        public JSONObject Put(string name, double value)
        {
            // NaN and infinities are stored unchecked here, while Android's put throws
            // JSONException for them.
            node[name] = value;
            return this;
        }

        public IEnumerable<string> Keys()
        {
            foreach (var pair in node)
            {
                yield return pair.Key;
            }
        }

        public override string ToString()
        {
            return node.ToJsonString();
        }
    }

    public partial class JSONArray : Java.Lang.Object
    {
        readonly JsonArray node;

        public JSONArray()
        {
            node = new JsonArray();
        }

        public JSONArray(string json)
        {
            node = JSONObject.Parse(json) as JsonArray ?? throw new JSONException("Value " + json + " cannot be converted to JSONArray");
        }

        internal JSONArray(JsonArray node)
        {
            this.node = node;
        }

        public int Length()
        {
            return node.Count;
        }

        JsonNode Value(int index)
        {
            if (index < 0 || index >= node.Count)
            {
                throw new JSONException("Index " + index + " out of range [0.." + node.Count + ")");
            }
            JsonNode value = node[index];
            // A JSON null element throws here, while Android's getString on it returns "null".
            if (value == null)
            {
                throw new JSONException("Value at " + index + " is null.");
            }
            return value;
        }

        public JSONObject GetJSONObject(int index)
        {
            if (Value(index) is JsonObject o)
            {
                return new JSONObject(o);
            }
            throw new JSONException("Value " + JSONObject.Text(node[index]) + " at " + index + " cannot be converted to JSONObject");
        }

        public string GetString(int index)
        {
            return JSONObject.Text(Value(index));
        }

        public bool GetBoolean(int index)
        {
            return JSONObject.Bool(Value(index), index.ToString(CultureInfo.InvariantCulture));
        }

        public int GetInt(int index)
        {
            return (int)JSONObject.Number(Value(index), index.ToString(CultureInfo.InvariantCulture));
        }

        public JSONArray Put(string value)
        {
            node.Add(value);
            return this;
        }

        public JSONArray Put(JSONObject value)
        {
            // The object is copied through its text, so later changes to it do not reach the
            // array, while Android's put keeps the same object.
            node.Add(JsonNode.Parse(value.ToString()));
            return this;
        }

        public override string ToString()
        {
            return node.ToJsonString();
        }
    }
}
