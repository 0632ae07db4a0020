using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Represents the collection of corresponding css Calss Rules Names and Values.
    /// </summary>
    [CollectionDataContract(Name = "cssClassRulesCollection ", Namespace = "")]
    [Serializable]
    public class CssClassRulesCollection : List<CssClassRules>
    {
    }
}
