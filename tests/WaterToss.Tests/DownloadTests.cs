/*
 * These tests cover the game's downloads from a LoopbackCdn that serves files at fixed
 * Last-Modified times and records each request line: DLC packs loaded at start, how a DLC list is
 * read, HttpModule's fetch decided by modification time, and WebModule's cache expiry. Each test
 * disposes its LoopbackCdn through using. The request counts are how the tests tell a real fetch
 * from a local copy.
 */
using System;
using System.IO;
using Melvezo;
using UnityEngine;
using Xunit;

namespace WaterToss.Tests
{
    public class DownloadTests
    {
        /// <summary>
        /// One fixed time for every Last-Modified value, so local file times can be compared
        /// exactly.
        /// </summary>
        static readonly DateTime Noon = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>The three packs the title loads, as the CDN serves them.</summary>
        static void PutPacks(LoopbackCdn cdn)
        {
            // Three lists and four files: the seven GETs a full load makes.
            cdn.Put("DLC/Background/List.txt", "Background001.png\nBackground002.png\n", Noon);
            cdn.Put("DLC/Background/Background001.png", "bg1", Noon);
            cdn.Put("DLC/Background/Background002.png", "bg2", Noon);
            cdn.Put("DLC/Tutorial/List.txt", "Tutorial_Image_01.png\n", Noon);
            cdn.Put("DLC/Tutorial/Tutorial_Image_01.png", "tut", Noon);
            cdn.Put("DLC/Costume/List.txt", "1.png\n", Noon);
            cdn.Put("DLC/Costume/1.png", "nana", Noon);
        }

        static int PackGets(LoopbackCdn cdn)
        {
            // Counts requests by method and path prefix across the three packs only.
            return cdn.Count("GET /DLC/Background/") + cdn.Count("GET /DLC/Tutorial/") + cdn.Count("GET /DLC/Costume/");
        }

        /// <summary>
        /// The nullable bool stays null until the reply comes, so the wait ends on any answer,
        /// whether success or failure.
        /// </summary>
        static bool HttpDownload(string url, string localPath)
        {
            bool? success = null;
            GameSystem.Request(new HttpModule.DownloadRequest { url = url, localPath = localPath }, r => success = r.success);
            World.Until(() => success != null);
            return success.Value;
        }

        [Fact]
        public void A_start_with_a_loopback_cdn_downloads_the_three_packs_and_the_next_start_finds_them()
        {
            using (var cdn = new LoopbackCdn())
            {
                PutPacks(cdn);
                string data = World.NewDataFolder();
                ServicesWorld.StartGame(data, "CDN", cdn.Url);
                World.Until(() => GameSystem.FindModule<LoadingController>().IsLoadAllDLC);

                Assert.Equal("bg2", File.ReadAllText(Path.Combine(data, "DLC", "Background", "Background002.png")));
                Assert.Equal("tut", File.ReadAllText(Path.Combine(data, "DLC", "Tutorial", "Tutorial_Image_01.png")));
                Assert.Equal("nana", File.ReadAllText(Path.Combine(data, "DLC", "Costume", "1.png")));
                Assert.Equal(7, PackGets(cdn));

                // A second start in the same folder finds the packs on disk; the count of 7 shows
                // that not even a list was fetched again.
                ServicesWorld.StartGame(data, "CDN", cdn.Url);
                World.Frames(60);
                var loading = GameSystem.FindModule<LoadingController>();
                Assert.True(loading.IsLoadAllDLC);
                Assert.True(loading.DLCCostume.IsLoaded);
                Assert.Equal(7, PackGets(cdn));
            }
        }

        [Fact]
        public void Dlc_list_ends_at_its_first_blank_line_and_a_missing_file_fails_the_pack()
        {
            using (var cdn = new LoopbackCdn())
            {
                PutPacks(cdn);
                // " a.txt " is trimmed, and the blank line ends the list, so c.txt is never
                // fetched.
                cdn.Put("DLC/Stage/List.txt", " a.txt \nb.txt\n\nc.txt\n", Noon);
                cdn.Put("DLC/Stage/a.txt", "a", Noon);
                cdn.Put("DLC/Stage/b.txt", "b", Noon);
                cdn.Put("DLC/Broken/List.txt", "there.txt\nmissing.txt\n", Noon);
                cdn.Put("DLC/Broken/there.txt", "x", Noon);
                ServicesWorld.StartGame(null, "CDN", cdn.Url);
                var dlcs = GameSystem.FindModule<DLCModule>();
                DLCModule.DownloadCompleted stage = null, broken = null;
                GameSystem.s_instance.RegisterHandler<DLCModule.DownloadCompleted>(m =>
                {
                    if (m.Dlc.Name == "Stage") stage = m;
                    if (m.Dlc.Name == "Broken") broken = m;
                }, null, HandlerPriority.Initial);

                dlcs.Load("Stage", true);
                dlcs.Load("Broken", true);
                // The test waits on Broken, which was loaded second.
                World.Until(() => broken != null);

                Assert.True(stage.Result);
                Assert.Equal(new[] { "a.txt", "b.txt" }, stage.Dlc.Files);
                Assert.True(stage.Dlc.IsLoaded);
                Assert.DoesNotContain("GET /DLC/Stage/c.txt", cdn.Requests);

                Assert.False(broken.Result);
                Assert.False(broken.Dlc.IsLoaded);
                // A failed pack is neither loaded nor counted as completed.
                Assert.False(broken.Dlc.IsCompleted);
            }
        }

        [Fact]
        public void Http_download_fetches_again_only_when_the_server_copy_is_over_two_seconds_newer()
        {
            using (var cdn = new LoopbackCdn())
            {
                cdn.Put("Banner/EN/Banner.png", "one", Noon);
                World.StartGame();
                string url = cdn.Url + "/Banner/EN/Banner.png";
                string local = Path.Combine(Application.persistentDataPath, "Banner", "EN", "Banner.png");

                Assert.True(HttpDownload(url, local));
                Assert.Equal("one", File.ReadAllText(local));
                // The local copy takes the server's Last-Modified time as its write time; later
                // downloads compare against it.
                Assert.Equal(Noon, File.GetLastWriteTimeUtc(local));

                // Same Last-Modified: a HEAD only.
                Assert.True(HttpDownload(url, local));
                Assert.Equal(1, cdn.Count("GET "));
                // The first download had no local copy and made no HEAD, so these counts come only
                // from the second.
                Assert.Equal(1, cdn.Count("HEAD "));

                // Within the two seconds' tolerance the copy counts as current.
                cdn.Put("Banner/EN/Banner.png", "two", Noon.AddSeconds(2));
                // Two seconds newer is within the tolerance, so the copy stays "one".
                Assert.True(HttpDownload(url, local));
                Assert.Equal("one", File.ReadAllText(local));

                cdn.Put("Banner/EN/Banner.png", "three", Noon.AddHours(1));
                Assert.True(HttpDownload(url, local));
                Assert.Equal("three", File.ReadAllText(local));
                Assert.Equal(Noon.AddHours(1), File.GetLastWriteTimeUtc(local));
                // One GET on the first download and one for "three": two in all.
                Assert.Equal(2, cdn.Count("GET "));

                Assert.False(HttpDownload(cdn.Url + "/Banner/EN/None.png", local + ".none"));
                // A failed download leaves no file behind.
                Assert.False(File.Exists(local + ".none"));
            }
        }

        [Fact]
        public void Web_download_is_served_from_its_cache_for_seven_days()
        {
            using (var cdn = new LoopbackCdn())
            {
                cdn.Put("Notice/notice.txt", "news", Noon);
                World.StartGame();
                var web = GameSystem.FindModule<WebModule>();
                string cache = web.DefaultCachePath("notice.txt");
                string from = null;
                // The url reported to the callback shows where the data came from: the http
                // address, or a file: url for the cache.
                WebModule.WebRequest.Callback done = (ok, www) => from = www.url;
                Action download = () =>
                {
                    from = null;
                    web.Download(cdn.Url + "/Notice/notice.txt", done, cacheFileName: "notice.txt");
                    World.Until(() => from != null);
                };

                download();
                Assert.Equal(cdn.Url + "/Notice/notice.txt", from);
                Assert.Equal("news", File.ReadAllText(cache));

                // At seven days and an hour old the cache is still used, and no further GET goes
                // out.
                File.SetLastWriteTime(cache, DateTime.Now.AddDays(-7).AddHours(-1));
                download();
                Assert.StartsWith("file:", from);
                Assert.Equal(1, cdn.Count("GET "));

                // At eight days and an hour old the cache has expired: a second GET follows and
                // the cache file is rewritten with a fresh time.
                File.SetLastWriteTime(cache, DateTime.Now.AddDays(-8).AddHours(-1));
                download();
                Assert.Equal(2, cdn.Count("GET "));
                Assert.True(File.GetLastWriteTime(cache) > DateTime.Now.AddMinutes(-1));
            }
        }
    }
}
