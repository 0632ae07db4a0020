/*
 * A MongoDB record for a file in a version package's file tree. It carries its location (project,
 * team, working folder, parent folder), its flags, its audit fields and descriptive data. Clone
 * makes a copy under a new item id and stamps the given creator with the current UTC time. The
 * copy keeps the name, type, team data and descriptive data from the source, but not its position
 * in the tree.
 */
using torneTo.Web.Common.Interfaces.Mongo;
using MongoDB.Bson.Serialization.Attributes;
using System;
using System.Runtime.Serialization;

namespace torneTo.Web.Common.Entities.RevisionLink
{
    [DataContract(Namespace = "", Name = "revVersionPackageFile")]
    [Serializable]
    public class RevVersionPackageFile : IMongoModelSCFile
    {
        /// <summary>
        /// Has the same value as RevVersionPackageFolder.COLLECTION_NAME. The two classes write
        /// isFile with opposite fixed values.
        /// </summary>
        public const string COLLECTION_NAME = "RevVersionPackageFF";

        /// <summary>
        /// FileType has a BSON element but no DataMember, so it is stored in MongoDB but left out
        /// of data contract serialization.
        /// </summary>
        [BsonElement("fileType")]
        public string FileType { get; set; }

        /// <summary>
        /// ItemId is the document's id, and a clone always gets a new one.
        /// </summary>
        [BsonId]
        [BsonElement("itemId")]
        [DataMember(Name = "itemId")]
        public Guid ItemId { get; set; }

        [BsonElement("name")]
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [BsonElement("serverPath")]
        [DataMember(Name = "serverPath")]
        public string ServerPath { get; set; }

        [BsonElement("isDeleted")]
        [DataMember(Name = "isDeleted")]
        public bool IsDeleted { get; set; }

        [BsonElement("isLocked")]
        [DataMember(Name = "isLocked")]
        public bool IsLocked { get; set; }

        [BsonElement("createdBy")]
        [DataMember(Name = "createdBy")]
        public string CreatedBy { get; set; }

        [BsonElement("createdDate")]
        [DataMember(Name = "createdDate")]
        public System.DateTime CreatedDate { get; set; }

        [BsonElement("projectId")]
        [DataMember(Name = "projectId")]
        public Guid ProjectId { get; set; }

        [BsonElement("teamName")]
        [DataMember(Name = "teamName")]
        public string TeamName { get; set; }

        [BsonElement("teamGuid")]
        [DataMember(Name = "teamGuid")]
        public string TeamGuid { get; set; }

        [BsonElement("workingFolderName")]
        [DataMember(Name = "workingFolderName")]
        public string WorkingFolderName { get; set; }

        [BsonElement("isProjectRoot")]
        [DataMember(Name = "isProjectRoot")]
        public bool IsProjectRoot { get; set; }

        [BsonElement("isTeamRoot")]
        [DataMember(Name = "isTeamRoot")]
        public bool IsTeamRoot { get; set; }

        [BsonElement("isWorkingFolderRoot")]
        [DataMember(Name = "isWorkingFolderRoot")]
        public bool IsWorkingFolderRoot { get; set; }

        /// <summary>
        /// Always reads true, and the setter throws away any value, so a stored or posted false
        /// never sticks.
        /// </summary>
        [BsonElement("isFile")]
        [DataMember(Name = "isFile")]
        public bool IsFile { get { return true; } set { } }

        [BsonElement("parentFolderId")]
        [DataMember(Name = "parentFolderId")]
        public Guid ParentFolderId { get; set; }

        [BsonElement("fileContentId")]
        [DataMember(Name = "fileContentId")]
        public Guid FileContentId { get; set; }

        [BsonElement("ModifiedBy")]
        [DataMember(Name = "ModifiedBy")]
        public string ModifiedBy { get; set; }

        [BsonElement("ModifiedDate")]
        [DataMember(Name = "ModifiedDate")]
        public System.DateTime ModifiedDate { get; set; }

        #region Vault attributes
        [BsonElement("description")]
        [DataMember(Name = "description")]
        public string Description { get; set; }

        [BsonElement("tags")]
        [DataMember(Name = "tags")]
        public string Tags { get; set; }

        [BsonElement("template")]
        [DataMember(Name = "template")]
        public string Template { get; set; }
        #endregion

        /// <summary>
        /// Clone does not copy ServerPath, IsLocked, ParentFolderId, FileContentId or the three
        /// root flags. In the copy these are null, false or Guid.Empty, so the caller must give it
        /// a parent and path before saving it. IsDeleted is copied as it stands, so a clone of a
        /// deleted file is also deleted. ModifiedBy and ModifiedDate come from the source, but
        /// CreatedBy and CreatedDate are new.
        /// </summary>
        public IMongoModelSCFile Clone(string createdBy)
        {
            // The start and end log calls bracket the copy.
            DebugLogger.LogStart("RevVersionPackageFile", "Clone");
            var c = new RevVersionPackageFile();
            c.CreatedBy = createdBy;
            c.CreatedDate = System.DateTime.UtcNow;
            c.FileType = this.FileType;
            c.ProjectId = this.ProjectId;
            c.TeamName = this.TeamName;
            c.TeamGuid = this.TeamGuid;
            c.WorkingFolderName = this.WorkingFolderName;
            c.IsDeleted = this.IsDeleted;
            c.ItemId = System.Guid.NewGuid();
            c.Name = this.Name;
            c.ModifiedBy = this.ModifiedBy;
            c.ModifiedDate = this.ModifiedDate;
            #region vault
            c.Description = this.Description;
            c.Tags = this.Tags;
            c.Template = this.Template;
            #endregion

            DebugLogger.LogEnd("RevVersionPackageFile", "Clone");
            return c;
        }
    }
}
