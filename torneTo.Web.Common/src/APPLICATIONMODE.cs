namespace torneTo.Web.Common
{
    /// <summary>How this instance of the program runs, as the MR4DevOpsApplicationMode setting names it.</summary>
    public enum APPLICATIONMODE
    {
        API
    }
}
