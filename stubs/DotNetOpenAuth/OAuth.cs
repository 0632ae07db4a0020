// Stands in for DotNetOpenAuth's OAuth 1.0a consumer (WebConsumer), as the services call it: there is no OAuth provider here.
// Sending the authorisation request redirects the browser to the provider's endpoint; processing the callback takes the
// oauth_token the provider returned in the query string as the authorised access token and records it in the token manager.
namespace DotNetOpenAuth.Messaging
{
    using System;

    [Flags]
    public enum HttpDeliveryMethods { None = 0, AuthorizationHeaderRequest = 1, PostRequest = 2, GetRequest = 4 }

    public class MessageReceivingEndpoint
    {
        public MessageReceivingEndpoint(Uri location, HttpDeliveryMethods method) { Location = location; AllowedMethods = method; }
        public Uri Location { get; private set; }
        public HttpDeliveryMethods AllowedMethods { get; private set; }
    }

    public class Channel
    {
        /// <summary>Sends an indirect message: the browser is redirected to its endpoint with the message's arguments.</summary>
        public void Send(OAuth.Messages.UserAuthorizationRequest message)
        {
            UriBuilder target = new UriBuilder(message.Recipient.Location);
            string query = string.Join("&", System.Linq.Enumerable.Select(message.ExtraData, p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            target.Query = query + (query.Length > 0 ? "&" : string.Empty) + "oauth_callback=" + Uri.EscapeDataString(message.Callback.ToString());
            System.Web.HttpContext.Current.Response.Redirect(target.Uri.ToString(), false);
        }
    }
}

namespace DotNetOpenAuth.OAuth.Messages
{
    using System;
    using System.Collections.Generic;
    using DotNetOpenAuth.Messaging;

    public interface ITokenSecretContainingMessage { string Token { get; set; } string TokenSecret { get; set; } }

    public class UnauthorizedTokenRequest { }

    public class UserAuthorizationRequest
    {
        public MessageReceivingEndpoint Recipient { get; set; }
        public Uri Callback { get; set; }
        public IDictionary<string, string> ExtraData { get; } = new Dictionary<string, string>();
    }

    public class AuthorizedTokenResponse
    {
        public string AccessToken { get; set; }
    }
}

namespace DotNetOpenAuth.OAuth.ChannelElements
{
    public enum TokenType { InvalidToken, RequestToken, AccessToken }

    public interface ITamperProtectionChannelBindingElement { }

    public class HmacSha1SigningBindingElement : ITamperProtectionChannelBindingElement { }

    public interface IConsumerTokenManager
    {
        string ConsumerKey { get; }
        string ConsumerSecret { get; }
        string GetTokenSecret(string token);
        void StoreNewRequestToken(Messages.UnauthorizedTokenRequest request, Messages.ITokenSecretContainingMessage response);
        void ExpireRequestTokenAndStoreNewAccessToken(string consumerKey, string requestToken, string accessToken, string accessTokenSecret);
        TokenType GetTokenType(string token);
    }
}

namespace DotNetOpenAuth.OAuth
{
    using System;
    using System.Collections.Generic;
    using DotNetOpenAuth.Messaging;
    using DotNetOpenAuth.OAuth.ChannelElements;
    using DotNetOpenAuth.OAuth.Messages;

    public class ServiceProviderDescription
    {
        public MessageReceivingEndpoint RequestTokenEndpoint { get; set; }
        public MessageReceivingEndpoint UserAuthorizationEndpoint { get; set; }
        public MessageReceivingEndpoint AccessTokenEndpoint { get; set; }
        public ITamperProtectionChannelBindingElement[] TamperProtectionElements { get; set; }
    }

    public class WebConsumer
    {
        public WebConsumer(ServiceProviderDescription serviceDescription, IConsumerTokenManager tokenManager)
        {
            ServiceProvider = serviceDescription;
            TokenManager = tokenManager;
        }

        public ServiceProviderDescription ServiceProvider { get; private set; }
        public IConsumerTokenManager TokenManager { get; private set; }
        public Channel Channel { get; } = new Channel();

        public UserAuthorizationRequest PrepareRequestUserAuthorization(Uri callback, IDictionary<string, string> requestParameters, IDictionary<string, string> redirectParameters)
        {
            // No request token is obtained and the provider is not contacted here, whereas
            // DotNetOpenAuth first fetches a request token from the RequestTokenEndpoint before
            // building this message.
            UserAuthorizationRequest request = new UserAuthorizationRequest { Recipient = ServiceProvider.UserAuthorizationEndpoint, Callback = callback };
            foreach (KeyValuePair<string, string> pair in requestParameters ?? new Dictionary<string, string>()) request.ExtraData[pair.Key] = pair.Value;
            request.ExtraData["oauth_consumer_key"] = TokenManager.ConsumerKey;
            return request;
        }

        /// <summary>Reads the provider's callback (oauth_token in the query string); null when the request carries none.</summary>
        public AuthorizedTokenResponse ProcessUserAuthorization()
        {
            string token = System.Web.HttpContext.Current.Request.QueryString["oauth_token"];
            if (string.IsNullOrEmpty(token)) return null;
            // DotNetOpenAuth exchanges the authorised request token for an access token at the
            // AccessTokenEndpoint. This stub makes no call: it stores the callback's oauth_token
            // as both the request token and the access token, with an empty secret.
            TokenManager.ExpireRequestTokenAndStoreNewAccessToken(TokenManager.ConsumerKey, token, token, string.Empty);
            return new AuthorizedTokenResponse { AccessToken = token };
        }
    }
}
