// Stand-in for the SimpleJSON library (namespace SimpleJSON): a read-only JSON tree built with
// System.Text.Json. Like SimpleJSON it reads bare words as strings (`"tipo":Calendario`), reads text
// that is not JSON at all as one string value, and answers a missing key or index with a node that
// compares equal to null, has Count 0 and Value "".
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }

    public abstract class JSONNode
    {
        private static readonly JsonDocumentOptions _options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
        private static readonly JsonSerializerOptions _quoteOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly Regex _number = new Regex(@"^-?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][+-]?[0-9]+)?$");

        /// <summary>
        /// Get-only in this stub. In SimpleJSON these indexers also have setters, and assigning
        /// through a missing key adds that member, so nothing here can build or change a tree after
        /// Parse.
        /// </summary>
        public virtual JSONNode this[string aKey] { get { return new JSONMissing(); } }
        public virtual JSONNode this[int aIndex] { get { return new JSONMissing(); } }

        /// <summary>Number of children: 0 for a plain value.</summary>
        public virtual int Count { get { return 0; } }

        /// <summary>Text of a plain value, without quotes; "" for objects, arrays and missing nodes.</summary>
        public virtual string Value { get { return ""; } }

        /// <summary>The node itself when it is an array, else an empty array.</summary>
        public virtual JSONArray AsArray { get { return this as JSONArray ?? new JSONArray(); } }

        public static implicit operator string(JSONNode d)
        {
            return d == null ? null : d.Value;
        }

        /// <summary>JSON null and missing nodes equal null, as in SimpleJSON.</summary>
        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b))
                return true;
            bool aIsNull = ReferenceEquals(a, null) || a is JSONNull || a is JSONMissing;
            bool bIsNull = ReferenceEquals(b, null) || b is JSONNull || b is JSONMissing;
            return aIsNull && bIsNull;
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static JSONNode Parse(string aJSON)
        {
            if (aJSON == null)
                return null;
            try
            {
                return FromText(aJSON);
            }
            catch (JsonException)
            {
            }
            try
            {
                return FromText(QuoteBareWords(aJSON));
            }
            catch (JsonException)
            {
                return new JSONString(aJSON.Trim());
            }
        }

        internal static string Quote(string s)
        {
            return JsonSerializer.Serialize(s, _quoteOptions);
        }

        private static JSONNode FromText(string text)
        {
            using (JsonDocument document = JsonDocument.Parse(text, _options))
            {
                return FromElement(document.RootElement);
            }
        }

        private static JSONNode FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONObject obj = new JSONObject();
                    foreach (JsonProperty p in e.EnumerateObject())
                        obj.Set(p.Name, FromElement(p.Value));
                    return obj;
                case JsonValueKind.Array:
                    JSONArray array = new JSONArray();
                    foreach (JsonElement item in e.EnumerateArray())
                        array._list.Add(FromElement(item));
                    return array;
                case JsonValueKind.String:
                    return new JSONString(e.GetString());
                case JsonValueKind.Number:
                    return new JSONNumber(e.GetDouble());
                case JsonValueKind.True:
                    return new JSONBool(true);
                case JsonValueKind.False:
                    return new JSONBool(false);
                default:
                    return new JSONNull();
            }
        }

        /// <summary>
        /// Puts quotes around every bare word that is not a number, true, false or null, so that
        /// SimpleJSON's lenient text becomes JSON.
        /// </summary>
        private static string QuoteBareWords(string text)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '"')
                {
                    int start = i++;
                    while (i < text.Length && text[i] != '"')
                        i += text[i] == '\\' ? 2 : 1;
                    i = System.Math.Min(i + 1, text.Length);
                    sb.Append(text, start, i - start);
                }
                else if (char.IsWhiteSpace(c) || "{}[]:,".IndexOf(c) >= 0)
                {
                    sb.Append(c);
                    i++;
                }
                else
                {
                    int start = i;
                    while (i < text.Length && "{}[]:,\"".IndexOf(text[i]) < 0)
                        i++;
                    string word = text.Substring(start, i - start).TrimEnd();
                    bool literal = word == "true" || word == "false" || word == "null" || _number.IsMatch(word);
                    sb.Append(literal ? word : Quote(word));
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Unlike SimpleJSON's JSONArray, this stub has no enumerator and no Add, and its constructor
    /// is internal where SimpleJSON's is public, so a foreach over it does not compile and items
    /// can be read only through Count and the int indexer.
    /// </summary>
    public class JSONArray : JSONNode
    {
        internal readonly List<JSONNode> _list = new List<JSONNode>();

        internal JSONArray()
        {
        }

        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < _list.Count ? _list[aIndex] : new JSONMissing(); }
        }

        public override int Count { get { return _list.Count; } }

        public override string ToString()
        {
            List<string> items = new List<string>();
            foreach (JSONNode n in _list)
                items.Add(n.ToString());
            return "[" + string.Join(",", items) + "]";
        }
    }

    /// <summary>
    /// This class is internal here, while SimpleJSON's JSONObject, JSONString, JSONNumber, JSONBool
    /// and JSONNull are public. Conversions such as AsInt, AsFloat and AsBool are also absent, so
    /// callers can tell node kinds apart only by comparing with null and by reading Count and
    /// Value.
    /// </summary>
    internal sealed class JSONObject : JSONNode
    {
        private readonly List<KeyValuePair<string, JSONNode>> _members = new List<KeyValuePair<string, JSONNode>>();

        /// <summary>A repeated key keeps its place and takes the later value.</summary>
        internal void Set(string key, JSONNode value)
        {
            int i = _members.FindIndex(m => m.Key == key);
            if (i >= 0)
                _members[i] = new KeyValuePair<string, JSONNode>(key, value);
            else
                _members.Add(new KeyValuePair<string, JSONNode>(key, value));
        }

        public override JSONNode this[string aKey]
        {
            get
            {
                int i = _members.FindIndex(m => m.Key == aKey);
                return i >= 0 ? _members[i].Value : new JSONMissing();
            }
        }

        /// <summary>The value of the member at that position.</summary>
        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < _members.Count ? _members[aIndex].Value : new JSONMissing(); }
        }

        public override int Count { get { return _members.Count; } }

        public override string ToString()
        {
            List<string> items = new List<string>();
            foreach (KeyValuePair<string, JSONNode> m in _members)
                items.Add(Quote(m.Key) + ":" + m.Value.ToString());
            return "{" + string.Join(",", items) + "}";
        }
    }

    internal sealed class JSONString : JSONNode
    {
        private readonly string _value;

        internal JSONString(string value)
        {
            _value = value;
        }

        public override string Value { get { return _value; } }

        public override string ToString()
        {
            return Quote(_value);
        }
    }

    internal sealed class JSONNumber : JSONNode
    {
        private readonly double _value;

        internal JSONNumber(double value)
        {
            _value = value;
        }

        public override string Value { get { return _value.ToString(CultureInfo.InvariantCulture); } }

        public override string ToString()
        {
            return Value;
        }
    }

    internal sealed class JSONBool : JSONNode
    {
        private readonly bool _value;

        internal JSONBool(bool value)
        {
            _value = value;
        }

        /// <summary>"True" or "False", as SimpleJSON gives it.</summary>
        public override string Value { get { return _value.ToString(); } }

        public override string ToString()
        {
            return _value ? "true" : "false";
        }
    }

    internal sealed class JSONNull : JSONNode
    {
        public override string Value { get { return "null"; } }

        public override string ToString()
        {
            return "null";
        }
    }

    /// <summary>What a missing key or index reads as: equal to null, no children, Value "".</summary>
    internal sealed class JSONMissing : JSONNode
    {
        public override string ToString()
        {
            return "null";
        }
    }
}
