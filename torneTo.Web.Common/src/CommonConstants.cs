namespace torneTo.Web.Common
{
    /// <summary>
    /// This class will hold common constants for different application scenario
    /// </summary>
    class CommonConstants
    {
    }
}
