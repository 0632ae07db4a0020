/*
 * Reads per-organization test API settings from a JSON file and checks whether a tree of virtual
 * work-item definitions has a shape the test API or the test report accepts. For the test API
 * check, a fixed table of VType sequences is turned into single-child chains, and the caller's
 * tree must equal one of them node for node, including the child lists. ValidationForTestApi goes
 * through CheckTestValidation, which rebuilds the whole table on every call and compares it using
 * CompareSequences. ValidationForTestReport checks only the first three levels of the tree. Every
 * public method logs failures and returns null, false or an empty list instead of throwing.
 */
using torneTo.Web.Common;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.TeamFoundation.WorkItemTracking.WebApi;
using Microsoft.VisualStudio.Services.WebApi;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Integration.TFS.TFS2017.Implementation
{
    internal partial class WIProject : Torrarix.TfsClients.Api.IWIProject, IDisposable
    {
        /// <summary>
        /// Returns the first entry in TestApiConfiguration.json whose OrganizationUrl matches the
        /// test client's base address. Returns null when the file is missing, nothing matches, or
        /// any step throws.
        /// </summary>
        public TestRunInputParameter GetTestApiConfigurationofOrganization()
        {
            DebugLogger.LogStart("WIProject", "GetTestApiConfigurationofOrganization");
            TestRunInputParameter paraoftestbasedondatafile = null;
            try
            {
                // The test client's base address is the key used to pick the matching entry from
                // the file.
                string currentOrganization = this.TestManagementWebApiClient.BaseAddress.ToString();
                string path = ConfigurationManager.AppSettings["WorksapceFolder"];
                // Environment variables in the configured folder are expanded before use. If the
                // setting is missing, the null path makes this call throw, and the catch below
                // returns null.
                path = Environment.ExpandEnvironmentVariables(path);
                path = path + "/" + "TestApiConfiguration.json";

                // A missing file is not treated as an error; the method simply returns null.
                if (File.Exists(path))
                {
                    byte[] filecontent = File.ReadAllBytes(path);
                    TestRunInputParaCollection fulltestruninputparaobj = CommonUtility.Deserialize<TestRunInputParaCollection>(filecontent);
                    foreach (var eachpara in fulltestruninputparaobj)
                    {
                        // Either string may contain the other, so a stored URL with or without a
                        // trailing path segment still matches. When several entries match, the
                        // first one in file order wins.
                        if (eachpara.OrganizationUrl.Contains(currentOrganization) || currentOrganization.Contains(eachpara.OrganizationUrl))
                        {
                            paraoftestbasedondatafile = eachpara; break;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Failures during reading, deserializing or matching are logged here and never
                // reach the caller.
                DebugLogger.LogError(exp);
            }
            DebugLogger.LogEnd("WIProject", "GetTestApiConfigurationofOrganization");
            return paraoftestbasedondatafile;
        }

        /// <summary>
        /// Builds the list of tree shapes the test API accepts, as one root-only list per sequence.
        /// The first VType in a sequence is the root, and each following VType is the only child of
        /// the one before it. If anything throws, the method returns an empty list, so no tree
        /// passes validation.
        /// </summary>
        public List<List<VirtualWorkItemDefinition>> CreateDefinitionsForTestValidation()
        {
            try
            {
                // The order of the table does not affect the result, because CheckTestValidation
                // only asks whether any entry matches. To allow a new shape, add its sequence
                // here.
                List<List<VType>> sequences = new List<List<VType>>
                {
                    new List<VType> { VType.Project,  VType.TFolder, VType.TCase },
                    new List<VType> { VType.Project, VType.TFolder },
                    new List<VType> { VType.Project, VType.TFolder, VType.TSuite },
                    new List<VType> { VType.Project, VType.TFolder, VType.TCase, VType.TSuite },
                    new List<VType> { VType.SSuite },
                    new List<VType> { VType.SSuite, VType.PContainer },
                    new List<VType> { VType.SSuite, VType.PContainer, VType.CStep },
                    new List<VType> { VType.SSuite, VType.PContainer, VType.AStep },
                    new List<VType> { VType.SSuite, VType.PContainer, VType.CStep, VType.AStep },

                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TCase },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TSuite },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TCase, VType.TSuite },

                    new List<VType> { VType.Project, VType.TFolder, VType.TCase, VType.SSuite, VType.PContainer },
                    new List<VType> { VType.Project, VType.TFolder, VType.TCase, VType.SSuite, VType.PContainer, VType.CStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TCase, VType.SSuite, VType.PContainer, VType.AStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TCase, VType.SSuite, VType.PContainer, VType.CStep, VType.AStep },

                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TCase, VType.SSuite, VType.PContainer },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TCase, VType.SSuite, VType.PContainer, VType.CStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TCase, VType.SSuite, VType.PContainer, VType.AStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TCase, VType.SSuite, VType.PContainer, VType.CStep, VType.AStep },

                    new List<VType> { VType.Project, VType.TFolder, VType.TCase, VType.TSuite, VType.SSuite, VType.PContainer },
                    new List<VType> { VType.Project, VType.TFolder, VType.TCase, VType.TSuite, VType.SSuite, VType.PContainer, VType.CStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TCase, VType.TSuite, VType.SSuite, VType.PContainer, VType.AStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TCase, VType.TSuite, VType.SSuite, VType.PContainer, VType.CStep, VType.AStep },

                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TCase, VType.TSuite, VType.SSuite, VType.PContainer },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TCase, VType.TSuite, VType.SSuite, VType.PContainer, VType.CStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TCase, VType.TSuite, VType.SSuite, VType.PContainer, VType.AStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TCase, VType.TSuite, VType.SSuite, VType.PContainer, VType.CStep, VType.AStep },

                    new List<VType> { VType.Project, VType.TFolder, VType.TSuite, VType.SSuite, VType.PContainer },
                    new List<VType> { VType.Project, VType.TFolder, VType.TSuite, VType.SSuite, VType.PContainer, VType.CStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TSuite, VType.SSuite, VType.PContainer, VType.AStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TSuite, VType.SSuite, VType.PContainer, VType.CStep, VType.AStep },

                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TSuite, VType.SSuite, VType.PContainer },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TSuite, VType.SSuite, VType.PContainer, VType.CStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TSuite, VType.SSuite, VType.PContainer, VType.AStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TSuite, VType.SSuite, VType.PContainer, VType.CStep, VType.AStep },

                    new List<VType> { VType.Project, VType.TFolder, VType.TSuite, VType.PContainer },
                    new List<VType> { VType.Project, VType.TFolder, VType.TSuite, VType.PContainer, VType.CStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TSuite, VType.PContainer, VType.AStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TSuite, VType.PContainer, VType.CStep, VType.AStep },

                    new List<VType> { VType.Project, VType.TFolder, VType.TCase, VType.TSuite, VType.PContainer },
                    new List<VType> { VType.Project, VType.TFolder, VType.TCase, VType.TSuite, VType.PContainer, VType.CStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TCase, VType.TSuite, VType.PContainer, VType.AStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TCase, VType.TSuite, VType.PContainer, VType.CStep, VType.AStep },

                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TSuite, VType.PContainer },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TSuite, VType.PContainer, VType.CStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TSuite, VType.PContainer, VType.AStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TSuite, VType.PContainer, VType.CStep, VType.AStep },

                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TCase, VType.TSuite, VType.PContainer },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TCase, VType.TSuite, VType.PContainer, VType.CStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TCase, VType.TSuite, VType.PContainer, VType.AStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.TPlan, VType.TCase, VType.TSuite, VType.PContainer, VType.CStep, VType.AStep },

                    new List<VType> { VType.Project, VType.TFolder, VType.SSuite, VType.PContainer },
                    new List<VType> { VType.Project, VType.TFolder, VType.SSuite, VType.PContainer, VType.CStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.SSuite, VType.PContainer, VType.AStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.SSuite, VType.PContainer, VType.CStep, VType.AStep },

                    new List<VType> { VType.Project, VType.TSuite, VType.SSuite, VType.PContainer, VType.CStep, VType.AStep },
                    new List<VType> { VType.Project, VType.CStep, VType.SSuite, VType.PContainer, VType.CStep, VType.AStep },
                    new List<VType> { VType.Project, VType.TFolder, VType.SFolder, VType.PContainer, VType.CStep, VType.AStep }
                };
                // Each VType sequence becomes a linked chain. For example, Project, TFolder, TCase
                // becomes [Project] with Children [TFolder], whose Children are [TCase].
                return sequences.Select(CreateDefinitionFromSequence).ToList();
            }
            catch (Exception exp)
            {
                return new List<List<VirtualWorkItemDefinition>>();
            }

        }

        /// <summary>
        /// Returns true when the given top-level list equals one of the shapes from
        /// CreateDefinitionsForTestValidation. Any exception is logged and yields false.
        /// </summary>
        public bool CheckTestValidation(List<VirtualWorkItemDefinition> sequence)
        {
            DebugLogger.LogStart("WIProject", "CheckTestValidation");
            bool isvalid = false;
            try
            {
                // The shapes are rebuilt on every call, so each comparison works on freshly made
                // chains.
                List<List<VirtualWorkItemDefinition>> listpd = CreateDefinitionsForTestValidation();
                // Stops at the first shape that matches. A tree in which any node has two or more
                // children cannot match, because every template node has at most one child.
                isvalid = listpd.Any(pd => CompareSequences(pd, sequence));
            }
            catch (Exception exp)
            {
                DebugLogger.LogError(exp);
            }
            DebugLogger.LogEnd("WIProject", "CheckTestValidation");
            return isvalid;
        }
        /// <summary>
        /// Creates one node per VType, each with an empty child list, and then links every node to
        /// the next one.
        /// </summary>
        private List<VirtualWorkItemDefinition> CreateDefinitionFromSequence(List<VType> sequence)
        {
            List<VirtualWorkItemDefinition> definitionSet = sequence.Select(vType => new VirtualWorkItemDefinition { VType = vType, Children = new List<VirtualWorkItemDefinition>() }).ToList();

            // The loop stops before the last node, so the final node keeps an empty Children list
            // and the chain ends there.
            for (int i = 0; i < definitionSet.Count - 1; i++)
            {
                definitionSet[i].Children.Add(definitionSet[i + 1]);
            }

            // Only the head node is returned, because the rest of the chain is reached through
            // Children. An empty sequence gives an empty list.
            return definitionSet.Take(1).ToList(); ;
        }

        /// <summary>
        /// Compares two lists position by position, by VType and recursively by Children.
        /// Returns true only when both lists have equal length and the same kind at every index.
        /// Any exception is logged, and the flag keeps whatever value it held when the exception
        /// was raised.
        /// </summary>
        private bool CompareSequences(List<VirtualWorkItemDefinition> sequence1, List<VirtualWorkItemDefinition> sequence2)
        {
            bool same = true;
            try
            {
                // A length mismatch clears the flag but does not return. If sequence2 is the
                // shorter list, the loop below indexes past its end, the exception is caught, and
                // false is returned.
                if (sequence1.Count != sequence2.Count)
                {
                    same = false;
                }
                for (int i = 0; i < sequence1.Count; i++)
                {
                    // Null child lists are compared as empty lists, so null and empty Children
                    // count as equal. The recursion then walks the two trees level by level.
                    if (sequence1[i].VType != sequence2[i].VType
                        || !CompareSequences(sequence1[i].Children ?? new List<VirtualWorkItemDefinition>(), sequence2[i].Children ?? new List<VirtualWorkItemDefinition>()))
                    {
                        same = false;
                    }
                }
            }
            catch (Exception exp)
            {
                DebugLogger.LogError(exp);
            }
            return same;

        }

        /// <summary>
        /// Entry point for the test API check. It adds start and end logging around
        /// CheckTestValidation and returns false if that call throws.
        /// </summary>
        public bool ValidationForTestApi(List<VirtualWorkItemDefinition> definitionsPrevious)
        {
            bool validtest = false;
            try
            {
                DebugLogger.LogStart("WIProject", "ValidationForTestApi");
                validtest = CheckTestValidation(definitionsPrevious);
            }
            catch (Exception exp)
            {
                DebugLogger.LogError(exp);
            }

            DebugLogger.LogEnd("WIProject", "ValidationForTestApi");
            return validtest;
        }

        /// <summary>
        /// Accepts a tree only if its first root is Project, that node's first child is TFolder,
        /// and that node's first child is TCase. Later siblings and anything below the third level
        /// are ignored. For example, Project, TFolder, TCase, TSuite passes, while Project,
        /// TFolder, TPlan fails.
        /// </summary>
        public bool ValidationForTestReport(List<VirtualWorkItemDefinition> definitionsPrevious)
        {
            bool isvalid = false;
            // A null or empty list is rejected, and so is a null or empty child list at any of the
            // checked levels; each of these leaves the result false.
            if (definitionsPrevious != null && definitionsPrevious.Count > 0)
            {
                VirtualWorkItemDefinition iteration = definitionsPrevious[0];
                if (iteration.VType == VType.Project)
                {
                    if (iteration.Children != null && iteration.Children.Count > 0)
                    {
                        VirtualWorkItemDefinition tfolder = iteration.Children[0];
                        if (tfolder.VType == VType.TFolder)
                        {
                            if (tfolder.Children != null && tfolder.Children.Count > 0)
                            {
                                VirtualWorkItemDefinition ssuite = tfolder.Children[0];
                                // The third level must be TCase, whatever the variable's name
                                // suggests.
                                if (ssuite.VType == VType.TCase)
                                {
                                    isvalid = true;
                                }
                            }
                        }
                    }
                }
            }
            // This method has no try block. A null first element or null child node would throw to
            // the caller instead of returning false.
            return isvalid;
        }
    }
}
