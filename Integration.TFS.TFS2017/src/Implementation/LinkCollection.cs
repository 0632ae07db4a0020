using Torrarix.TfsClients.Api;
using Integration.TFS.TFS2017.Classes;
using torneTo.Web.Common;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using System;
using System.Collections.Generic;
using System.Net;


namespace Integration.TFS.TFS2017.Implementation
{
    /// <summary>
    /// TORNETO TFS API : This class is a collection of links for a give Work Item.
    /// </summary>
    class LinkCollection : ILinkCollection
    {
        /// <summary>
        /// Null when the collection was built from virtual work items; every member that reads
        /// links then throws except Count and the indexer.
        /// </summary>
        internal Microsoft.TeamFoundation.WorkItemTracking.Client.LinkCollection links;

        private WIProject mWiProject;

        private ICredentials mCredentials;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="col">Link Collection object</param>
        /// <param name="wiProject">WIProject object</param>
        /// <param name="credentials">Network credentials</param>
        internal LinkCollection(Microsoft.TeamFoundation.WorkItemTracking.Client.LinkCollection col, WIProject wiProject, ICredentials credentials)
        {
            links = col;
            mWiProject = wiProject;
            mCredentials = credentials;
        }

        /// <summary>
        /// Gets the number of Links in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                // The -1 is always overwritten by one of the branches below.
                int count = -1;
                if (links == null)
                {
                    count = virtualLinks.Count;
                }
                else
                {
                    count = links.Count;
                }

                return count;
            }
        }

        /// <summary>
        /// Public constructor to create the link collection
        /// </summary>
        /// <param name="col">virtual work item list</param>
        /// <param name="wiProject">Team project</param>
        /// <param name="credentials">Network credentials</param>
        internal LinkCollection(List<VirtualWorkItem> col, WIProject wiProject, ICredentials credentials)
        {
            // A null list is replaced with an empty one so Count and the indexer work on a
            // collection with no virtual items.
            if (col == null)
            {
                col = new List<VirtualWorkItem>();
            }
            virtualLinks = col;
            mWiProject = wiProject;
            mCredentials = credentials;
        }

        List<VirtualWorkItem> virtualLinks;

        /// <summary>
        /// Gets the virtual work items of the collection.
        /// </summary>
        public List<VirtualWorkItem> VirtualWorkItems
        {
            get { return virtualLinks; }
        }

        /// <summary>
        /// Gets the Work Item to which the links belong.
        /// </summary>
        public IWorkItem WorkItem
        {
            get
            {
                // Passes -1 as the update id, unlike Revision.WorkItem, which looks one up.
                IWorkItem wi = new WorkItem(links.WorkItem, mWiProject, mCredentials, -1,true);
                return wi;
            }
        }

        #region IList Members

        /// <summary>
        /// Gets the link at the specified index.
        /// </summary>
        public ILink this[int index]
        {
            get
            {
                ILink lnk = null;
                if (links == null)
                {
                    // Virtual collections hand back VirtualLink wrappers instead of client links.
                    lnk = new VirtualLink(virtualLinks[index]);
                }
                else
                {
                    Microsoft.TeamFoundation.WorkItemTracking.Client.Link lnk2 = links[index];
                    // The exact runtime type is compared; any other link kind, such as an
                    // external (changeset) link, gets the general Link wrapper.
                    Type type = lnk2.GetType();
                    if (typeof(Microsoft.TeamFoundation.WorkItemTracking.Client.RelatedLink).Equals(type))
                    {
                        lnk = new RelatedLink((Microsoft.TeamFoundation.WorkItemTracking.Client.RelatedLink)lnk2, mWiProject);
                    }
                    else if (typeof(Microsoft.TeamFoundation.WorkItemTracking.Client.Hyperlink).Equals(type))
                    {
                        lnk = new HyperLink((Microsoft.TeamFoundation.WorkItemTracking.Client.Hyperlink)lnk2);
                    }
                    else
                    {
                        lnk = new Link(lnk2);
                    }
                }

                return lnk;
            }
        }

        /// <summary>
        /// Adds a hyperlink to the end of the collection, and returns the index of the added item.
        /// The Location parameter of the hyperlink cannot be null.
        /// </summary>
        /// <param name="link">The hyperlink to add.</param>
        /// <returns></returns>
        public int Add(IHyperLink link)
        {
            // The cast requires the concrete HyperLink wrapper; other IHyperLink implementations
            // throw InvalidCastException.
            Microsoft.TeamFoundation.WorkItemTracking.Client.Hyperlink lnk = ((HyperLink)link).LocalLink;
            // Duplicates are detected by an exact, case-sensitive Location match against existing
            // hyperlinks only.
            for (int i = 0; i < links.Count; i++)
            {
                Microsoft.TeamFoundation.WorkItemTracking.Client.Hyperlink tmpLink = links[i] as Microsoft.TeamFoundation.WorkItemTracking.Client.Hyperlink;
                if (tmpLink != null)
                {
                    if (link.Location == tmpLink.Location)
                    {
                        throw new Torrarix.TfsClients.Api.DuplicateException("Link already exists.");
                    }
                }
            }
            return links.Add(lnk);

        }

        /// <summary>
        /// Create a hyperlink
        /// </summary>
        /// <param name="workItemId">Id of work item</param>
        /// <param name="location">Url of hyperlink</param>
        /// <param name="comments">Comments of hyperlink</param>
        /// <returns></returns>
        public OperationResult AddHyperlinkLinkInWorkItem(int workItemId, String location, String comments)
        {
            DebugLogger.LogDebug("LinkCollection.AddHyperlinkLinkInWorkItem() : START");
            // Starts as Unsuccess so that a negative index from Add also reports failure.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                Hyperlink link = new Hyperlink(location);
                link.Comment = comments;

                if (links.Add(link) >= 0)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Success);
                }
            }
            catch (ValidationException ex)
            {
                Helper.Log(LogLevel.Error, ex);
                // Takes the text before the first colon as the code; a message with no colon makes
                // IndexOf return -1 and Substring throw, escaping this method.
                String exceptionCode = ex.Message.Substring(0, ex.Message.IndexOf(':'));
                TfsWorkItemException workItemException = new TfsWorkItemException() { ExceptionCode = exceptionCode, ExceptionMessage = ex.Message };
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, workItemException);
            }
            catch (Exception ex)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
                operationResult.Message = ex.Message;
            }
            DebugLogger.LogDebug("LinkCollection.AddHyperlinkLinkInWorkItem() : END");
            return operationResult;
        }

        /// <summary>
        /// Add linked work item 
        /// </summary>
        /// <param name="linkedWorkItemId"></param>
        /// <param name="linkType"></param>
        /// <param name="comments"></param>
        /// <returns></returns>
        public OperationResult AddLinkedWorkItem(int linkedWorkItemId, String linkType, String comments)
        {
            DebugLogger.LogDebug("LinkCollection.AddLinkedWorkItem() : START");

            // Starts as Unsuccess; a negative index from Add also leaves it that way.
            OperationResult res = new OperationResult(OperationStatusTypes.Failed);
            try
            {
                Helper.IsNull(linkType);
                // A link type name the project does not know returns null here and ends the call
                // with the unsupported message instead of an exception.
                WorkItemLinkTypeEnd m_End = mWiProject.GetLinkTypeEnd(linkType);

                if (m_End == null)
                {
                    res.Message = Helper.CONST_LINK_NOT_SUPPORTED;
                    return res;
                }
                Microsoft.TeamFoundation.WorkItemTracking.Client.RelatedLink link = new Microsoft.TeamFoundation.WorkItemTracking.Client.RelatedLink(m_End, linkedWorkItemId);
                link.Comment = comments;

                int index = links.Add(link);
                if (index >= 0)
                {
                    res = new OperationResult(OperationStatusTypes.Success);
                }
            }
            catch (ValidationException ex)
            {
                Helper.Log(LogLevel.Error, ex);
                // Same colon rule as in AddHyperlinkLinkInWorkItem: a message without a colon
                // throws out of the catch block.
                String exceptionCode = ex.Message.Substring(0, ex.Message.IndexOf(':'));
                TfsWorkItemException workItemException = new TfsWorkItemException() { ExceptionCode = exceptionCode, ExceptionMessage = ex.Message };
                res = new OperationResult(OperationStatusTypes.Failed, null, workItemException);
            }
            catch (Exception ex)
            {
                res = new OperationResult(OperationStatusTypes.Failed, null, ex);
                res.Message = ex.Message;
            }

            DebugLogger.LogDebug("LinkCollection.AddLinkedWorkItem() : END");

            return res;
        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        public void Clear()
        {
            links.Clear();
        }

        /// <summary>
        /// Checks if the given ILink is there in the Collection of Links
        /// </summary>
        /// <param name="link"></param>
        /// <returns></returns>
        public bool Contains(ILink link)
        {
            // Unwraps to the client link so the client collection can compare it; any ILink that
            // is not one of the three wrappers throws InvalidCastException.
            Microsoft.TeamFoundation.WorkItemTracking.Client.Link lnk = null;
            if (link is RelatedLink)
            {
                lnk = ((RelatedLink)link).LocalLink;
            }
            else if (link is HyperLink)
            {
                lnk = ((HyperLink)link).LocalLink;
            }
            else
            {
                lnk = ((Link)link).LocalLink;
            }
            return links.Contains(lnk);
        }

        /// <summary>
        /// Checks if the given Hyperlink is there in the Collection of Links
        /// </summary>
        /// <param name="link"></param>
        /// <returns></returns>
        public bool Contains(IHyperLink link)
        {
            Microsoft.TeamFoundation.WorkItemTracking.Client.Hyperlink lnk = null;
            lnk = ((HyperLink)link).LocalLink;
            return links.Contains(lnk);
        }

        /// <summary>
        /// Checks if the given IRelatedLink is there in the Collection of Links
        /// </summary>
        /// <param name="link"></param>
        /// <returns></returns>
        public bool Contains(IRelatedLink link)
        {
            // This value is never used; matching below is by link end name and related work item
            // id instead of by reference.
            Microsoft.TeamFoundation.WorkItemTracking.Client.RelatedLink lnk = ((RelatedLink)link).LocalLink;

            for (int i = 0; i < links.Count; i++)
            {
                Microsoft.TeamFoundation.WorkItemTracking.Client.RelatedLink tmpLink = links[i] as Microsoft.TeamFoundation.WorkItemTracking.Client.RelatedLink;
                if (tmpLink != null)
                {
                    // Both the link type end name and the related id must match, so the same item
                    // linked through another end counts as absent.
                    if (link.Name == tmpLink.LinkTypeEnd.Name)
                    {
                        if (link.RelatedWorkItemId == tmpLink.RelatedWorkItemId)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the requested link in the collection and returns its index
        /// </summary>
        /// <param name="link"></param>
        /// <returns></returns>
        public int IndexOf(ILink link)
        {
            // Same unwrapping as Contains(ILink); returns the client collection's index, -1 when
            // not found.
            Microsoft.TeamFoundation.WorkItemTracking.Client.Link lnk = null;
            if (link is RelatedLink)
            {
                lnk = ((RelatedLink)link).LocalLink;
            }
            else if (link is HyperLink)
            {
                lnk = ((HyperLink)link).LocalLink;
            }
            else
            {
                lnk = ((Link)link).LocalLink;
            }

            return links.IndexOf(lnk);
        }

        /// <summary>
        /// Removes the requested link.
        /// </summary>
        /// <param name="link"></param>
        public void Remove(ILink link)
        {
            // Same unwrapping as Contains(ILink) before removing from the client collection.
            Microsoft.TeamFoundation.WorkItemTracking.Client.Link lnk = null;
            if (link is RelatedLink)
            {
                lnk = ((RelatedLink)link).LocalLink;
            }
            else if (link is HyperLink)
            {
                lnk = ((HyperLink)link).LocalLink;
            }
            else
            {
                lnk = ((Link)link).LocalLink;
            }

            links.Remove(lnk);
        }

        /// <summary>
        /// Removes the link at the specified index.
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index)
        {
            links.RemoveAt(index);
        }
        #endregion //IList Members
    }
}
