// Stand-in for the game's servers' addresses: sends every ".example" URL to the stand-in server named by CARDGAME_STANDIN.
using System;

namespace UnityEngine.Networking
{
    public static class StandIn
    {
        public const string Setting = "CARDGAME_STANDIN";

        /// <summary>
        /// With CARDGAME_STANDIN=host:port set, a URL whose host ends in ".example" (web, notifications, game servers,
        /// whatever port it names) gets plain http/ws and that host and port. Other URLs, or no setting, are kept.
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

            string scheme = uri.Scheme == "https" ? "http" : uri.Scheme == "wss" ? "ws" : uri.Scheme;
            UriBuilder b = new UriBuilder(uri) { Scheme = scheme, Host = host, Port = port };
            return b.Uri.AbsoluteUri;
        }
    }
}
