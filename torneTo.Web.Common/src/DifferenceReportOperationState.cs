/*
 * Difference report operation progress: Start 0, Continue 1, Complete 2.
 */
namespace torneTo.Web.Common
{
    public enum DifferenceReportOperationState
    {
        Start = 0,

        Continue = 1,

        Complete = 2
    }
}
