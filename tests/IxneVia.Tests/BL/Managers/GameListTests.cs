using System;
using System.IO;
using System.Linq;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.API;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.BL.Managers.Games;
using IxneVia.Tests.CommonUtils;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>The game list, updated from the web service when it holds a newer version.</summary>
    [Collection("IxneviaServer")]
    public class GameListTests
    {
        private static string WriteGzippedList(string i_Folder, string i_Name, string i_Xml)
        {
            string path = Path.Combine(i_Folder, i_Name);
            File.WriteAllBytes(path, Ionic.Zlib.GZipStream.CompressString(i_Xml));
            return new Uri(path).AbsoluteUri;
        }

        [Fact]
        public void ANewerListIsDownloadedAndHandedOn_OneThatDoesNotParseIsNot()
        {
            Assert.True(LoginSession.Instance.Initialize());
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string goodUrl = WriteGzippedList(folder, "games7.xml.gz", "<?xml version=\"1.0\" encoding=\"utf-8\"?><Array><GameInfo><ID>5550</ID><GameTitle>Quest</GameTitle></GameInfo></Array>");
            string badUrl = WriteGzippedList(folder, "games8.xml.gz", "<Array><GameInfo>");

            var service = LoginSession.Instance.IxneviaService;
            string serverUrl = service.ServerUrl;
            string listPath = null;
            try
            {
                using (var server = new LocalHttpServer())
                {
                    service.ServerUrl = server.BaseUrl;
                    server.Answers["/games/list"] = Tuple.Create(200, JsonConvert.SerializeObject(new GameListResult { GameListStatus = eGameListStatus.Changed, GameListVersion = 7, GameListGzipURL = goodUrl }));
                    BOCDictionary<GameInfo> list = null;
                    int version = 0;
                    GamelistFetcher.FetchServer(3, null, (l, p, v) => { list = l; listPath = p; version = v; });

                    Assert.Equal(7, version);
                    Assert.Equal("Quest", list.Values.Single().GameTitle);
                    Assert.True(File.Exists(listPath));

                    server.Answers["/games/list"] = Tuple.Create(200, JsonConvert.SerializeObject(new GameListResult { GameListStatus = eGameListStatus.Changed, GameListVersion = 8, GameListGzipURL = badUrl }));
                    bool handedOn = false;
                    GamelistFetcher.FetchServer(7, listPath, (l, p, v) => handedOn = true);

                    Assert.False(handedOn);
                    Assert.False(File.Exists(Path.Combine(SettingsManager.IxneviaAppDataFolder, "games8.xml")));
                }
            }
            finally
            {
                service.ServerUrl = serverUrl;
                Directory.Delete(folder, true);
                File.Delete(Path.Combine(SettingsManager.IxneviaAppDataFolder, "Downloading_games8.xml"));
                if (listPath != null)
                    File.Delete(listPath);
            }
        }
    }
}
