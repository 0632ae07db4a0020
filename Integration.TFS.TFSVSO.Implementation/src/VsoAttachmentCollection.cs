namespace Integration.TFS.TFSVSO.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Torrarix.TfsClients.Api;
    using global::Integration.TFS.TFSVSO.Classes;
    using torneTo.Web.Common;
    using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
    using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;

    /// <summary>
    /// The vso attachment collection.
    /// </summary>
    internal class VsoAttachmentCollection : IAttachmentCollection
    {
        #region Fields

        /// <summary>
        /// The m wi tracking http client param.
        /// </summary>
        private readonly WITrackingHttpClientParam mWiTrackingHttpClientParam;

        /// <summary>
        /// The m work item.
        /// </summary>
        private WorkItem mWorkItem;

        /// <summary>
        /// The m vso work item.
        /// </summary>
        private readonly VsoWorkItem mVsoWorkItem;

        /// <summary>
        /// Maps the server URL of each uploaded attachment to its file name; adding the same URL
        /// twice throws and is logged by the callers.
        /// </summary>
        Dictionary<string, string> attachmentFiles = new Dictionary<string, string>();
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VsoAttachmentCollection"/> class.
        /// </summary>
        /// <param name="workItem">
        /// The work item.
        /// </param>
        /// <param name="wiTrackingHttpClientParam"> The wi tracking http client param. </param>
        internal VsoAttachmentCollection(VsoWorkItem workItem, WITrackingHttpClientParam wiTrackingHttpClientParam)
        {
            this.mVsoWorkItem = workItem;
            this.mWiTrackingHttpClientParam = wiTrackingHttpClientParam;
            this.mWorkItem = workItem.InternalWorkItem;

            // The returned list is not kept; the list is rebuilt from the work item's relations on
            // every access.
            GetAttachments();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the attachments.
        /// </summary>
        private List<WorkItemRelation> GetAttachments()
        {
            var attachments = new List<WorkItemRelation>();

            if (this.mWorkItem != null && this.mWorkItem.Relations != null)
            {
                // Only relations of kind AttachedFile are attachments; a missing work item or
                // relation list gives an empty list.
                var lst =
                    this.mWorkItem.Relations.Where(c => c.Rel == "AttachedFile").ToList();

                attachments.AddRange(lst);
            }

            return attachments;
        }

        /// <summary>
        /// Gets or sets the internal workitem.
        /// </summary>
        internal WorkItem InternalWorkitem
        {
            get
            {
                return this.mWorkItem;
            }

            set
            {
                this.mWorkItem = value;
                GetAttachments();
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the count.
        /// </summary>
        public int Count
        {
            get
            {
                // Count reflects the relations now on the work item, so uploads made through Add
                // are not counted until the work item is reloaded.
                return GetAttachments().Count;
            }
        }

        /// <summary>
        /// The this.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        public IAttachment this[int index]
        {
            get
            {
               var attachments = this.GetAttachments();
               // A fresh wrapper is built on each access, so edits such as Comment are not kept
               // between reads.
               return new VsoAttachment(attachments[index], this.mWiTrackingHttpClientParam);
            }
        }

        #endregion
        
        #region Public Methods and Operators

        /// <summary>
        /// Add attachment from the attachment object
        /// </summary>
        /// <param name="attachment">
        /// The attachment.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int Add(IAttachment attachment)
		{
            var ret = -1;

			if (attachment != null)
			{
				try
				{
				    var attachmentName = attachment.Name;
					// The source attachment is identified by the Guid in the last URL segment; if
					// it does not parse, nothing is uploaded and -1 is returned.
					var aLink = attachment.Uri.ToString().Substring(attachment.Uri.ToString().LastIndexOf("/", StringComparison.CurrentCulture) + 1);
					var attachmentGuid = Guid.Empty;
					if (Guid.TryParse(aLink, out attachmentGuid))
					{
						var workItemClient = new WorkItemTrackingHttpClient(this.mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
						// The content is downloaded and uploaded again as a new attachment; the
						// work item itself is not linked to it here.
						var attachStream = workItemClient.GetAttachmentContentAsync(attachmentGuid, attachmentName).Result;
                       
						var result = workItemClient.CreateAttachmentAsync(attachStream, attachmentName).Result;

                        // 0 means the upload succeeded; -1 means nothing was uploaded or an error
                        // was logged.
                        ret = 0;

                        attachmentFiles.Add(result.Url, attachment.Name);
					}
				}
				catch (Exception ex)
				{
                    Helper.Log(LogLevel.Error, ex);
				}
			}

            return ret;
		}

        /// <summary>
        /// Add attachment from a local path file
        /// </summary>
        /// <param name="localFilePath">
        /// The local File Path.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int Add(string localFilePath)
        {
            var ret = -1;

            if (!string.IsNullOrEmpty(localFilePath))
            {
                try
                {
                    // A missing file returns -1 without logging.
                    if (File.Exists(localFilePath))
                    {
                        var attachmentName = Path.GetFileName(localFilePath);

                        using (var attachStream = new FileStream(localFilePath, FileMode.Open, FileAccess.Read))
                        {
                            var workItemClient = new WorkItemTrackingHttpClient(this.mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));

                            var result = workItemClient.CreateAttachmentAsync(attachStream, attachmentName).Result;
                            // The new attachment is only recorded in attachmentFiles; linking it
                            // to the work item is left to the caller.
                            attachmentFiles.Add(result.Url, attachmentName);

                            attachStream.Close();

                            ret = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Helper.Log(LogLevel.Error, ex);
                }
            }

            return ret;
        }

        /// <summary>
        /// The clear.
        /// </summary>
        public void Clear()
        {
            // do nothing
        }

        /// <summary>
        /// The contains.
        /// </summary>
        /// <param name="attachment">
        /// The attachment.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool Contains(IAttachment attachment)
		{
			var attachments = this.GetAttachments();
			// Matching is by exact URL string against the attachment's Uri.
			var lstAttachments = attachments.Where(c => c.Url == attachment.Uri.ToString()).ToList();

			return lstAttachments.Any();
		}

        /// <summary>
        /// The contains.
        /// </summary>
        /// <param name="localFilePath">
        /// The local File Path.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool Contains(string localFilePath)
        {
            return false;
        }

        /// <summary>
        /// The index of.
        /// </summary>
        /// <param name="attachment">
        /// The attachment.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int IndexOf(IAttachment attachment)
		{
			var attachments = this.GetAttachments();
			// The index returned is the position among AttachedFile relations, the same order the
			// indexer uses.
			var lstAttachments = attachments.Where(c => c.Url == attachment.Uri.ToString()).ToList();

			if (lstAttachments.Any())
			{
				return attachments.IndexOf(lstAttachments[0]);
			}

			return -1;
		}

        /// <summary>
        /// The remove.
        /// </summary>
        /// <param name="attachment">
        /// The attachment.
        /// </param>
        public void Remove(IAttachment attachment)
		{
		    // do nothing
		}

        /// <summary>
        /// The remove at.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        public void RemoveAt(int index)
		{
			// do nothing
		}

        /// <summary>
        /// Returns the live dictionary, so callers see and can change later additions.
        /// </summary>
        public Dictionary<string, string> AttachmentDownloadedFiles
        {
            get
            {
                return attachmentFiles;
            }
        }
        #endregion
    }
}
