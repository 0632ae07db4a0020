using System;

namespace Torrarix.TfsClients.Api
{
    /// <summary>
    /// Represents a file attached to a WorkItem.
    /// </summary>
    public interface IAttachment
    {
        /// <summary>
        /// Gets when the attachment was checked in.
        /// </summary>
        DateTime AttachedTime { get; }

        /// <summary>
        /// Gets when the attachment was checked in in UTC (international unit of time).
        /// </summary>
        DateTime AttachedTimeUtc { get; }

        /// <summary>
        /// Gets or sets the comment of this attachment (optional).
        /// </summary>
        string Comment { get; set; }

        /// <summary>
        /// Gets when the source file was created.
        /// </summary>
        DateTime CreationTime { get; }

        /// <summary>
        /// Gets when the local file was created in UTC (international unit of time).
        /// </summary>
        DateTime CreationTimeUtc { get; }

        /// <summary>
        /// Gets the extension of the attached file, ex: bmp, txt, jpg, htm, url, png, tif, doc, .dwg, .dwf etc.
        /// </summary>
        string Extension { get; }

        /// <summary>
        /// Gets if the attachment was created on the TFS server.
        /// </summary>
        bool IsSaved { get; }

        /// <summary>
        /// Gets when the attachment was last modified.
        /// </summary>
        DateTime LastWriteTime { get; }

        /// <summary>
        /// Gets when the attachment was last modified in UTC (international unit of time).
        /// </summary>
        DateTime LastWriteTimeUtc { get; }

        /// <summary>
        /// Gets the file size of the attached file.
        /// </summary>
        long Length { get; }

        /// <summary>
        /// Gets the name of the attached file.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the TFS repository URI of the attachment.
        /// </summary>
        Uri Uri { get; }
        /// <summary>
        /// Downloads the file to the plug-in.
        /// </summary>
        byte[] Download();
        /// <summary>
        /// ID of this attachment
        /// </summary>
        int Id { get; }
        /// <summary>
        /// GUID this attachment
        /// </summary>
        string FileGuid { get; }
    }
}
