using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Serenity.Functions;
using Serenity.Models;
using Stubs;
using Xunit;

namespace Serenity.Tests
{
    public class LastFMTests : IDisposable
    {
        private readonly string prefix = Loopback.FreePrefix();
        private readonly LastFmServer server;

        static LastFMTests()
        {
            // The browser stand-in, xdg-open, is in stubs/.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(SourceFolder(), "..", "stubs")) + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        public LastFMTests()
        {
            server = new LastFmServer(prefix, "YOUR_LASTFM_SHARED_SECRET", "listener");
            LastFM.ApiRoot = prefix + "2.0/";
            LastFM.AuthUrl = prefix + "api/auth/";
        }

        public void Dispose() => server.Dispose();

        [Fact]
        public async Task SignInKeepsTheSessionAndScrobbles()
        {
            LastFM.GetRequestToken();
            Stopwatch waited = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    LastFM.GetSession();
                    break;
                }
                catch (WebException) when (waited.Elapsed < TimeSpan.FromSeconds(15))
                {
                    Thread.Sleep(200);
                }
            }

            Assert.Equal("listener", LastFM.session["name"]);
            string key = LastFM.session["key"];
            string path = Path.GetTempFileName();
            LastFM.SaveSession(path);
            LastFM.session.Clear();
            LastFM.LoadSession(path);
            File.Delete(path);
            Assert.Equal(key, LastFM.session["key"]);

            await LastFM.Scrobble(new Audio { TrackArtist = "Quiet Band", TrackName = "Slow Song", AlbumName = "Calm", Duration = TimeSpan.FromSeconds(200) });

            using HttpClient client = new();
            string recent = await client.GetStringAsync(prefix + "2.0/?method=user.getRecentTracks&user=listener&format=json");
            Assert.Contains("\"name\":\"Slow Song\"", recent);
            Assert.Contains("\"#text\":\"Quiet Band\"", recent);
        }

        [Fact]
        public void GetSessionForATokenNeverAuthorisedThrows()
        {
            // The browser reaches some other page, so the user never allows the token.
            LastFM.AuthUrl = prefix + "elsewhere/";
            LastFM.GetRequestToken();

            Assert.Contains("Unauthorized Token", Assert.Throws<WebException>(() => LastFM.GetSession()).Message);
        }

        private static string SourceFolder([CallerFilePath] string file = null) => Path.GetDirectoryName(file);
    }
}
