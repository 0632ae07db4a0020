/*
 * Numbering styles by position; None is the default 0.
 */
namespace torneTo.Web.Common
{
    public enum Numbering
    {
        None,

        Alphabetic,

        Roman,

        MultiLine
    }
}
