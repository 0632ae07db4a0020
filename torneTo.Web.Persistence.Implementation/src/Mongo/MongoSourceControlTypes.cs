using System;
using System.Collections.Generic;
using System.IO;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    /// <summary>
    /// Asked before each change is mirrored from the Mongo store to the TFS/Git source control.
    /// </summary>
    internal delegate bool IsSyncToTFSAllowed();

    /// <summary>
    /// How an imported file reached the destination.
    /// </summary>
    internal enum ImportType
    {
        Copy = 1,
        ModifyCopyOverwrite = 2
    }

    /// <summary>
    /// One file written by an import, with the content that was written.
    /// </summary>
    internal class ImportItemInfo
    {
        public Guid FileId { get; set; }
        public Stream fileContent { get; set; }
        public ImportType ImportType { get; set; }
    }

    internal class ImportItemInfoCollection : List<ImportItemInfo>
    {
    }

    /// <summary>
    /// Job result codes that the model source control folder returns as strings to the web client.
    /// </summary>
    internal enum JobResultStatusTypes
    {
        XFILEDELETEERR = 1,
        XFILEDELETESUCCESS,
        XFOLDERDELETESUCCESS,
        XFILEMOVESUCCESS,
        XFOLDERMOVESUCCESS,
        XFILEUPDATESUCCESS,
        XFOLDERUPDATESUCCESS,
        XFILERENAMESUCCESS,
        XFOLDERRENAMESUCCESS
    }

    /// <summary>
    /// Keys of the resource strings that the source control folder returns as results.
    /// </summary>
    internal enum PerceptionAssistResourceStringsEnum
    {
        DELETE_CURRENT_SELECTED_ITEM_OPERATION_FAILED_WHILE_FILE_OR_ITEM_ALREADY_CHECKED_OUT_BY_OTHER_USER = 1,
        DELETE_OPERTION_ON_FILE_SUCCESSFULLY_COMPLETED,
        DELETE_OPERTION_ON_FOLDER_SUCCESSFULLY_COMPLETED,
        MOVE_COP_FILE,
        MOVE_COP_FILE_2,
        FILE_UPDATED,
        FOLDER_UPDATED,
        RENAME_FILE,
        RENAME_FOLDER,
        DELETE_FILE,
        DELETE_FOLDER
    }
}
