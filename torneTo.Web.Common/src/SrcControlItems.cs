/*
 * Holds the data models for source-control items, which are serialized as DataContract payloads
 * and, for files, as MessagePack. ScItem is the base tree node, and ScFolderItem and ScFileItem
 * override its computed members (id, imageUrl, IsFolder, hasChildren). Those members have empty
 * setters, so their values are always worked out from other fields rather than taken from incoming
 * data. The two update models build cache key strings from project, team, an optional repository
 * name and other fields. ExportFilePathResult carries export paths alongside byte content.
 */
using System;
using MessagePack;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

namespace torneTo.Web.Common
{
    /// <summary>
    /// Wire names are set explicitly, so renaming a property leaves the serialized name unchanged,
    /// and the empty Namespace keeps the contract free of an XML namespace.
    /// </summary>
    [DataContract(Name = "exportFilePathResult", Namespace = "")]
    public class ExportFilePathResult
    {
        [DataMember(Name = "docx")]
        public string Docx { get; set; }

        [DataMember(Name = "pdf")]
        public string Pdf { get; set; }

        [DataMember(Name = "pdfStream")]
        public byte[] PdfStream { get; set; }

        [DataMember(Name = "docsStream")]
        public byte[] DocsStream { get; set; }

        [DataMember(Name = "localPath")]
        public string LocalPath { get; set; }
    }

    public class CheckOutItemInfo
    {
        public string RelServerPath { get; set; }
        public string ApplicationServerName { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>
    /// Gives List&lt;CheckOutItemInfo&gt; a named type and adds no behaviour.
    /// </summary>
    public class CheckOutItemInfoCollection : List<CheckOutItemInfo>
    {
    }

    /// <summary>
    /// Pairs an item with its location and the fields that RedisScItemsKey is built from, so
    /// TFSProjectUri, TeamName, ScFolderName and FileType should be set before the key is read.
    /// </summary>
    public class ScItemDirectoryUpdationModel
    {
        private ScItem mScItemMetaFileInfo;
        private string mParentServerPath;
        private string mFileType;
        private string mRelServerPath;
        private string mScFolderName;

        public ScItem ScItemMetaFileInfo
        {
            get { return mScItemMetaFileInfo; }
            set { mScItemMetaFileInfo = value; }
        }

        public string ParentServerPath
        {
            get { return mParentServerPath; }
            set { mParentServerPath = value; }
        }

        public string RelServerPath
        {
            get { return mRelServerPath; }
            set { mRelServerPath = value; }
        }

        public string FileType
        {
            get { return mFileType; }
            set { mFileType = value; }
        }

        public string ScFolderName
        {
            get { return mScFolderName; }
            set { mScFolderName = value; }
        }
        public string TFSServerUri { get; set; }
        public string TFSProjectUri { get; set; }
        public string TeamName { get; set; }
        public string GitRepoName { get; set; }
        public bool WithWorkItemId { get; set; }
        public string RedisScItemsKey
        {
            get
            {
                string runtimeFileType = mFileType;
                // FileType must be set before this key is read, because Contains is called on it
                // and a null value throws. Any type containing Simulation, Scenario or Usecase
                // shares the "ReqDef" key, so those item lists (the simulation's tree) are cached together.
                if(mFileType.Contains(Common.FileType.Simulation.ToString())
                    || mFileType.Contains(Common.FileType.Scenario.ToString())
                    || mFileType.Contains(Common.FileType.Usecase.ToString()))
                {
                    // The match is a case-sensitive substring test, so "Usecase" inside a longer
                    // FileType still maps here, while lowercase "usecase" keeps its own value.
                    runtimeFileType = "ReqDef";
                }
                // With project "P", team "T", folder "F" and FileType "Scenario", an empty
                // GitRepoName gives "P#T#F#ReqDef" and repo "R" gives "P#T#RF#ReqDef", because no
                // separator is placed between the repo name and the folder name.
                return TFSProjectUri + "#" + TeamName +
                (string.IsNullOrEmpty(GitRepoName) ? "#" : "#" + GitRepoName) + ScFolderName + "#" + runtimeFileType;
            }
        }

        public string SourceControlPath { get; set; }
    }
    public class CheckOutFileUpdationModel
    {
        public string TFSServerUri { get; set; }
        public string TFSProjectUri { get; set; }
        public string TeamName { get; set; }
        public string GitRepoName { get; set; }
        /// <summary>
        /// Uses the same prefix scheme with a fixed suffix, so there is one key per project, team
        /// and repo regardless of folder: "P#T#CheckOutFiles" without a repo, or
        /// "P#T#RCheckOutFiles" with repo "R".
        /// </summary>
        public string RedisCheckOutItemInfosKey
        {
            get
            {
                return TFSProjectUri + "#" + TeamName +
                (string.IsNullOrEmpty(GitRepoName) ? "#" : "#" + GitRepoName) + "CheckOutFiles";
            }
        }
        public CheckOutItemInfo CheckOutItemInfo { get; set; }
    }

    /// <summary>
    /// MessagePackObject(true) serializes members by their property names, so renaming a property
    /// changes the MessagePack payload.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ScFileItem", Namespace = "")]
    [MessagePackObject(true)]
    public class ScFileItem : ScItem
    {
        [DataMember(Name = "fileId")]
        public Int64 FileId { get; set; }

        [DataMember(Name = "fileContentGuid")]
        public Guid FileContentGuid { get; set; }

        [DataMember(Name = "template")]
        public string Template { get; set; }

        [DataMember(Name = "scitemstatus")]
        public ScItemStatus Status { get; set; }

        [DataMember(Name = "fileType")]
        public string FileType { get; set; }

        [DataMember(Name = "extension")]
        public string Extension { get; set; }

        [DataMember(Name = "id")]
        public override string id
        {
            get
            {
                // A FileId of 0 means no numeric id is assigned, so the server path serves as the
                // key; FileId 42 gives "42".
                if (FileId == 0)
                    return RelServerPath;
                else
                    return FileId.ToString();
            }
            set
            {
            }
        }
        [DataMember(Name = "imageUrl")]
        public override string imageUrl
        {
            get
            {
                // FileType "Simulation" yields "../Content/Icons/simulation.ico". ToLower uses the
                // current culture, and a null or empty FileType falls back to the simulation icon.
                if (FileType != null && !string.IsNullOrEmpty(FileType))
                {
                    return "../Content/Icons/" + FileType.ToLower() + ".ico";
                }
                return "../Content/Icons/simulation.ico";
            }
            set
            {
            }
        }
    }

    [Serializable]
    [DataContract(Name = "ScFolderItem", Namespace = "")]
    public class ScFolderItem : ScItem
    {
        /// <summary>
        /// Serialized under the name "SubItemCollection". Children starts as null, whereas
        /// SubFolders and SubFiles start as empty collections and carry no DataMember, so
        /// DataContract serialization leaves them out.
        /// </summary>
        [DataMember(Name = "SubItemCollection")]
        public ScItemCollection Children { get; set; }

        private ScItemCollection _subFolders = new ScItemCollection();
        public ScItemCollection SubFolders
        {
            get { return _subFolders; }
            set { _subFolders = value; }
        }

        private ScItemCollection _subFiles = new ScItemCollection();
        public ScItemCollection SubFiles
        {
            get { return _subFiles; }
            set { _subFiles = value; }
        }

        /// <summary>
        /// Determines type of ScItem ...
        /// TRUE - Folder
        /// FALSE - File
        /// </summary>
        public override bool IsFolder
        {
            get { return true; }
        }

        public override bool hasChildren
        {
            get
            {
                // A folder whose Children were never assigned reports true. Only an assigned but
                // empty collection gives false.
                if (Children == null)
                    return true;
                if (Children.Count > 0)
                    return true;
                else
                    return false;
            }
        }
    }

    /// <summary>
    /// The KnownType attributes let the DataContract serializer read and write folder and file
    /// items wherever ScItem is the declared type. The virtual computed members are written from
    /// their getters, and incoming values are dropped by the empty setters.
    /// </summary>
    [Serializable]
    [DataContract(Name="ScItem", Namespace = "")]
    [KnownType(typeof(ScFolderItem))]
    [KnownType(typeof(ScFileItem))]
    public class ScItem
    {
        [DataMember(Name = "RelServerPath")]
        public string RelServerPath { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "IsCheckedOut")]
        public Boolean IsCheckedOut { get; set; }

        [DataMember(Name = "id")]
        public virtual string id
        {
            get { return this.RelServerPath; }
            set { }
        }

        [DataMember(Name = "text")]
        public virtual string text
        {
            get { return this.Name; }
            set { }
        }

        /// <summary>
        /// Not marked DataMember, so this value is not part of the DataContract payload.
        /// </summary>
        public virtual bool hasChildren
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// Determines type of ScItem ...
        /// TRUE - Folder
        /// FALSE - File
        /// </summary>
        [DataMember(Name = "IsFolder")]
        public virtual bool IsFolder
        {
            get { return false; }
            set { }
        }

        [DataMember(Name = "imageUrl")]
        public virtual string imageUrl
        {
            get { return string.Empty; }
            set { }
        }

        [DataMember(Name="CreatedBy")]
        public string CreatedBy { get; set; }

        [DataMember(Name="CreatedByName")]
        public string CreatedByName { get; set; }

        [DataMember(Name = "CreatedDate")]
        public string CreatedDate { get; set; }

        [DataMember(Name = "ParentFolderPath")]
        public string ParentFolderPath
        {
            get
            {
                // Everything before the last '/' is the parent: "/a/b/c.sim" gives "/a/b", "a/"
                // gives "a", and "/top" gives an empty string, which becomes "/".
                string path = RelServerPath;
                if (!String.IsNullOrEmpty(path))
                {
                    int lastSlash = path.LastIndexOf('/');
                    // A path with no slash at all, such as "name", also ends up as "/". So does a
                    // null or empty RelServerPath.
                    path = lastSlash >= 0 ? path.Substring(0, lastSlash) : string.Empty;
                }

                if (String.IsNullOrEmpty(path))
                    path = "/";

                return path;
            }
            set { }
        }
        [DataMember(Name = "FileGuid")]
        public Guid FileGuid { get; set; }

        [DataMember(Name = "isDeleted")]
        public Boolean IsDeleted { get; set; }

        [DataMember(Name = "isLocked")]
        public Boolean IsLocked { get; set; }

        [DataMember(Name = "ModifiedBy")]
        public string ModifiedBy { get; set; }

        [DataMember(Name = "ModifiedByName")]
        public string ModifiedByName { get; set; }

        [DataMember(Name = "ModifiedDate")]
        public string ModifiedDate { get; set; }

        /// <summary>
        /// Carries no DataMember, so DataContract serialization does not include it.
        /// </summary>
        public string ModifiedUserImageUrl { get; set; }

        [DataMember(Name = "Description")]
        public string Description { get; set; }

        [DataMember(Name = "Tags")]
        public string Tags { get; set; }
    }
}
