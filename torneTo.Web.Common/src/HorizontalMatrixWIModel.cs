/*
 * One node of a horizontal matrix tree of work items, with the item's id, revision, title, state,
 * assignee, type, area and iteration, plus the link that led to it. Child nodes hang under links,
 * which is a HorizontalMatrixDataSource of more models, so a whole tree serializes through these
 * two types. Level is a plain number the producer sets, not computed here, and member and wire
 * names match exactly.
 */
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Common
{
    [Serializable]
    [DataContract(Name = "HorizontalMatrixWIModel ", Namespace = "")]
    public class HorizontalMatrixWIModel
    {
        /// <summary>
        /// id and uid are separate values; nothing here ties one to the other.
        /// </summary>
        [DataMember(Name = "id")]
        public int id { get; set; }

        [DataMember(Name = "uid")]
        public int uid { get; set; }

        [DataMember(Name = "level")]
        public int level { get; set; }

        [DataMember(Name = "title")]
        public string title { get; set; }

        [DataMember(Name = "revisionId")]
        public int revisionId { get; set; }

        [DataMember(Name = "updateId")]
        public int updateId { get; set; }

        [DataMember(Name = "priority")]
        public string priority { get; set; }

        [DataMember(Name = "state")]
        public string state { get; set; }

        [DataMember(Name = "assignedTo")]
        public string assignedTo { get; set; }

        [DataMember(Name = "wiType")]
        public string wiType { get; set; }

        [DataMember(Name = "linkRefName")]
        public string linkRefName { get; set; }

        [DataMember(Name = "linkTitle")]
        public string linkTitle { get; set; }

        [DataMember(Name = "linkType")]
        public string linkType { get; set; }

        [DataMember(Name = "areaPath")]
        public string areaPath { get; set; }

        [DataMember(Name = "iteration")]
        public string iteration { get; set; }

        /// <summary>
        /// Null or empty marks a leaf; no member points back to a parent, so walking up needs the
        /// caller's own path.
        /// </summary>
        [DataMember(Name = "links")]
        public HorizontalMatrixDataSource links { get; set; }

        /// <summary>
        /// Each entry is a pair of strings; nothing here says which item of the pair is which.
        /// </summary>
        [DataMember(Name = "customFields")]
        public List<Tuple<string, string>> customFields { get; set; }
    }
}
