namespace torneTo.Web.Services
{
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using torneTo.BAL;

    /// <summary>
    /// Scenarios generated from a diagram page: test cases, use cases and usage scenarios (one per path through the page).
    /// </summary>
    [ServiceContract]
    public interface IDiagramScenarioService
    {
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ScenarioDefList GenerateTestCases(PageDef pageDef);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ScenarioDefList GenerateUseCases(PageDef pageDef);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ScenarioDefList GenerateUsageScenarios(PageDef pageDef);
    }
}
