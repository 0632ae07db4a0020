/*
 * Adapts the work item client's attachment collection to IAttachmentCollection, wrapping each
 * stored attachment in an Attachment that carries the same credentials. Adding an IAttachment
 * downloads its bytes into a per-call folder under the temp download folder and attaches that
 * local copy; adding a path attaches an existing file in place. Both record the local path and
 * original name in the map behind AttachmentDownloadedFiles. Lookups and removals unwrap the
 * concrete Attachment.
 */
using System;
using System.Collections.Generic;

namespace Integration.TFS.TFS2017.Implementation
{
    using System.Collections;
    using System.IO;
    using Torrarix.TfsClients.Api;
    using torneTo.Web.Common;
    using System.Net;

    internal class AttachmentCollection : IAttachmentCollection
    {
        private Microsoft.TeamFoundation.WorkItemTracking.Client.AttachmentCollection attachments;
        /// <summary>
        /// Handed to every Attachment the indexer creates, for use by its Download.
        /// </summary>
        private ICredentials mCredentials;
        // each attachment should contain a file path to download the file
        // key - the path of the downloaded file,
        // value - the original file name
        private Dictionary<string, string> attachmentFiles = new Dictionary<string, string>();
       
        internal AttachmentCollection(Microsoft.TeamFoundation.WorkItemTracking.Client.AttachmentCollection col, ICredentials credentials)
        {
            this.attachments = col;
            mCredentials = credentials;
        }

        /// <summary>
        /// returns the attachment files that have been downloaded 
        /// when calling IAttachment::Download method
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> AttachmentDownloadedFiles
        {
            get { return attachmentFiles; }
        }

        #region IAttachmentCollection Members

        /// <summary>
        /// Each access builds a new wrapper, so Contains, IndexOf and Remove compare the underlying
        /// client attachment rather than wrapper identity.
        /// </summary>
        public IAttachment this[int index]
        {
            get
            {
                Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment a = attachments[index];

                IAttachment retVal = new Attachment(a, mCredentials);
                return retVal;
            }
        }

        /// <summary>
        /// Returns the new index, or -1 for a null argument, when CreateFile reports false, or when
        /// any step throws; exceptions are logged and not rethrown.
        /// </summary>
        public int Add(IAttachment attachment)
        {
            int returnIndex = -1;
            if (attachment != null)
            {
                try
                {
                    string tempDownloadFolder = CommonUtility.GetTempDownloadFolder();
                    string uniqueFolderPath = CommonUtility.GetUniqueDownloadFolderPath(tempDownloadFolder);

                    // create download dir if it doesn't exist
                    if (!Directory.Exists(tempDownloadFolder))
                    {
                        Directory.CreateDirectory(tempDownloadFolder);
                    }
                    
                    byte[] fileBytes = attachment.Download();

                    // create download dir if it doesn't exist
                    if (!Directory.Exists(uniqueFolderPath))
                    {
                        Directory.CreateDirectory(uniqueFolderPath);
                    }

                    // save the download in the download directory
                    string filePath = Path.Combine(uniqueFolderPath, Path.GetFileName(attachment.Name));
                    // Path.GetFileName already strips directories from the name; this check also
                    // rejects a path whose resolved parent is not the unique folder, and the
                    // ArgumentException is caught below so the call returns -1.
                    if (!IsDirectChildOf(filePath, uniqueFolderPath))
                    {
                        throw new ArgumentException("Invalid attachment file name: " + attachment.Name);
                    }
                    bool attachmentCreated = FileSystemUtility.CreateFile(filePath, fileBytes);

                    if (attachmentCreated)
                    {
                        returnIndex = attachments.Add(new Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(filePath, attachment.Comment));
                        // The value is the name the attachment reported, which can include
                        // directory parts that were dropped from the written file name.
                        attachmentFiles.Add(filePath, attachment.Name);
                    }
                }
                catch (Exception e)
                {
                    Helper.Log(LogLevel.Error, e);
                }
            }
            return returnIndex;
        }

        /// <summary>
        /// Example: C:\tmp\abc\report.txt against C:\tmp\abc resolves to parent C:\tmp\abc, which
        /// matches ignoring case and trailing separators, and has a non-empty file name, so the
        /// result is true.
        /// </summary>
        private static bool IsDirectChildOf(string filePath, string folderPath)
        {
            string fullFile = Path.GetFullPath(filePath);
            string fullFolder = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string parent = Path.GetDirectoryName(fullFile);
            return parent != null
                && string.Equals(parent.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), fullFolder, StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrEmpty(Path.GetFileName(fullFile));
        }

        /// <summary>
        /// Attaches the file where it is; returns -1 for a null or empty path, a missing file, or a
        /// thrown exception. Adding a path already in the map makes the dictionary Add throw after
        /// attachments.Add ran, so that index is still returned.
        /// </summary>
        public int Add(string localFilePath)
        {
            int returnIndex = -1;

            if (!string.IsNullOrEmpty(localFilePath))
            {
                try
                {
                    if (File.Exists(localFilePath))
                    {
                        string fileName = Path.GetFileName(localFilePath);
                        returnIndex = attachments.Add(new Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment(localFilePath));
                        attachmentFiles.Add(localFilePath, fileName);
                    }
                }
                catch (Exception e)
                {
                    Helper.Log(LogLevel.Error, e);
                }
            }

            return returnIndex;
        }

        public bool Contains(IAttachment attachment)
        {
            // The cast requires this assembly's Attachment; any other IAttachment implementation
            // throws InvalidCastException, as in IndexOf and Remove.
            Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment attachmentLocal = ((Attachment)attachment).LocalAttachment;
            return attachments.Contains(attachmentLocal);
        }

        public bool Contains(string localFilePath)
        {
            Helper.IsNull(localFilePath);

            // ToLower uses the current culture on both sides and equality is exact otherwise, so
            // the argument must match the Uri.LocalPath form of a stored attachment apart from
            // case.
            string lowerFilePath = localFilePath.ToLower();

            for (int i = 0; i < attachments.Count; i++)
            {
                if (attachments[i].Uri.LocalPath.ToLower().Equals(lowerFilePath))
                {
                    return true;
                }
            }

            return false;
        }

        public int IndexOf(IAttachment attachment)
        {
            Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment attachmentLocal = ((Attachment)attachment).LocalAttachment;
            return attachments.IndexOf(attachmentLocal);
        }

        public void Remove(IAttachment attachment)
        {
            Microsoft.TeamFoundation.WorkItemTracking.Client.Attachment attachmentLocal = ((Attachment)attachment).LocalAttachment;
            attachments.Remove(attachmentLocal);
        }

        #endregion

        #region ICollection Members

        public int Count
        {
            get { return attachments.Count; }
        }

        public void Clear()
        {
            attachments.Clear();
        }

        public void RemoveAt(int index)
        {
            attachments.RemoveAt(index);
        }

        #endregion
    }
}
