/*
 * Exposes a list of TemplateItemToScItemDTO entries as a collection data contract with an empty
 * namespace.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace torneTo.Web.Common
{
    [Serializable]
    [CollectionDataContract(Name = "TemplateItemToScItemCollectionDTO", Namespace = "")]
    public class TemplateItemToScItemCollectionDTO : List<TemplateItemToScItemDTO>
    {
    }
}
