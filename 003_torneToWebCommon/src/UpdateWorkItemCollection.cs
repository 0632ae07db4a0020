namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [CollectionDataContract(Namespace = "")]
    [Serializable]
    public class UpdateWorkItemCollection : List<UpdateWorkItemInfo>
    {
    }
}
