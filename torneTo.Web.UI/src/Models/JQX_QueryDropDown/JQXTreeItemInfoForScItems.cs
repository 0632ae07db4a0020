/*
 * Tree node serialized as a data contract with lower-case member names, where id and parentid are
 * strings and children nests further nodes. Two read-only properties without DataMember attributes
 * join createdBy and createdDate for display. They differ in how they handle a missing part.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace torneTo.Web.UI.Models.JQX_QueryDropDown
{
    [DataContract(Name = "JQXTreeItemInfoForScItems", Namespace = "")]
    public class JQXTreeItemInfoForScItems
    {
        [DataMember(Name = "id")] public string id { get; set; }
        [DataMember(Name = "text")] public string text { get; set; }
        [DataMember(Name = "value")] public string value { get; set; }
        [DataMember(Name = "parentid")] public string parentid { get; set; }
        [DataMember(Name = "componentname")] public string componentname { get; set; }
        [DataMember(Name = "haschildren")] public bool hasChildren { get; set; }
        [DataMember(Name = "children")] public List<JQXTreeItemInfoForScItems> children { get; set; }
        [DataMember(Name = "isFolder")] public bool isFolder { get; set; }
        [DataMember(Name = "createdBy")] public string createdBy { get; set; }
        [DataMember(Name = "createdDate")] public string createdDate { get; set; }

        /// <summary>
        /// Returns just the non-empty one of createdBy and createdDate, or both joined by one
        /// space. For example, "" and "x" gives "x", "a" and "b" gives "a b", and an empty
        /// createdBy with a null createdDate gives an empty string rather than null.
        /// </summary>
        public string createdByAndDate
        {
            get
            {
                if(string.IsNullOrEmpty(this.createdBy))
                {
                    return this.createdDate ?? string.Empty;
                }
                else if(string.IsNullOrEmpty(createdDate))
                {
                    return this.createdBy ?? string.Empty;
                }
                else
                {
                    return this.createdBy + " " + this.createdDate;
                }
            }
        }
        /// <summary>
        /// No DataMember attribute, so data-contract serialization leaves isRoot out of the
        /// payload.
        /// </summary>
        public bool isRoot { get; set; }

        /// <summary>
        /// Always inserts the space, so a null or empty part leaves a leading or trailing space,
        /// and two nulls give " ".
        /// </summary>
        public string createdByDate
        {
            get
            {
                return this.createdBy + " " + this.createdDate;
            }
        }
    }
}
