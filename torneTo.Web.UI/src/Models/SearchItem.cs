using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// Represents the search result type
    /// </summary>
    [DataContract(Name = "searchItem", Namespace = "")]
    public class SearchItem
    {
        /// <summary>
        /// Represents the Title of search item
        /// </summary>
        [DataMember(Name = "title")]
        public string Title;

        /// <summary>
        /// Represents the subtitle of search item
        /// </summary>        
        [DataMember(Name = "subTitle")]
        public string SubTitle;

        /// <summary>
        /// Represents URL of search item
        /// </summary>
        [DataMember(Name = "itemUrl")]
        public string ItemUrl;

        /// <summary>
        /// Represents the Component Url for construction the component 
        /// to show search item in workbook
        /// </summary>
        public string ComponentUrl;

        /// <summary>
        /// Represents the Container Id to construct the component to show search result
        /// </summary>
        public string ComponentContainerId;

        /// <summary>
        /// Represents the Id for the search result item
        /// </summary>
        public string Id;

        /// <summary>
        /// Represents the Image url of search result item
        /// </summary>
        public string ImageUrl;

        /// <summary>
        /// Represents the ParentUrl of search result item
        /// </summary>
        [DataMember(Name = "parentUrl")]
        public string ParentUrl;
    }


    //// SearchItemCollection collection Or List object;

    /// <summary>
	/// Represents List object of type searchItem.
	/// </summary>
	[CollectionDataContract(Name = "searchItemCollection", Namespace = "")]
    public class SearchItemCollection : List<SearchItem>
    {
    }
}
