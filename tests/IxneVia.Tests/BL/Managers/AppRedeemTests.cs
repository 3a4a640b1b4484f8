using System;
using System.Security.Cryptography;
using System.Text;
using IxneVia.Client.API;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.CommonUtils.IxneviaAPI.DTOs.Marketplace;
using IxneVia.Tests.CommonUtils;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>A code the service says it redeemed counts only with the store's signature of the app for the user.</summary>
    [Collection("IxneviaServer")]
    public class AppRedeemTests
    {
        [Fact]
        public void ARedeemedAppWhoseKeyTheStoreDidNotSignStaysUnredeemed()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var service = LoginSession.Instance.IxneviaService;
            // The text the store signs, signed here by another key.
            string signedText = SettingsBL.StaticGeneral.OW_Name.Value.ToLower() + " " + service.IxneviaUserName.ToLower() + " tc-app";
            string forgedKey;
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                forgedKey = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(signedText), CryptoConfig.MapNameToOID("SHA256")));
            }

            string serverUrl = service.ServerUrl;
            using (var server = new LocalHttpServer())
            {
                server.Answers["/store/redeem"] = Tuple.Create(200, "{\"Status\":\"SUCCESS\",\"AppID\":\"tc-app\",\"AuthorizationKey\":\"" + forgedKey + "\",\"Result\":\"Success\"}");
                service.ServerUrl = server.BaseUrl;
                string redeemed = null;
                LoginSession.Instance.AppsManager.AppRedeemed += id => redeemed = id;
                try
                {
                    dtoRedeemAppResult result = LoginSession.Instance.AppsManager.RedeemCode("CODE-1");

                    Assert.Equal(eAPIResult.Success, result.Result);
                    Assert.Equal("tc-app", redeemed);
                }
                finally
                {
                    service.ServerUrl = serverUrl;
                }
            }

            Assert.False(LoginSession.Instance.AppsManager.IsAppRedeemed("tc-app"));
            Assert.Null(LoginSession.Instance.AppsManager.RedeemedByUser("tc-app"));
        }
    }
}
