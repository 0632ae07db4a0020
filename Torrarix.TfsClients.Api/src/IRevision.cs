namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents a version of a WorkItem.
    /// </summary>
     public interface IRevision
     {
        /// <summary>
         /// Gets the collection of file attachments associated with this work item.
        /// </summary>
        IAttachmentCollection Attachments { get; }

        /// <summary>
         /// Gets the collection of fields that apply to each version of the WorkItem.
        /// </summary>
        IFieldCollection Fields { get; }

        /// <summary>
        /// Gets the index of this revision in a collection.
        /// </summary>
        int Index { get; }

         /// <summary>
         /// Gets the collection of links to other work items or internet resources.
         /// </summary>
        ILinkCollection Links { get; }

        /// <summary>
        /// Gets the work item for this revision.
        /// </summary>
        IWorkItem WorkItem { get; }

        /// <summary>
        /// Returns work item title for this revision.
        /// </summary>
        /// <returns>string work item title</returns>
        string GetTagLine();

        /// <summary>
        /// Gets the version number of the source control artifact associated with this revision.
        /// </summary>
        int Version { get; }
    }
}
