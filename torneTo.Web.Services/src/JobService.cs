namespace torneTo.Web.Services
{
    /// <summary>
    /// Has no members of its own beyond the empty constructor.
    /// </summary>
    public class JobService : IJobService
    {
        /// <summary>
        /// Default constructor for JobService
        /// </summary>
        public JobService()
        {
        }
    }
}
