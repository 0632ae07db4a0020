using System;

namespace Integration.TFS.TFS2017.Implementation
{
    using Microsoft.TeamFoundation.WorkItemTracking.Client;
    using Torrarix.TfsClients.Api;
    using torneTo.Web.Common;
    using System.Net;

    /// <summary>
    /// A attachment to a work item.
    /// </summary>
    internal class Attachment : IAttachment
    {
        private Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment localAttachment;
        /// <summary>
        /// Used only by Download, to authenticate the request against the attachment's server URI.
        /// </summary>
        private ICredentials mCredentials;

        /// <summary>
        /// Create an attachment corresponding to the file at the specified path.
        /// </summary>
        public Attachment(string path, ICredentials credentials)
        {
            // Wraps a new local file that has not yet been saved to the server.
            this.localAttachment = new Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(path);
            mCredentials = credentials;
        }

        /// <summary>
        /// Create an attachment corresponding to the file at the specified path.
        /// </summary>
        /// <param name="path">
        /// The location of the file. It can be an abolute, relative or UNC path.
        /// </param>
        /// <param name="comment">
        /// Any comments about the file you are adding as an attachment.
        /// </param>
        public Attachment(string path, string comment, ICredentials credentials)
        {
            this.localAttachment = new Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(path, comment);
            mCredentials = credentials;
        }

        /// <summary>
        /// Creates an attachment wrapping an existing work item attachment.
        /// </summary>
        /// <param name="attach">
        /// The work item attachment to wrap.
        /// </param>
        /// <param name="credentials">
        /// A credentials used to connect to the server to perform the remote actions, such as
        /// download.
        /// </param>
        internal Attachment(Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment attach, ICredentials credentials)
        {
            this.localAttachment = attach;
            mCredentials = credentials;
        }

        internal Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment LocalAttachment
        {
            get
            {
                return this.localAttachment;
            }
        }

        #region IAttachment Members

        /// <summary>
        /// The date and time the attachment was placed on the server.
        /// </summary>
        public DateTime AttachedTime
        {
            get
            {
                return this.localAttachment.AttachedTime;
            }
        }

        /// <summary>
        /// The date and time the attachment was placed on the server.
        /// </summary>
        public DateTime AttachedTimeUtc
        {
            get
            {
                return this.localAttachment.AttachedTimeUtc;
            }
        }

        /// <summary>
        /// The comments for this attachment.
        /// </summary>
        public string Comment
        {
            get
            {
                return this.localAttachment.Comment;
            }
            set
            {
                this.localAttachment.Comment = value;
            }
        }

        /// <summary>
        /// The file creation time of the location. If the attachment is remote
        /// this value will be the time that the file was first uploaded and not the
        /// originating creation time.
        /// </summary>
        public DateTime CreationTime
        {
            get
            {
                return this.localAttachment.CreationTime;
            }
        }

        /// <summary>
        /// The file creation time of the location. If the attachment is remote
        /// this value will be the time that the file was first uploaded and not the
        /// originating creation time.
        /// </summary>
        public DateTime CreationTimeUtc
        {
            get
            {
                return this.localAttachment.CreationTimeUtc;
            }
        }

        /// <summary>
        /// The file extension of the attachment
        /// (so long as the attachment refers to a file and not to a web url).
        /// </summary>
        public string Extension
        {
            get
            {
                return this.localAttachment.Extension;
            }
        }

        public bool IsSaved
        {
            get
            {
                return this.localAttachment.IsSaved;
            }
        }

        /// <summary>
        /// Last modified date time.
        /// </summary>
        public DateTime LastWriteTime
        {
            get
            {
                return this.localAttachment.LastWriteTime;
            }
        }

        /// <summary>
        /// Last modified date time.
        /// </summary>
        public DateTime LastWriteTimeUtc
        {
            get
            {
                return this.localAttachment.LastWriteTimeUtc;
            }
        }

        /// <summary>
        /// The file size in bytes.
        /// </summary>
        public long Length
        {
            get
            {
                return this.localAttachment.Length;
            }
        }

        /// <summary>
        /// The name of the attached file or the simple name of the URI.
        /// </summary>
        public string Name
        {
            get
            {
                return this.localAttachment.Name;
            }
        }

        /// <summary>
        /// The Uri of the attachment. A local file would be a "file://" URI.
        /// A remote attachment would be "http://".
        /// </summary>
        public Uri Uri
        {
            get
            {
                return this.localAttachment.Uri;
            }
        }

        /// <summary>
        /// Downloads the whole attachment into memory through its URI, using the stored
        /// credentials.
        /// </summary>
        public byte[] Download()
        {
            try
            {
                // A new client is created for every download and is never disposed here.
                WebClient wc = new WebClient();
                wc.Credentials = mCredentials;
                byte[] buffer = wc.DownloadData(this.localAttachment.Uri);
                return buffer;
            }
            catch (Exception ex)
            {
                // The failure is logged before it is rethrown, so callers still see the exception.
                Helper.Log(LogLevel.Error, ex);
                // Throwing the caught variable restarts the exception's stack trace at this line.
                throw ex;
            }
        }

        public int Id
        {
            get
            {
                return this.localAttachment.Id;
            }
        }

        public string FileGuid
        {
            get 
            {
                // Read through the internal property, which returns the same wrapped attachment.
                return this.LocalAttachment.FileGuid;
            }
        }

        #endregion

    }
}
