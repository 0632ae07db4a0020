/*
 * Adds two diagrams to the sample project, lists them and stores a layout file for one of them,
 * checking that names, a chosen property and the layout come back. The connection set up by the
 * shared helper is dropped in the finally block by clearing the current HTTP context.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using torneTo.Web.Services;
using Xunit;

namespace torneTo.Tests.Services
{
    /// <summary>The diagrams of the sample project as the diagram page asks for them: work items of the diagram type with their layout files.</summary>
    public class DiagramServiceTests
    {
        [Fact]
        public void DiagramsAreAddedListedWithTheirPropertiesAndKeepTheirLayout()
        {
            BaselineProjectServiceTests.Connected();
            try
            {
                var service = new DiagramService();
                // A fresh suffix keeps these names apart from diagrams left by earlier runs.
                string name = "Flow " + Guid.NewGuid().ToString("N");
                Diagram first = service.AddDiagram(new Diagram { Name = name }, "Title");
                Diagram second = service.AddDiagram(new Diagram { Name = name + " 2" }, null);
                Assert.Equal(name, first.Name);
                // The Title property is reported with a [Model] prefix ahead of the name.
                Assert.Equal("[Model]" + name, first.Properties.Single(property => property.DisplayName == "Title").Value);

                var listed = service.GetAllDiagrams("Title", null, null);
                // Only the two new diagrams are kept from the full listing and ordered by id, and
                // the assert expects the first-added one before the second.
                Assert.Equal(new[] { name, name + " 2" }, listed.Where(diagram => diagram.Id == first.Id || diagram.Id == second.Id).OrderBy(diagram => diagram.Id).Select(diagram => diagram.Name));

                service.SaveDiagramFile(first.Id.ToString(), new MemoryStream(Encoding.UTF8.GetBytes("<layout/>")));
                using (var reader = new StreamReader(service.GetDiagramFile(first.Id.ToString())))
                {
                    Assert.Equal("<layout/>", reader.ReadToEnd());
                }
                // A diagram whose layout was never saved answers null rather than an empty stream.
                Assert.Null(service.GetDiagramFile(second.Id.ToString()));
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
