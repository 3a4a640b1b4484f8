using System;
using System.Security.Cryptography;
using System.Text;
using IxneVia.Client.CommonUtils.SharedFramework;
using Xunit;

namespace IxneVia.Tests.CommonUtils
{
    // J57: a redeemed app counts only with the store's signature; a key signed anywhere else fails.
    public class RedeemSigningTests
    {
        [Fact]
        public void AnAuthorizationKeyNotSignedByTheStoreIsRefused()
        {
            string text = "ixnevia user app-id";
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                string ownKey = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(text), CryptoConfig.MapNameToOID("SHA256")));
                Assert.False(Utils.VerifySigning(text, ownKey));
            }
            Assert.False(Utils.VerifySigning(text, "not base64!"));
            Assert.False(Utils.VerifySigning(text, null));
        }
    }
}
