using System;

namespace Integration.TFS.TFS2017.Implementation
{
    using Microsoft.TeamFoundation.WorkItemTracking.Client;

    /// <summary>
    /// WorkItemLinkDetail defines a link between two work items.
    /// </summary>
    public class WorkItemLinkDetail : Torrarix.TfsClients.Api.IWorkItemLinkDetail
    {
        /// <summary>
        /// Stays null when built from link info alone; only the constructors that receive a link
        /// type end set it.
        /// </summary>
        private WorkItemLinkInfo mLinkInfo;
        /// <summary>
        /// Null unless a matching end was supplied, in which case the name, reference name,
        /// direction and topology members fall back to empty or false.
        /// </summary>
        private WorkItemLinkTypeEnd mLinkTypeEnd = null;
        /// <summary>
        /// The -1 defaults survive only if a constructor leaves them unset; the last constructor
        /// leaves the link type id at -1 when no end is given.
        /// </summary>
        private int mSourceID = -1;
        private int mTargetID = -1;
        private int mLinkTypeID = -1;

        /// <summary>
        /// Initializes a new instance of the WorkItemLinkDetail class from a WorkItemLinkInfo object.
        /// </summary>
        /// <param name="link">WorkItemLinkInfo object to initialize from</param>
        public WorkItemLinkDetail(WorkItemLinkInfo link)
        {
            // The ids are copied out here, so later reads do not go back to the link info.
            mLinkInfo = link;
            this.mSourceID = link.SourceId;
            this.mTargetID = link.TargetId;
            this.mLinkTypeID = link.LinkTypeId;
        }

        /// <summary>
        /// Builds from link info plus a candidate end, keeping the end only when its id matches the
        /// link's type id.
        /// </summary>
        public WorkItemLinkDetail(WorkItemLinkInfo link, WorkItemLinkTypeEnd linkTypeEnd)
        {
            mLinkInfo = link;
            this.mSourceID = link.SourceId;
            this.mTargetID = link.TargetId;
            this.mLinkTypeID = link.LinkTypeId;
            // A mismatched end is dropped rather than stored, so the link type id and the end can
            // never disagree; for example, link type 2 with an end of id -2 leaves the end null.
            if (linkTypeEnd != null && link.LinkTypeId == linkTypeEnd.Id)
            {
                mLinkTypeEnd = linkTypeEnd;
            }

        }

        /// <summary>
        /// Builds a link that has no link info, so the type id comes only from the end; with a null
        /// end it stays -1.
        /// </summary>
        public WorkItemLinkDetail(int sourceID, int targetID, WorkItemLinkTypeEnd linkTypeEnd)
        {
            this.mSourceID = sourceID;
            this.mTargetID = targetID;
            if (linkTypeEnd != null)
            {
                this.mLinkTypeID = linkTypeEnd.Id;
                this.mLinkTypeEnd = linkTypeEnd;
            }
        }

        /// <summary>
        /// The unique work item ID of the link source.
        /// </summary>
        public int SourceId
        {
            get
            {
                return this.mSourceID;
            }
        }

        /// <summary>
        /// The unique work item ID of the link target.
        /// </summary>
        public int TargetId
        {
            get
            {
                return this.mTargetID;
            }
        }

        /// <summary>
        /// The unique WorkItemLinkType that the link corresponds to.
        /// </summary>
        public int LinkTypeId
        {
            get
            {
                return this.mLinkTypeID;
            }
        }

        /// <summary>
        /// The reference name of the link type.
        /// Example: System.LinkTypes.Hierarchy-Forward.
        /// </summary>
        public string LinkTypeReferenceName
        {
            get
            {
                // Empty rather than null when no end is known, so callers can compare the string
                // without a null check.
                if (this.mLinkTypeEnd != null)
                {
                    return this.mLinkTypeEnd.ImmutableName;
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// The name of the link type end.
        /// </summary>
        public string LinkTitle
        {
            get
            {
                if (this.mLinkTypeEnd != null)
                {
                    return this.mLinkTypeEnd.Name;
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// True, if the LinkTopology.WorkItemLinkType for this link is forward
        /// in LinkTopology (eg: Hierarchy-Forward).  For example, suppose
        /// the the Source is work item "5" and the Target is the child work item,
        /// "Child":
        ///	1.    If the work link is constructed by calling WorkItem.Links.Add(childWorkItemLink)
        ///		then the WorkItemLinkType is of type Hierarchy-Forward
        ///		and direction is forward.  Which means that if you have two
        ///		work items "5" and "Child", then "Child" is child of "5" and
        ///		the LinkTypeEnd.ForwardName (if you were looking at the link from
        ///		the perspective of the parent)
        ///
        ///	2.    If you access the parent work item "5" and get the links via child.LinkedFromTypes,
        ///		it returns the child as the target, which is indeed correct, but the
        ///		WorkItemLinkType is Hierarchy-Reverse since you retrieved it as a LinkedFromType.
        ///		This means that the direction is reverse, and if you were to query
        ///		the LinkTypeEnd.ReverseName (parent), it will return "Parent" as the
        ///		LinkTypeEnd.Name, and IsForwardLink will be false since it is reverse.
        ///
        ///		So in the latter case, when working with links, given a specific LinkTopology link type
        ///		(Hierarchy in this case) it is important to get the Name of the link type
        ///		and whether the link is forward or reverse in direction, since the
        ///		parent is always listed as the source in both parent and child links,
        ///		it is important to find out whether the link is forward or reverse.
        /// </summary>
        public bool IsLinkForward
        {
            get
            {
                // With no known end the direction is unknown, and it is reported as not forward.
                if (this.mLinkTypeEnd == null)
                    return false;

                return this.mLinkTypeEnd.IsForwardLink;
            }
        }

        /// <summary>
        /// This is the WorkItemLinkType.LinkTopology name of the WorkItemLinkType.
        /// Examples: Dependency, PreDepedency, Generic, Tree.
        /// </summary>
        public string LinkTopology
        {
            get
            {
                string lt = String.Empty;
                // Both the end and its link type can be missing, and either one gives an empty
                // topology name.
                if ((this.mLinkTypeEnd != null) && (this.mLinkTypeEnd.LinkType != null))
                {
                    lt = this.mLinkTypeEnd.LinkType.LinkTopology.ToString();
                }
                return lt;
            }
        }
    }
}
