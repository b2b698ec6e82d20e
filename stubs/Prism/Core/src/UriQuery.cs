// Stand-in for Prism 4 Microsoft.Practices.Prism.UriQuery: navigation parameters of a relative URI.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Microsoft.Practices.Prism
{
    public class UriQuery : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        public UriQuery()
        {
        }

        /// <summary>Parses "?a=1&amp;b=2" (leading '?' optional), unescaping names and values.</summary>
        public UriQuery(string query)
        {
            if (string.IsNullOrEmpty(query)) return;
            foreach (string pair in query.TrimStart('?').Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                Add(Uri.UnescapeDataString(name), Uri.UnescapeDataString(value));
            }
        }

        public void Add(string name, string value)
        {
            entries.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>First value of the name, or null.</summary>
        public string this[string key]
        {
            get
            {
                foreach (var e in entries)
                    if (string.Equals(e.Key, key, StringComparison.Ordinal)) return e.Value;
                return null;
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>"?a=1&amp;b=2" with escaped names and values, "" when empty.</summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var e in entries)
            {
                sb.Append(sb.Length == 0 ? '?' : '&');
                sb.Append(Uri.EscapeDataString(e.Key)).Append('=').Append(Uri.EscapeDataString(e.Value ?? ""));
            }
            return sb.ToString();
        }
    }
}
