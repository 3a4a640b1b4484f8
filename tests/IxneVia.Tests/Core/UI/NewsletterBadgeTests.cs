using System;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.Core.Managers;
using Xunit;

namespace IxneVia.Tests.Core.UI
{
    /// <summary>
    /// The newsletter window counts a partner's new newsletter on the bubblicon of that
    /// partner's game (WindowNewsletterViewModel); a partner without newsletter has none.
    /// </summary>
    public class NewsletterBadgeTests
    {
        [Fact]
        public void APartnersNewsletterIsCountedOnItsGamesNewsletterBubblicon()
        {
            var bubblicons = new BubbliconsManager();
            string service = BubbliconsManager.ConvertPartnerIDToNewsletterBubbliconService(CommonPartnerIDs.WorldOfTanksRU).ToString();
            Assert.Equal(eBubbliconServiceID.NewsletterMessages_WoT.ToString(), service);

            bubblicons.RegisterService(service, eBubbliconGroups.Newsletter);
            bubblicons.SetValue(service, 1);
            Assert.Equal(1, bubblicons.BubbliconsData[service].Value);

            Assert.Throws<ArgumentOutOfRangeException>(() => BubbliconsManager.ConvertPartnerIDToNewsletterBubbliconService(CommonPartnerIDs.Ixnevia));
        }
    }
}
