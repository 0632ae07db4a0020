/*
 * Presents one attached-file relation of a work item through IAttachment. Name, comment, id and
 * the three timestamps are read on every access from the relation's Attributes dictionary; the UTC
 * times are parsed from strings and the local times are derived from them. Length and Download
 * each build a new tracking client from the stored connection parameters, take the attachment Guid
 * from the last URL segment, and fetch the content again. When Extension, Length or Download fail,
 * the error is logged and an empty or zero result is returned. IsSaved starts from whether the
 * relation had a URL, and changing Comment clears it.
 */
namespace Integration.TFS.TFSVSO.Implementation
{
    using System;
    using System.IO;
    using Torrarix.TfsClients.Api;
    using global::Integration.TFS.TFSVSO.Classes;
    using torneTo.Web.Common;
    using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
    using Microsoft.TeamFoundation.WorkItemTracking.WebApi.Models;

    /// <summary>
    /// The vso attachment.
    /// </summary>
    internal class VsoAttachment : IAttachment
    {
        #region Fields

        /// <summary>
        /// The m wi tracking http client param.
        /// </summary>
        private readonly WITrackingHttpClientParam mWiTrackingHttpClientParam;

        /// <summary>
        /// The m work item relation.
        /// </summary>
        private readonly WorkItemRelation mWorkItemRelation;

        /// <summary>
        /// True only when the relation had a URL at construction; the Comment setter clears it, and
        /// nothing in this class sets it back.
        /// </summary>
        private bool mIsSaved;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VsoAttachment"/> class.
        /// </summary>
        /// <param name="workItemRelation">
        /// The work item relation.
        /// </param>
        /// <param name="wiTrackingHttpClientParam"> The wi tracking http client param. </param>
        public VsoAttachment(WorkItemRelation workItemRelation, WITrackingHttpClientParam wiTrackingHttpClientParam)
        {
            this.mWiTrackingHttpClientParam = wiTrackingHttpClientParam;
            this.mWorkItemRelation = workItemRelation;
            this.mIsSaved = !string.IsNullOrEmpty(workItemRelation.Url);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the attached time.
        /// </summary>
        public DateTime AttachedTime
        {
            get
            {
                // ToLocalTime treats an Unspecified-kind value as UTC. If the attribute string
                // carried an offset, TryParse has already produced a Local-kind time, which
                // ToLocalTime leaves unchanged.
                return this.AttachedTimeUtc.ToLocalTime();
            }
        }

        /// <summary>
        /// Gets the attached time utc.
        /// </summary>
        public DateTime AttachedTimeUtc
        {
            get
            {
                var time = DateTime.MinValue;
                // TryParse leaves DateTime.MinValue when the string cannot be parsed; a missing
                // authorizedDate key is not caught here.
                DateTime.TryParse(this.mWorkItemRelation.Attributes["authorizedDate"].ToString(), out time);

                return time;
            }
        }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        public string Comment
        {
            get
            {
                return this.mWorkItemRelation.Attributes["comment"].ToString();
            }

            set
            {
                // The change goes only to the in-memory relation attributes, and IsSaved turns
                // false.
                this.mWorkItemRelation.Attributes["comment"] = value;
                mIsSaved = false;
            }
        }

        /// <summary>
        /// Gets the creation time.
        /// </summary>
        public DateTime CreationTime
        {
            get
            {
                return this.CreationTimeUtc.ToLocalTime();
            }
        }

        /// <summary>
        /// Gets the creation time utc.
        /// </summary>
        public DateTime CreationTimeUtc
        {
            get
            {
                var time = DateTime.MinValue;
                // Same parsing rule as AttachedTimeUtc, applied to resourceCreatedDate; an
                // unparseable value gives DateTime.MinValue.
                DateTime.TryParse(this.mWorkItemRelation.Attributes["resourceCreatedDate"].ToString(), out time);

                return time;
            }
        }

        /// <summary>
        /// Gets the extension.
        /// </summary>
        public string Extension
        {
            get
            {
                var extesion = string.Empty;

                try
                {
                    // A missing name attribute throws inside the try, so the result is then an
                    // empty string. Path.GetExtension keeps the leading dot, e.g. report.pdf gives
                    // .pdf.
                    var fileName = this.mWorkItemRelation.Attributes["name"].ToString();

                    extesion = Path.GetExtension(fileName);
                }
                catch (Exception ex)
                {
                    Helper.Log(LogLevel.Error, ex);
                }

                return extesion;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is saved.
        /// </summary>
        public bool IsSaved
        {
            get
            {
                return this.mIsSaved;
            }
        }

        /// <summary>
        /// Gets the last write time.
        /// </summary>
        public DateTime LastWriteTime
        {
            get
            {
                return this.LastWriteTimeUtc.ToLocalTime();
            }
        }

        /// <summary>
        /// Gets the last write time utc.
        /// </summary>
        public DateTime LastWriteTimeUtc
        {
            get
            {
                var time = DateTime.MinValue;
                DateTime.TryParse(this.mWorkItemRelation.Attributes["resourceModifiedDate"].ToString(), out time);

                return time;
            }
        }

        /// <summary>
        /// Gets the length.
        /// </summary>
        public long Length
        {
            get
            {
                var lenght = 0L;

                try
                {
                    // The size is found by downloading the content. The attachment Guid is the
                    // text after the last slash of the relation URL; a segment that is not a Guid
                    // throws in the Guid constructor and the result is 0.
                    var attachmentLink = this.mWorkItemRelation.Url.Substring(this.mWorkItemRelation.Url.LastIndexOf("/", StringComparison.CurrentCulture) + 1);
                    var workItemClient = new WorkItemTrackingHttpClient(this.mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                    var streamTask =
                        workItemClient.GetAttachmentContentAsync(
                            new Guid(attachmentLink),
                            this.mWorkItemRelation.Attributes["name"].ToString());
                    // Result blocks until the download completes and wraps a service error in an
                    // AggregateException, which the catch logs.
                    var stream = streamTask.Result;
                    lenght = stream.Length;
                }
                catch (Exception ex)
                {
                    Helper.Log(LogLevel.Error, ex);
                }

                return lenght;
            }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.mWorkItemRelation.Attributes["name"].ToString();
            }
        }

        /// <summary>
        /// Gets the uri.
        /// </summary>
        public Uri Uri
        {
            get
            {
                // The relation URL is used as is, so it must be absolute for the Uri constructor.
                return new Uri(this.mWorkItemRelation.Url); 
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Gets the data from attachment.
        /// </summary>
        /// <returns>
        /// The <see cref="byte[]"/>.
        /// </returns>
        public byte[] Download()
        {
            // An empty array is returned on any failure, so the result alone cannot tell a failed
            // download from an empty file.
            var data = new byte[0];

            try
            {
                var attachmentLink = this.mWorkItemRelation.Url.Substring(this.mWorkItemRelation.Url.LastIndexOf("/", StringComparison.CurrentCulture) + 1);
                var workItemClient = new WorkItemTrackingHttpClient(this.mWiTrackingHttpClientParam.BaseUri, TFSUtility.GetVssCredentials(mWiTrackingHttpClientParam));
                var streamTask =
                    workItemClient.GetAttachmentContentAsync(
                        new Guid(attachmentLink),
                        this.mWorkItemRelation.Attributes["name"].ToString());
                var stream = streamTask.Result;

                // The response stream is copied into memory so the whole content comes back as one
                // array.
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    data = ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                Helper.Log(LogLevel.Error, ex);
            }

            return data;
        }

        public int Id
        {
            get
            {
                int id = -1;
                int.TryParse(this.mWorkItemRelation.Attributes["id"].ToString(), out id);
                return id;
            }
        }

        public string FileGuid
        {
            get;
        }

        #endregion
    }
}
