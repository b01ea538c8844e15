// Stand-in for the Last.fm web API and its authorisation page, for one user. A token that the
// authorisation page has been fetched for is authorised, as the user's "allow" does on Last.fm.
// Signed calls are checked against the shared secret, and scrobbles against the session key.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Web;

namespace Stubs
{
    public class LastFmServer : LoopbackServer
    {
        private readonly string secret;
        private readonly string user;
        private readonly string sessionKey = Guid.NewGuid().ToString("N");
        private readonly ConcurrentDictionary<string, bool> tokens = new();
        private readonly ConcurrentStack<Dictionary<string, object>> scrobbles = new();

        public LastFmServer(string prefix, string secret, string user) : base(prefix)
        {
            this.secret = secret;
            this.user = user;
        }

        protected override (int Status, byte[] Body) Handle(HttpListenerRequest request, byte[] body)
        {
            NameValueCollection parameters = HttpUtility.ParseQueryString(request.Url.Query);
            parameters.Add(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body)));

            if (request.Url.AbsolutePath.StartsWith("/api/auth"))
            {
                return tokens.TryUpdate(parameters["token"] ?? string.Empty, true, false)
                    ? (200, Encoding.UTF8.GetBytes($"<html><body>Serenity may now use the account {user}.</body></html>"))
                    : (404, Encoding.UTF8.GetBytes("<html><body>Unknown token.</body></html>"));
            }

            string method = parameters["method"];
            if (method == "user.getRecentTracks")
            {
                return Reply(new { recenttracks = new Dictionary<string, object> { ["track"] = scrobbles.ToArray(), ["@attr"] = new { user } } });
            }

            if (method is not ("auth.getToken" or "auth.getSession" or "track.scrobble"))
            {
                return Error(3, "Invalid Method - No method with that name in this package");
            }

            if (parameters["api_sig"] != Signature(parameters))
            {
                return Error(13, "Invalid method signature supplied");
            }

            switch (method)
            {
                case "auth.getToken":
                    string token = Guid.NewGuid().ToString("N");
                    tokens[token] = false;
                    return Reply(new { token });
                case "auth.getSession":
                    if (!tokens.TryGetValue(parameters["token"] ?? string.Empty, out bool authorised) || !authorised)
                    {
                        return Error(14, "Unauthorized Token - This token has not been authorized");
                    }

                    tokens.TryRemove(parameters["token"], out _);
                    return Reply(new { session = new { name = user, key = sessionKey, subscriber = 0 } });
                default:
                    if (parameters["sk"] != sessionKey)
                    {
                        return Error(9, "Invalid session key - Please re-authenticate");
                    }

                    scrobbles.Push(new Dictionary<string, object>
                    {
                        ["artist"] = new Dictionary<string, string> { ["#text"] = parameters["artist"] },
                        ["name"] = parameters["track"],
                        ["album"] = new Dictionary<string, string> { ["#text"] = parameters["album"] },
                        ["date"] = new Dictionary<string, string> { ["uts"] = parameters["timestamp"] }
                    });
                    return Reply(new { scrobbles = new Dictionary<string, object> { ["@attr"] = new { accepted = 1, ignored = 0 } } });
            }
        }

        // The MD5 of the parameters sorted by name, each name followed by its value, then the
        // shared secret; api_sig, format and callback are left out.
        private string Signature(NameValueCollection parameters)
        {
            string text = string.Concat(parameters.AllKeys
                .Where(name => name is not ("api_sig" or "format" or "callback"))
                .OrderBy(name => name, StringComparer.Ordinal)
                .Select(name => name + parameters[name])) + secret;
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        private static (int, byte[]) Reply(object value) => (200, JsonSerializer.SerializeToUtf8Bytes(value));

        private static (int, byte[]) Error(int code, string message) => (403, JsonSerializer.SerializeToUtf8Bytes(new { error = code, message }));
    }
}
