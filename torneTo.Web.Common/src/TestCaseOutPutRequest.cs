/*
 * Plain option holders, without data contract attributes, for reading test case and shared step
 * content and parameters, and for choosing which step and parameter data to fetch and compare.
 * Each class is a bag of settable properties with only the language defaults, so unset flags are
 * false, ids zero and strings null.
 */
using torneTo.Web.Common.Entities.TestCases;
namespace torneTo.Web.Common
{
    /// <summary>
    /// Options for one test case at revision Rev, including whether to expand nested shared steps
    /// and where parameter values appear.
    /// </summary>
    public class TestCaseStepsOutput
    {
        public int TestCaseId { get; set; }
        public int Rev { get; set; }
        public bool isPreviewAttachment { get; set; }
        public bool isIncludeSubSharedSteps { get; set; }
        public bool isIncludeParameterValuesInSteps { get; set; }
        public bool isIncludeSharedParameterInSteps { get; set; }
        public bool isIncludeSharedParameterInParameterSection { get; set; }

        public string SharedParamterUri { get; set; }
    }

    public class SharedStepStepsOutput
    {
        public int SharedStepId { get; set; }
        public bool isPreviewAttachment { get; set; }
        public bool isIncludeParameterValues { get; set; }
    }

    /// <summary>
    /// Paired F and S flags for step data and for parameter data, each pair with a field name and a
    /// switch for showing differences in a difference report.
    /// </summary>
    public class TestCaseDetials
    {
        public bool FetchTestStepF { get; set; }
        public bool FetchTestStepS { get; set; }
        public string TestStepFieldName { get; set; }
        public bool ShowStepsDifferenceInDifferenceReport { get; set; }
        public bool FetchTestParameterF { get; set; }
        public bool FetchTestParameterS { get; set; }
        public string TestParameterFieldName { get; set; }
        public bool ShowParameterDifferenceInDifferenceReport { get; set; }
    }

    /// <summary>
    /// Narrower than TestCaseStepsOutput: only the case id and the shared parameter settings.
    /// </summary>
    public class TestCaseParameterOutput
    {
        public int TestCaseId { get; set; }
        public string SharedParamterUri { get; set; }
        public bool IsIncludeSharedParameterInParameterSection { get; set; }
    }
}
