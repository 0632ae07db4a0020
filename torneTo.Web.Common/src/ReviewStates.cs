namespace torneTo.Web.Common
{
    public enum ReviewStates
    {
        /// <summary>
        /// Openned is 0, so an unset state reads as Openned.
        /// </summary>
        Openned = 0,

        Closed = 1,

        Completed = 2,
        // Open, Active -> Openned; Close -> Closed; Complete -> Completed.
        Draft = 3,
        Discarded = 4
    }
}
