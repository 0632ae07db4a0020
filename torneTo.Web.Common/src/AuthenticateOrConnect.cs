/*
 * Says whether a call authenticates, connects, or both; AuthenticateAndConnect is 3, the sum of
 * the other two.
 */
namespace torneTo.Web.Common
{
    public enum AuthenticateOrConnect
    {
        AuthenticateOnly = 1,

        ConnectOnly = 2,

        AuthenticateAndConnect = 3,
    }
}
