/*
 * Kinds of credential or user used for authentication; none = 0 is the default when nothing is
 * set.
 */
namespace torneTo.Web.Common
{
    public enum AuthenticationType
    {
        none = 0,

        AzureCrendentials = 1,

        PeldaDexCrendentials = 2,

        PersonalAccessTokenCrendentials = 3,

        OnPremiseCrendentials = 4,
        MrUser = 5,
        TfsUser = 6,
        TfsUserWithoutServerAccess = 7
    }
}
