/*
 * Drives the consumer side of an OAuth 1.0 sign-in with DotNetOpenAuth, against a provider whose
 * request-token, authorization and access-token endpoints share one URL. PreparaUserAuthReq must
 * run first: it stores the consumer key and secret in application state and sends the user off to
 * authorize. GetAccessToken later reads those values back to build a consumer for the callback.
 * CreateConsumer caches one token manager in application state for every consumer it builds, while
 * IsAuthorize checks a token against the list held by Global.TokenManager.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.SessionState;
using DotNetOpenAuth.OAuth;
using DotNetOpenAuth.OAuth.Messages;
using torneTo.Web.Common;
using DotNetOpenAuth.OAuth.ChannelElements;
using DotNetOpenAuth.Messaging;

namespace torneTo.Web.Services.OAuth
{
    /// <summary>
    /// Holds no instance state; everything shared between calls lives in application state or in
    /// Global.TokenManager.
    /// </summary>
    public class OAuthClient
    {
        /// <summary>
        /// Application-state key under which CreateConsumer caches the token manager that all its
        /// consumers share.
        /// </summary>
        private const string CACHE_KEY_TOKEN_MANAGER = "TokenManager";


        /// <summary>
        /// Builds the authorization request for serviceScope, with strCallback as the address the
        /// provider returns to, and sends it through the consumer's channel.
        /// </summary>
        public static void PreparaUserAuthReq(string serviceScope, Uri strCallback,
                                    string authHandler, string consumerKey, string consumerSecret)
        {
            /// To save the token manager in current http application context, to check whether
            /// authorized for the given token.
            DebugLogger.LogInfo(@"OAuthClient.PreparaUserAuthReq:Start");
            OAuthConsumerTokenManager currentManager = Global.TokenManager;
            if (currentManager == null)
            {
                // Created only once, so a later call with another key and secret leaves the first
                // manager in place.
                Global.TokenManager = new OAuthConsumerTokenManager(consumerKey, consumerSecret);
            }

            ///To create consumer object and to retain the auth handler in current http application context.
            HttpContext.Current.Application["consumerkey"] = consumerKey;
            // GetAccessToken reads these two values back, so this method has to run before the
            // callback is processed.
            HttpContext.Current.Application["consumersecret"] = consumerSecret;
            WebConsumer consumer = CreateConsumer(authHandler, consumerKey, consumerSecret);

            /// The callback url keeps its query: the pending sign-in's key, which the provider sends back on the callback.
            UriBuilder ub = new UriBuilder(strCallback);

            Dictionary<string, string> extArgs = new Dictionary<string, string>()
            {
                { "scope", serviceScope },
            };
            // extArgs go out with the request-token request; the null third argument adds no
            // parameters to the redirect.
            UserAuthorizationRequest request = consumer.PrepareRequestUserAuthorization(ub.Uri, extArgs, null);

            // Send request message
            DebugLogger.LogInfo(@"OAuthClient.PreparaUserAuthReq:End");
            consumer.Channel.Send(request);
        }

        /// <summary>
        /// To Create Consumer.
        /// </summary>
        /// <param name="authHandler"></param>
        /// <param name="consumerKey"></param>
        /// <param name="consumerSecret"></param>
        /// <returns></returns>
        public static WebConsumer CreateConsumer(string authHandler, string consumerKey, string consumerSecret)
        {
            // The token manager is made on the first call and reused afterwards, so consumerKey
            // and consumerSecret only take effect on that first call.
            DebugLogger.LogInfo(@"OAuthClient.CreateConsumer:Start");
            DebugLogger.LogDebug("authHandler:" + authHandler + ", " + "consumerKey:" + consumerKey);
            OAuthConsumerTokenManager tokenManager = HttpContext.Current.Application[CACHE_KEY_TOKEN_MANAGER] as OAuthConsumerTokenManager;
            if (tokenManager == null)
            {
                tokenManager = new OAuthConsumerTokenManager(consumerKey, consumerSecret);
                HttpContext.Current.Application[CACHE_KEY_TOKEN_MANAGER] = tokenManager;
            }
            // This single POST endpoint serves as all three OAuth endpoints below.
            MessageReceivingEndpoint endptUri = new MessageReceivingEndpoint(new Uri(authHandler), HttpDeliveryMethods.PostRequest);

            // Messages are signed with HMAC-SHA1 only.
            ServiceProviderDescription svcDesc = new ServiceProviderDescription() { RequestTokenEndpoint = endptUri, UserAuthorizationEndpoint = endptUri, AccessTokenEndpoint = endptUri, TamperProtectionElements = new ITamperProtectionChannelBindingElement[] { new HmacSha1SigningBindingElement() } };

            WebConsumer csc = new WebConsumer(svcDesc, tokenManager);
            DebugLogger.LogDebug(@"OAuthClient.CreateConsumer:End");
            return csc;
        }

        /// <summary>
        /// Read from appSettings on each access; it is null when the key is missing, and new Uri in
        /// CreateConsumer then throws.
        /// </summary>
        internal static string OAuthHandler
        {
            /// To Get the OAuth handler Url.
            get { return ConfigurationManager.AppSettings["OAuthHandler"]; }
        }

        /// <summary>
        /// Handles the callback step: returns the access token, or null when the current request
        /// carries no authorization response.
        /// </summary>
        public static string GetAccessToken()
        {
            DebugLogger.LogDebug(@"OAuthClient.GetAccessToken:Start");
            // Set by PreparaUserAuthReq; both values are null if it has not run in this
            // application.
            string consumerKey = HttpContext.Current.Application["consumerkey"] as string;
            string consumerSecret = HttpContext.Current.Application["consumersecret"] as string;

            WebConsumer consumer = CreateConsumer(OAuthHandler, consumerKey, consumerSecret);
            AuthorizedTokenResponse accessTkn = consumer.ProcessUserAuthorization();

            String token = null;
            if (accessTkn != null)
            {
                token = accessTkn.AccessToken;
                DebugLogger.LogDebug("AccessToken received.");
            }
            DebugLogger.LogDebug(@"OAuthClient.GetAccessToken:End");
            return token;
        }

        /// <summary>
        /// Returns true only when the key itself, or the key followed by " : WorkSpaceSession", is
        /// in the manager's authorized list. For example, "abc" matches a stored "abc :
        /// WorkSpaceSession". An empty key or a missing manager gives false.
        /// </summary>
        public static bool IsAuthorize(string accessTokenKey)
        {
            bool isAuthorized = false;
            DebugLogger.LogDebug(@"OAuthClient.IsAuthorize:Start");

            long minTicks = DateTime.Now.Ticks;                     //find the Start Ticks

            OAuthConsumerTokenManager manager = Global.TokenManager;


            if (string.IsNullOrEmpty(accessTokenKey) || manager == null)
            {
                isAuthorized = false;
            }
            else
            {
                IList<string> accessTokenList = manager.AuthorizedTokenResponses;
                if (accessTokenList.Contains(accessTokenKey + " : WorkSpaceSession") || accessTokenList.Contains(accessTokenKey))
                {
                    isAuthorized = true;
                }

            }
            ///Logging for Time Taken to render stories Provider.
            minTicks = DateTime.Now.Ticks - minTicks;//calculate total ticks taken.
            // Elapsed ticks are read as a time of day: 15,000,000 ticks (1.5 s) logs 0 mins 1 secs
            // 500 millisec, and any whole hours are dropped.
            DateTime dt = new DateTime(minTicks); //creating DateTime to print minutes and seconds.           
            DebugLogger.LogInfo("Time taken to OAuthClient.IsAuthorize is: " + dt.Minute.ToString()
              + " mins " + dt.Second.ToString() + " secs " + dt.Millisecond.ToString() + " millisec.");
            DebugLogger.LogDebug(@"OAuthClient.IsAuthorize:End");

            return isAuthorized;
        }
    }
}
