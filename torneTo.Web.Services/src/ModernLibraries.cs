/*
 * Lists library kinds, each with a display name in its Description attribute.
 */
using torneTo.Web.Common;

namespace torneTo.Web.Services
{
    public enum ModernLibraries
    {
        [System.ComponentModel.Description("Document Management")]
        ReferenceDocument
    }
}
