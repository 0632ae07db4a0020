using System;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// A source-control item with its latest and local versions, lock owner and last change.
    /// </summary>
    public interface ISCExtendedItem
    {
        /// <summary>
        /// Time when this item was created
        /// </summary>
        DateTime CheckinDate { get; }
        /// <summary>
        /// True if the extended item is the latest in the Source Control
        /// </summary>
        bool IsLatest { get; }
        /// <summary>
        /// The item ID
        /// </summary>
        int ItemId { get; }
        /// <summary>
        /// The item lock owner
        /// Null if no lock
        /// </summary>
        string LockOwner { get; }
        /// <summary>
        /// Takes shouldGetLatest as input, so the answer may depend on whether the item is
        /// refreshed first.
        /// </summary>
        bool IsLocallyLocked(bool shouldGetLatest);
        /// <summary>
        /// The path of this item ON the SC
        /// </summary>
        string SourceServerItem { get; }
        /// <summary>
        /// Latest SourceControl SC version
        /// </summary>
        int VersionLatest { get; }
        /// <summary>
        /// The Local version of this item
        /// </summary>
        int VersionLocal { get; }

     

        /// <summary>
        /// The user who made the latest change to this item.
        /// </summary>
        string LastChangedBy { get; }

        /// <summary>
        /// The comment from the latest change.
        /// </summary>
        string Comments { get; }

        /// <summary>
        /// Id of the latest changeset that touched this item.
        /// </summary>
        int LatestChangeSetID { get; }

        /// <summary>
        /// The latest changeset's identifier, held as a string.
        /// </summary>
        string LatestChangeSetGuid { get; }


        /// <summary>
        /// The item's kind, as an SCExtendedItemType value.
        /// </summary>
        SCExtendedItemType ExtendedItemType { get; }

    }
}
