/*
 * Groups two lists of package link infos under the contract names upLinks and downLinks. Neither
 * list is initialized, so either can be null.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    [Serializable]
    [DataContract(Namespace = "", Name = "revVersionPackageLinkInfoDual")]
    public class RevVersionPackageLinkInfoDual
    {
        #region attributes

        [DataMember(Name = "upLinks")]
        public List<RevVersionPackageLinkInfo> UpLinks { get; set; }

        [DataMember(Name = "downLinks")]
        public List<RevVersionPackageLinkInfo> DownLinks { get; set; }

        #endregion


    }
}
