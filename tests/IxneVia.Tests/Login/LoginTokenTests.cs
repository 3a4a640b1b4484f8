using System;
using System.Text;
using Ixnevia.Login.Logic;
using Ixnevia.Login.Model;
using Xunit;

namespace IxneVia.Tests.Login
{
    // Login tokens decoded from their body, and the renewal times they give.
    public class LoginTokenTests
    {
        private static string Part(string json)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        [Fact]
        public void ATokenBodyGivesItsUserTimesAndScope()
        {
            string body = "{\"id\":\"u1\",\"sub\":\"uuid-1\",\"iat\":86400,\"exp\":90000,\"scope\":[\"logged_in\",\"dev\"],\"suspended\":true}";
            var token = IxneviaToken.Decode(Part("{\"alg\":\"RS256\"}") + "." + Part(body) + ".sig");

            Assert.Equal("u1", token.Id);
            Assert.Equal("uuid-1", token.UUID);
            Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), token.IssuedAt);
            Assert.Equal(IxneviaToken.eScope.LoggedIn, token.Scope);
            Assert.True(token.Dev);
            Assert.True(token.Suspended);
            Assert.True(token.Expired);
            Assert.Equal(0u, ((IRenewalToken)token).SecondsToExpiry);
        }

        [Fact]
        public void MalformedTokensAreRefused()
        {
            Assert.ThrowsAny<Exception>(() => IxneviaToken.Decode(""));
            Assert.Throws<FormatException>(() => IxneviaToken.Decode("a.b"));
            Assert.Throws<FormatException>(() => IxneviaToken.Decode(Part("{}") + "." + Part("{\"id\":\"u\",\"iat\":1,\"exp\":2,\"scope\":[\"admin\"]}") + ".s"));
        }
    }
}
