/*
 * A work item as an editable object. Field values are reached through a string indexer and typed
 * properties, and the element moves through open, partial-open, reset, save and sync steps. It
 * also covers state transitions, links, attachments, revisions, discussions, copies, and queries
 * on layout, definition and field visibility. It builds on IServerElementBase for id, name,
 * properties, items and Refresh, and is IDisposable.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Xml;

namespace torneTo.Web.Persistence
{
    [ContractClass(typeof(IServerElement))]
    public interface IServerElement : IServerElementBase, IDisposable
    {
        string Description { get; set; }
        /// <summary>
        /// One Save overload takes a parameter dictionary; the other takes skipOfflineVersion,
        /// which defaults to true.
        /// </summary>
        OperationResult Save(IDictionary<string, object> parameters);
        OperationResult CreateLinkToNewWorkItem(string linkType, string title, string wiType);
        ILinkInfoCollection GetAllLinks(bool isDescImage, bool getRevLinks = false);
        /// <summary>
        /// The first overload links to many ids by type with comments. The second links to one
        /// target given by type, revision, update id and isLive, with workItemRev defaulting to -1.
        /// </summary>
        OperationResult CreateLinkToExistingWorkItem(int[] linkedIds, string linkType, string comments, bool checkLinkTypeBidirectionally = false);
        OperationResult CreateLinkToExistingWorkItem(int toWorkItemId, string toWorkItemType, int toWorkItemRev, int toWorkItemUpdateId, bool isLive, string linkType, int workItemRev = -1);
        /// <summary>
        /// workItemRev defaults to -1, the same default as in the second
        /// CreateLinkToExistingWorkItem overload.
        /// </summary>
        OperationResult CreateLabelOnWorkItemRevision(string labelName, int workItemRev = -1);
        /// <summary>
        /// This method returns true if current work item is linked to given work item ids else false
        /// </summary>
        /// <param name="linkedIds"></param>
        /// <returns></returns>
        OperationResult IsLinkedToExistingWorkItem(int linkedIds, List<string> linkypes = null);

        /// <summary>
        /// With a link type, only links of that type are targeted; the overload without one takes
        /// just the ids.
        /// </summary>
        OperationResult DeleteLinks(List<int> linkedWiIds, string linkType);
        OperationResult DeleteLinks(List<int> linkedWiIds);
        OperationResult CreateWorkItem(string wiType, string wiTitle);
        /// <summary>
        /// All four parameters are optional: refresh, shouldGetUpdateID and useCacheUpdates default
        /// to true, and addSpecificLinkTypeChildrens defaults to null.
        /// </summary>
        OperationResult AddWorkItemChildren(bool refresh = true, bool shouldGetUpdateID = true, bool useCacheUpdates = true, List<string> addSpecificLinkTypeChildrens = null);
        string SetMandatoryFieldsOfWorkItem();
        /// <summary>
        /// Area, and iteration further down, can each be set either by int id or by path string.
        /// </summary>
        int AreaId { get; set; }
        string AreaPath { get; set; }
        int AttachedFileCount { get; }
        IServerElementAttachmentCollection Attachments { get; }
        string ChangedBy { get; }
        DateTime ChangedDate { get; }
        string CreatedBy { get; }
        DateTime CreatedDate { get; }
        int ExternalLinkCount { get; }
        string History { get; set; }
        object Tag { get; set; }
        int HyperLinkCount { get; }
        /// <summary>
        /// Flags for edit state and open mode, matching the Open, PartialOpen and read-only paths.
        /// </summary>
        bool IsDirty { get; }
        bool IsNew { get; }
        bool IsOpen { get; }
        bool IsPartialOpen { get; }
        bool IsReadOnly { get; }
        bool IsReadOnlyOpen { get; }
        int IterationId { get; set; }
        string IterationPath { get; set; }
        ILinksCollection Links { get; }
        string ProjectName { get; }
        string Reason { get; set; }
        int RelatedLinkCount { get; }
        /// <summary>
        /// Rev, UpdateId and Revision are three separate int properties.
        /// </summary>
        int Rev { get;}
        int UpdateId { get; }
        DateTime RevisedDate { get; }
        int Revision { get; }
        IServerElementRevisionCollection Revisions { get; }
        string State { get; set; }
        int TemporaryId { get; }
        string Title { get; set; }
        string Type { get; }
        Uri Uri { get; }
        /// <summary>
        /// Gets or sets a field value as object by name.
        /// </summary>
        object this[string name] { get; set; }
        IServerElementDiscussionCollection Discussions { get; }
        /// <summary>
        /// Three copy variants: the plain one, one to a target type, and one that leaves out links.
        /// </summary>
        OperationResult Copy();
        OperationResult Copy(string targetType);
        OperationResult CopyWithoutLinks();
        /// <summary>
        /// Takes an action string and returns the resulting state inside an OperationResult.
        /// </summary>
        OperationResult GetNextState(string action);
        bool IsValid();
        OperationResult Open();
        OperationResult PartialOpen();
        OperationResult Reset();
        OperationResult Save(bool skipOfflineVersion = true);
        OperationResult SyncToLatest();
        /// <summary>
        /// Returns the properties that failed validation as a collection.
        /// </summary>
        ICollection<IServerElementProperty> Validate();
        string RelationshipToParent { get; }
        /// <summary>
        /// Children is settable and holds base-typed elements, not full IServerElement instances.
        /// </summary>
        IServerElementBase[] Children { get; set; }
        IServerElementLinkCollection WorkItemLinks { get; }
        IServerElementLinkCollection WorkItemHisotry { get; }
        OperationResult CreateFeedbackRequest(string title, string desc, string appType, string appStartInfo);
        /// <summary>
        /// The source attachment is chosen by attachment id or by a local file path.
        /// </summary>
        OperationResult CopyAttachmentTo(int attachmentId, IServerElement targetServerElement);
        OperationResult CopyAttachmentTo(string attachmentLocalPath, IServerElement targetServerElement);
        /// <summary>
        /// Takes a work item object from the client library.
        /// </summary>
        void UpdateWorkItem(Torrarix.TfsClients.Api.IWorkItem workitem);
        /// <summary>
        /// Uploads the stream and returns a string result.
        /// </summary>
        string UploadToAttachmentStore(Stream stream);
        /// <summary>
        /// xmlDocument defaults to null.
        /// </summary>
        bool CheckVisibleOnUI(string fieldReferenceName, XmlDocument xmlDocument = null);
        bool CheckVisibleOnUiOfDefinition(string fieldReferenceName);
        IServerElementDefinition GetDefinition();
        string GetLabelOfField(string name);
        string GetLabelOfDefinition(string workItemType, string name);
        List<string> GetFieldNameOrderListFromProcessTemplate(string workItemType, bool onlyHtmlFields);
        WorkItemLayoutInfo GetWorkItemLayoutInfo(bool withPagesInfo = false);
    }
}
