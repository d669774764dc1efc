// Replacement for the missing part of SimpleJSON (no registry serves it), written from its callers: JSON.Parse, and
// JSONNode with this[string], this[int], Count, Value and AsInt. A missing key gives an empty node (Value "", AsInt 0,
// Count 0); AsInt also reads numbers sent as strings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public class JSONNode
    {
        internal readonly Dictionary<string, JSONNode> members = new Dictionary<string, JSONNode>();
        internal readonly List<JSONNode> items = new List<JSONNode>();

        public JSONNode this[string key] { get { JSONNode node; return members.TryGetValue(key, out node) ? node : new JSONNode(); } }
        public JSONNode this[int index] { get { return index >= 0 && index < items.Count ? items[index] : new JSONNode(); } }
        public int Count { get { return members.Count + items.Count; } }
        public string Value { get; internal set; } = string.Empty;

        public int AsInt
        {
            get
            {
                double number;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (int)number : 0;
            }
        }
    }

    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            int at = 0;
            return ParseValue(text, ref at);
        }

        private static JSONNode ParseValue(string text, ref int at)
        {
            SkipSpace(text, ref at);
            JSONNode node = new JSONNode();
            if (text[at] == '{' || text[at] == '[')
            {
                bool isObject = text[at++] == '{';
                SkipSpace(text, ref at);
                while (text[at] != (isObject ? '}' : ']'))
                {
                    if (isObject)
                    {
                        SkipSpace(text, ref at);
                        string key = ParseString(text, ref at);
                        SkipSpace(text, ref at);
                        at++; // ':'
                        node.members[key] = ParseValue(text, ref at);
                    }
                    else
                    {
                        node.items.Add(ParseValue(text, ref at));
                    }
                    SkipSpace(text, ref at);
                    if (text[at] == ',') { at++; }
                }
                at++;
            }
            else if (text[at] == '"')
            {
                node.Value = ParseString(text, ref at);
            }
            else
            {
                int start = at;
                while (at < text.Length && ",}] \t\r\n".IndexOf(text[at]) < 0) { at++; }
                string word = text.Substring(start, at - start);
                // A JSON null gives Value "" here, while SimpleJSON gives a node whose Value is
                // the text "null".
                node.Value = word == "null" ? string.Empty : word;
            }
            return node;
        }

        private static string ParseString(string text, ref int at)
        {
            StringBuilder value = new StringBuilder();
            for (at++; text[at] != '"'; at++)
            {
                if (text[at] != '\\') { value.Append(text[at]); continue; }
                char escaped = text[++at];
                switch (escaped)
                {
                    case 'b': value.Append('\b'); break;
                    case 'f': value.Append('\f'); break;
                    case 'n': value.Append('\n'); break;
                    case 'r': value.Append('\r'); break;
                    case 't': value.Append('\t'); break;
                    case 'u':
                        value.Append((char)Convert.ToInt32(text.Substring(at + 1, 4), 16));
                        at += 4;
                        break;
                    default: value.Append(escaped); break;
                }
            }
            at++;
            return value.ToString();
        }

        private static void SkipSpace(string text, ref int at)
        {
            while (at < text.Length && char.IsWhiteSpace(text[at])) { at++; }
        }
    }
}
