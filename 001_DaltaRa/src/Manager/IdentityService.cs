using System;
using System.Threading.Tasks;
using DaltaRa.Interfaces;
using DaltaRa.StaticValues;
using DaltaRa.Views;
using IdentityModel;
using IdentityModel.Client;

namespace DaltaRa.Manager
{
    /// <summary>
    /// Authorization-code sign-in against Constants' authorize and token endpoints.
    /// </summary>
    public class IdentityService : IIdentityService
    {
        private readonly IRequestProvider _requestProvider;

        public IdentityService(IRequestProvider requestProvider)
        {
            _requestProvider = requestProvider;
        }

        public string CreateAuthorizationRequest()
        {
            return new RequestUrl(Constants.AuthorizeUri).CreateAuthorizeUrl(
                clientId: Constants.ClientId,
                responseType: OidcConstants.ResponseTypes.Code,
                scope: Constants.Scope,
                redirectUri: Constants.RedirectUri,
                state: CryptoRandom.CreateUniqueId(),
                nonce: CryptoRandom.CreateUniqueId());
        }

        public Task<UserToken> GetTokenAsync(string code)
        {
            string data = "grant_type=" + OidcConstants.GrantTypes.AuthorizationCode + "&code=" + Uri.EscapeDataString(code)
                + "&redirect_uri=" + Uri.EscapeDataString(Constants.RedirectUri);
            return _requestProvider.PostAsync<UserToken>(Constants.TokenUri, data, Constants.ClientId, Constants.ClientSecret);
        }

        public Task<string> GetAsync(string uri, string accessToken)
        {
            return _requestProvider.GetAsync(uri, accessToken);
        }
    }
}
