/*
 * Pairs a WAStatusCode outcome with the CustomData string.
 */
namespace torneTo.Web.Common.Entities.JobManagement
{
    public class DeleteJobResult
    {
        public WAStatusCode WaStatusCode { get; set; }
        public string CustomData { get; set; }
    }
}
