using System;
using IxneVia.BL.Interfaces.Service;
using Newtonsoft.Json;
using Xunit;

namespace IxneVia.Tests.Interfaces
{
    // A date the converter wrote is read back, under Json.NET's default date parsing.
    public class DateTimeIsoConverterTests
    {
        [Fact]
        public void AWrittenDateIsReadBack()
        {
            var game = new InstalledGameData { LastPlayed = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc) };
            var read = JsonConvert.DeserializeObject<InstalledGameData>(JsonConvert.SerializeObject(game));
            Assert.Equal(game.LastPlayed, read.LastPlayed);
            Assert.Equal(DateTimeKind.Utc, read.LastPlayed.Kind);
        }
    }
}
