/*
 * A MongoDB record for a folder in a version package's file tree. It shares element names with
 * RevVersionPackageFile, but isFile is fixed to false and isLocked to false. Children are kept
 * only in memory and are never stored. Clone copies the folder's own data under a new id and
 * creator, but not its children, path or parent.
 */
using torneTo.Web.Common.Interfaces.Mongo;
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Collections.Generic;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    public class RevVersionPackageFolder : IMongoModelSCFolder
    {
        public const string COLLECTION_NAME = "RevVersionPackageFF";

        /// <summary>
        /// BsonIgnore keeps the child list out of MongoDB, so it is null after a load until some
        /// other code fills it.
        /// </summary>
        [BsonIgnore]
        public List<IMongoModelSCItem> Childern { get; set; }

        [BsonId]
        [BsonElement("itemId")]
        public Guid ItemId { get; set; }

        [BsonElement("name")]
        public string Name { get; set; }

        [BsonElement("serverPath")]
        public string ServerPath { get; set; }

        [BsonElement("isDeleted")]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Folders always read as unlocked, and any value assigned here is dropped.
        /// </summary>
        [BsonElement("isLocked")]
        public bool IsLocked { get { return false; } set { } }

        [BsonElement("createdBy")]
        public string CreatedBy { get; set; }

        [BsonElement("createdDate")]
        public System.DateTime CreatedDate { get; set; }

        [BsonElement("ModifiedBy")]
        [System.Runtime.Serialization.DataMember(Name = "ModifiedBy")]
        public string ModifiedBy { get; set; }

        [BsonElement("ModifiedDate")]
        [System.Runtime.Serialization.DataMember(Name = "ModifiedDate")]

        public System.DateTime ModifiedDate { get; set; }

        /// <summary>
        /// HasChildern is stored separately from Childern, so it can report children even when the
        /// in-memory list was never loaded.
        /// </summary>
        [BsonElement("hasChildern")]
        public bool HasChildern { get; set; }

        [BsonElement("projectId")]
        public Guid ProjectId { get; set; }

        [BsonElement("teamName")]
        public string TeamName { get; set; }

        [BsonElement("teamGuid")]
        public string TeamGuid { get; set; }

        [BsonElement("workingFolderName")]
        public string WorkingFolderName { get; set; }

        [BsonElement("isProjectRoot")]
        public bool IsProjectRoot { get; set; }

        [BsonElement("isTeamRoot")]
        public bool IsTeamRoot { get; set; }

        [BsonElement("isWorkingFolderRoot")]
        public bool IsWorkingFolderRoot { get; set; }

        /// <summary>
        /// Always false, while the file class writes true under the same "isFile" element.
        /// </summary>
        [BsonElement("isFile")]
        public bool IsFile { get { return false; } set { } }

        [BsonElement("parentFolderId")]
        public Guid ParentFolderId { get; set; }

        #region Vault attributes
        [BsonElement("description")]
        public string Description { get; set; }

        [BsonElement("tags")]
        public string Tags { get; set; }
        #endregion

        /// <summary>
        /// The copy gets a new ItemId and CreatedBy, and CreatedDate is the current UTC time.
        /// HasChildern and the root flags are copied, but Childern stays null. ServerPath,
        /// ParentFolderId, ModifiedBy and ModifiedDate are not copied and remain null, Guid.Empty
        /// or default. The caller must set the parent and path.
        /// </summary>
        public IMongoModelSCFolder Clone(string createdBy)
        {
            DebugLogger.LogStart("BaseMongoModelSourceController", "Clone");
            var c = new RevVersionPackageFolder();
            c.Name = Name;
            c.CreatedBy = createdBy;
            c.CreatedDate = System.DateTime.UtcNow;
            c.ItemId = System.Guid.NewGuid();
            c.HasChildern = HasChildern;
            c.ProjectId = ProjectId;
            c.TeamName = TeamName;
            c.TeamGuid = TeamGuid;
            c.WorkingFolderName = WorkingFolderName;
            c.IsProjectRoot = IsProjectRoot;
            c.IsTeamRoot = IsTeamRoot;
            c.IsWorkingFolderRoot = IsWorkingFolderRoot;
            c.IsDeleted = IsDeleted;
            #region vault
            c.Description = Description;
            c.Tags = Tags;
            #endregion
            DebugLogger.LogEnd("BaseMongoModelSourceController", "Clone");
            return c;
        }
    }
}
