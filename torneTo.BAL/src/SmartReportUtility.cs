/*
 * Turns a report configuration XML into either a tree of virtual work item definitions or a report
 * data source, then renders that data to HTML. Every entry point resolves its path the same way
 * (extension normalized, then retried under the workspace folder), validates the XML through
 * SFValidateXML and extracts work items through SFGetXMLWorkitems. The data-source builders store
 * the parsed XML in mWiXmlHierarchy and clear the per-run fields before calling
 * GenerateSmartReportHierarchy, so one instance carries state from step to step within a single
 * generation. HTML output serializes the data source, reads the XML and optional CSS, calls
 * SFGetHtml and turns failures into WebFaultException, optionally inserting an Aspose-built
 * approval signature before the closing body tag.
 */
namespace torneTo.BAL
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.ServiceModel.Web;
    using System.Xml;
    using Aspose.Words;
    using Aspose.Words.Drawing;
    using Aspose.Words.Drawing.Charts;

    using torneTo.Web;
    using torneTo.Web.Common;
    using torneTo.Web.Persistence;
    using System.Net;

    using Aspose.Words.Saving;
    using SFUtility;

    #endregion

    /// <summary>
    /// Class for defining the utiliy functions required for smart reports.
    /// </summary>
    internal partial class SmartReportUtility
    {
        #region Private Data members

        /// <summary>
        /// Folder name for central CSS files, distinct from the Configuration\Css folder declared
        /// below.
        /// </summary>
        private const string CONST_SMART_REPORT_CSS_CENTRAL_FOLDER = "Css";

        /// <summary>
        /// rep configration xml path (relative to Deployement Path)
        /// </summary>
        private const string CONST_SMART_REPORT_CONFIGURATION_XML_FOLDER = "Configuration\\Xml";

        /// <summary>
        /// rep configration css path (relative to Deployement Path)
        /// </summary>
        private const string CONST_SMART_REPORT_CONFIGURATION_CSS_FOLDER = "Configuration\\Css";

        /// <summary>
        /// rep configration css path (relative to Deployement Path)
        /// </summary>
        private const string CONST_SMART_REPORT_CONFIGURATION_XSD_FOLDER = "Configuration\\Xsd";

        /// <summary>
        /// workitem query string
        /// </summary>
        private const string CONST_QUERYSTRING_WORKITEM = "SELECT [System.Id], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItems where ";

        /// <summary>
        /// workitem link query string
        /// </summary>
        private const string CONST_QUERYSTRING_WORKITEM_LINKS = "SELECT [System.Id], [System.Links.LinkType], [System.WorkItemType], [System.Title], [System.AssignedTo], [System.State], [System.IterationPath], [System.AreaPath] FROM WorkItemLinks where ";

        /// <summary>
        /// Base name of the legacy mapping file that lives next to a report configuration.
        /// </summary>
        private const string CONST_LEGACY_REPORT_MAPPING = "Legacy-Reports-Config-Mapping";
        /// <summary>
        /// Extension of the legacy mapping file.
        /// </summary>
        private const string CONST_LEGACY_REPORT_MAPPING_EXTENSION = ".rmap";
        /// <summary>
        /// CheckForLegacyReportConfigPath uses this XPath; the leading "//" selects every mapping
        /// element under a legacyReportMappings element at any depth, in document order.
        /// </summary>
        private const string CONST_LEGACY_REPORT_MAPPINGS_XPATH = "//legacyReportMappings/mapping";
        /// <summary>
        /// Element name read inside each mapping; only its first descendant with this name is used,
        /// and the text of that element is returned as the replacement configuration name.
        /// </summary>
        private const string CONST_NEW_CONFIG_NAME = "newConfigName";
        /// <summary>
        /// Element name read inside each mapping; its text is compared case-sensitively with the
        /// report file name without extension.
        /// </summary>
        private const string CONST_OLD_CONFIG_NAME = "oldConfigName";
        /// <summary>
        /// test suite
        /// </summary>
        private const string CONST_TEST_SUITE = "Test Suite";
        /// <summary>
        /// For Checking the Property which are exist in Smart Documents but not in Review Documents.
        /// </summary>
        private const string CONST_SMART_DOCS_PROPERTY_VALUE = "<span style='font-size:13px;color: #000000; background-color:yellow; font-style:italic !important; font-family: adobe-thai;font-style:normal;white-space: pre-wrap;'>This field is not a part of Smart Docs Version</span>";
        /// <summary>
        /// For Checking the Property which are exist in Review Documents but not in Smart documents.
        /// </summary>
        private const string CONST_REVIEW_PROPERTY_VALUE = "<span style='font-size:13px;color: #000000; background-color:yellow; font-style:italic !important; font-family: adobe-thai;font-style:normal;white-space: pre-wrap;'>This field is not a part of Review Version</span>";

        /// <summary>
        /// test case details
        /// </summary>
        private List<SmartReportTestCaseFormat> mTestCaseDetails;

        /// <summary>
        /// shared step details
        /// </summary>
        private List<SmartReportTestCaseFormat> mSharedStepsDetail;

        /// <summary>
        /// persistence server object
        /// </summary>
        private IPersistenceServer mPersistenceServer;

        /// <summary>
        /// link type filter
        /// </summary>
        private bool mApplyLinkTypeFilter;

        /// <summary>
        /// is virtual entity lined wi type of rev
        /// </summary>
        private bool mIsVirtualEntityLinkedWITypeRevBased;

        /// <summary>
        /// wi server element collection
        /// </summary>
        private List<IServerElementLinkDetail> mWiServerElementLinkCol;

        /// <summary>
        /// wi xml hirarchy
        /// </summary>
        private List<XMLStrct> mWiXmlHierarchy;

        /// <summary>
        /// smart report element
        /// </summary>
        private SmartReportServerElementHierarchy mSmartReportServerElements;

        /// <summary>
        /// virtual entity linked wi collection
        /// </summary>
        private List<SmartReportData> mVirtualEntityLinkedWI;

        /// <summary>
        /// virtual linked manual wi update id
        /// </summary>
        private Dictionary<int, Tuple<int, int>> mVirtualLinkedManualWIUpdateIds;

        /// <summary>
        /// virtual entity link info
        /// </summary>
        private List<IServerElementLinkDetail> mVirtualEntityWILinkInfo;

        /// <summary>
        /// wi update id list
        /// </summary>
        private List<WorkItemUpdateIdCollection> mVirtualEntityWIUpdateIdList;

        /// <summary>
        /// is virtualentity wi exist
        /// </summary>
        private bool mIsVirtualEntityWIExist;

        #endregion

        #region others

        //// <summary>
        //// Default workitem Url
        //// </summary>
        private string mDefaultWorkItemURL = string.Empty;

        /// <summary>
        /// maximum hirarchy level
        /// </summary>
        private const int SMART_REPORT_MAXIMUM_HIERARCHY_LEVEL = 9;

        /// <summary>
        /// is report for revision wi ids
        /// </summary>
        private bool mIsReportForRevisionWIIds;

        #endregion

        #region constructor

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="persistenceServer">persistence server object</param>
        public SmartReportUtility(IPersistenceServer persistenceServer)
        {
            // QuerySharedStepsDetails fetches shared steps through this server. A null value is
            // not rejected here; the exception it causes later is caught and logged inside that
            // method.
            mPersistenceServer = persistenceServer;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Getting heirarchy from xml
        /// </summary>
        /// <param name="reportFilePath">xml file complete path</param>
        /// <param name="isRootCheck">isRootCheck</param>
        /// <returns>Return virtual work item definition of type virtualworkitemdefinition</returns>
        public VirtualWorkItemDefinition GetWorkItemHirarchyFromReportPart(string reportFilePath, bool isRootCheck = true, string testConfiguration = null)
        {
         // The path first gets the XML configuration extension. Path.Combine returns its second
         // argument unchanged when that argument is rooted, so the workspace fallback only changes
         // relative paths.
         reportFilePath = GetValidExtentionedFilePath(reportFilePath, ConfigurationItem.Xml);
            VirtualWorkItemDefinition root = new VirtualWorkItemDefinition();
            // Only the path as given is checked. The workspace path is not checked, so a file
            // missing from both places makes ReadAllText throw, and nothing in this method catches
            // it.
            if (!File.Exists(reportFilePath))
            {
                reportFilePath = Path.Combine(CommonUtility.WorkspaceFolder, reportFilePath);
            }
            string xmlFileData = File.ReadAllText(reportFilePath);
            // SFValidateXML turns engine errors into false, so a broken file and an invalid schema
            // both leave root as the empty default definition rather than null.
            bool isValidate = SFValidateXML(xmlFileData);
            if (isValidate == true)
            {
                // The parsed list replaces the shared mWiXmlHierarchy. SFGetXMLWorkitems returns
                // null when the engine fails, and the List constructor then throws
                // ArgumentNullException, which propagates from here.
                mWiXmlHierarchy = new List<XMLStrct>(SFGetXMLWorkitems(xmlFileData));
                // Passing isRoot as true means that, when isRootCheck is false, the top XML items
                // are not converted themselves; their children are lifted to the top, so the first
                // child becomes the returned root.
                root = this.GetVirtualWorkItemDefinition(mWiXmlHierarchy, isRootCheck, true, testConfiguration);
            }
            // This returns the empty default definition when validation fails, and null when
            // validation passes but conversion yields no definitions.
            return root;
        }

        /// <summary>
        /// Getting heirarchy from xml
        /// </summary>
        /// <param name="reportFilePath">xml file complete path</param>
        /// <returns>Return List of XMLStrct</returns>
        public List<XMLStrct> GetWorkItemHirarchyFromXMLReportPart(string reportFilePath)
        {
            // Resolves and reads the file like GetWorkItemHirarchyFromReportPart, but returns the
            // raw XML work items and leaves mWiXmlHierarchy unchanged.
            reportFilePath = GetValidExtentionedFilePath(reportFilePath, ConfigurationItem.Xml);
            if (!File.Exists(reportFilePath))
            {
                reportFilePath = Path.Combine(CommonUtility.WorkspaceFolder, reportFilePath);
            }
            string xmlFileData = File.ReadAllText(reportFilePath);
            bool isValidate = SFValidateXML(xmlFileData);
            // Stays null when validation fails, so callers must treat null as an invalid
            // configuration.
            List<XMLStrct> xmlHierarchy = null;
            if (isValidate == true)
            {
                xmlHierarchy = new List<XMLStrct>(SFGetXMLWorkitems(xmlFileData));
            }

            return xmlHierarchy;
        }

        /// <summary>
        /// Gets the virtual work item definition.
        /// </summary>
        /// <param name="mWiXmlHierarchy">The m wi XML hierarchy.</param>
        /// <param name="isRootCheck">if set to <c>true</c> [is root check].</param>
        /// <param name="isRoot">if set to <c>true</c> [is root].</param>
        /// <param name="testConfiguration">The test configuration.</param>
        /// <returns>Returns Virtual workitem Definition</returns>
        private VirtualWorkItemDefinition GetVirtualWorkItemDefinition(List<XMLStrct> mWiXmlHierarchy, bool isRootCheck = true, bool isRoot = false, string testConfiguration = null)
        {
            // Only the first top-level definition is kept. Any further top-level items in the XML
            // are converted but then dropped.
            List<VirtualWorkItemDefinition> veDefinition = this.ConvertXMlToVMDefination(mWiXmlHierarchy, isRootCheck, isRoot, testConfiguration);
            if (veDefinition != null && veDefinition.Count > 0)
            {
                return veDefinition.FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Collects the children of test plan nodes.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="childrenOfTestPlanNodes">The children of test plan nodes.</param>
        private void CollectChildrenOfTestPlanNodes(VirtualWorkItemDefinition node, List<VirtualWorkItemDefinition> childrenOfTestPlanNodes)
        {
            // Walks the tree depth first. For each TestPlan node its direct children are appended,
            // and recursion still continues into every child, so a TestPlan nested below another
            // TestPlan also contributes its own children.
            if (node.VType == VType.TestPlan
                && node.Children != null)
            {
                childrenOfTestPlanNodes.AddRange(node.Children);
            }

            if (node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    this.CollectChildrenOfTestPlanNodes(child, childrenOfTestPlanNodes);
                }
            }
        }

        /// <summary>
        /// Convert Xml Data to object Model
        /// </summary>
        /// <param name="mWiXmlHierarchy">work item xml hirarchy list</param>
        /// <param name="isRootCheck">isRootCheck</param>
        /// <param name="isRoot">isRoot</param>
        /// <param name="testConfiguration">testConfiguration</param>
        /// <returns>return list of virtualworkitemdefination</returns>
        private List<VirtualWorkItemDefinition> ConvertXMlToVMDefination(List<XMLStrct> mWiXmlHierarchy, bool isRootCheck = true, bool isRoot = false, string testConfiguration = null)
        {
            DebugLogger.LogStart("SmartReportUtility", "ConvertXMlToVMDefination");

            // These hold the test-run filter parsed from the current item. 25 is the default Count
            // when the configuration gives none.
            string maxDate = null;
            string minDate = null;
            bool? isAutomated = null;
            int count = 25;
            List<string> runStates = new List<string>();
            List<VirtualWorkItemDefinition> vwOutput = new List<VirtualWorkItemDefinition>();

            foreach (XMLStrct wi in mWiXmlHierarchy)
            {
                VirtualWorkItemDefinition virtualWiDef = null;
                // The values are reset for each item so that one test run's settings never carry
                // over to a sibling. runStates gets a new list because the list object itself is
                // stored in the definition.
                maxDate = null;
                minDate = null;
                isAutomated = null;
                count = 25;
                runStates = new List<string>();
                // This branch runs only at the first level when isRootCheck is false and isRoot is
                // true. The item is replaced by its converted children, spliced into this level's
                // output in XML order.
                if (isRootCheck == false && isRoot != false)
                {
                    List<VirtualWorkItemDefinition> manualChildWiDef = new List<VirtualWorkItemDefinition>();
                    // Nested levels always use isRootCheck true and isRoot false, so the splice
                    // applies only once, at the top.
                    manualChildWiDef = ConvertXMlToVMDefination(wi.links, true, false, testConfiguration);
                    // A null result from the nested call is passed up as null for the whole level,
                    // discarding siblings that were already converted.
                    if (manualChildWiDef == null)
                    {
                        return null;
                    }

                    vwOutput.AddRange(manualChildWiDef);
                    continue;
                }

                // Spaces are removed before the enum check, so "Test Suite" matches TestSuite.
                // IsDefined with a string matches names case-sensitively; anything that doesn't
                // match falls to the VirtualEntity branch below.
                if (Enum.IsDefined(typeof(VType), wi.workItemType.Replace(" ", string.Empty)))
                {
                    // Parse takes the same space-free string that IsDefined just accepted, so it
                    // resolves to that enum member.
                    VType vType = (VType)Enum.Parse(typeof(VType), wi.workItemType.Replace(" ", string.Empty));
                    if (vType == VType.TestRun && wi.testRunConfiguration != null)
                    {
                        // Comma-separated tag pieces are matched in tag order, and the first tag a
                        // piece contains wins. Example:
                        // "[Count]:10,[RunStates]:Completed,[RunStates]:Aborted,[isAutomated]:true"
                        // gives Count 10, two run states and IsAutomated true.
                        string[] splittedString = wi.testRunConfiguration.Split(',');
                        string[] tags = { "[MinDate]:", "[MaxDate]:", "[isAutomated]:", "[Count]:", "[RunStates]:" };
                        foreach (string s in splittedString)
                        {
                            if (s.Contains(tags[0]))
                            {
                                string date = s.Replace(tags[0], string.Empty);
                                // The literal text "null" means no bound and leaves minDate at
                                // null. The same rule applies to MaxDate and isAutomated.
                                if (date != "null")
                                {
                                    minDate = date;
                                }
                            }
                            else if (s.Contains(tags[1]))
                            {
                                string date = s.Replace(tags[1], string.Empty);
                                if (date != "null")
                                {
                                    maxDate = date;
                                }
                            }
                            else if (s.Contains(tags[2]))
                            {
                                string automated = s.Replace(tags[2], string.Empty);
                                if (automated != "null")
                                {
                                    // Convert.ToBoolean accepts true or false in any letter case;
                                    // other text throws FormatException, which leaves this method
                                    // uncaught.
                                    isAutomated = Convert.ToBoolean(automated);
                                }
                            }
                            else if (s.Contains(tags[3]))
                            {
                                // Count has no "null" check. Text that is not an integer makes
                                // Convert.ToInt32 throw FormatException out of the conversion.
                                count = Convert.ToInt32(s.Replace(tags[3], string.Empty));
                            }
                            else if (s.Contains(tags[4]))
                            {
                                // Each RunStates piece is appended, so repeated tags build a list
                                // and duplicates are kept.
                                string state = s.Replace(tags[4], string.Empty);
                                runStates.Add(state);
                            }
                        }
                    }

                    // This branch is chosen whenever testRunConfiguration is present, even for
                    // types other than TestRun. Those types skip the tag parsing above, so they
                    // get the defaults: Count 25, no dates, no automation flag and an empty state
                    // list.
                    if (wi.testRunConfiguration != null)
                    {
                        virtualWiDef = new VirtualWorkItemDefinition()
                        {
                            VType = vType,
                            TestRunConfiguration = new TestRunConfiguration()
                            {
                                Count = count,
                                IsAutomated = isAutomated,
                                MaxDate = maxDate,
                                MinDate = minDate,
                                RunStates = runStates
                            }
                        };
                    }
                    else if (vType == VType.TestSuite || vType == VType.TestCase)
                    {
                        // The same testConfiguration JSON is passed down the whole recursion, so
                        // every TestSuite and TestCase node in the tree receives the same
                        // TestConfigs.
                        if (string.IsNullOrEmpty(testConfiguration))
                        {
                            virtualWiDef = new VirtualWorkItemDefinition()
                            {
                                VType = vType
                            };
                        }
                        else
                        {
                            virtualWiDef = new VirtualWorkItemDefinition()
                            {
                                VType = vType,
                                TestConfigs = BalCommonUtility.ConvertJsonStringToList(testConfiguration)
                            };
                        }
                    }
                    else
                    {
                        virtualWiDef = new VirtualWorkItemDefinition()
                        {
                            VType = vType
                        };
                    }
                }
                else
                {
                    // Types not named in VType become VirtualEntity. The XML type name itself is
                    // not kept on the definition here.
                    virtualWiDef = new VirtualWorkItemDefinition()
                    {
                        VType = VType.VirtualEntity
                    };
                }

                // Only property names are kept (Item1); the object values in Item2 are not carried
                // into the definition.
                List<string> properties = new List<string>();
                List<Tuple<string, object>> propertyDetails = wi.properties;

                // Children is always set, either to the converted links or to an empty list, so
                // consumers can iterate it without a null check.
                if (wi.links.Count > 0)
                {
                    List<VirtualWorkItemDefinition> childWiDef = new List<VirtualWorkItemDefinition>();
                    // A null from the child level aborts this level too, so the whole conversion
                    // ends up null.
                    childWiDef = ConvertXMlToVMDefination(wi.links, true, false, testConfiguration);
                    if (childWiDef == null)
                    {
                        return null;
                    }

                    virtualWiDef.Children = childWiDef;
                }
                else
                {
                    virtualWiDef.Children = new List<VirtualWorkItemDefinition>();
                }

                foreach (var property in propertyDetails)
                {
                    properties.Add(property.Item1);
                }

                // VProperties follows the property order in the XML, duplicates included.
                virtualWiDef.VProperties = properties;

                if (virtualWiDef is not null)
                {
                    vwOutput.Add(virtualWiDef);
                }
            }

            DebugLogger.LogEnd("SmartReportUtility", "ConvertXMlToVMDefination");
            // Definitions come back in XML order, with any spliced children in the place of their
            // parent.
            return vwOutput;
        }

        /// <summary>
        /// Generate smart report data source
        /// </summary>
        /// <param name="serverElements">server element collection</param>
        /// <param name="workItemInfos">work item info collection</param>
        /// <param name="defaultWorkItemURL">default work item url</param>
        /// <param name="reportFilePath">report file path</param>
        /// <param name="isApplySorting">sort the workitem ids from vsts or tfs</param>
        /// <param name="configField">config field</param>
        /// <param name="tzoffset">timezone offset</param>
        /// <param name="versionProperties">version properties</param>
        /// <param name="fileType">file name extension type</param>
        /// <param name="sortingAsPerXML">sorting as per xml hirarchy</param>
        /// <param name="isVirtualEntityLinkedWITypeRevBased">is virtual entity linked wi is rev based</param>
        /// <returns>datasource of type SmartReportDataSource</returns>
        public SmartReportDataSource GenerateSmartReportDatasource(List<IServerElement> serverElements, List<SmartReportParam> workItemInfos, string defaultWorkItemURL, string reportFilePath, bool isApplySorting, torneTo.Web.Common.ConfigureParameterField configField = null, float tzoffset = 0, Dictionary<int, Dictionary<string, string>> versionProperties = null, FileType fileType = FileType.Word, bool sortingAsPerXML = true, bool isVirtualEntityLinkedWITypeRevBased = false)
        {
            DebugLogger.LogStart("SmartReportUtility", "GenerateSmartReportDatasource");
            // An empty server element list is only logged. Processing continues, unlike
            // GenerateSmartReportDatasourceOnRevisionId, which returns null in the same case.
            if (serverElements == null || serverElements.Count == 0)
            {
                DebugLogger.LogDebug("No server element found.");
                DebugLogger.LogDebug("SmartReportUtility.GetSmartReportDatasource: End");
            }

            // This call sits outside the try block, so a missing report file or an engine failure
            // in the list constructor propagates to the caller instead of being logged.
            mWiXmlHierarchy = GetWorkItemHirarchyFromXMLReportPart(reportFilePath);
            if (mWiXmlHierarchy == null || mWiXmlHierarchy.Count == 0)
            {
                DebugLogger.LogDebug("xml report part hiararchy is null.");
                DebugLogger.LogDebug("SmartReportUtility.GetSmartReportDatasource: End");
                return null;
            }

            SmartReportDataSource retSmartReportHierarchy = null;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            try
            {
                // Sorting by ID happens only when no explicit work item list is given and
                // isApplySorting is true. An explicit list is never re-sorted, whatever the flag
                // says.
                bool isSorting = workItemInfos == null || workItemInfos.Count == 0;
                if (isSorting == true && isApplySorting == false)
                {
                    isSorting = false;
                }

                // The per-run fields are cleared before GenerateSmartReportHierarchy runs, so
                // nothing from an earlier call on the same instance is reused.
                // mIsReportForRevisionWIIds is false here and true in the revision-based variant.
                this.mDefaultWorkItemURL = defaultWorkItemURL;
                mTestCaseDetails = null;
                mVirtualEntityLinkedWI = null;
                this.mVirtualEntityWILinkInfo = null;
                mSmartReportServerElements = null;
                mSharedStepsDetail = null;
                this.mIsVirtualEntityWIExist = false;
                this.mIsReportForRevisionWIIds = false;
                this.mIsVirtualEntityLinkedWITypeRevBased = isVirtualEntityLinkedWITypeRevBased;
                // The revision flag is passed as false, and the optional arguments pass straight
                // through.
                retSmartReportHierarchy = GenerateSmartReportHierarchy(serverElements, mWiXmlHierarchy, workItemInfos, isSorting, false, configField, tzoffset, versionProperties, fileType, sortingAsPerXML);

                // sorting by workitem idd
                if (isSorting == true && retSmartReportHierarchy != null && retSmartReportHierarchy.Count > 0)
                {
                    // This sorts ascending by WorkItemId, for example 42, 7, 19 becomes 7, 19, 42.
                    retSmartReportHierarchy.Sort(delegate (SmartReportData d1, SmartReportData d2) { return d1.WorkItemId.CompareTo(d2.WorkItemId); });
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. The caller gets null if hierarchy
                // generation threw, or unsorted data if only the sort failed.
                DebugLogger.LogError(ex);
            }

            sw.Stop();
            // These are elapsed components, so 65.25 seconds logs as 1min:5sec:250mil, unlike
            // SFGetHtml, which logs total milliseconds.
            DebugLogger.LogDebug(string.Format("Time taken to get SmartReportDatasource is : {0}min:{1}sec:{2}mil", sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds));

            DebugLogger.LogEnd("SmartReportUtility", "GenerateSmartReportDatasource");
            return retSmartReportHierarchy;
        }

        /// <summary>
        /// Generate smart report table horizontal detail
        /// </summary>
        /// <param name="serverElements">server elements</param>
        /// <param name="smartReportParamCol">report param</param>
        /// <param name="isApplySorting">is apply sorting.</param>
        /// <param name="tzoffset">timezone offset</param>
        /// <returns>return sr report table data</returns>
        public SmartReportDataSource GenerateSmartReportDatasourceOnRevisionId(List<IServerElement> serverElements, SmartReportParamCollection smartReportParamCol, bool isApplySorting, float tzoffset = 0)
        {
            DebugLogger.LogStart("SmartReportUtility", "GenerateSmartReportDatasourceOnRevisionId");
            if (serverElements == null || serverElements.Count == 0)
            {
                DebugLogger.LogDebug("No server element found.");
                DebugLogger.LogDebug("SmartReportUtility.GenerateSmartReportDatasourceOnRevisionId: End");
                // Unlike GenerateSmartReportDatasource, missing server elements end the call with
                // null.
                return null;
            }

            if (smartReportParamCol == null || smartReportParamCol.AllWorkItemIDs == null || smartReportParamCol.AllWorkItemIDs.Count == 0)
            {
                DebugLogger.LogDebug("smart report param is null.");
                DebugLogger.LogDebug("SmartReportUtility.GenerateSmartReportDatasourceOnRevisionId: End");
                return null;
            }

            // The report path comes from the parameter collection. As in the other entry point,
            // file errors here are not inside the try block.
            mWiXmlHierarchy = GetWorkItemHirarchyFromXMLReportPart(smartReportParamCol.ReportFilePath);
            if (mWiXmlHierarchy == null || mWiXmlHierarchy.Count == 0)
            {
                DebugLogger.LogDebug("xml report part hiararchy is null.");
                DebugLogger.LogDebug("SmartReportUtility.GenerateSmartReportDatasourceOnRevisionId: End");
                return null;
            }

            List<SmartReportParam> workItemInfos = smartReportParamCol.WorkItemList;
            SmartReportDataSource retSmartReportHierarchy = null;
            // The stopwatch is started only just before GetLinksStructureInfo and restarted after
            // it, so the final log at the end measures hierarchy generation and sorting alone. If
            // an exception occurs before the start, it logs zero.
            Stopwatch sw = new Stopwatch();
            try
            {
                bool isSorting = workItemInfos == null || workItemInfos.Count == 0;
                if (isSorting == true && isApplySorting == false)
                {
                    isSorting = false;
                }

                mDefaultWorkItemURL = smartReportParamCol.DefaultWorkItemURL;
                mTestCaseDetails = null;
                mVirtualEntityLinkedWI = null;
                this.mVirtualEntityWILinkInfo = null;
                mSmartReportServerElements = null;
                mSharedStepsDetail = null;
                this.mIsVirtualEntityWIExist = false;
                this.mIsReportForRevisionWIIds = true;
                bool applyLinkTypeFilter = true;
                // Index 0 is present because an empty hierarchy has already returned. Only the
                // first top-level XML item decides the filter: when it configures link types,
                // IsDefaultLinkDefinedOnly decides; otherwise the filter is always applied.
                if (mWiXmlHierarchy[0].isConfigLinkType == true)
                {
                    applyLinkTypeFilter = this.IsDefaultLinkDefinedOnly(mWiXmlHierarchy, SmartReportServerElementHierarchy.CONST_LINKTYPE_CHILD_REFERENCE, false);
                }
                else
                {
                    applyLinkTypeFilter = true;
                }

                sw.Start();
                // The link info is stored in mWiLinkTypeInfoDic before
                // GenerateSmartReportHierarchy runs. GenerateSmartReportDatasource neither sets
                // nor clears this field.
                mWiLinkTypeInfoDic = this.GetLinksStructureInfo(smartReportParamCol, serverElements, applyLinkTypeFilter);

                sw.Stop();
                Utility.Log(LogLevel.Debug, string.Format("Time taken From GetLinksStructureInfo is: {0}min:{1}sec:{2}mil", sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds));
                sw.Restart();

                // configField is null here, and versionProperties, fileType and sortingAsPerXML
                // keep their defaults: none, Word and true.
                retSmartReportHierarchy = GenerateSmartReportHierarchy(serverElements, mWiXmlHierarchy, workItemInfos, isSorting, mIsReportForRevisionWIIds, null, tzoffset);

                // sorting by workitem idd
                if (isSorting == true && retSmartReportHierarchy != null && retSmartReportHierarchy.Count > 0)
                {
                    retSmartReportHierarchy.Sort(delegate (SmartReportData d1, SmartReportData d2) { return d1.WorkItemId.CompareTo(d2.WorkItemId); });
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            sw.Stop();
            DebugLogger.LogDebug(string.Format("Time taken to get SmartReportDatasource is : {0}min:{1}sec:{2}mil", sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds));

            DebugLogger.LogEnd("SmartReportUtility", "GenerateSmartReportDatasourceOnRevisionId");
            return retSmartReportHierarchy;
        }

        /// <summary>
        /// Get work item details
        /// </summary>
        /// <param name="smartreportHierarchy">smart report hirarchy</param>
        /// <param name="workItemInfos">work item param</param>
        /// <param name="wiIds">work item ids details</param>
        private void GetWorkitemIdDetails(SmartReportServerElementHierarchy smartreportHierarchy, List<SmartReportParam> workItemInfos, ref Dictionary<int, Tuple<int, int>> wiIds)
        {
            // Returns without changes when there is no hierarchy, no revision-based parent IDs or
            // no params, and also whenever update-based parent IDs are present.
            if (smartreportHierarchy == null || smartreportHierarchy.AllVirtualEntityLinkedWIRevParentIDs == null || smartreportHierarchy.AllVirtualEntityLinkedWIRevParentIDs.Count == 0 || workItemInfos == null || workItemInfos.Count == 0 || (smartreportHierarchy.AllVirtualEntityLinkedWIUpdateParentIDs != null && smartreportHierarchy.AllVirtualEntityLinkedWIUpdateParentIDs.Count > 0))
            {
                return;
            }

            SmartReportParam rparam = null;

            foreach (KeyValuePair<int, int> tupleIds in smartreportHierarchy.AllVirtualEntityLinkedWIRevParentIDs)
            {
                // Takes the first param that matches both the ID and the revision and has a
                // positive update ID. Example: a revision parent 101 at revision 3 with a param
                // (101, 3, update 7) gives wiIds[101] = (3, 7), while a param with update ID 0 is
                // ignored.
                rparam = workItemInfos.FirstOrDefault(x => x.WorkItemId == tupleIds.Key && x.WorkItemRevisionId == tupleIds.Value && x.WorkItemUpdateId > 0);
                if (rparam is not null)
                {
                    // Dictionary.Add throws ArgumentException if wiIds already holds this ID, and
                    // nothing in this method catches it.
                    wiIds.Add(tupleIds.Key, Tuple.Create(tupleIds.Value, rparam.WorkItemUpdateId));
                }
            }
        }

        #endregion Public Functions

        #region Report generate Methods

        /// <summary>
        /// Generate report file depending on supplied format
        /// </summary>
        /// <param name="smartReportDataSource">smart report datasource object</param>
        /// <param name="module">requested module type information</param>
        /// <param name="reportPath">report config file path</param>
        /// <param name="cssPath">css file path</param>
        /// <param name="onlyBodyHtml">isbodyHtmlonly</param>
        /// <param name="responseSignature">The Review Report ApprovalSignature</param>
        /// <param name="addSignature">if set to <c>true</c> [add signature].</param>
        /// <param name="serverElements">The server elements.</param>
        /// <returns>Returns the Aspose Converted HTML.</returns>
        public string GetSmartReportHtmlFormat(SmartReportDataSource smartReportDataSource, FileType module, string reportPath, string cssPath, bool onlyBodyHtml = false, torneTo.Web.Common.ReviewReportApprovalSignature responseSignature = null, bool addSignature = false, List<IServerElement> serverElements = null)
        {
            DebugLogger.LogDebug("SmartReportUtility.GetSmartReportHtmlFormat: Start");
            string retHtml = string.Empty;

            if (smartReportDataSource != null)
            {
                // A null data source is not an error. An empty string is passed on as the report
                // data instead.
                retHtml = CommonUtility.Serialize(smartReportDataSource);
            }

            retHtml = this.GetSmartReportHtmlFormat(retHtml, module, reportPath, cssPath, onlyBodyHtml);

            // A signature is added only when the flag is set and a signature object is supplied.
            // AddSignature receives the original data source object, not the serialized text.
            if (addSignature is true && responseSignature is not null)
            {
                retHtml = this.AddSignature(retHtml, responseSignature, smartReportDataSource, serverElements);
            }

            DebugLogger.LogDebug("SmartReportUtility.GetSmartReportHtmlFormat: End");
            return retHtml;
        }

        /// <summary>
        /// Add Signature to the Review Report
        /// </summary>
        /// <param name="datasourc">The Complete HTML</param>
        /// <param name="responseSignature">Review Report ApprovalSignature</param>
        /// <param name="smartReportDataSource">smart report datasource object</param>
        /// <param name="serverElements">The server elements.</param>
        /// <returns>Returns the signed HTML</returns>
        public string AddSignature(string datasourc, torneTo.Web.Common.ReviewReportApprovalSignature responseSignature, SmartReportDataSource smartReportDataSource, List<IServerElement> serverElements)
        {
            string signature = string.Empty;
            DebugLogger.LogStart("SmartReportUtility", "AddSignature");

            try
            {
                // The license is set after the document is constructed but before
                // AddApprovalSignature adds content to it.
                Document doc = new Document();

                // Setting Aspose License
                BalCommonUtility.SetAsposeLicense();

                // Create a document and add needed shapes in it
                BalCommonUtility.AddApprovalSignature(doc, responseSignature, smartReportDataSource, serverElements);

                HtmlSaveOptions saveOptions = new HtmlSaveOptions(SaveFormat.Html);
                // Images are embedded as base64, so the signature markup needs no separate image
                // files once inserted into the report.
                saveOptions.ExportImagesAsBase64 = true;
                saveOptions.PrettyFormat = true;
                saveOptions.ExportOriginalUrlForLinkedImages = true;
                saveOptions.ExportRoundtripInformation = false;

                using (MemoryStream stream = new MemoryStream())
                {
                    doc.Save(stream, saveOptions);

                    // GetBuffer returns the whole backing array, which can be longer than the data
                    // written, so only Length bytes are decoded.
                    signature = Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length);
                }

                // Characters ahead of the first '<' are removed one at a time. If there is no '<'
                // at all, the signature ends up empty.
                while (signature.Length > 0 && signature[0] != '<')
                {
                    signature = signature.Substring(1);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level only, and the report is still returned, with
                // whatever signature text was produced before the failure.
                DebugLogger.LogDebug(ex);
            }

            // The signature is inserted before every "</body>" occurrence. The match is
            // case-sensitive, so HTML without that exact lowercase tag, such as some body-only
            // output, gets no signature.
            datasourc = datasourc.Replace("</body>", signature + "</body>");
            DebugLogger.LogEnd("SmartReportUtility", "AddSignature");
            return datasourc;
        }

        /// <summary>
        /// Generate report file depending on supplied format
        /// </summary>
        /// <param name="smartReportData">smart report data</param>
        /// <param name="module">requested module type information</param>
        /// <param name="reportPath">report config file path</param>
        /// <param name="cssPath">css file path</param>
        /// <param name="onlyBodyHtml">is only body html</param>
        /// <returns>converted html</returns>
        public string GetSmartReportHtmlFormat(string smartReportData, FileType module, string reportPath, string cssPath, bool onlyBodyHtml = false)
        {
            DebugLogger.LogDebug("SmartReportUtility.GetSmartReportHtmlFormat: Start");

            bool isValidSchema = false;
            string retHtml = string.Empty;

            // The path is resolved as in the other entry points, but here the workspace path is
            // checked inside the try block, so a missing file turns into a web fault.
            reportPath = GetValidExtentionedFilePath(reportPath, ConfigurationItem.Xml);

            if (!File.Exists(reportPath))
            {
                reportPath = Path.Combine(CommonUtility.WorkspaceFolder, reportPath);
            }

            try
            {
                if (!File.Exists(reportPath))
                {
                    // This FileNotFoundException is caught below and mapped to the
                    // ItemDoesnotExists status.
                    throw new FileNotFoundException("File not found.", reportPath);
                }

                string xmlBuffer = File.ReadAllText(reportPath);
                string cssData = string.Empty;

                // An invalid configuration skips rendering without throwing. The check after the
                // try block then raises the 400 fault, so invalid XML never reaches the catch
                // mapping.
                isValidSchema = this.SFValidateXML(xmlBuffer);
                if (isValidSchema == true)
                {
                    // The CSS path gets the CSS extension and the same workspace fallback. When
                    // CheckSmartReportCssFileExist is false, cssData stays empty and the HTML is
                    // rendered without styles.
                    string cssConfPath = GetValidExtentionedFilePath(cssPath, ConfigurationItem.Css);
                    if (!File.Exists(cssConfPath))
                    {
                        cssConfPath = Path.Combine(CommonUtility.WorkspaceFolder, cssConfPath);
                    }

                    if (this.CheckSmartReportCssFileExist(cssConfPath) == true)
                    {
                        // Path.Combine returns cssConfPath unchanged when it is rooted, so the
                        // central folder prefix only affects relative CSS paths.
                        cssData = File.ReadAllText(Path.Combine(GetCssCentralFolderPath, cssConfPath));
                    }

                    // SFGetHtml rethrows engine errors, and the catch below maps them to status
                    // 132, "Internal Error."
                    retHtml = this.SFGetHtml(xmlBuffer, smartReportData, cssData, onlyBodyHtml);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                ExceptionDetails exceptionDetails = new ExceptionDetails();
                // Access errors are matched either directly or as the inner exception and get
                // status 28. ArgumentNullException and FileNotFoundException are matched only
                // directly.
                if (ex is UnauthorizedAccessException || ex.InnerException is UnauthorizedAccessException)
                {
                    // When an inner exception exists, the same exception object is logged a second
                    // time.
                    if (ex.InnerException != null)
                    {
                        DebugLogger.LogError(ex);
                    }

                    exceptionDetails.Details = "User doesnot have rights to access the file.";
                    exceptionDetails.Status = 28;
                }
                else if (ex is ArgumentNullException || ex is FileNotFoundException)
                {
                    if (ex.InnerException != null)
                    {
                        DebugLogger.LogError(ex);
                    }

                    exceptionDetails.Details = "File doesnot exist on server.";
                    exceptionDetails.Status = (int)WAStatusCode.ItemDoesnotExists;
                }
                else
                {
                    // Every other exception, including rendering failures, is reported with status
                    // 132.
                    exceptionDetails.Details = "Internal Error.";
                    exceptionDetails.Status = 132;
                }

                DebugLogger.LogDebug(exceptionDetails);
                // Every caught error is sent with HTTP 404, whichever status code was chosen
                // above.
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.NotFound);
            }

            // Reached only when no exception occurred, so false here means the XML failed
            // validation, reported with status 162 and HTTP 400.
            if (isValidSchema == false)
            {
                ExceptionDetails exceptionDetails = new ExceptionDetails()
                {
                    Details = "config file is invalid.",
                    Status = 162
                };

                DebugLogger.LogDebug(exceptionDetails);
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.BadRequest);
            }

            DebugLogger.LogDebug("SmartReportUtility.GetSmartReportHtmlFormat: End");
            return retHtml;
        }

        /// <summary>
        /// Get the configuration files list depending on the module.
        /// </summary>
        /// <param name="module">requested module type information</param>
        /// <param name="item">requested configuration items type</param>
        /// <returns>smart report config list file path</returns>
        public SmartReportConfiguration GetSmartReportConfigurationFiles(FileType module, ConfigurationItem item)
        {
            DebugLogger.LogDebug("SmartReportUtility.GetSmartReportConfigurationFiles: Start");
            SmartReportConfiguration result = new SmartReportConfiguration();

            //Get All the config or Css files depending upon the configurationItem.
            List<string> files = GetSmartReportFilesPath(module, item);
            // The file list is fetched for every item type. Xml and Css each fill their own pair
            // of fields, and any other type returns an empty configuration.
            if (item == ConfigurationItem.Xml)
            {
                result.XmlFiles = files;
                result.OtherXmlFiles = GetAllOtherSmartReportFiles(module, item);
            }
            else if (item == ConfigurationItem.Css)
            {
                result.CssFiles = files;
                // Dependency info is built from the same CSS list that is returned in CssFiles.
                result.CssFilesDependantInfo = GetAllCssFileDependantInfo(module, files);
            }

            DebugLogger.LogDebug("SmartReportUtility.GetSmartReportConfigurationFiles: End");
            return result;
        }

        #endregion

        /// <summary>
        /// Link info lists keyed by int, assigned in GenerateSmartReportDatasourceOnRevisionId from
        /// GetLinksStructureInfo before the hierarchy is generated.
        /// </summary>
        private Dictionary<int, List<LinkInfo>> mWiLinkTypeInfoDic;

        /// <summary>
        /// cached smart report datasource
        /// </summary>
        private SmartReportDataSource cachedDataSource;
    }
}
