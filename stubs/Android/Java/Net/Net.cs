// Stands in for Android.Net: Uri (parsed as Android does: scheme, authority, host, path and segments, query parameters, encoding), ConnectivityManager and NetworkInfo.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.Runtime;

namespace Android.Net
{
    public abstract partial class Uri : Java.Lang.Object, IComparable
    {
        protected Uri()
        {
        }

        protected Uri(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract string Scheme { get; }

        public abstract string SchemeSpecificPart { get; }

        public abstract string Authority { get; }

        public abstract string Host { get; }

        public abstract int Port { get; }

        public abstract string Path { get; }

        public abstract string EncodedPath { get; }

        public abstract string Query { get; }

        public abstract string EncodedQuery { get; }

        public abstract string Fragment { get; }

        public abstract IList<string> PathSegments { get; }

        public abstract bool IsHierarchical { get; }

        public bool IsOpaque
        {
            get { return !IsHierarchical; }
        }

        public bool IsAbsolute
        {
            get { return Scheme != null; }
        }

        public bool IsRelative
        {
            get { return Scheme == null; }
        }

        public string LastPathSegment
        {
            get
            {
                IList<string> segments = PathSegments;
                return segments.Count == 0 ? null : segments[segments.Count - 1];
            }
        }

        public static Uri Parse(string uriString)
        {
            if (uriString == null)
            {
                // Android throws java.lang.NullPointerException here. This stub throws a
                // RuntimeException that carries the NPE text in its message.
                throw new Java.Lang.RuntimeException("java.lang.NullPointerException: uriString");
            }
            return new StringUri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            if (file == null)
            {
                throw new Java.Lang.RuntimeException("java.lang.NullPointerException: file");
            }
            return new StringUri("file://" + Encode(file.AbsolutePath, "/"));
        }

        public static Uri FromParts(string scheme, string ssp, string fragment)
        {
            // A null scheme or ssp is not rejected: the stub builds a string such as ":" followed
            // by the rest. Android's fromParts throws NullPointerException in that case.
            return new StringUri(scheme + ":" + Encode(ssp) + (fragment == null ? string.Empty : "#" + Encode(fragment)));
        }

        public static Uri WithAppendedPath(Uri baseUri, string pathSegment)
        {
            string s = baseUri.ToString();
            // The segment is encoded here, so "a/b" becomes "a%2Fb", and it is appended after the
            // whole string, including any query or fragment. Android appends the segment as
            // already encoded and keeps it inside the path, ahead of the query.
            return new StringUri(s.TrimEnd('/') + "/" + Encode(pathSegment));
        }

        const string Unreserved = "_-!.~'()*";

        /// <summary>Android's Uri.encode: every character but letters, digits and _-!.~'()* (and those allowed) as UTF-8 %XX.</summary>
        public static string Encode(string s)
        {
            return Encode(s, null);
        }

        public static string Encode(string s, string allow)
        {
            if (s == null)
            {
                return null;
            }
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if (b < 0x80 && ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || Unreserved.IndexOf(c) >= 0 || (allow != null && allow.IndexOf(c) >= 0)))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }

        public static string Decode(string s)
        {
            return Decode(s, false);
        }

        internal static string Decode(string s, bool plusAsSpace)
        {
            if (s == null)
            {
                return null;
            }
            var bytes = new List<byte>();
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '%' && i + 2 < s.Length && IsHex(s[i + 1]) && IsHex(s[i + 2]))
                {
                    bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
                    i += 2;
                    continue;
                }
                if (bytes.Count > 0)
                {
                    sb.Append(Encoding.UTF8.GetString(bytes.ToArray()));
                    bytes.Clear();
                }
                sb.Append(plusAsSpace && c == '+' ? ' ' : c);
            }
            if (bytes.Count > 0)
            {
                sb.Append(Encoding.UTF8.GetString(bytes.ToArray()));
            }
            return sb.ToString();
        }

        static bool IsHex(char c)
        {
            return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
        }

        IEnumerable<KeyValuePair<string, string>> QueryPairs()
        {
            string query = EncodedQuery;
            if (query == null)
            {
                yield break;
            }
            foreach (string part in query.Split('&'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                int eq = part.IndexOf('=');
                string name = eq < 0 ? part : part.Substring(0, eq);
                string value = eq < 0 ? string.Empty : part.Substring(eq + 1);
                yield return new KeyValuePair<string, string>(Decode(name, true), Decode(value, true));
            }
        }

        public ICollection<string> QueryParameterNames
        {
            get
            {
                if (IsOpaque)
                {
                    throw new Java.Lang.RuntimeException("java.lang.UnsupportedOperationException: This isn't a hierarchical URI.");
                }
                var names = new List<string>();
                foreach (var pair in QueryPairs())
                {
                    if (!names.Contains(pair.Key))
                    {
                        names.Add(pair.Key);
                    }
                }
                return names;
            }
        }

        public string GetQueryParameter(string key)
        {
            if (IsOpaque)
            {
                throw new Java.Lang.RuntimeException("java.lang.UnsupportedOperationException: This isn't a hierarchical URI.");
            }
            if (key == null)
            {
                throw new Java.Lang.RuntimeException("java.lang.NullPointerException: key");
            }
            foreach (var pair in QueryPairs())
            {
                if (pair.Key == key)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        public IList<string> GetQueryParameters(string key)
        {
            // Unlike GetQueryParameter, this method neither throws for an opaque URI nor for a
            // null key. Android throws UnsupportedOperationException and NullPointerException in
            // those cases; here an opaque URI or a null key gives an empty list.
            return QueryPairs().Where(p => p.Key == key).Select(p => p.Value).ToList();
        }

        public bool GetBooleanQueryParameter(string key, bool defaultValue)
        {
            string flag = GetQueryParameter(key);
            if (flag == null)
            {
                return defaultValue;
            }
            flag = flag.ToLowerInvariant();
            return flag != "false" && flag != "0";
        }

        public int CompareTo(object obj)
        {
            return string.CompareOrdinal(ToString(), obj == null ? null : obj.ToString());
        }

        public override bool Equals(object obj)
        {
            return obj is Uri u && u.ToString() == ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }

    /// <summary>A Uri parsed from its string (RFC 3986's parts; opaque when the scheme is not followed by '/').</summary>
    sealed class StringUri : Uri
    {
        static readonly Regex parts = new Regex(@"^(([^:/?#]+):)?(//([^/?#]*))?([^?#]*)(\?([^#]*))?(#(.*))?$", RegexOptions.Singleline);

        readonly string text;
        readonly string scheme;
        readonly string ssp;
        readonly string authority;
        readonly string path;
        readonly string query;
        readonly string fragment;
        readonly bool hierarchical;

        internal StringUri(string text)
        {
            this.text = text;
            Match m = parts.Match(text);
            scheme = m.Groups[2].Success ? m.Groups[2].Value : null;
            int hash = text.IndexOf('#');
            fragment = hash < 0 ? null : text.Substring(hash + 1);
            string beforeFragment = hash < 0 ? text : text.Substring(0, hash);
            ssp = scheme == null ? beforeFragment : beforeFragment.Substring(scheme.Length + 1);
            hierarchical = scheme == null || ssp.StartsWith("/", StringComparison.Ordinal);
            if (hierarchical)
            {
                authority = m.Groups[3].Success ? m.Groups[4].Value : null;
                path = m.Groups[5].Value;
                query = m.Groups[6].Success ? m.Groups[7].Value : null;
            }
        }

        public override string Scheme
        {
            get { return scheme; }
        }

        public override string SchemeSpecificPart
        {
            get { return Decode(ssp); }
        }

        public override bool IsHierarchical
        {
            get { return hierarchical; }
        }

        public override string Authority
        {
            get { return Decode(authority); }
        }

        public override string Host
        {
            get
            {
                if (authority == null)
                {
                    return null;
                }
                string host = authority;
                int at = host.LastIndexOf('@');
                if (at >= 0)
                {
                    host = host.Substring(at + 1);
                }
                if (host.StartsWith("[", StringComparison.Ordinal))
                {
                    int close = host.IndexOf(']');
                    return close < 0 ? host : host.Substring(0, close + 1);
                }
                int colon = host.LastIndexOf(':');
                if (colon >= 0)
                {
                    host = host.Substring(0, colon);
                }
                return host.Length == 0 ? null : Decode(host);
            }
        }

        public override int Port
        {
            get
            {
                if (authority == null)
                {
                    return -1;
                }
                int colon = authority.LastIndexOf(':');
                int close = authority.LastIndexOf(']');
                if (colon < 0 || colon < close)
                {
                    return -1;
                }
                return int.TryParse(authority.Substring(colon + 1), out int port) ? port : -1;
            }
        }

        public override string Path
        {
            get { return hierarchical ? Decode(path) : null; }
        }

        public override string EncodedPath
        {
            get { return hierarchical ? path : null; }
        }

        public override string Query
        {
            get { return Decode(query); }
        }

        public override string EncodedQuery
        {
            get { return query; }
        }

        public override string Fragment
        {
            get { return Decode(fragment); }
        }

        public override IList<string> PathSegments
        {
            get
            {
                if (!hierarchical || string.IsNullOrEmpty(path))
                {
                    return new List<string>();
                }
                return path.Split('/').Where(s => s.Length > 0).Select(s => Decode(s)).ToList();
            }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public partial class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(bool connected)
        {
            IsConnected = connected;
        }

        public bool IsConnected { get; }

        public bool IsConnectedOrConnecting
        {
            get { return IsConnected; }
        }

        public bool IsAvailable
        {
            get { return IsConnected; }
        }
    }

    public partial class ConnectivityManager : Java.Lang.Object
    {
        public ConnectivityManager()
        {
        }

        public ConnectivityManager(Android.Content.Context context)
        {
        }

        /// <summary>Whether the stand-in phone has a network (the device may switch it off).</summary>
        public static bool NetworkAvailable { get; set; } = true;

        public NetworkInfo ActiveNetworkInfo
        {
            // Each call returns a new NetworkInfo that carries only the connected flag, with no
            // network type.
            get { return NetworkAvailable ? new NetworkInfo(true) : null; }
        }
    }
}
