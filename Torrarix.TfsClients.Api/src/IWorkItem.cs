using System;
using System.Collections.Generic;
using torneTo.Web.Common;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Defines one of Work Item from Team Server.
    /// </summary>
    public interface IWorkItem
    {
        /// <summary>
        /// This allows the caller to open a fully loadened version of this work item. There are
        /// occaisions when getting a workitem calls please fields to be minimized. This method open a
        /// fully loaded work item.
        /// </summary>
        /// <returns>Operation result of open.</returns>
        OperationResult Open();

        /// <summary>
        /// This allows the caller to open a work item with minimal fields to be loaded. This method
        /// is used when fetching a work item from ItemStore.
        /// </summary>
        /// <returns>Operation result of open.</returns>
        OperationResult PartialOpen();

        /// <summary>
        /// Drops unsaved changes on this item.
        /// </summary>
        OperationResult Reset();

        /// <summary>
        /// Copies the current Work Item
        /// </summary>
        /// <returns>OperationResult:Status is Success or Failure</returns>
        OperationResult Copy();

        /// <summary>
        /// Copies the current Work Item by using Target workItem Type
        /// </summary>
        /// <param name="targetType">Target WorkItem type</param>
        /// <returns>OperationResult;Status is Success or Failure</returns>
        OperationResult Copy(string targetType);

        /// <summary>
        /// Copies the item without its links.
        /// </summary>
        OperationResult CopyWithoutLinks();

        /// <summary>
        /// Gets the next state on the basis of action.
        /// </summary>
        /// <param name="action">action which should be performed.</param>
        /// <returns>OperationResult ie Success or Failure</returns>
        OperationResult GetNextState(string action);

        /// <summary>
        /// IsValid gives a quick yes or no; Validate lists the failing fields.
        /// </summary>
        bool IsValid();

        /// <summary>
        /// skipOfflineVersion defaults to true, so the offline copy is bypassed unless asked for.
        /// </summary>
        OperationResult Save(bool skipOfflineVersion=true);

        /// <summary>
        /// Reloads this item to the latest server revision.
        /// </summary>
        OperationResult SyncToLatest();

        ICollection<IField> Validate();

        int AreaId { set; get; }

        string AreaPath { set; get; }

        int AttachedFileCount { get; }

        IAttachmentCollection Attachments { get; }

        string ChangedBy { get; }

        DateTime ChangedDate { get; }

        string CreatedBy { get; }

        DateTime CreatedDate { get; }

        string Description { set; get; }

        /// <summary>
        /// Set for items reached through a parent in a tree query result.
        /// </summary>
        string RelationshipToParent { get; }

        int ExternalLinkCount { get; }

        IFieldCollection Fields { get; }

        string History { set; get; }

        object Tag { set; get; }

        int HyperLinkCount { get; }

        int Id { get; }

        bool IsDirty { get; }

        bool IsNew { get; }

        bool IsOpen { get; }

        bool IsPartialOpen { get; }

        bool IsReadOnly { get; }

        bool IsReadOnlyOpen { get; }

        int IterationId { set; get; }

        string IterationPath { set; get; }

        ILinkCollection Links { get; }

        string ProjectName { get; }

        string Reason { set; get; }

        int RelatedLinkCount { get; }

        int Rev { get; }

        DateTime RevisedDate { get; }

        int Revision { get; }

        IRevisionCollection Revisions { get; }

        string State { set; get; }

        /// <summary>
        /// Identifies a new, unsaved item before the server assigns an Id.
        /// </summary>
        int TemporaryId { get; }

        string Title { set; get; }

        string Type { get; }

        Uri Uri { get; }

        /// <summary>
        /// Ties the item to one server update, as used by the update lookups on IWIProject.
        /// </summary>
        int UpdateId { get; }

        /// <summary>
        /// Filled with child items when tree query results are kept as a tree.
        /// </summary>
        WrapperCollection<IWorkItem> Children { set; get; }

        IWorkItemLinkCollectiion WorkItemLinks { get; }

        /// <summary>
        /// Link history, including added and deleted links.
        /// </summary>
        IWorkItemLinkCollectiion WorkItemHisotry { get; }

        /// <summary>
        /// Copies an existing attachment by id; the overload below uploads a local file instead.
        /// </summary>
        OperationResult CopyAttachmentTo(int attachmentId, IWorkItem targetWorkItem);

        OperationResult CopyAttachmentTo(string attachmentLocalPath, IWorkItem targetWorkItem);

        /// <summary>
        /// Gets or sets for custmoized fields added by user.
        /// </summary>
        /// <param name="name">Field Name.</param>
        /// <returns></returns>
        object this[string name] { get; set; }

        IDiscussionCollection Discussions { get; }

        /// <summary>
        /// Uploads the stream and returns a string that refers to the stored content.
        /// </summary>
        string UploadToAttachementStore(System.IO.Stream stream);

        void CloseWorkItem();

        IWorkItemDefinition GetDefinition();

        /// <summary>
        /// Returns the item as an xml document.
        /// </summary>
        System.Xml.XmlDocument GetXml();
    }

}
