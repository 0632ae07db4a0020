namespace torneTo.Web.Common
{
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
