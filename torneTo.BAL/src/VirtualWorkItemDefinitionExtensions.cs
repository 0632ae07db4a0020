using System.Collections.Generic;
using torneTo.Web.Common;

namespace torneTo.BAL
{
    internal static class VirtualWorkItemDefinitionExtensions
    {
        /// <summary>
        /// A document's items sit under the report part's test plans: when the definition has test
        /// plan levels, the result is the root with the child levels of every test plan as its
        /// children; without test plans the definition is returned as it is.
        /// </summary>
        public static VirtualWorkItemDefinition GetTestPlanChildren(this VirtualWorkItemDefinition definition)
        {
            if (definition == null)
            {
                return null;
            }
            List<VirtualWorkItemDefinition> children = new List<VirtualWorkItemDefinition>();
            Collect(definition, children);
            if (children.Count == 0)
            {
                return definition;
            }
            return new VirtualWorkItemDefinition
            {
                VType = definition.VType,
                VProperties = definition.VProperties,
                Ids = definition.Ids,
                ParentIds = definition.ParentIds,
                AreaPath = definition.AreaPath,
                AreaOperator = definition.AreaOperator,
                IterationPath = definition.IterationPath,
                IterationOperator = definition.IterationOperator,
                TestConfigs = definition.TestConfigs,
                TestRunConfiguration = definition.TestRunConfiguration,
                Children = children
            };
        }

        private static void Collect(VirtualWorkItemDefinition node, List<VirtualWorkItemDefinition> children)
        {
            if (node.Children == null)
            {
                return;
            }
            if (node.VType == VType.TestPlan)
            {
                children.AddRange(node.Children);
            }
            foreach (VirtualWorkItemDefinition child in node.Children)
            {
                Collect(child, children);
            }
        }
    }
}
