namespace torneTo.Web.Common.Entities.Alice
{
    /// <summary>
    /// The program component a set of copilot custom instructions belongs to. The code names none
    /// of its values; they arrive by name from the UI and the service query string.
    /// </summary>
    public enum CopilotComponent
    {
    }
}
