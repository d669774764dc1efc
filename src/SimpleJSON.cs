/*
 * Holds a flat string-to-string map of request parameters and renders it as a JSON object or a URL
 * query string. Add replaces any existing key and clears both cached renderings, so ToString and
 * ToUrlPar rebuild their text only after a change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace SimpleJSON
{
    public class JSONStr
    {

        bool _hasSerialied = false;
        bool _hasSerialiedUrl = false;

        string _str = string.Empty;
        string _strUrl = string.Empty;
        Dictionary<string, string> _dic = new Dictionary<string, string>();

        public string this[string keyname]
        {
            get
            {
                return _dic[keyname];
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            foreach (KeyValuePair<string, string> tmKv in _dic)
            {
                yield return tmKv;
            }
        }

        public int Count
        {
            get
            {
                return _dic.Count;
            }
        }

        public void Add(string k, string v)
        {
            _hasSerialied = false;
            _hasSerialiedUrl = false;
            // Removing first makes Add an overwrite: adding "id" twice keeps the second value.
            if (_dic.ContainsKey(k))
                _dic.Remove(k);
            _dic.Add(k, v);
        }

        public override string ToString()
        {
            if (_hasSerialied && _str != string.Empty)
            {
                return _str;
            }
            else
            {
                // Writes "key":"value" pairs in the dictionary's enumeration order, joined by
                // commas, then drops the trailing comma; e.g. act=logout and id=5 give
                // {"act":"logout","id":"5"}, and an empty map gives {}.
                _str = "{";
                foreach (KeyValuePair<string, string> pair in _dic)
                {
                    _str += "\"" + Escape(pair.Key) + "\":\"" + Escape(pair.Value) + "\",";
                }
                if (_str.Length > 1)
                    _str = _str.Remove(_str.Length - 1);
                _str += "}";
                _hasSerialied = true;
                return _str;
            }
        }

        //JSON字符串转义：引号、反斜杠和控制字符
        static string Escape(string text)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '"' || c == '\\')
                    sb.Append('\\').Append(c);
                else if (c < ' ')
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        public string ToUrlPar()
        {
            if (_hasSerialiedUrl && _strUrl != string.Empty)
            {
                return _strUrl;
            }
            else
            {
                _strUrl = string.Empty;
                foreach (KeyValuePair<string, string> pair in _dic)
                {
                    // Pairs are written as key=value joined by &, e.g. act=logout&id=5; an empty
                    // map gives an empty string.
                    _strUrl += pair.Key + "=" + pair.Value + "&";
                }
                if (_strUrl.Length > 1)
                    _strUrl = _strUrl.Remove(_strUrl.Length - 1);
                _hasSerialiedUrl = true;
                return _strUrl;
            }
        }
    }
}
