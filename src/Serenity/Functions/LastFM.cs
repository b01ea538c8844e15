using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Serenity.Models;

namespace Serenity.Functions
{
    /// <summary>
    /// The Last.fm web API client: sign-in through the browser, the stored session, scrobbling.
    /// </summary>
    public static class LastFM
    {
        // The application's own API account: placeholders, as for the Discord application id.
        private const string ApiKey = "YOUR_LASTFM_API_KEY";
        private const string SharedSecret = "YOUR_LASTFM_SHARED_SECRET";

        private static readonly HttpClient client = new();
        private static string token;

        /// <summary>The signed-in session: "name" and "key".</summary>
        public static Dictionary<string, string> session = new();

        /// <summary>The API root; App reads it from section LastFM of the settings file.</summary>
        public static string ApiRoot { get; set; } = "https://ws.audioscrobbler.com/2.0/";

        /// <summary>The authorisation page; App reads it from section LastFM of the settings file.</summary>
        public static string AuthUrl { get; set; } = "https://www.last.fm/api/auth/";

        /// <summary>Asks for a token and opens the browser on the page where the user allows it.</summary>
        public static void GetRequestToken()
        {
            token = Call(new() { ["method"] = "auth.getToken" }).GetProperty("token").GetString();
            Process.Start(new ProcessStartInfo($"{AuthUrl}?api_key={ApiKey}&token={token}") { UseShellExecute = true });
        }

        /// <summary>Fetches the session for the token; a WebException while the user has not allowed it.</summary>
        public static void GetSession()
        {
            JsonElement result = Call(new() { ["method"] = "auth.getSession", ["token"] = token }).GetProperty("session");
            session["name"] = result.GetProperty("name").GetString();
            session["key"] = result.GetProperty("key").GetString();
        }

        public static void SaveSession(string path)
        {
            File.WriteAllLines(path, new[] { session["name"], session["key"] });
        }

        public static void LoadSession(string path)
        {
            string[] lines = File.ReadAllLines(path);
            session["name"] = lines[0];
            session["key"] = lines[1];
        }

        /// <summary>Scrobbles the track as started now.</summary>
        public static Task Scrobble(Audio audio)
        {
            Dictionary<string, string> parameters = new()
            {
                ["method"] = "track.scrobble",
                ["artist"] = audio.TrackArtist,
                ["track"] = audio.TrackName,
                ["album"] = audio.AlbumName,
                ["albumArtist"] = audio.AlbumArtist,
                ["trackNumber"] = audio.TrackNumber.ToString(),
                ["duration"] = ((int)audio.Duration.TotalSeconds).ToString(),
                ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(),
                ["sk"] = session["key"]
            };
            return Task.Run(() => Call(parameters));
        }

        /// <summary>
        /// Posts a signed call: api_sig is the MD5 of the parameters sorted by name, each name
        /// followed by its value, then the shared secret; format is left out of it.
        /// </summary>
        private static JsonElement Call(Dictionary<string, string> parameters)
        {
            parameters["api_key"] = ApiKey;
            Dictionary<string, string> sent = parameters.Where(p => !string.IsNullOrEmpty(p.Value)).ToDictionary(p => p.Key, p => p.Value);
            string signature = string.Concat(sent.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + p.Value)) + SharedSecret;
            sent["api_sig"] = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(signature)));
            sent["format"] = "json";

            using HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Post, ApiRoot) { Content = new FormUrlEncodedContent(sent) });
            string body = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
            if (!response.IsSuccessStatusCode)
            {
                throw new WebException(body);
            }

            return JsonDocument.Parse(body).RootElement;
        }
    }
}
