/*
 * Plain string holders with no logic: JobEventResult ties a job URI and data to an event result,
 * and JobMessageResult reports an operation's outcome.
 */
namespace torneTo.Web.UI.Models
{
    public class JobEventResult
    {
        public string JobUri { get; set; }
        public string JobData { get; set; }
        public string EventResult { get; set; }
    }

    public class JobMessageResult
    {
        public string OperationStatus { get; set; }
        public string Result { get; set; }
        public string Data { get; set; }
        public string Operation { get; set; }
        public string Component { get; set; }
    }
}
