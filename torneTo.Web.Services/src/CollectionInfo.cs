/*
 * Serializable data contracts, all in the empty XML namespace, describe linked items, work item
 * types, reference document files and folders, projects and work item comparison results. Each
 * collection class is an empty List subclass that exists only to carry its own collection contract
 * name. Reference document folders form a tree: each folder holds its child files and subfolders
 * in nested collections.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace torneTo.Web.Services
{
    [CollectionDataContract(Name = "LinkInfoCollection", Namespace = "")]
    public class LinkInfoCollection : List<LinkInfo>
    {

    }
    [CollectionDataContract(Name = "projectWorkItemTypeCollection", Namespace = "")]
    public class ProjectWorkItemTypeCollection : List<ProjectWorkItemType>
    {
    }

    /// <summary>
    /// Every date here is a string, so the serializer never parses or reformats it; producer and
    /// consumer must agree on its format.
    /// </summary>
    [DataContract(Name = "ReferenceDocumentFileInfo", Namespace = "")]
    public class ReferenceDocumentFileInfo
    {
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
        /// Size is a 64-bit long, so files over 2 GB still serialize without overflow.
        /// </summary>
        [DataMember(Name = "Size")]
        public long Size { get; set; }

        [DataMember(Name = "IsCheckedOut")]
        public bool IsCheckedOut { get; set; }

        [DataMember(Name = "VersionLabel")]
        public string VersionLabel { get; set; }
    }

    [CollectionDataContract(Name = "ReferenceDocumentFileInfoCollection", Namespace = "")]
    public class ReferenceDocumentFileInfoCollection : List<ReferenceDocumentFileInfo>
    {
    }

    [DataContract(Name = "ReferenceDocumentFolderInfo", Namespace = "")]
    public class ReferenceDocumentFolderInfo
    {
        /// <summary>
        /// Files and Folders can be null or partly filled; the IsFilesFetched and IsFoldersFetched
        /// flags record whether each collection has actually been populated.
        /// </summary>
        [DataMember(Name = "Files")]
        public ReferenceDocumentFileInfoCollection Files { get; set; }

        [DataMember(Name = "Folders")]
        public ReferenceDocumentFolderInfoCollection Folders { get; set; }

        /// <summary>
        /// The lower-case property still serializes under the element name "ID", matching the file
        /// contract's ID member.
        /// </summary>
        [DataMember(Name = "ID")]
        public string id { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "FilesCount")]
        public int FilesCount { get; set; }

        [DataMember(Name = "FolderCount")]
        public int FolderCount { get; set; }


        [DataMember(Name = "ItemCount")]
        public int ItemCount { get; set; }

        [DataMember(Name = "CreatedBy")]
        public string CreatedBy { get; set; }

        /// <summary>
        /// This property is named Uri but goes on the wire as "ServerRelativeUri", unlike the file
        /// contract, where Uri keeps its own name.
        /// </summary>
        [DataMember(Name = "ServerRelativeUri")]
        public string Uri { get; set; }


        [DataMember(Name = "CreatedDate")]
        public string CreatedDate { get; set; }

        [DataMember(Name = "CreatedDateTime")]
        public string CreatedDateTime { get; set; }

        [DataMember(Name = "CreatedDateString")]
        public string CreatedDateString { get; set; }


        /// <summary>
        /// Tag is typed as object, so the data contract serializer can only handle a runtime value
        /// of a type it knows about; other types make serialization fail.
        /// </summary>
        [DataMember(Name = "Tag")]
        public object Tag { get; set; }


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
    }

    [CollectionDataContract(Name = "ReferenceDocumentFolderInfoCollection", Namespace = "")]
    public class ReferenceDocumentFolderInfoCollection : List<ReferenceDocumentFolderInfo>
    {

    }

    /// <summary>
    /// These two collections, unlike the others here, carry no CollectionDataContract attribute, so
    /// their serialized name comes from the serializer's defaults.
    /// </summary>
    public class TfsProjectFolderInfoCollection : List<TfsProjectFolderInfo>
    {

    }

    public class TfsProjectInfoCollection : List<TfsProjectInfo>
    {

    }

    [CollectionDataContract (Name = "WorkItemComparisonResultCollection", Namespace = "")]
    public class WorkItemComparisonResultCollection : List<WorkItemComparisonResult>
    {
    }
}
