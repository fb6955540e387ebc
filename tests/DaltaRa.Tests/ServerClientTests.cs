using System;
using System.IdentityModel.Tokens.Jwt;
using DaltaRa.Manager;
using Xunit;

namespace DaltaRa.Tests
{
    public class ServerClientTests
    {
        static string Token(DateTime expires)
        {
            var token = new JwtSecurityToken(notBefore: expires.AddHours(-2), expires: expires);
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        [Fact]
        public void ValidateToken_accepts_only_an_unexpired_token()
        {
            Assert.True(ServerClient.ValidateToken(Token(DateTime.UtcNow.AddMinutes(5))));
            Assert.False(ServerClient.ValidateToken(Token(DateTime.UtcNow.AddMinutes(-5))));
        }
    }
}
