/*
 * Turns the test runs handed down by a parent fetcher into "Test Results" virtual work items. Each
 * item carries a flat list of named properties built from test case results that are fetched in
 * one batch for all runs. Fetch splits the parent data into runs and other models, filters results
 * by test configuration when the definition asks for it, links each accepted result under its run,
 * and then adds failed, blocked and build totals to the run. When suite models are present, it
 * records each run's suite and uses UpdateModel to hang runs beneath matching suite models. The
 * shared VirtualDataCache carries configuration ids, last step comments and the raw results
 * between this fetcher and others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Integration.TFS.TFS2017.Implementation;
using Integration.TFS.Utility;
using Microsoft.TeamFoundation.TestManagement.WebApi;

namespace Integration.TFS.TFS2017.Classes
{
    /// <summary>
    /// Fetcher for test case results. Its own state is the definition that decides which optional
    /// data is gathered, the project gateway used for every server call, and the child definitions.
    /// ParentFetcher, Children, ParentData and ChildData are plain properties set from outside,
    /// except that Fetch overwrites ParentFetcher whenever it is given a non-null one.
    /// </summary>
    class VTestResultsFetcher : IVirtualWorkItemFetcher
    {
        /// <summary>
        /// Its VProperties decide whether result attachments are fetched, and its TestConfigs drive
        /// configuration filtering. Fetch re-sorts TestConfigs in place, so the caller sees the
        /// sorted list afterwards.
        /// </summary>
        private VirtualWorkItemDefinition definition;
        /// <summary>
        /// Gateway for every server lookup used here: results, result and run attachments,
        /// configuration models, configuration names and user display names.
        /// </summary>
        private WIProject _wiProject;
        private List<VirtualWorkItemDefinition> _children;

        /// <summary>
        /// Outcome strings are compared by exact, case-sensitive equality against result and step
        /// outcomes. Any other spelling or value is not counted in the matching counter.
        /// </summary>
        private const string constFailed = "Failed";
        private const string constBlocked = "Blocked";
        private const string constUnspecified = "Unspecified";
        private const string constPassed = "Passed";
        /// <summary>
        /// "Attachment" is both a property name written on items and the key looked up in the
        /// VProperties of this definition and of the parent fetcher's definition.
        /// </summary>
        private const string constResultAttachment = "Result Attachment";
        private const string constAttachment = "Attachment";

        public VirtualWorkItemDefinition Definition
        {
            get
            {
                return definition;
            }
            set
            {
                definition = value;
            }
        }

        /// <summary>
        /// Stores the three references as given, so the children list and the definition stay
        /// shared with the caller.
        /// </summary>
        public VTestResultsFetcher(VirtualWorkItemDefinition definition, WIProject wiProject, List<VirtualWorkItemDefinition> children)
        {
            this.definition = definition;
            this._wiProject = wiProject;
            this._children = children;
        }
        public List<VirtualWorkItemDefinition> ChildrenDefinition
        {
            get
            {
                return _children;
            }
            set
            {
                _children = value;
            }
        }

        /// <summary>
        /// Returns one of three things: the incoming runs with their results linked beneath them,
        /// the model tree with runs attached under suites, or an empty list. The empty list comes
        /// back when parentData is null, or when a step outside the per-run and per-result loops
        /// throws, because the outer catch only logs and items is assigned only at the very end.
        /// Nested try blocks keep failures local: a bad result skips that result, and a bad run
        /// skips that run's totals.
        /// </summary>
        public List<VirtualWorkItem> Fetch(Utility.VirtualDataCache virtualData, IVirtualWorkItemFetcher parentFetcher, List<IVirtualWorkItemFetcher> childernFetcher, object parentData, object childData, 
            Random random, DateTimePatternInfo dateTimePatternInfo)
        {
            // The start ticks are kept only to log the elapsed time just before returning.
            DebugLogger.LogStart(GetType().Name, MethodBase.GetCurrentMethod().Name);
            var maxDebug = DateTime.Now.Ticks;
            List<VirtualWorkItem> items = new List<VirtualWorkItem>();

            try
            {
                // A null parentFetcher keeps whatever ParentFetcher was set earlier, so
                // ParentFetcher must already be set for the grandparent check below to work.
                if (parentFetcher != null)
                {
                    ParentFetcher = parentFetcher;
                }

                if (parentData != null)
                {
                    List<VirtualWorkItem> testRuns = new List<VirtualWorkItem>();
                    List<VirtualWorkItem> models = new List<VirtualWorkItem>();

                    // When the parent has no parent of its own, parentData is taken directly as
                    // the run list and models stays empty, so the final branch returns those runs.
                    // Otherwise the data is used only when Validation confirms the parent is a
                    // test run fetcher with a test suite fetcher somewhere above it. If that check
                    // fails, both lists stay empty and an empty list is returned.
                    if (ParentFetcher.ParentFetcher == null)
                    {
                        // The as cast yields null for any other data type. That null is logged
                        // further down and produces no results.
                        testRuns = parentData as List<VirtualWorkItem>;
                    }
                    else
                    {
                        var isValid = Validation(ParentFetcher);

                        if (isValid)
                        {
                            var items1 = parentData as List<VirtualWorkItem>;

                            if (items1 == null)
                            {
                                DebugLogger.LogError("items == null");
                            }
                            else
                            {
                                // The mixed list is split by the exact VType text "Test Run". Runs
                                // get results attached, and everything else is treated as a model
                                // that may receive runs later.
                                testRuns = items1.Select(x => x).Where(x => x.VType == "Test Run").ToList();
                                models = items1.Select(x => x).Where(x => x.VType != "Test Run").ToList();
                            }
                        }
                    }

                    // Maps a run id to the suite id of the first result in that run that has a
                    // suite, so each run has at most one entry. runIds lists the same run ids in
                    // insertion order and is used later for the run attachment lookup.
                    Dictionary<int, int> dictionaryRunSuite = new Dictionary<int, int>();
                    List<int> runIds = new List<int>();

                    if (testRuns == null)
                    {
                        DebugLogger.LogError("testRuns == null");
                    }
                    else
                    {
                        DebugLogger.LogInfo("testRuns.Count: " + testRuns.Count);

                        if (testRuns.Count > 0)
                        {
                            // Both searches walk the whole child fetcher tree, not only direct
                            // children. Passing null data means nothing is written onto the
                            // fetchers that are found.
                            bool hasAttachment = CheckChildrenHasType(childernFetcher, VType.Attachment, null);
                            bool hasLastComment = CheckChildrenHasType(childernFetcher, VType.LastStepRunComment, null);

                            List<TestConfigurationInfo> configs = _wiProject.TestConfiguration;
                            // Iterations and Point are requested in every branch. WorkItems is
                            // added only when a last step comment fetcher exists, because the
                            // attachment check alone leaves the default unchanged. Example: an
                            // attachment child only gives Iterations|Point, while a comment child,
                            // with or without attachments, gives Iterations|WorkItems|Point.
                            ResultDetails resultDetails = ResultDetails.Iterations | ResultDetails.Point;

                            if (hasAttachment && hasLastComment)
                            {
                                resultDetails = ResultDetails.Iterations | ResultDetails.WorkItems | ResultDetails.Point;
                            }
                            else
                            {
                                if (hasAttachment)
                                {
                                    resultDetails = ResultDetails.Iterations | ResultDetails.Point;
                                }

                                if (hasLastComment)
                                {
                                    resultDetails = ResultDetails.Iterations | ResultDetails.WorkItems | ResultDetails.Point;
                                }
                            }


                            List<int> testRunIds = new List<int>();

                            // Run ids are parsed from their text Id. A non-numeric Id throws a
                            // FormatException, which ends the whole fetch through the outer catch.
                            foreach (var run in testRuns)
                            {
                                testRunIds.Add(Convert.ToInt32(run.Id));
                            }

                            // A single batch call covers all runs. The results are grouped per run
                            // further down by matching TestRun.Id.
                            var caseResults = _wiProject.GetTestResultsByRunIds(testRunIds, resultDetails);

                            // Holds pairs of run id and result id, which are the keys for the
                            // batch attachment request.
                            List<Tuple<int, int>> runAttachmentIds = new List<Tuple<int, int>>();

                            // Stays empty unless the definition lists the Attachment property. In
                            // that case GetTestResultAttachment yields an empty string for every
                            // result.
                            var attachments = new List<Tuple<int, int, List<TestAttachment>>>();

                            // Get test cases result attachments
                            if (definition.VProperties.Contains(constAttachment))
                            {
                                // Only results that have a TestRun contribute a pair, and the
                                // server is called only when at least one pair exists.
                                if (caseResults != null)
                                {
                                    foreach (var result in caseResults)
                                    {
                                        if (result != null && result.TestRun != null)
                                        {
                                            runAttachmentIds.Add(new Tuple<int, int>(Convert.ToInt32(result.TestRun.Id), result.Id));
                                        }
                                    }

                                    if (runAttachmentIds.Count > 0)
                                    {
                                        attachments = _wiProject.GetTestResultAttachments(runAttachmentIds);
                                    }
                                }
                            }

                            if (caseResults != null)
                            {
                                bool isOldTestId = false;

                                // The project's configuration ids are fetched once and cached in
                                // ascending order in the shared VirtualDataCache. Later fetches
                                // that share the cache reuse them without another server call.
                                if (virtualData.ProjectTestConfigurationIds == null)
                                {
                                    var configsModels = _wiProject.GetTestConfigurationModels();
                                    var allConfigsIds = configsModels.Select(x => x.Id).ToList();
                                    virtualData.ProjectTestConfigurationIds = allConfigsIds.OrderBy(x => x).ToList();
                                }

                                // isOldTestId becomes true only when the definition lists
                                // configurations and that list differs from the project's full
                                // set. Example: project ids {1,2,5} against definition {2,5} sets
                                // it, so filtering applies. A definition of {1,2,5} leaves it
                                // false, and every result is kept.
                                if (definition.TestConfigs != null && definition.TestConfigs.Count > 0 && virtualData.ProjectTestConfigurationIds.Count > 0)
                                {
                                    // Sorting both lists in ascending order makes SequenceEqual a
                                    // set-style comparison, but duplicates still count: {2,2}
                                    // differs from {2}.
                                    definition.TestConfigs = definition.TestConfigs.OrderBy(x => x).ToList();
                                    var isEqual = virtualData.ProjectTestConfigurationIds.SequenceEqual(definition.TestConfigs);

                                    if (!isEqual)
                                    {
                                        isOldTestId = true;
                                    }
                                }

                                foreach (var run in testRuns)
                                {
                                    try
                                    {
                                        if (run.Id == null)
                                        {
                                            DebugLogger.LogError("run.Id == null");
                                            continue;
                                        }

                                        // warnings counts results with outcome Failed, and blocked
                                        // counts those with Blocked, across every result of the
                                        // run, including results dropped by the configuration
                                        // filter. buildName is per run and keeps the last
                                        // non-empty build name seen, so a result without a build
                                        // carries the previous result's name.
                                        int warnings = 0, blocked = 0;
                                        string buildName = string.Empty;

                                        // Run ids are matched as strings, so "5" and "05" do not
                                        // match. FindAll returns a list that is empty when nothing
                                        // matches.
                                        List<TestCaseResult> results = caseResults.FindAll(x => x.TestRun != null && !string.IsNullOrEmpty(x.TestRun.Id) && x.TestRun.Id == run.Id);

                                        if (results == null)
                                        {
                                            DebugLogger.LogError("caseResults == null");
                                            continue;
                                        }
                                        
                                        foreach (var result in results)
                                        {
                                            try
                                            {
                                                if (models == null)
                                                {
                                                    DebugLogger.LogError("models == null");
                                                    continue;
                                                }

                                                if (result == null)
                                                {
                                                    DebugLogger.LogError("result == null");
                                                    continue;
                                                }

                                                int newRunId = 0;

                                                if (result.TestSuite == null)
                                                {
                                                    DebugLogger.LogInfo("result.TestSuite == null");
                                                }
                                                // newRunId is only non-zero for the first result of
                                                // each run that has a suite.
                                                if (result.TestSuite != null && result.TestSuite.Id != null && !dictionaryRunSuite.Keys.Contains(Convert.ToInt32(run.Id)))
                                                {
                                                   newRunId = Convert.ToInt32(run.Id);

                                                    DebugLogger.LogInfo("run.Id: " + run.Id + ", TestSuite.Id: " + result.TestSuite.Id);
                                                    // The Keys check in the condition above ensures each
                                                    // run is added once, so Add never meets a duplicate
                                                    // key here.
                                                    dictionaryRunSuite.Add(newRunId, Convert.ToInt32(result.TestSuite.Id));
                                                    runIds.Add(newRunId);
                                                }

                                                // isValid stays true unless all of these hold: a
                                                // configuration name is found, the definition lists
                                                // configurations that differ from the project's set,
                                                // and the result has a non-empty configuration id
                                                // that is not among them.
                                                bool isValid = true;
                                                string configurationName = string.Empty;

                                                if (result.Configuration == null)
                                                {
                                                    DebugLogger.LogInfo("result.Configuration == null");
                                                }
                                                if (result.Configuration != null)
                                                {
                                                    // When the result carries only a configuration id,
                                                    // the name is looked up in the project's
                                                    // configuration list by comparing the id as text. If
                                                    // nothing matches, the name stays empty and the
                                                    // result is kept without filtering.
                                                    if (string.IsNullOrEmpty(result.Configuration.Name))
                                                    {
                                                        if (!string.IsNullOrEmpty(result.Configuration.Id))
                                                        {
                                                            foreach (var config in configs)
                                                            {
                                                                if (config.id.ToString() == result.Configuration.Id)
                                                                {
                                                                    configurationName = config.configurationName;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        configurationName = result.Configuration.Name;
                                                    }
                                                }

                                                if (string.IsNullOrEmpty(configurationName))
                                                {
                                                    DebugLogger.LogInfo("configurationName is null/empty");
                                                }
                                                else if (definition.TestConfigs != null)
                                                {
                                                    // A non-empty configurationName means
                                                    // result.Configuration is non-null, because the name
                                                    // is only set inside that branch. Reading
                                                    // Configuration.Id here therefore does not meet a
                                                    // null Configuration.
                                                    if (string.IsNullOrEmpty(result.Configuration.Id))
                                                    {
                                                        DebugLogger.LogInfo("string.IsNullOrEmpty(result.Configuration.Id)");
                                                    }
                                                    else if (definition.TestConfigs.Count > 0 && isOldTestId)
                                                    {
                                                        // The result is kept only if its configuration id
                                                        // parses to a listed one. Example: with TestConfigs
                                                        // {2,5}, id "5" stays valid, while id "1" is
                                                        // dropped, so no item is created and the run gets no
                                                        // link for that result.
                                                        isValid = false;
                                                        foreach (var config in definition.TestConfigs)
                                                        {
                                                            if (config == Convert.ToInt32(result.Configuration.Id))
                                                            {
                                                                isValid = true;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }

                                                if (isValid)
                                                {
                                                    VirtualWorkItem item = new VirtualWorkItem();
                                                    item.Id = result.Id.ToString();
                                                    // Uid is a random non-negative integer as text when
                                                    // a Random is supplied, and stays unset otherwise.
                                                    if(random != null)
                                                    {
                                                        item.Uid = random.Next().ToString();
                                                    }
                                                    item.VType = "Test Results";
                                                    item.Title = run.Title + " / " + result.TestCaseTitle;
                                                    // Three compact server states get spaces for
                                                    // display, and any other state passes through
                                                    // unchanged. The System.State property below still
                                                    // takes the raw server value.
                                                    if (result.State == "NotStarted")
                                                    {
                                                        item.State = "Not Started";
                                                    }
                                                    else if (result.State == "InProgress")
                                                    {
                                                        item.State = "In Progress";
                                                    }
                                                    else if (result.State == "NeedsInvestigation")
                                                    {
                                                        item.State = "Needs Investigation";
                                                    }
                                                    else
                                                    {
                                                        item.State = result.State;
                                                    }

                                                    // Run-by, last-updated-by and owner are each
                                                    // resolved to a display name through the project. A
                                                    // null reference or a failed lookup leaves the name
                                                    // as an empty string.
                                                    string runBy = string.Empty;

                                                    if (result.RunBy == null)
                                                    {
                                                        DebugLogger.LogDebug("result.RunBy == null");
                                                    }
                                                    else
                                                    {
                                                        if (result.RunBy != null)
                                                        {
                                                            TfsUserInfo tempUser;

                                                            if (_wiProject.GetTfsUserByWIFieldProperty(result.RunBy, out tempUser))
                                                            {
                                                                runBy = tempUser.DisplayName;
                                                            }
                                                        }
                                                    }

                                                    string updatedBy = string.Empty;

                                                    if (result.LastUpdatedBy == null)
                                                    {
                                                        DebugLogger.LogError("result.LastUpdatedBy == null");
                                                    }
                                                    else
                                                    {
                                                        if (result.LastUpdatedBy != null)
                                                        {
                                                            TfsUserInfo tempUser;

                                                            if (_wiProject.GetTfsUserByWIFieldProperty(result.LastUpdatedBy, out tempUser))
                                                            {
                                                                updatedBy = tempUser.DisplayName;
                                                            }
                                                        }
                                                    }

                                                    string ownerName = string.Empty;

                                                    if (result.Owner == null)
                                                    {
                                                        DebugLogger.LogDebug("result.Owner == null");
                                                    }
                                                    else
                                                    {
                                                        if (result.Owner != null)
                                                        {
                                                            TfsUserInfo tempUser;

                                                            if (_wiProject.GetTfsUserByWIFieldProperty(result.Owner, out tempUser))
                                                            {
                                                                ownerName = tempUser.DisplayName;
                                                            }
                                                        }
                                                    }

                                                    // Each tuple holds a property name, a value and a
                                                    // field type name. populateProperties turns them
                                                    // into VirtualProperty objects in the same order, so
                                                    // the order of Add calls is the order of the item's
                                                    // properties.
                                                    var tuples = new List<Tuple<string, object, string>>();
                                                    tuples.Add(new Tuple<string, object, string>("System.Id", item.Id, WIFieldType.String.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("System.Title", item.Title, WIFieldType.String.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("System.State", result.State, WIFieldType.String.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("System.WorkItemType", item.VType, WIFieldType.String.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Config Name", configurationName, WIFieldType.String.ToString()));

                                                    // The result duration is in milliseconds. Example:
                                                    // 3,725,500 ms gives 3725.5 s, so hh is 1, mm is
                                                    // 125.5/60 truncated to 2, and ss is 5.5.
                                                    double durationds = result.DurationInMs / 1000d;
                                                    int hh = (int)(durationds / (60 * 60));
                                                    int mm = (int)(durationds % (60 * 60) / 60);
                                                    double ss = durationds % 60;

                                                    // Hours are unpadded and may exceed 24, minutes have
                                                    // two digits, and seconds keep three decimals
                                                    // without a leading zero. The example above gives
                                                    // "1:02:5.500".
                                                    string durationStamp = string.Format("{0}:{1}:{2}", hh.ToString("0"), mm.ToString("00"), ss.ToString("0.000"));
                                                    tuples.Add(new Tuple<string, object, string>("Outcome", result.Outcome, WIFieldType.String.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Owner", ownerName, WIFieldType.String.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Duration", durationStamp, WIFieldType.String.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Run By", runBy, WIFieldType.String.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Last Updated By", updatedBy, WIFieldType.String.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Last Updated Date", result.LastUpdatedDate, WIFieldType.DateTime.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Priority", result.Priority, WIFieldType.Integer.ToString()));

                                                    // Plan, suite, test case and point ids are added
                                                    // only when the source object exists, so the set of
                                                    // properties varies from result to result.
                                                    if (result.TestPlan == null)
                                                    {
                                                        DebugLogger.LogInfo("result.TestPlan == null");
                                                    }
                                                    else
                                                    {
                                                        tuples.Add(new Tuple<string, object, string>("Plan Id", result.TestPlan.Id, WIFieldType.String.ToString()));
                                                    }

                                                    if (result.TestSuite != null)
                                                    {
                                                        tuples.Add(new Tuple<string, object, string>("Suite Id", result.TestSuite.Id, WIFieldType.String.ToString()));
                                                    }

                                                    if (result.TestCase == null)
                                                    {
                                                        DebugLogger.LogInfo("result.TestCase == null");
                                                    }
                                                    else
                                                    {
                                                        tuples.Add(new Tuple<string, object, string>("Test Case Id", result.TestCase.Id, WIFieldType.String.ToString()));
                                                    }

                                                    if (result.TestPoint == null)
                                                    {
                                                        DebugLogger.LogInfo("result.TestPoint == null");
                                                    }
                                                    else
                                                    {
                                                        tuples.Add(new Tuple<string, object, string>("Test Point Id", result.TestPoint.Id, WIFieldType.String.ToString()));
                                                    }

                                                    // Comment is typed as Html, and populateProperties
                                                    // also flags it as HTML by name.
                                                    tuples.Add(new Tuple<string, object, string>("Comment", result.Comment, WIFieldType.Html.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Failure Type", result.FailureType, WIFieldType.String.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Resolution", result.ResolutionState, WIFieldType.String.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Completed Date", result.CompletedDate, WIFieldType.DateTime.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Created Date", result.CreatedDate, WIFieldType.DateTime.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Start Date", result.StartedDate, WIFieldType.DateTime.ToString()));

                                                    // These counters are per result and are summed over
                                                    // all of the result's iterations. They stay zero
                                                    // when no iteration details come back.
                                                    int totalSteps = 0, pass = 0, failed = 0, unspecified = 0;
                                                    string json = string.Empty;

                                                    List<Tuple<string, string>> details = new List<Tuple<string, string>>();

                                                    // Without iteration details, no Test Parameters
                                                    // property is added, Details is an empty string, and
                                                    // no per-iteration attachment links or last step
                                                    // comments are produced.
                                                    if (result.IterationDetails != null)
                                                    {
                                                        int index = result.Url.IndexOf("/_api");
                                                        string temp = result.Url;

                                                        if (index > -1)
                                                        {
                                                            int pos = temp.IndexOf("dev.azure.com");

                                                            // URLs containing dev.azure.com use a template that
                                                            // also carries run, result and iteration ids. Other
                                                            // hosts use a template that needs only the
                                                            // attachment id.
                                                            if (pos > -1)
                                                            {
                                                                temp = string.Format("{0}/_api/_testresult/DownloadTestIterationAttachment?attachmentId=@attachmentId&runId=@runId&resultId=@resultId&iterationId=@iterationId", result.Url.Substring(0, index));
                                                            }
                                                            else
                                                            {

                                                                temp = string.Format("{0}/_api/_testresult/DownloadAttachment?attachmentId=@attachmentId", result.Url.Substring(0, index));
                                                            }
                                                        }

                                                        json = string.Empty;
                                                        // Clearing here keeps each result's Details scoped
                                                        // to its own iterations.
                                                        details.Clear();

                                                        // These hold the current iteration's values for the
                                                        // details list. attach is not reset per iteration,
                                                        // so an iteration without an Attachments list
                                                        // repeats the previous iteration's links in its
                                                        // details.
                                                        string id = string.Empty, outcome = string.Empty, startDate = string.Empty, duration = string.Empty, 
                                                            comment = string.Empty, attach = string.Empty, parameters = string.Empty;

                                                        // Collects each parameter name once, together with
                                                        // the distinct values seen across all iterations of
                                                        // this result.
                                                        List<Tuple<string, List<string>>> parameterList = new List<Tuple<string, List<string>>>();

                                                        foreach (var detail in result.IterationDetails)
                                                        {
                                                            comment = string.Empty;

                                                            if (!string.IsNullOrEmpty(detail.Comment))
                                                            {
                                                                // Each iteration with a comment adds its own "Detail
                                                                // Comments" property, so one item can carry several
                                                                // properties with that name.
                                                                tuples.Add(new Tuple<string, object, string>("Detail Comments", detail.Comment, WIFieldType.Html.ToString()));
                                                                comment = detail.Comment;
                                                            }

                                                            id = detail.Id.ToString();
                                                            outcome = detail.Outcome;

                                                            // The start date uses the supplied pattern when
                                                            // there is one. It falls back to the default
                                                            // DateTime text when no pattern is given or the
                                                            // pattern yields an empty string.
                                                            if(dateTimePatternInfo == null)
                                                            {
                                                                startDate = detail.StartedDate.ToString();
                                                            }
                                                            else
                                                            {
                                                                startDate = dateTimePatternInfo.GetFormattedDateTimePattern(detail.StartedDate);
                                                                if (string.IsNullOrEmpty(startDate))
                                                                {
                                                                    startDate = detail.StartedDate.ToString();
                                                                }
                                                            }

                                                            // The value is first divided by 10,000,000 and is
                                                            // kept only if the quotient is at least 0.1.
                                                            // Example: 25,000,000 gives 2.5 and is kept, while
                                                            // 500,000 gives 0.05, so the fallback divides by
                                                            // 1000 and yields 500.
                                                            double dura = detail.DurationInMs / 10000000d;

                                                            if (dura < 0.1)
                                                            {
                                                                dura = detail.DurationInMs / 1000d;
                                                            }

                                                            int hrs = (int)(dura / (60 * 60));
                                                            int mins = (int)(dura % (60 * 60) / 60);
                                                            double secs = dura % 60;

                                                            // Seconds are padded to two digits here, unlike the
                                                            // result-level duration. Example: 500 gives hrs 0,
                                                            // mins 08, secs 20, so the text is "0:08:20.000".
                                                            duration = string.Format("{0}:{1}:{2}", hrs.ToString("0"), mins.ToString("00"), secs.ToString("00.000"));

                                                            if (detail.Attachments != null)
                                                            {
                                                                string value = string.Empty;

                                                                for (int i = 0; i < detail.Attachments.Count; i++)
                                                                {
                                                                    // Only attachments with no ActionPath become links,
                                                                    // so attachments tied to a step path are left out of
                                                                    // the iteration's links.
                                                                    if (string.IsNullOrEmpty(detail.Attachments[i].ActionPath))
                                                                    {
                                                                        string tempContent = "<a target=\"_blank\" href='@url'>@name</a>";
                                                                        var attachment = detail.Attachments[i];

                                                                        // The run, result and iteration ids are substituted
                                                                        // into the URL before it is HTML-encoded.
                                                                        // @attachmentId is replaced only after the URL is
                                                                        // inserted, because that placeholder lives inside
                                                                        // the URL text. HtmlEncode leaves "@" and letters
                                                                        // intact, so the placeholder survives encoding.
                                                                        string url = temp.Replace("@runId", result.TestRun.Id);
                                                                        url = url.Replace("@resultId", result.Id.ToString());
                                                                        url = url.Replace("@iterationId", id);

                                                                        tempContent = tempContent.Replace("@url", WebUtility.HtmlEncode(url));
                                                                        tempContent = tempContent.Replace("@attachmentId", attachment.Id.ToString());
                                                                        tempContent = tempContent.Replace("@name", WebUtility.HtmlEncode(attachment.Name));

                                                                        // value starts empty, so a link added at position
                                                                        // zero goes in without a separator. Links at later
                                                                        // positions are prefixed with "<br>".
                                                                        if (i > 0 && detail.Attachments.Count > 1)
                                                                        {
                                                                            value = value + "<br>" + tempContent;
                                                                        }
                                                                        else
                                                                        {
                                                                            value += tempContent;
                                                                        }
                                                                    }
                                                                }

                                                                attach = value;

                                                                // A Result Attachment property is added for every
                                                                // iteration that has an Attachments list, even when
                                                                // none of the attachments qualified and the value is
                                                                // empty.
                                                                tuples.Add(new Tuple<string, object, string>(constResultAttachment, value, WIFieldType.Html.ToString()));
                                                            }

                                                            if (detail.ActionResults != null)
                                                            {
                                                                // Every step counts toward the total, but only
                                                                // Passed, Failed and Unspecified have their own
                                                                // counters. Example: 5 steps with 3 passed, 1 failed
                                                                // and 1 blocked give total 5, pass 3, failed 1 and
                                                                // unspecified 0.
                                                                totalSteps = totalSteps + detail.ActionResults.Count;

                                                                foreach (var steps in detail.ActionResults)
                                                                {
                                                                    if (steps.Outcome == constPassed) pass = pass + 1;
                                                                    else if (steps.Outcome == constFailed) failed = failed + 1;
                                                                    else if (steps.Outcome == constUnspecified) unspecified = unspecified + 1;
                                                                }

                                                                string lastRunComment = string.Empty;

                                                                if (detail.ActionResults.Count > 0)
                                                                {
                                                                    // The last step's error message is used as the
                                                                    // iteration's last run comment. A non-empty message
                                                                    // becomes a LastStepRunCommentInfo.
                                                                    lastRunComment = detail.ActionResults[detail.ActionResults.Count - 1].ErrorMessage;
                                                                }

                                                                if (!string.IsNullOrEmpty(lastRunComment))
                                                                {
                                                                    LastStepRunCommentInfo info = new LastStepRunCommentInfo();
                                                                    info.LastComment = lastRunComment;

                                                                    if (result.TestPoint != null)
                                                                    {
                                                                        info.PointId = result.TestPoint.Id;
                                                                    }
                                                                    if (result.TestSuite != null)
                                                                    {
                                                                        info.SuiteId = result.TestSuite.Id;
                                                                    }
                                                                    if (result.TestCase != null)
                                                                    {
                                                                        info.TestCaseId = result.TestCase.Id;
                                                                    }

                                                                    // The shared list is created lazily. Entries are
                                                                    // kept only when both suite and point are present,
                                                                    // because UpdateModel looks them up by suite id and
                                                                    // then by point id.
                                                                    if (virtualData.LastStepRunCommentInfos == null)
                                                                    {
                                                                        virtualData.LastStepRunCommentInfos = new List<LastStepRunCommentInfo>();
                                                                    }

                                                                    if (result.TestSuite != null && result.TestPoint != null)
                                                                    {
                                                                        virtualData.LastStepRunCommentInfos.Add(info);
                                                                    }
                                                                }
                                                            }

                                                            // Six key/value pairs are appended per iteration
                                                            // into one flat list. Two iterations therefore give
                                                            // twelve pairs in the Details JSON.
                                                            details.Add(new Tuple<string, string>("Id", id));
                                                            details.Add(new Tuple<string, string>("Outcome", outcome));
                                                            details.Add(new Tuple<string, string>("Start Date", startDate));
                                                            details.Add(new Tuple<string, string>("Duration", duration));
                                                            details.Add(new Tuple<string, string>("Comment", comment));
                                                            details.Add(new Tuple<string, string>(constAttachment, attach));

                                                            if (detail.Parameters != null)
                                                            {
                                                                foreach (var para in detail.Parameters)
                                                                {
                                                                    // Parameter values are merged by name. Adding a new
                                                                    // value removes the entry and appends it again,
                                                                    // which moves that name to the end of the list.
                                                                    // Example: iteration 1 {Browser: Chrome} and
                                                                    // iteration 2 {Browser: Edge, User: a} give Browser
                                                                    // [Chrome, Edge] and User [a].
                                                                    int tempIndex = parameterList.FindIndex(x => x.Item1 == para.ParameterName);
                                                                    
                                                                    if (tempIndex > -1)
                                                                    {
                                                                        var name = parameterList[tempIndex].Item1;
                                                                        var tempValue = parameterList[tempIndex].Item2;

                                                                        if (!tempValue.Contains(para.Value))
                                                                        {
                                                                            tempValue.Add(para.Value);

                                                                            parameterList.RemoveAt(tempIndex);

                                                                            parameterList.Add(new Tuple<string, List<string>>(name, tempValue));
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        var temp2 = new List<string>();
                                                                        temp2.Add(para.Value);
                                                                        Tuple<string, List<string>> item2 = new Tuple<string, List<string>>(para.ParameterName, temp2);
                                                                        parameterList.Add(item2);
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        // Sort orders the entries through Tuple comparison,
                                                        // which compares names first. Names are unique in
                                                        // this list by construction, so the comparison never
                                                        // reaches the value lists, which are not comparable.
                                                        parameterList.Sort();

                                                        if (parameterList.Count > 0)
                                                        {
                                                            parameters = CommonUtility.Serialize(parameterList);
                                                        }

                                                        // The Test Parameters property is added even when no
                                                        // parameters were seen. Its value is then an empty
                                                        // string.
                                                        tuples.Add(new Tuple<string, object, string>("Test Parameters", parameters, WIFieldType.String.ToString()));
                                                    }

                                                    // json stays an empty string when no iteration was
                                                    // recorded.
                                                    if (details.Count > 0)
                                                    {
                                                        json = CommonUtility.Serialize(details);
                                                    }

                                                    tuples.Add(new Tuple<string, object, string>("Details", json, WIFieldType.String.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Total Test steps", totalSteps, WIFieldType.Integer.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Pass Test", pass, WIFieldType.Integer.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Failed Tests", failed, WIFieldType.Integer.ToString()));
                                                    tuples.Add(new Tuple<string, object, string>("Unspecified Tests", unspecified, WIFieldType.Integer.ToString()));

                                                    if (result.Build != null && !string.IsNullOrEmpty(result.Build.Name))
                                                    {
                                                        buildName = result.Build.Name;
                                                    }

                                                    // The build name is stored as text even though the
                                                    // field type given is Integer.
                                                    tuples.Add(new Tuple<string, object, string>("Build Number", buildName, WIFieldType.Integer.ToString()));
                                                    

                                                    // Looks up the batch-fetched result attachments by
                                                    // run id and result id. The value is an empty string
                                                    // when attachments were not requested or none were
                                                    // found.
                                                    string attachmentContent = GetTestResultAttachment(Convert.ToInt32(run.Id), result.Id, attachments);

                                                    tuples.Add(new Tuple<string, object, string>(constAttachment, attachmentContent, WIFieldType.Html.ToString()));

                                                    var vProperties = populateProperties(tuples);

                                                    item.VirtualProperties = vProperties;

                                                    // Results are linked under their run with a lazily
                                                    // created Links list. Later steps use these links to
                                                    // decide which runs survive the configuration
                                                    // filter, and UpdateModel descends through them.
                                                    if (run.Links == null)
                                                    {
                                                        run.Links = new List<VirtualWorkItem>();
                                                    }

                                                    run.Links.Add(item);
                                                }

                                                // Counted outside the isValid block, so results
                                                // dropped by the configuration filter still add to
                                                // the run's totals.
                                                if (result.Outcome == constFailed) warnings = warnings + 1;
                                                else if (result.Outcome == constBlocked) blocked = blocked + 1;
                                            }
                                            catch (Exception ex)
                                            {
                                                DebugLogger.LogInfo("second");
                                                DebugLogger.LogError(ex);
                                                if (ex.InnerException != null)
                                                {
                                                    DebugLogger.LogError(ex.InnerException);
                                                }
                                                if (ex.StackTrace != null)
                                                {
                                                    DebugLogger.LogError(ex.StackTrace);
                                                }
                                            }
                                        }


                                        // The run totals are appended to the run's existing
                                        // properties rather than replacing them. Calling Fetch
                                        // again on the same run objects therefore adds a second
                                        // set of these properties.
                                        List<Tuple<string, object, string>> tempTuples = new List<Tuple<string, object, string>>();
                                        tempTuples.Add(new Tuple<string, object, string>("Failed Tests", warnings, WIFieldType.Integer.ToString()));
                                        tempTuples.Add(new Tuple<string, object, string>("Blocked Tests", blocked, WIFieldType.Integer.ToString()));
                                        tempTuples.Add(new Tuple<string, object, string>("Build Number", buildName, WIFieldType.Integer.ToString()));

                                        var runTotals = populateProperties(tempTuples);

                                        run.VirtualProperties.AddRange(runTotals);
                                    }
                                    catch (Exception ex)
                                    {
                                        DebugLogger.LogInfo("third");
                                        DebugLogger.LogError(ex);
                                        if (ex.InnerException != null)
                                        {
                                            DebugLogger.LogError(ex.InnerException);
                                        }
                                        if (ex.StackTrace != null)
                                        {
                                            DebugLogger.LogError(ex.StackTrace);
                                        }
                                    }
                                }

                                DebugLogger.LogDebug("total results count: " + caseResults.Count);
                                // The raw results are kept in the shared cache, after every run
                                // has been processed, for use outside this fetcher.
                                virtualData.TestCaseResults = caseResults;
                            }
                        }
                    }

                    // Adding results as children
                    if (models == null)
                    {
                        DebugLogger.LogError("models == null");
                    }
                    else if (models.Count > 0)
                    {
                        DebugLogger.LogInfo("dictionary.Count: " + dictionaryRunSuite.Count);
                        DebugLogger.LogInfo("testRuns.Count: " + testRuns.Count);

                        if (definition.TestConfigs != null && definition.TestConfigs.Count > 0)
                        {
                            DebugLogger.LogInfo("TestConfig found");

                            // When the definition lists configurations, runs with no Links are
                            // dropped. This includes runs whose every result was filtered out and
                            // that had no links before.
                            testRuns = testRuns.FindAll(x => x.Links != null);

                            DebugLogger.LogInfo("After testRuns.Count: " + testRuns.Count);
                        }

                        // The run-to-suite map comes from this fetch when ChildData is null, and
                        // from ChildData otherwise. With an empty or missing map, the models are
                        // returned as they are, without runs attached.
                        if (ChildData == null)
                        {
                            if (dictionaryRunSuite.Count > 0)
                            {
                                testRuns = GetAndUpdateAttachmentsOfTestRuns(runIds, testRuns);
                                items = UpdateModel(models, dictionaryRunSuite, testRuns, virtualData);
                            }
                            else
                            {
                                items = models;
                            }
                        }
                        else
                        {
                            // The as cast yields null when ChildData holds anything other than a
                            // Dictionary<int, int>. In that case the models are returned
                            // unchanged.
                            dictionaryRunSuite = ChildData as Dictionary<int, int>;

                            if (dictionaryRunSuite == null)
                            {
                                items = models;
                            }
                            else if (dictionaryRunSuite.Count > 0)
                            {
                                testRuns = GetAndUpdateAttachmentsOfTestRuns(runIds, testRuns);
                                items = UpdateModel(models, dictionaryRunSuite, testRuns, virtualData);
                            }
                            else
                            {
                                items = models;
                            }
                        }
                    }
                    else
                    {
                        // With no models, the runs themselves are returned, carrying their linked
                        // result items and totals.
                        items = testRuns;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogInfo("fourth");
                DebugLogger.LogError(ex);
                if (ex.InnerException != null)
                {
                    DebugLogger.LogError(ex.InnerException);
                }
                if (ex.StackTrace != null)
                {
                    DebugLogger.LogError(ex.StackTrace);
                }
            }

            maxDebug = DateTime.Now.Ticks - maxDebug;
            // The elapsed ticks are wrapped in a DateTime, so Minute and Second give only the
            // minute and second components. Whole hours do not appear in the message.
            DateTime ts = new DateTime(maxDebug);
            DebugLogger.LogInfo("Time taken to get my requests is: " + ts.Minute + "mins and " + ts.Second + "secs.");

            DebugLogger.LogEnd(GetType().Name, MethodBase.GetCurrentMethod().Name);
            return items;
        }

        /// <summary>
        /// Fills the Attachment property of each run with HTML links to that run's attachments.
        /// This happens only when the parent fetcher is a test run fetcher that lists Attachment.
        /// The runs are updated in place, and the same list is returned. Any exception is logged,
        /// and the runs are returned with whatever was already set.
        /// </summary>
        private List<VirtualWorkItem> GetAndUpdateAttachmentsOfTestRuns(List<int> runIds, List<VirtualWorkItem> testRuns)
        {
            // Get test run attachments
            try
            {
                if (
                    ParentFetcher != null &&
                    ParentFetcher.Definition.VType == VType.TestRun &&
                    ParentFetcher.Definition.VProperties.Contains(constAttachment))
                {
                    // runIds holds only runs that had a result with a suite, so other runs get no
                    // attachment lookup.
                    var runAttachments = _wiProject.GetTestRunAttachments(runIds);

                    if (runAttachments != null && runAttachments.Count > 0)
                    {
                        foreach (var testRun in testRuns)
                        {
                            // The value is written only into an Attachment property the run
                            // already has. A run without such a property is left unchanged, even
                            // when it has attachments.
                            if (runAttachments.ContainsKey(Convert.ToInt32(testRun.Id)))
                            {
                                var listOfAttachments = runAttachments[Convert.ToInt32(testRun.Id)];
                                string fileNames = string.Empty;

                                if (listOfAttachments.Count > 0)
                                {
                                    for (int i = 0; i < listOfAttachments.Count; i++)
                                    {
                                        var attachment = listOfAttachments[i];

                                        string tempContent = "<a target=\"_blank\" href='@url'>@name</a>";
                                        tempContent = tempContent.Replace("@url", WebUtility.HtmlEncode(attachment.Url));
                                        tempContent = tempContent.Replace("@name", WebUtility.HtmlEncode(attachment.FileName));

                                        // The first link assigns the text and later links append
                                        // with a "<br>" separator. Example: two files give
                                        // "link1<br>link2".
                                        if (i > 0 && listOfAttachments.Count > 1)
                                        {
                                            fileNames = fileNames + "<br>" + tempContent;
                                        }
                                        else
                                        {
                                            fileNames = tempContent;
                                        }
                                    }

                                    var prop = testRun.VirtualProperties.FirstOrDefault(p => p.Name == constAttachment);

                                    if (prop != null)
                                    {
                                        prop.Value = fileNames;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return testRuns;
        }

        /// <summary>
        /// Builds an HTML link list for one result's attachments from the batch fetched in Fetch,
        /// matching on both run id and result id. It returns an empty string when the list is
        /// empty, the run id is not positive, or no attachments match.
        /// </summary>
        private string GetTestResultAttachment(int runId, int resultId, List<Tuple<int, int, List<TestAttachment>>> attachments)
        {
            string fileNames = string.Empty;
            try
            {
                if (attachments.Count > 0 && runId > 0)
                {
                    // Find returns a null tuple when no entry matches. The Item3 access then
                    // throws, and the catch below returns the empty string.
                    var attachment = attachments.Find(x => x.Item1 == runId && x.Item2 == resultId).Item3;

                    if (attachment != null && attachment.Count > 0)
                    {
                        for (int i = 0; i < attachment.Count; i++)
                        {
                            var attach = attachment[i];

                            string tempContent = "<a target=\"_blank\" href='@url'>@name</a>";
                            tempContent = tempContent.Replace("@url", WebUtility.HtmlEncode(attach.Url));
                            tempContent = tempContent.Replace("@name", WebUtility.HtmlEncode(attach.FileName));

                            if (i > 0 && attachment.Count > 1)
                            {
                                fileNames = fileNames + "<br>" + tempContent;
                            }
                            else
                            {
                                fileNames = tempContent;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return fileNames;
        }
        /// <summary>
        /// Converts (name, value, field type) tuples into VirtualProperty objects, using the name
        /// as both the display name and the reference name. Each tuple is wrapped in its own try,
        /// so one failing tuple is logged and skipped without losing the rest.
        /// </summary>
        private List<VirtualProperty> populateProperties(List<Tuple<string, object, string>> tuples)
        {
            List<VirtualProperty> vProperties1 = new List<VirtualProperty>();

            foreach (var tuple in tuples)
            {
                try
                {
                    VirtualProperty vProperty = new VirtualProperty();
                    vProperty.Name = tuple.Item1;
                    vProperty.ReferenceName = tuple.Item1;
                    vProperty.Value = tuple.Item2;

                    // Properties named Result Attachment, Comment, Attachment or Detail Comments
                    // are flagged as HTML by name, whatever field type string came with them.
                    if (tuple.Item1 == constResultAttachment || tuple.Item1 == "Comment" || tuple.Item1 == constAttachment)
                    {
                        vProperty.IsHtml = true;
                    }

                    if (tuple.Item1 == "Detail Comments")
                    {
                        vProperty.IsHtml = true;
                    }

                    // FieldType is set only when a type string is supplied. Otherwise the property
                    // keeps its default.
                    if (tuple.Item3 != null)
                    {
                        vProperty.FieldType = tuple.Item3;
                    }

                    vProperties1.Add(vProperty);
                }
                catch (Exception ex)
                {
                    DebugLogger.LogInfo("First");
                    DebugLogger.LogError(ex);
                    if (ex.InnerException != null)
                    {
                        DebugLogger.LogError(ex.InnerException);
                    }
                    if (ex.StackTrace != null)
                    {
                        DebugLogger.LogError(ex.StackTrace);
                    }
                }
            }

            return vProperties1;
        }

        public IVirtualWorkItemFetcher ParentFetcher
        {
            get; set;
        }

        public List<IVirtualWorkItemFetcher> Children
        {
            get; set;
        }

        /// <summary>
        /// Depth-first search of the fetcher tree for a definition of the given type. Direct
        /// children are checked in order, and a non-matching child's own Children are searched
        /// before moving to the next sibling. With non-null data, the first match also receives it
        /// as ChildData. It returns false for a null or empty list.
        /// </summary>
        private bool CheckChildrenHasType(List<IVirtualWorkItemFetcher> childernFetcher, VType type, object data = null)
        {
            bool hasChild = false;

            if (childernFetcher != null)
            {
                foreach (var fetcher in childernFetcher)
                {
                    if (fetcher.Definition.VType == type)
                    {
                        hasChild = true;

                        if (data != null)
                        {
                            fetcher.ChildData = data;
                        }
                        else
                        {
                            break;
                        }

                        break;
                    }
                    else
                    {
                        if (fetcher.Children != null)
                        {
                            hasChild = CheckChildrenHasType(fetcher.Children, type, data);

                            if (hasChild)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return hasChild;
        }

        /// <summary>
        /// Not read or written anywhere in this class.
        /// </summary>
        public object ParentData
        {
            get;
            set;
        }

        /// <summary>
        /// Read by Fetch as the run-to-suite map. Other fetchers set it on matching children
        /// through CheckChildrenHasType when they pass data.
        /// </summary>
        public object ChildData
        {
            get; set;
        }

        /// <summary>
        /// Returns true only when the given fetcher is a test run fetcher and some fetcher further
        /// up its parent chain is a test suite fetcher. A null fetcher or any exception yields
        /// false.
        /// </summary>
        private bool Validation(IVirtualWorkItemFetcher parentFetcher)
        {
            DebugLogger.LogStart(GetType().Name, MethodBase.GetCurrentMethod().Name);
            bool validate = false;

            try
            {
                bool isTestRun = false;
                bool isSuite = false;

                if (parentFetcher != null)
                {
                    if (parentFetcher.Definition.VType == VType.TestRun)
                    {
                        isTestRun = true;
                    }

                    if (isTestRun)
                    {
                        isSuite = CheckParentHasType(parentFetcher, VType.TestSuite);
                    }

                    if (isTestRun && isSuite)
                    {
                        validate = true;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            DebugLogger.LogEnd(GetType().Name, MethodBase.GetCurrentMethod().Name);
            return validate;
        }

        /// <summary>
        /// Walks up the ParentFetcher chain starting above the given fetcher, so the fetcher's own
        /// type is not checked. Example: in a chain Suite, Plan, Run, starting at Run checks Plan
        /// and then Suite, and returns true. It returns false once the chain ends.
        /// </summary>
        private bool CheckParentHasType(IVirtualWorkItemFetcher parentFetcher, VType vType)
        {
            bool hasParent = false;

            if (parentFetcher.ParentFetcher != null)
            {
                if (parentFetcher.ParentFetcher.Definition.VType == vType)
                {
                    hasParent = true;
                }
                else
                {
                    hasParent = CheckParentHasType(parentFetcher.ParentFetcher, vType);
                }
            }

            return hasParent;
        }

        /// <summary>
        /// Walks the model tree recursively and mutates it in place. Every "Test Suite" model may
        /// first receive last step comments on its points, and then receives the runs that the
        /// dictionary maps to its id. It returns the same list it was given. Errors are caught per
        /// dictionary entry, per model and for the whole call, so one failure skips only part of
        /// the tree.
        /// </summary>
        private List<VirtualWorkItem> UpdateModel(List<VirtualWorkItem> models, IDictionary<int, int> dictionary, List<VirtualWorkItem> testRuns,
            VirtualDataCache virtualData)
        {
            try
            {
                foreach (var model in models)
                {
                    try
                    {
                        if (model.VType == "Test Suite")
                        {
                            if (virtualData.FetchLastStepRunComment)
                            {
                                // Each comment is matched to a point by id and added as a "Last
                                // Step Run Comment" property. If no point matches, the null point
                                // throws, and the per-model catch skips the rest of that model,
                                // including the run attachment below.
                                var points = model.Links.FindAll(x => x.VType == "Test Point");
                                var infos = virtualData.LastStepRunCommentInfos.FindAll(x => x.SuiteId == model.Id);

                                foreach (var info in infos)
                                {
                                    var point = points.Find(x => x.Id == info.PointId);
                                    List<Tuple<string, object, string>> tuples = new List<Tuple<string, object, string>>();
                                    tuples.Add(new Tuple<string, object, string>("Last Step Run Comment", info.LastComment, WIFieldType.String.ToString()));
                                    var vProperties = populateProperties(tuples);

                                    point.VirtualProperties.AddRange(vProperties);
                                }
                            }
                            

                            // Each entry pairs a run id with a suite id. Example: entry (42, 7)
                            // attaches run 42 under the suite model whose Id parses to 7.
                            foreach (var item in dictionary) // (runId, suitId)
                            {
                                try
                                {
                                    int modelSuite = Convert.ToInt32(model.Id);
                                    if (item.Value == modelSuite)
                                    {
                                        int runId = item.Key;

                                        // Runs are matched by numeric id, so "042" and "42" are
                                        // treated as the same run here.
                                        List<VirtualWorkItem> runs = testRuns.FindAll(x => Convert.ToInt32(x.Id) == runId).ToList();

                                        if (runs != null && runs.Count > 0)
                                        {
                                            foreach (var run in runs)
                                            {
                                                DebugLogger.LogInfo("run id: " + run.Id);
                                            }

                                            if (model.Links == null)
                                            {
                                                model.Links = new List<VirtualWorkItem>();
                                            }

                                            DebugLogger.LogInfo("Adding in suite id: " + modelSuite.ToString());

                                            model.Links.AddRange(runs);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    DebugLogger.LogError(ex);
                                }
                            }
                        }

                        // The recursion also descends into runs that were just attached. Those are
                        // not suites, so the recursion only passes through them to their linked
                        // results.
                        if (model.Links != null && model.Links.Count > 0)
                        {
                            model.Links = UpdateModel(model.Links, dictionary, testRuns, virtualData);
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return models;
        }
    }
}
