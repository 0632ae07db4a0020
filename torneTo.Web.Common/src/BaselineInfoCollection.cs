using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MessagePack;
using MessagePack.Formatters;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Represents the collection of corresponding BaselineLabel's response.
    /// </summary>
    [CollectionDataContract(Name = "BaselineInfoCollection", Namespace = "")]
    [Serializable]
    [MessagePackObject]
    [MessagePackFormatter(typeof(GenericCollectionFormatter<BaselineInfo, BaselineInfoCollection>))]
    public class BaselineInfoCollection : List<BaselineInfo>
    {
    }
}
