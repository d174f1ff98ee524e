// Stand-in for Mono.Android's Android.Net.Uri: the string is split into its parts by RFC 3986's regular expression
// (scheme, authority, path, query, fragment) and the parts are decoded as Android decodes them.
// And for ConnectivityManager and NetworkInfo: the active network is a non-loopback network interface of the machine that is up.
//
// Hook for a host (tests): ConnectivityManager.NetworkOn is the device's network switch; turned off (false), no network is
// active, as in airplane mode. Every library that asks Android for the network state sees it.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        static readonly Regex parts = new Regex(@"^(([^:/?#]+):)?(//([^/?#]*))?([^?#]*)(\?([^#]*))?(#(.*))?$", RegexOptions.Singleline);

        readonly string text;
        readonly string encodedPath;

        Uri(string text)
        {
            this.text = text;
            var match = parts.Match(text);
            if (match.Groups[2].Success) Scheme = match.Groups[2].Value;
            if (match.Groups[4].Success) EncodedAuthority = match.Groups[4].Value;
            encodedPath = match.Groups[5].Value;
            if (match.Groups[7].Success) EncodedQuery = match.Groups[7].Value;
        }

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new System.ArgumentNullException(nameof(uriString)));

        // file:// followed by the file's absolute path, each segment encoded.
        public static Uri FromFile(Java.IO.File file)
        {
            var segments = file.AbsolutePath.Split('/').Select(System.Uri.EscapeDataString);
            return new Uri("file://" + string.Join("/", segments));
        }

        public string Scheme { get; }

        string EncodedAuthority { get; }

        string EncodedQuery { get; }

        public string Authority => Decode(EncodedAuthority);

        public string Host
        {
            get
            {
                var authority = EncodedAuthority;
                if (authority == null)
                    return null;
                int at = authority.LastIndexOf('@');
                var host = at < 0 ? authority : authority.Substring(at + 1);
                int colon = host.LastIndexOf(':');
                if (colon >= 0 && colon > host.LastIndexOf(']'))
                    host = host.Substring(0, colon);
                return Decode(host);
            }
        }

        internal string EncodedPath => encodedPath.Length == 0 && EncodedAuthority == null ? null : encodedPath;

        public string Path => Decode(EncodedPath);

        public string Query => Decode(EncodedQuery);

        public IList<string> PathSegments =>
            (encodedPath ?? "").Split('/').Where(s => s.Length > 0).Select(Decode).ToList().AsReadOnly();

        public string LastPathSegment
        {
            get
            {
                var segments = PathSegments;
                return segments.Count == 0 ? null : segments[segments.Count - 1];
            }
        }

        static string Decode(string s) => s == null ? null : System.Uri.UnescapeDataString(s);

        public override string ToString() => text;

        public override bool Equals(object obj) => obj is Uri other && other.text == text;

        public override int GetHashCode() => text.GetHashCode();
    }

    public sealed class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager() { }

        // The device's network switch (see the top of this file).
        public static bool NetworkOn { get; set; } = true;

        // The network in use, or null when there is none.
        public NetworkInfo ActiveNetworkInfo
        {
            get
            {
                var network = NetworkOn ? NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                    n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback) : null;
                return network == null ? null : new NetworkInfo(network);
            }
        }
    }

    public sealed class NetworkInfo : Java.Lang.Object
    {
        readonly NetworkInterface network;

        internal NetworkInfo(NetworkInterface network) => this.network = network;

        public bool IsConnected => network.OperationalStatus == OperationalStatus.Up;
    }
}
