/*
 * Contract to build an authorization request, exchange a code for a UserToken, and perform GETs
 * with an access token.
 */
using System.Threading.Tasks;

namespace DaltaRa.Views
{
    public interface IIdentityService
    {
        string CreateAuthorizationRequest();
        Task<UserToken> GetTokenAsync(string code);
        Task<string> GetAsync(string uri, string accessToken);
    }
}
