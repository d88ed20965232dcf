// Stand-in for the game's servers' addresses: sends every ".example" URL to the stand-in server named by CARDGAME_STANDIN.
using System;

namespace UnityEngine.Networking
{
    public static class StandIn
    {
        public const string Setting = "CARDGAME_STANDIN";

        /// <summary>
        /// With CARDGAME_STANDIN=host:port set, a URL whose host ends in ".example" gets plain http/ws, that host,
        /// and its own port when it names one, else the setting's port. Other URLs, or no setting, are kept.
        /// </summary>
        public static string Rewrite(string url)
        {
            string setting = Environment.GetEnvironmentVariable(Setting);
            Uri uri;
            if (string.IsNullOrEmpty(setting) || !Uri.TryCreate(url, UriKind.Absolute, out uri)
                || !uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
            {
                return url;
            }

            string host = setting;
            int port = -1;
            int colon = setting.LastIndexOf(':');
            if (colon >= 0)
            {
                host = setting.Substring(0, colon);
                port = int.Parse(setting.Substring(colon + 1));
            }

            // Does the URL name a port? Look at the authority as written (Uri hides default ports).
            int start = url.IndexOf("://", StringComparison.Ordinal) + 3;
            int end = url.IndexOfAny(new[] { '/', '?', '#' }, start);
            string authority = end < 0 ? url.Substring(start) : url.Substring(start, end - start);
            if (authority.Contains(":"))
            {
                port = uri.Port;
            }

            string scheme = uri.Scheme == "https" ? "http" : uri.Scheme == "wss" ? "ws" : uri.Scheme;
            UriBuilder b = new UriBuilder(uri) { Scheme = scheme, Host = host, Port = port };
            return b.Uri.AbsoluteUri;
        }
    }
}
