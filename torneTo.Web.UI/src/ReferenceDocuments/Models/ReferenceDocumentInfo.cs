/*
 * Data contracts for the folder and file records of reference documents, as they are exchanged in
 * serialized form. A folder nests its files and subfolders through the two collection types, so a
 * whole folder tree serializes as one record. Each contract uses an empty namespace, so element
 * names carry no XML namespace. Only members marked DataMember are written or read, under the Name
 * given; the UI-only members stay local. Dates are carried as strings, so no date parsing happens
 * here.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.UI.ReferenceDocuments.Models
{
    // The reference document service's folder and file records as it sends them
    // (ReferenceDocumentService: Library, FolderCollection, Files, ...).
    [DataContract(Name = "ReferenceDocumentFileInfo", Namespace = "")]
    public class ReferenceDocumentFileInfo
    {
        /// <summary>
        /// The wire names come from Name, not from the property names. Renaming a property keeps
        /// the data format, but changing a Name does not.
        /// </summary>
        [DataMember(Name = "ID")]
        public string ID { get; set; }

        [DataMember(Name = "Title")]
        public string Title { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "CreatedBy")]
        public string CreatedBy { get; set; }

        [DataMember(Name = "ModifiedBy")]
        public string ModifiedBy { get; set; }

        [DataMember(Name = "ModifiedDate")]
        public string ModifiedDate { get; set; }

        [DataMember(Name = "CreatedDate")]
        public string CreatedDate { get; set; }

        [DataMember(Name = "CreatedDateTime")]
        public string CreatedDateTime { get; set; }

        [DataMember(Name = "CreatedDateString")]
        public string CreatedDateString { get; set; }

        [DataMember(Name = "Uri")]
        public string Uri { get; set; }

        [DataMember(Name = "ParentID")]
        public string ParentID { get; set; }

        [DataMember(Name = "StatusDetail")]
        public string StatusDetail { get; set; }

        /// <summary>
        /// Size is a long, so sizes beyond the int range fit.
        /// </summary>
        [DataMember(Name = "Size")]
        public long Size { get; set; }

        [DataMember(Name = "IsCheckedOut")]
        public bool IsCheckedOut { get; set; }

        [DataMember(Name = "VersionLabel")]
        public string VersionLabel { get; set; }

        /// <summary>UI only: the icon shown for the file, and the error a failed call on it gave.</summary>
        public string imageUrl { get; set; }
        /// <summary>
        /// ExceptionDetails has no DataMember, so it is not serialized and is filled only on this
        /// side.
        /// </summary>
        public torneTo.Web.Common.ExceptionDetails ExceptionDetails { get; set; }
    }

    /// <summary>
    /// CollectionDataContract makes the list serialize as a plain sequence of file records under
    /// this name, not as an object with members.
    /// </summary>
    [CollectionDataContract(Name = "ReferenceDocumentFileInfoCollection", Namespace = "")]
    public class ReferenceDocumentFileInfoCollection : List<ReferenceDocumentFileInfo>
    {
    }

    [DataContract(Name = "ReferenceDocumentFolderInfo", Namespace = "")]
    public class ReferenceDocumentFolderInfo
    {
        /// <summary>
        /// Files and Folders reuse the same contracts, so a folder carries its subtree to whatever
        /// depth the sender fills.
        /// </summary>
        [DataMember(Name = "Files")]
        public ReferenceDocumentFileInfoCollection Files { get; set; }

        [DataMember(Name = "Folders")]
        public ReferenceDocumentFolderInfoCollection Folders { get; set; }

        /// <summary>
        /// Here the property names differ from the wire names: id, parentID and hasChildren are
        /// lower camel case, and Uri below is read from "ServerRelativeUri".
        /// </summary>
        [DataMember(Name = "ID")]
        public string id { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// FilesCount, FolderCount and ItemCount are taken as sent; nothing here ties them to the
        /// lengths of Files and Folders.
        /// </summary>
        [DataMember(Name = "FilesCount")]
        public int FilesCount { get; set; }

        [DataMember(Name = "FolderCount")]
        public int FolderCount { get; set; }

        [DataMember(Name = "ItemCount")]
        public int ItemCount { get; set; }

        [DataMember(Name = "CreatedBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// On the file record, "Uri" maps to Uri. On the folder, "ServerRelativeUri" fills Uri and
        /// "ServerUri" fills ServerUri.
        /// </summary>
        [DataMember(Name = "ServerRelativeUri")]
        public string Uri { get; set; }

        [DataMember(Name = "CreatedDate")]
        public string CreatedDate { get; set; }

        [DataMember(Name = "CreatedDateTime")]
        public string CreatedDateTime { get; set; }

        [DataMember(Name = "CreatedDateString")]
        public string CreatedDateString { get; set; }

        [DataMember(Name = "Tag")]
        public object Tag { get; set; }

        /// <summary>
        /// The fetched flags travel with the record, separately from whether Files or Folders hold
        /// anything.
        /// </summary>
        [DataMember(Name = "IsFilesFetched")]
        public bool IsFilesFetched { get; set; }

        [DataMember(Name = "IsFoldersFetched")]
        public bool IsFoldersFetched { get; set; }

        [DataMember(Name = "ParentID")]
        public string parentID { get; set; }

        [DataMember(Name = "HasChildren")]
        public bool hasChildren { get; set; }

        [DataMember(Name = "ServerUri")]
        public string ServerUri { get; set; }

        /// <summary>UI only: the error a failed call on the folder gave.</summary>
        public torneTo.Web.Common.ExceptionDetails ExceptionDetails { get; set; }
    }

    /// <summary>
    /// Subfolders use the same plain-list form as files.
    /// </summary>
    [CollectionDataContract(Name = "ReferenceDocumentFolderInfoCollection", Namespace = "")]
    public class ReferenceDocumentFolderInfoCollection : List<ReferenceDocumentFolderInfo>
    {

    }
}
