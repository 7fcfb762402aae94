// Replacement for the SimpleJSON plug-in: a JSON tree (JSONNode with JSONClass for objects,
// JSONArray for arrays and JSONData for strings, numbers, booleans and null), a real parser and
// serialiser with escapes. Written from its callers in src/; only the members they use.
// A missing key reads as a node that compares equal to null; setting through it creates the key.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
    public class JSONNode : IEnumerable
    {
        public virtual JSONNode this[int aIndex] { get { return null; } set { } }
        public virtual JSONNode this[string aKey] { get { return null; } set { } }
        public virtual string Value { get { return ""; } set { } }
        public virtual int Count { get { return 0; } }

        public virtual void Add(string aKey, JSONNode aItem) { }
        public void Add(JSONNode aItem) { Add(null, aItem); }
        public virtual JSONNode Remove(string aKey) { return null; }
        public virtual JSONNode Remove(int aIndex) { return null; }
        public virtual JSONNode Remove(JSONNode aNode) { return aNode; }

        public virtual IEnumerable<JSONNode> Childs { get { yield break; } }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public IEnumerator GetEnumerator() { return GetItems().GetEnumerator(); }
        protected virtual IEnumerable GetItems() { return Childs; }


        public virtual int AsInt
        {
            get
            {
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
                double d = AsDouble;
                return d >= int.MinValue && d <= int.MaxValue ? (int)d : 0;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }
        public virtual long AsLong
        {
            get
            {
                if (long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
                double d = AsDouble;
                return d >= long.MinValue && d <= long.MaxValue ? (long)d : 0;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }
        public virtual double AsDouble
        {
            get { return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0.0; }
            set { Value = value.ToString("R", CultureInfo.InvariantCulture); }
        }
        public virtual float AsFloat
        {
            get { return (float)AsDouble; }
            set { Value = value.ToString("R", CultureInfo.InvariantCulture); }
        }
        public virtual bool AsBool
        {
            get
            {
                if (bool.TryParse(Value, out bool b)) return b;
                return AsDouble != 0.0;
            }
            set { Value = value ? "true" : "false"; }
        }
        public virtual JSONArray AsArray { get { return this as JSONArray; } }
        public virtual JSONClass AsObject { get { return this as JSONClass; } }

        /// <summary>Compact JSON text of this node.</summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            WriteTo(sb);
            return sb.ToString();
        }
        internal virtual void WriteTo(StringBuilder sb) { sb.Append("null"); }

        public static implicit operator JSONNode(string s) { return s == null ? null : new JSONData(s); }
        public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }

        internal virtual bool IsNullValue { get { return false; } }
        public static bool operator ==(JSONNode a, object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.IsNullValue;
            bool bNull = b == null || b is JSONNode n && n.IsNullValue;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(JSONNode a, object b) { return !(a == b); }
        public override bool Equals(object obj) { return this == obj; }
        public override int GetHashCode() { return base.GetHashCode(); }

        internal static void WriteString(StringBuilder sb, string s)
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
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        public static JSONNode Parse(string aJSON)
        {
            return new Parser(aJSON).ParseDocument();
        }

        private class Parser
        {
            private readonly string text;
            private int pos;
            public Parser(string text) { this.text = text ?? ""; }

            public JSONNode ParseDocument()
            {
                SkipSpace();
                // As the library: text that opens no object or array (an error page, a plain
                // message) builds no node.
                if (pos >= text.Length || (text[pos] != '{' && text[pos] != '[')) return null;
                var node = ParseValue();
                SkipSpace();
                if (pos < text.Length) throw Error("unexpected text after the value");
                return node;
            }

            private Exception Error(string what) { return new Exception("JSON parse error at " + pos + ": " + what); }

            private void SkipSpace() { while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++; }

            private void Expect(char c)
            {
                SkipSpace();
                if (pos >= text.Length || text[pos] != c) throw Error("expected '" + c + "'");
                pos++;
            }

            private JSONNode ParseValue()
            {
                SkipSpace();
                if (pos >= text.Length) throw Error("unexpected end");
                char c = text[pos];
                if (c == '{') return ParseObject();
                if (c == '[') return ParseArray();
                if (c == '"') return new JSONData(ParseString());
                int start = pos;
                while (pos < text.Length && ",:]} \t\r\n".IndexOf(text[pos]) < 0) pos++;
                string token = text.Substring(start, pos - start);
                switch (token)
                {
                    case "true": return new JSONData(true);
                    case "false": return new JSONData(false);
                    case "null": return JSONData.Null();
                }
                if (!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out _)) throw Error("bad value '" + token + "'");
                return JSONData.Number(token);
            }

            private JSONClass ParseObject()
            {
                var obj = new JSONClass();
                pos++;
                SkipSpace();
                if (pos < text.Length && text[pos] == '}') { pos++; return obj; }
                while (true)
                {
                    SkipSpace();
                    if (pos >= text.Length || text[pos] != '"') throw Error("expected a key");
                    string key = ParseString();
                    Expect(':');
                    obj.Add(key, ParseValue());
                    SkipSpace();
                    if (pos < text.Length && text[pos] == ',') { pos++; continue; }
                    Expect('}');
                    return obj;
                }
            }

            private JSONArray ParseArray()
            {
                var array = new JSONArray();
                pos++;
                SkipSpace();
                if (pos < text.Length && text[pos] == ']') { pos++; return array; }
                while (true)
                {
                    array.Add(ParseValue());
                    SkipSpace();
                    if (pos < text.Length && text[pos] == ',') { pos++; continue; }
                    Expect(']');
                    return array;
                }
            }

            private string ParseString()
            {
                var sb = new StringBuilder();
                pos++;
                while (true)
                {
                    if (pos >= text.Length) throw Error("unterminated string");
                    char c = text[pos++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    if (pos >= text.Length) throw Error("unterminated string");
                    char e = text[pos++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (pos + 4 > text.Length) throw Error("bad \\u escape");
                            sb.Append((char)int.Parse(text.Substring(pos, 4), NumberStyles.HexNumber));
                            pos += 4;
                            break;
                        default: sb.Append(e); break;
                    }
                }
            }
        }
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        private readonly List<JSONNode> m_List = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get { return aIndex < 0 || aIndex >= m_List.Count ? new JSONLazyCreator(this) : m_List[aIndex]; }
            set
            {
                if (aIndex < 0 || aIndex >= m_List.Count) m_List.Add(value);
                else m_List[aIndex] = value;
            }
        }
        public override JSONNode this[string aKey] { get { return new JSONLazyCreator(this); } set { m_List.Add(value); } }
        public override int Count { get { return m_List.Count; } }
        public override void Add(string aKey, JSONNode aItem) { m_List.Add(aItem); }
        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_List.Count) return null;
            var node = m_List[aIndex];
            m_List.RemoveAt(aIndex);
            return node;
        }
        public override JSONNode Remove(JSONNode aNode) { m_List.Remove(aNode); return aNode; }
        /// <summary>
        /// Childs gives a copy of the list, so removing items while looping over it works here; the
        /// library yields straight from its list, so a removal during the loop throws there.
        /// </summary>
        public override IEnumerable<JSONNode> Childs { get { return m_List.ToList(); } }
        public new IEnumerator<JSONNode> GetEnumerator() { return Childs.GetEnumerator(); }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0) sb.Append(',');
                WriteChild(sb, m_List[i]);
            }
            sb.Append(']');
        }
        internal static void WriteChild(StringBuilder sb, JSONNode node)
        {
            if (ReferenceEquals(node, null)) sb.Append("null");
            else node.WriteTo(sb);
        }
    }

    public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        private readonly OrderedDictionary<string, JSONNode> m_Dict = new OrderedDictionary<string, JSONNode>();

        public override JSONNode this[string aKey]
        {
            get { return m_Dict.TryGetValue(aKey, out var node) ? node : new JSONLazyCreator(this, aKey); }
            set { m_Dict[aKey] = value; }
        }
        public override JSONNode this[int aIndex]
        {
            get { return aIndex < 0 || aIndex >= m_Dict.Count ? null : m_Dict.GetAt(aIndex).Value; }
            set { if (aIndex >= 0 && aIndex < m_Dict.Count) m_Dict.SetAt(aIndex, value); }
        }
        public override int Count { get { return m_Dict.Count; } }

        /// <summary>Adds the key, or replaces its value when it is there; a null key gets a generated one.</summary>
        public override void Add(string aKey, JSONNode aItem)
        {
            m_Dict[string.IsNullOrEmpty(aKey) ? Guid.NewGuid().ToString() : aKey] = aItem;
        }
        public override JSONNode Remove(string aKey)
        {
            if (!m_Dict.Remove(aKey, out var node)) return null;
            return node;
        }
        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_Dict.Count) return null;
            var node = m_Dict.GetAt(aIndex).Value;
            m_Dict.RemoveAt(aIndex);
            return node;
        }
        public override JSONNode Remove(JSONNode aNode)
        {
            foreach (var pair in m_Dict)
                if (ReferenceEquals(pair.Value, aNode)) { m_Dict.Remove(pair.Key); break; }
            return aNode;
        }
        /// <summary>
        /// The values are copied here as in JSONArray.Childs, so a Remove inside a foreach does not
        /// throw as it would in the library.
        /// </summary>
        public override IEnumerable<JSONNode> Childs { get { return m_Dict.Values.ToList(); } }
        public new IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() { return m_Dict.ToList().GetEnumerator(); }
        protected override IEnumerable GetItems() { return m_Dict.ToList(); }

        internal override void WriteTo(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (var pair in m_Dict)
            {
                if (!first) sb.Append(',');
                first = false;
                WriteString(sb, pair.Key);
                sb.Append(':');
                JSONArray.WriteChild(sb, pair.Value);
            }
            sb.Append('}');
        }
    }

    /// <summary>A string, number, boolean or null value. Numbers and booleans keep their text in Value.</summary>
    public class JSONData : JSONNode
    {
        private enum Kind { String, Number, Bool, Null }
        private string m_Data;
        private Kind kind;

        public JSONData(string aData) { m_Data = aData ?? ""; kind = Kind.String; }
        public JSONData(float aData) { AsFloat = aData; }
        public JSONData(double aData) { AsDouble = aData; }
        public JSONData(bool aData) { AsBool = aData; }
        public JSONData(int aData) { AsInt = aData; }
        public JSONData(long aData) { AsLong = aData; }
        internal static JSONData Number(string text) { return new JSONData(text) { kind = Kind.Number }; }
        internal static JSONData Null() { return new JSONData("") { kind = Kind.Null }; }

        public override string Value { get { return m_Data; } set { m_Data = value ?? ""; kind = Kind.String; } }
        public override int AsInt { get { return base.AsInt; } set { m_Data = value.ToString(CultureInfo.InvariantCulture); kind = Kind.Number; } }
        public override long AsLong { get { return base.AsLong; } set { m_Data = value.ToString(CultureInfo.InvariantCulture); kind = Kind.Number; } }
        public override double AsDouble { get { return base.AsDouble; } set { SetNumber(value); } }
        public override float AsFloat { get { return base.AsFloat; } set { SetNumber(value); } }
        public override bool AsBool { get { return base.AsBool; } set { m_Data = value ? "true" : "false"; kind = Kind.Bool; } }
        internal override bool IsNullValue { get { return kind == Kind.Null; } }

        private void SetNumber(double value)
        {
            bool finite = !double.IsNaN(value) && !double.IsInfinity(value);
            m_Data = value.ToString("R", CultureInfo.InvariantCulture);
            kind = finite ? Kind.Number : Kind.String;
        }

        internal override void WriteTo(StringBuilder sb)
        {
            switch (kind)
            {
                case Kind.Number:
                case Kind.Bool: sb.Append(m_Data); break;
                case Kind.Null: sb.Append("null"); break;
                default: WriteString(sb, m_Data); break;
            }
        }
    }

    /// <summary>What a missing key or index reads as: equal to null, and setting through it creates it in its parent.</summary>
    internal class JSONLazyCreator : JSONNode
    {
        private JSONNode m_Node;
        private readonly string m_Key;

        public JSONLazyCreator(JSONNode aNode) { m_Node = aNode; }
        public JSONLazyCreator(JSONNode aNode, string aKey) { m_Node = aNode; m_Key = aKey; }

        private void Set(JSONNode aVal)
        {
            if (ReferenceEquals(m_Node, null)) return;
            m_Node.Add(m_Key, aVal);
            m_Node = null;
        }

        internal override bool IsNullValue { get { return true; } }
        public override JSONNode this[int aIndex]
        {
            get { return new JSONLazyCreator(this); }
            set { var array = new JSONArray(); array.Add(value); Set(array); }
        }
        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this, aKey); }
            set { var obj = new JSONClass(); obj.Add(aKey, value); Set(obj); }
        }
        public override void Add(string aKey, JSONNode aItem)
        {
            if (aKey == null) { var array = new JSONArray(); array.Add(aItem); Set(array); }
            else { var obj = new JSONClass(); obj.Add(aKey, aItem); Set(obj); }
        }
        public override string Value { get { return ""; } set { Set(new JSONData(value)); } }
        /// <summary>
        /// Reading AsInt, AsLong, AsDouble, AsFloat or AsBool from a missing key only answers the
        /// default here and adds nothing; the library's getters also create the key with that
        /// default value in the parent.
        /// </summary>
        public override int AsInt { get { return 0; } set { Set(new JSONData(value)); } }
        public override long AsLong { get { return 0; } set { Set(new JSONData(value)); } }
        public override double AsDouble { get { return 0.0; } set { Set(new JSONData(value)); } }
        public override float AsFloat { get { return 0f; } set { Set(new JSONData(value)); } }
        public override bool AsBool { get { return false; } set { Set(new JSONData(value)); } }
        public override string ToString() { return ""; }
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
    }
}
