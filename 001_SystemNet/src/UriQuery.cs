/*
 * Holds URL query parameters as a name-to-value map, where several values for one name are joined
 * with commas into one string. Parse feeds each pair through Add, so duplicate names merge, and
 * ToString writes the map back out.
 */
using System.Collections.Generic;

namespace System.Net
{
    public class UriQuery
    {
        Dictionary<string, string> _dictionary;

        public int Count
        {
            get
            {
                return _dictionary.Count;
            }
        }

        /// <summary>
        /// Reading an absent key throws, as Dictionary does; setting replaces any comma-joined
        /// value whole.
        /// </summary>
        public string this[string key]
        {
            get
            {
                return _dictionary[key];
            }
            set
            {
                _dictionary[key] = value;
            }
        }

        public UriQuery()
        {
            _dictionary = new Dictionary<string, string>();
        }

        /// <summary>
        /// A new name needs at least one value, which starts the entry; each further value, or
        /// every value for a known name, is appended after a comma, so Add("a",1,2) then Add("a",3)
        /// gives "1,2,3".
        /// </summary>
        public void Add(string name, params object[] values)
        {
            int count = 0;

            if (!_dictionary.ContainsKey(name))
            {
                _dictionary.Add(name, values[count++].ToString());
            }

            while (count < values.Length)
            {
                _dictionary[name] += "," + values[count++].ToString();
            }
        }

        public bool Contains(string name)
        {
            return _dictionary.ContainsKey(name);
        }

        public void Clear()
        {
            _dictionary.Clear();
        }

        public void Remove(string name)
        {
            _dictionary.Remove(name);
        }

        public static UriQuery Parse(string query)
        {
            UriQuery response = new UriQuery();
            var pairs = query.TrimStart('?').Split('&');
            foreach (var item in pairs)
            {
                if (item.Length == 0)
                {
                    continue;
                }
                // Splitting at most once keeps any later '=' in the value; "?a=1&a=2&b" yields
                // a="1,2" and b="".
                var pair = item.Split(new[] { '=' }, 2);
                var name = pair[0];
                var value = pair.Length > 1 ? pair[1] : string.Empty;
                response.Add(name, value);
            }
            return response;
        }

        public override string ToString()
        {
            var response = "?";
            foreach (var pair in _dictionary)
            {
                response += pair.Key + "=" + pair.Value + "&";
            }
            // Only the last '&', or the '?' of an empty query, is cut: an empty query gives ""
            // rather than "?". Nothing is URL-encoded here or decoded in Parse.
            return response.Substring(0, response.Length - 1);
        }
    }
}
