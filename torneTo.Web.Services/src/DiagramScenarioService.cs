/*
 * Exposes three scenario operations over a page definition; each builds a new
 * DiagramScenarioGenerator from the given PageDef and returns its matching list, so calls share no
 * state.
 */
namespace torneTo.Web.Services
{
    using torneTo.BAL;
    using System.ServiceModel;

    public class DiagramScenarioService : IDiagramScenarioService
	{
		/// <summary>
		/// Single factory, so every operation gets a fresh generator bound to its own page.
		/// </summary>
		private DiagramScenarioGenerator CreateScenarioGeneratorInstance(PageDef pageDef)
		{
			return new DiagramScenarioGenerator(pageDef);
		}

		public ScenarioDefList GenerateTestCases(PageDef pageDef)
		{
			var client = CreateScenarioGeneratorInstance(pageDef);
			return client.GetTestCases();
		}

		public ScenarioDefList GenerateUseCases(PageDef pageDef)
		{
			var client = CreateScenarioGeneratorInstance(pageDef);
			return client.GetUseCases();
		}

		public ScenarioDefList GenerateUsageScenarios(PageDef pageDef)
		{
			var client = CreateScenarioGeneratorInstance(pageDef);
			return client.GetUsageScenarios();
		}
	}
}
