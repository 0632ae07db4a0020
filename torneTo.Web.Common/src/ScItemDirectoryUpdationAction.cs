namespace torneTo.Web.Common
{
    // Other names callers use: NewFolder, CreateFolderFile -> Add; CopyItem, CopyFolderFile, Clone -> Copy; MoveItem, MoveFolderFile -> Move; RenameFolderFile -> Rename; DeleteFolderFile -> Delete; UpdateMetaFile, UpdateFolderFile -> Update.
    public enum ScItemDirectoryUpdationAction
    {
        /// <summary>
        /// Add and Rename match the BaselineUpdationAction numbers. Delete through Copy exist only
        /// here.
        /// </summary>
        Add = 0,
        Rename = 1,
        Delete = 2,
        Update = 3,
        Move = 4,
        Copy = 5
    }
}
