using torneTo.Web.Common;
using torneTo.Web.Common.Entities.ProjectWorkspace;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Each value carries a display text in its Description attribute.
    /// </summary>
    public enum ModernLibraries
    {
        [System.ComponentModel.Description("Document Management")]
        ReferenceDocument
    }
}
