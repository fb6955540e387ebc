// Stand-in for the Microsoft.Graph package (v4 API): GraphServiceClient.Me.Request().GetAsync() runs the
// authentication delegate on a request and answers the User that its bearer token names; there is no directory.
using System;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public delegate Task AuthenticateRequestAsyncDelegate(HttpRequestMessage request);

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        readonly AuthenticateRequestAsyncDelegate authenticate;
        public DelegateAuthenticationProvider(AuthenticateRequestAsyncDelegate authenticateRequestAsyncDelegate) => authenticate = authenticateRequestAsyncDelegate;
        public Task AuthenticateRequestAsync(HttpRequestMessage request) => authenticate(request);
    }

    public class GraphServiceClient
    {
        readonly IAuthenticationProvider provider;
        public GraphServiceClient(IAuthenticationProvider authenticationProvider) => provider = authenticationProvider;
        public UserRequestBuilder Me => new UserRequestBuilder(provider);
    }

    public class UserRequestBuilder
    {
        readonly IAuthenticationProvider provider;
        internal UserRequestBuilder(IAuthenticationProvider provider) => this.provider = provider;
        public UserRequest Request() => new UserRequest(provider);
    }

    public class UserRequest
    {
        readonly IAuthenticationProvider provider;
        internal UserRequest(IAuthenticationProvider provider) => this.provider = provider;

        /// <summary>
        /// The Graph SDK sends this request to the service, but this stub sends nothing. It fills
        /// the User only from the token payload's name, email and preferred_username (else upn)
        /// claims, and leaves null any claim it does not find.
        /// </summary>
        public async Task<User> GetAsync()
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "me");
            await provider.AuthenticateRequestAsync(request);
            var token = request.Headers.Authorization?.Parameter;
            if (string.IsNullOrEmpty(token)) throw new ServiceException("No user is signed in.");
            string payload;
            try
            {
                var part = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
                payload = Encoding.UTF8.GetString(Convert.FromBase64String(part.PadRight(part.Length + (4 - part.Length % 4) % 4, '=')));
            }
            catch (Exception e) { throw new ServiceException("The access token is not a readable JWT: " + e.Message); }
            string Claim(string name)
            {
                var m = Regex.Match(payload, "\"" + name + "\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
                return m.Success ? Regex.Unescape(m.Groups[1].Value) : null;
            }
            return new User { DisplayName = Claim("name"), Mail = Claim("email"), UserPrincipalName = Claim("preferred_username") ?? Claim("upn") };
        }
    }

    public class User
    {
        public string DisplayName { get; set; }
        public string Mail { get; set; }
        public string UserPrincipalName { get; set; }
    }

    public class DateTimeTimeZone
    {
        public string DateTime { get; set; }
        public string TimeZone { get; set; }
    }

    public class ServiceException : Exception
    {
        public ServiceException(string message) : base(message) { }
    }
}
