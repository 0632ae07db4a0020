// Stands in for the test step model of Microsoft.TeamFoundation.TestManagement.WebApi (TestBaseHelper, ITestBase,
// ITestStep, ISharedStep, TestAttachmentLink): reads the steps XML that test case work items hold.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.TeamFoundation.TestManagement.WebApi
{
    public interface ITestAction { int Id { get; } }
    public interface ITestAttachment { string Name { get; } string Url { get; } string Comment { get; } }
    public interface ITestStep : ITestAction { string Title { get; } string ExpectedResult { get; } string TestStepType { get; } IList<ITestAttachment> Attachments { get; } }
    public interface ISharedStep : ITestAction { int SharedStepId { get; } }
    public interface ITestBase { List<ITestAction> Actions { get; } void LoadActions(string xml, IList<TestAttachmentLink> attachmentLinks); }

    /// <summary>A work item's attached-file relation, handed to LoadActions.</summary>
    public partial class TestAttachmentLink { public string Url { get; set; } public string Rel { get; set; } public IDictionary<string, object> Attributes { get; set; } }

    public partial class TestBaseHelper { public ITestBase Create() => new TestBase(); }

    internal class StepAttachment : ITestAttachment { public string Name { get; set; } public string Url { get; set; } public string Comment { get; set; } }
    internal class TestStep : ITestStep
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string ExpectedResult { get; set; }
        public string TestStepType { get; set; }
        public IList<ITestAttachment> Attachments { get; } = new List<ITestAttachment>();
    }
    internal class SharedStep : ISharedStep { public int Id { get; set; } public int SharedStepId { get; set; } }

    internal class TestBase : ITestBase
    {
        public List<ITestAction> Actions { get; } = new List<ITestAction>();

        /// <summary>
        /// Reads &lt;step&gt; (title and expected result) and &lt;compref ref="id"&gt; (a shared step) elements in order;
        /// an attachment whose comment names "[TestStep=id]" goes to that step.
        /// </summary>
        public void LoadActions(string xml, IList<TestAttachmentLink> attachmentLinks)
        {
            Actions.Clear();
            if (string.IsNullOrWhiteSpace(xml))
                return;
            foreach (var e in XElement.Parse(xml).Descendants().Where(x => x.Name.LocalName == "step" || x.Name.LocalName == "compref"))
            {
                var id = (int?)e.Attribute("id") ?? 0;
                if (e.Name.LocalName == "compref")
                {
                    Actions.Add(new SharedStep { Id = id, SharedStepId = (int?)e.Attribute("ref") ?? 0 });
                    continue;
                }
                // Title and ExpectedResult are plain strings here, taken from the first and second
                // parameterizedString children as raw inner markup. The library exposes them as
                // ParameterizedString objects.
                var texts = e.Elements().Where(x => x.Name.LocalName == "parameterizedString").Select(x => string.Concat(x.Nodes())).ToList();
                var step = new TestStep { Id = id, TestStepType = (string)e.Attribute("type"), Title = texts.ElementAtOrDefault(0) ?? "", ExpectedResult = texts.ElementAtOrDefault(1) ?? "" };
                foreach (var link in attachmentLinks ?? new List<TestAttachmentLink>())
                {
                    var comment = link.Attributes != null && link.Attributes.TryGetValue("comment", out var c) ? Convert.ToString(c) : "";
                    var m = Regex.Match(comment ?? "", @"\[TestStep=(\d+)\]");
                    if (m.Success && int.Parse(m.Groups[1].Value) == id)
                        step.Attachments.Add(new StepAttachment { Url = link.Url, Comment = comment, Name = link.Attributes.TryGetValue("name", out var n) ? Convert.ToString(n) : null });
                }
                Actions.Add(step);
            }
        }
    }
}
