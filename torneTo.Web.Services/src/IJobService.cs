namespace torneTo.Web.Services
{
    using System.ServiceModel;

    /// <summary>The contract of JobService (the job result and state the UI asks for are not implemented by JobService).</summary>
    [ServiceContract]
    public interface IJobService
    {
    }
}
