/*
 * Enumerates library kinds, pairing each with a display label through DescriptionAttribute.
 */
using System.ComponentModel;

namespace torneTo.Web.UI.ReferenceDocuments.Models
{
    public enum ModernLibraries
    {
        [Description("Document Management")]
        ReferenceDocument
    }
}
