/*
 * Pairs a project folder with a collection of TFS project details, as two independently settable
 * properties with no initializer.
 */
namespace torneTo.Web.Services
{
    /// <summary>
    /// TFS project detail
    /// </summary>
    public class TfsProjectFolderInfo
    {
        public ProjectFolder ProjectFolderProp
        {
            get;
            set;
        }

        public TfsProjectInfoCollection TfsProjectInfoList
        {
            get;
            set;
        }
    }
}
