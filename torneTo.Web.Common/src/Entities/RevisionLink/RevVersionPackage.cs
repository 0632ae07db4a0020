/*
 * Describes a version package: its work item links, root items, naming, lock state, audit fields
 * and variant and field selection settings. The package is stored as a MongoDB document keyed by
 * Id. Clone builds a new package under a fresh id and copies only its content lists and template.
 * The copy leaves out its name, folder, lock, audit and version data, so the caller must set
 * those.
 */
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    [Serializable]
    [DataContract(Namespace = "", Name = "revVersionPackage")]
    public class RevVersionPackage : ICloneable
    {
        public static string COLLECTION_NAME = "RevVersionPackage";

        #region attributes

        /// <summary>
        /// Id is both the MongoDB document id and the "id" contract member.
        /// </summary>
        [BsonId]
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "collectionId")]
        public string CollectionId { get; set; }

        [DataMember(Name = "items")]
        public List<RevLink> Items { get; set; }

        [DataMember(Name = "packageRoot")]
        public RevWorkItemInfo PackageRoot { get; set; }

        [DataMember(Name = "rootItems")]
        public List<RevWorkItemInfo> RootItems { get; set; }

        [DataMember(Name = "versionPackageName")]
        public string VersionPackageName { get; set; }

        [DataMember(Name = "folder")]
        public string Folder { get; set; }

        [DataMember(Name = "template")]
        public string Template { get; set; }

        [DataMember(Name = "locked")]
        public bool Locked { get; set; }

        [DataMember(Name = "addedBy")]
        public string AddedBy { get; set; }

        [DataMember(Name = "addedDateUtc")]
        public System.DateTime AddedDateUtc { get; set; }

        [DataMember(Name = "lastUpdatedBy")]
        public string LastUpdatedBy { get; set; }

        [DataMember(Name = "lastUpdateDateUtc")]
        public System.DateTime LastUpdateDateUtc { get; set; }

        /// <summary>
        /// The contract name "vpmVersions" differs from the property name, so clients must use that
        /// key.
        /// </summary>
        [DataMember(Name = "vpmVersions")]
        public FileVersion FileVersions { get; set; }

        [DataMember(Name = "linkmodule")]
        public LinkModules LinkModules { get; set; }

        #endregion

        /// <summary>
        /// These three members start as empty objects on any instance built by a constructor.
        /// </summary>
        [DataMember(Name = "excludedWorkItems")]
        public List<string> ExcludedWorkItems { get; set; } = new List<string>();

        [DataMember(Name = "packageVariants")]
        public RevVariantInfoCollection PackageVariants { get; set; } = new RevVariantInfoCollection();

        [DataMember(Name = "fieldSelectionDetail")]
        public RevFieldSelectionDetail FieldSelectionDetail { get; set; } = new RevFieldSelectionDetail();


        /// <summary>
        /// The new Id comes from a fresh Guid. Items, RootItems and ExcludedWorkItems become new
        /// lists, but they hold the same element objects. PackageVariants is copied through the
        /// collection's copy constructor. Items and RootItems must not be null, because ToList is
        /// called on them. Name, Folder, Locked, the audit fields, FileVersions and LinkModules
        /// stay at their defaults. FieldSelectionDetail is a new empty instance from its
        /// initializer.
        /// </summary>
        public object Clone()
        {
            return new RevVersionPackage()
            {
                Id = System.Guid.NewGuid().ToString(),
                CollectionId = CollectionId,
                Items = Items.ToList(),
                Template = Template,
                RootItems = RootItems.ToList(),
                ExcludedWorkItems = this.ExcludedWorkItems.ToList(),
                PackageVariants = new RevVariantInfoCollection(this.PackageVariants)
            };
        }
    }
}
