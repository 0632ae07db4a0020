/*
 * Records whether log4net started and, if it did not, the exception message.
 */
namespace torneTo.Web.Common
{
    public class Log4NetStatus
    {
        public bool IsLog4NetInitilized { get; set; }
        public string Log4NetExceptionMsg { get; set; }

        public Log4NetStatus()
        {
        }
    }
}
