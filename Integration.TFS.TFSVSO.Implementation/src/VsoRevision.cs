/*
 * Presents one revision of a work item through the IRevision interface by pairing a VsoWorkItem,
 * already built from that revision's data, with the revision's position in its list; attachments,
 * fields, links and version are all read from that wrapped item.
 */
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;
using System;
using System.Xml.Serialization;

namespace Integration.TFS.TFSVSO.Implementation
{
    class VsoRevision : Torrarix.TfsClients.Api.IRevision
    {
        private VsoWorkItem mVsoWorkItem;
        private int mIndex = -1;
        #region ctor
        public VsoRevision(VsoWorkItem vsoWorkItem, int index)
        {
            mVsoWorkItem = vsoWorkItem;
            mIndex = index;
        }
        #endregion ctor
        public Torrarix.TfsClients.Api.IAttachmentCollection Attachments
        {
            get { return mVsoWorkItem.Attachments; }
        }

        public Torrarix.TfsClients.Api.IFieldCollection Fields
        {
            get { return mVsoWorkItem.Fields; }
        }

        public int Index
        {
            get { return mIndex; }
        }

        public Torrarix.TfsClients.Api.ILinkCollection Links
        {
            get { return mVsoWorkItem.Links; }
        }

        public Torrarix.TfsClients.Api.IWorkItem WorkItem
        {
            get { return mVsoWorkItem; }
        }

        public string GetTagLine()
        {
            // Reads the raw System.Tags value from the underlying service work item and returns
            // its string form, without checking first that the field is present.
            return mVsoWorkItem.InternalWorkItem.Fields["System.Tags"].ToString();
        }

        public int Version
        {
            get { return mVsoWorkItem.Rev; }
        }
    }
}
