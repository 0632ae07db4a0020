namespace torneTo.Web.Common.Interfaces.Mongo
{
    using System;
    using System.Collections.Generic;

    /// <summary>An item (file or folder) of a source-control tree kept in MongoDB.</summary>
    public interface IMongoModelSCItem
    {
        Guid ItemId { get; set; }
        string Name { get; set; }
        string ServerPath { get; set; }
        Guid ParentFolderId { get; set; }
        bool IsFile { get; set; }
        bool IsDeleted { get; set; }
        bool IsLocked { get; set; }
        string CreatedBy { get; set; }
        DateTime CreatedDate { get; set; }
        string ModifiedBy { get; set; }
        DateTime ModifiedDate { get; set; }
        Guid ProjectId { get; set; }
        string TeamName { get; set; }
        string TeamGuid { get; set; }
        string WorkingFolderName { get; set; }
        bool IsProjectRoot { get; set; }
        bool IsTeamRoot { get; set; }
        bool IsWorkingFolderRoot { get; set; }
        string Description { get; set; }
        string Tags { get; set; }
    }

    /// <summary>A folder of a MongoDB source-control tree.</summary>
    public interface IMongoModelSCFolder : IMongoModelSCItem
    {
        List<IMongoModelSCItem> Childern { get; set; }
        bool HasChildern { get; set; }

        IMongoModelSCFolder Clone(string createdBy);
    }

    /// <summary>A file of a MongoDB source-control tree; its content is stored under FileContentId.</summary>
    public interface IMongoModelSCFile : IMongoModelSCItem
    {
        Guid FileContentId { get; set; }
        string FileType { get; set; }
        string Template { get; set; }

        IMongoModelSCFile Clone(string createdBy);
    }
}
