/*
 * A list of template items named as one collection contract; it holds files and folders alike, and
 * folders use it for their children.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    [CollectionDataContract(Name = "TemplateFileCollection", Namespace = "")]
    public class TemplateFileCollection : List<TemplateFile>
    {
    }
}
