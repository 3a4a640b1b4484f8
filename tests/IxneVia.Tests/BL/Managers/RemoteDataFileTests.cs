using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers.Games.Overlay;
using IxneVia.Tests.CommonUtils;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>
    /// The remote list of games whose overlay is off is fetched gzipped, kept with its
    /// last-modified stamp, and asked for again only when the server's copy is newer.
    /// </summary>
    public class RemoteDataFileTests
    {
        private const string k_Json = "{\"games\":[{\"id\":1230,\"minVersion\":\"1.0\"}]}";
        private static readonly DateTime s_Modified = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        [Fact]
        public void TheListIsDownloadedOnceAndThenOnlyWhenTheServerHasANewerOne()
        {
            int requests = 0, notModified = 0;
            var listener = new HttpListener();
            string baseUrl = "http://localhost:" + LocalHttpServer.FreePort() + "/";
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context = listener.GetContext();
                        Interlocked.Increment(ref requests);
                        string since = context.Request.Headers["If-Modified-Since"];
                        if (since != null && DateTime.Parse(since).ToUniversalTime() >= s_Modified)
                        {
                            Interlocked.Increment(ref notModified);
                            context.Response.StatusCode = 304;
                            context.Response.Close();
                            continue;
                        }
                        var body = new MemoryStream();
                        using (var gzip = new GZipStream(body, CompressionMode.Compress, true))
                        {
                            byte[] json = Encoding.UTF8.GetBytes(k_Json);
                            gzip.Write(json, 0, json.Length);
                        }
                        context.Response.Headers[HttpResponseHeader.LastModified] = s_Modified.ToString("R");
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body.ToArray(), 0, (int)body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();

            try
            {
                SettingsBL.StaticCache.DisabledInjectionDataFileLastModified.Value = "";
                var dataFile = new OverlayDisabledGamesDataFile(SettingsBL.StaticCache)
                {
                    GzipUrl = baseUrl + "overlay_disabled_games.json.gz",
                    PlainUrl = baseUrl + "overlay_disabled_games.json"
                };

                Assert.Equal(k_Json, dataFile.GetLatest());
                Assert.Equal(s_Modified.ToString("R"), SettingsBL.StaticCache.DisabledInjectionDataFileLastModified.Value);

                Assert.False(dataFile.HasUpdate());
                dataFile.ReleaseCache();
                Assert.Equal(k_Json, dataFile.GetLatest());
                Assert.Equal(2, notModified);
                Assert.Equal(3, requests);
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
