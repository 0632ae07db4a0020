/*
 * Names two ways of identifying an account; the default value 0 matches neither member.
 */
namespace torneTo.Web.Common
{
    public enum AccountIdentifier
    {
        SubDomain = 1,

        SubApplication = 2
    }
}
