/*
 * Difference report phases: comparison model population 0, Word document generation 1.
 */
namespace torneTo.Web.Common
{
    public enum DifferenceReportOperation
    {
        ComparisionModelPopulation = 0,

        WordDocumentGeneration = 1,
    }
}
