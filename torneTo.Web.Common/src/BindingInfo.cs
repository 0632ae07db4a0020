namespace torneTo.Web.Common
{
    using System;
    using System.Collections.Generic;

    /// <summary>A key bound to a value, e.g. a document's server path to the id of its review.</summary>
    [Serializable]
    public class BindingInfo
    {
        public string key { get; set; }
        public string value { get; set; }
    }

    [Serializable]
    public class BindingInfoCollection : List<BindingInfo>
    {
    }
}
