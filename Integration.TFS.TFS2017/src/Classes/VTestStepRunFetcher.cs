using System;
using System.Collections.Generic;
using System.Text;
using Torrarix.TfsClients.Api;
using torneTo.Web.Common;
using Integration.TFS.Utility;
using System.Linq;
using System.Globalization;
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.VisualStudio.Services.Common;

namespace Integration.TFS.TFS2017.Classes
{
    internal class VTestStepRunFetcher : IVirtualWorkItemFetcher
    {
        private VirtualWorkItemDefinition definition;
        #region Private Member

        private Implementation.WIProject _wiProject;
        private List<VirtualWorkItemDefinition> _children;
        #endregion Private Member

        public VTestStepRunFetcher(VirtualWorkItemDefinition definition, Implementation.WIProject wiProject, List<VirtualWorkItemDefinition> children)
        {
            this.definition = definition;
            _wiProject = wiProject;
            _children = children;
        }

        #region IVirtualWorkItemFetcher Members

        /// <summary>
        /// To Fetch or Update the test case results,test run, test case and test result.
        /// </summary>
        /// <param name="virtualData">Contains the collection of virtual data such as test plan, test suite, test case and test result.</param>
        /// <param name="parentFetcher">his is the reference for IVirtualWorkItemFetcher and its used to process the data.</param>
        /// <param name="childernFetcher">This is a collection of IVirtualWorkItemFetcher and its used to process the child test case results.</param>
        /// <param name="parentData">Contains the collection of the parent data and it may be test data or test data</param>
        /// <param name="childData">Contains the collection of Child data and it may be test data or test data</param>
        /// <param name="random">Generate the random number to update test case results contains unique id.</param>
        /// <returns>Returns the collection of virtual work items contains all details such as test suite ,test cases and results.</returns>
        public List<VirtualWorkItem> Fetch(VirtualDataCache virtualData, IVirtualWorkItemFetcher parentFetcher, List<IVirtualWorkItemFetcher> childernFetcher, object parentData, object childData, Random random, DateTimePatternInfo dateTimePatternInfo)
        {
            DebugLogger.LogStart("VTestStepRunFetcher", "Fetch");
            // Elapsed time is measured in ticks and shown through a DateTime, so only the minutes
            // and seconds parts are logged. Whole hours are dropped.
            long curTicks = DateTime.Now.Ticks;
            List<VirtualWorkItem> result = new List<VirtualWorkItem>();
            try
            {
                //Assisgn parent fetcher
                if (parentFetcher != null)
                {
                    ParentFetcher = parentFetcher;
                }
                // Without parent data nothing is processed, and an empty list is returned.
                if (parentData != null)
                {
                    //Virtual work items contains all details such as test plan and test suite.
                    var virWorkItems = parentData as List<VirtualWorkItem>;

                    //Test case results collection from the virtual data 
                    var results = new List<TestCaseResult>();
                    // If the cache does not hold a List<TestCaseResult>, this is null. The later
                    // Count check then throws, and that throw is logged per item.
                    results = virtualData.TestCaseResults as List<TestCaseResult>;
                    var updateForRequirement = ValidateUpdateForRequirement(virWorkItems);
                    //Extract test case results from the list of virtual work items and update random id.
                    //This assign the test steps to the attachment and parameters.
                    virWorkItems = ExtractAndUpdateData(virWorkItems, results, random, updateForRequirement);
                    result = virWorkItems;
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex); //Log the exception details if any error encountered
            }

            curTicks = DateTime.Now.Ticks - curTicks;
            DateTime dt = new DateTime(curTicks);
            DebugLogger.LogInfo("Time taken to get my requests is: " + dt.Minute.ToString() + "mins and " + dt.Second.ToString() + "secs.");
            DebugLogger.LogEnd("VTestStepRunFetcher", "Fetch");
            return result;
        }

        /// <summary>
        /// This returns false as soon as any Test Plan has a Test Suite link, and true otherwise,
        /// including for an empty list. A null list throws; the throw is logged and true is kept.
        /// </summary>
        private bool ValidateUpdateForRequirement(List<VirtualWorkItem> items)
        {
            var result = true;
            try
            {
                foreach (var item in items)
                {
                    if (item.VType == "Test Plan" && item.Links != null)
                    {
                        foreach (var link in item.Links)
                        {
                            if (link.VType == "Test Suite")
                            {
                                result = false;
                                break;
                            }
                        }
                        if (!result)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex); //Log the exception details if any error encountered
            }
            return result;
        }
        /// <summary>
        /// Walks up the parent fetchers until one has the given VType or there is no parent. The
        /// value returned is always a new empty object.
        /// </summary>
        private object CheckParentHasTypeAndExtractData(IVirtualWorkItemFetcher parentFetcher, VType vType)
        {
            var result = new object();
            if (parentFetcher != null && parentFetcher.Definition.VType != vType && parentFetcher.ParentFetcher != null)
            {
                result = CheckParentHasTypeAndExtractData(parentFetcher.ParentFetcher, vType);
            }

            return result;
        }

        /// <summary>
        /// Extract the data from the collection of virtual work items and update test case results, these may contain test suite, 
        /// test cases, Sections, Test LinkedRequirement, Title, Parent Title and child Title.
        /// </summary>
        /// <param name="items">Collection of virtual work items contains all test suite, test cases and results.</param>
        /// <param name="overAllresults">Collection of virtual test case results to update by adding child results.</param>
        /// <param name="random">This is to generate the random number to update each test step unique id.</param>
        /// <param name="updateForReq">This is to validate requirement, to update all or remain test results for shared step.</param>
        /// <returns>Returns the collection of virtual work items contains all details such as test plan and test suite.</returns>
        private List<VirtualWorkItem> ExtractAndUpdateData(List<VirtualWorkItem> items, List<TestCaseResult> overAllresults, Random random, bool updateForReq = true)
        {
            try
            {
                //Loop the items and extracct data
                foreach (var item in items)
                {
                    // Each item has its own try, so a failure in one run or branch does not stop
                    // the rest.
                    try
                    {
                        //Check the item has valid VType as Case Result it is assisgned as while fetch the test suites.
                        if (item.VType == "Test Run")
                        {
                            //Convert the value as integer for further process
                            int runId = Convert.ToInt32(item.Id);
                            //Item title may be a projec name
                            string title = item.Title;
                            //Extract the test results only for the appropriate test run
                            var results = new List<TestCaseResult>();
                            if (overAllresults.Count != 0)
                            {
                                // Run ids are compared as integers because TestRun.Id is held as a
                                // string. Results with no run or no run id are never matched.
                                results = overAllresults.FindAll(x => x.TestRun != null && x.TestRun.Id != null && Convert.ToInt32(x.TestRun.Id) == runId);
                            }
                            // A run with no links, or with no results for its id, gives no step
                            // records. The run item is still returned unchanged.
                            if (item.Links == null)
                            {
                                DebugLogger.LogDebug("item.Links == null");
                            }
                            else if (results == null)
                            {
                                DebugLogger.LogDebug("results == null");
                            }
                            else
                            {
                                if (item.Links.Count > 0)
                                {
                                    //Loop the links to get test results and extract its details.
                                    foreach (var link in item.Links)
                                    {
                                        // A failure while handling one result link is logged, and
                                        // the next link is processed.
                                        try
                                        {
                                            //Get the result details form the link.
                                            if (link.VType == "Test Results")
                                            {
                                                //Get the result id of the test step.
                                                int resultId = Convert.ToInt32(link.Id);
                                                //Result Title contains the details of the test step may be in HTml format.
                                                string resultTile = link.Title;
                                                //Extract the result details such as id, outcome and parameters.
                                                TestCaseResult result = results.Find(x => x.Id == resultId);
                                                if (result == null)
                                                {
                                                    DebugLogger.LogDebug("result == null");
                                                }
                                                if (result != null)
                                                {
                                                    if (result.IterationDetails != null && result.IterationDetails.Count > 0)
                                                    {
                                                        foreach (var detail in result.IterationDetails)
                                                        {
                                                            // A failure in one iteration is logged, and the
                                                            // remaining iterations are still processed.
                                                            try
                                                            {
                                                                if (detail != null)
                                                                {
                                                                    //get the test step by direct call
                                                                    if (result.TestCase == null)
                                                                    {
                                                                        DebugLogger.LogDebug("result.TestCase == null");
                                                                    }
                                                                    else if (result.TestCase.Id == null)
                                                                    {
                                                                        DebugLogger.LogDebug("result.TestCase.Id == null");
                                                                    }
                                                                    else
                                                                    {
                                                                        // Steps are read at the revision the result was
                                                                        // recorded against, so the action and expected text
                                                                        // match what was executed.
                                                                        var info = _wiProject.GetTestStep(Convert.ToInt32(result.TestCase.Id), result.TestCaseRevision, true);
                                                                        if (info == null)
                                                                        {
                                                                            DebugLogger.LogDebug("info == null");
                                                                        }
                                                                        else
                                                                        {
                                                                            if (detail.ActionResults == null)
                                                                            {
                                                                                DebugLogger.LogDebug("detail.ActionResults == null");
                                                                            }
                                                                            else if (info.Steps != null)
                                                                            {
                                                                                // This runs once per iteration detail, so a result
                                                                                // with several iterations adds one set of step
                                                                                // records per iteration to the same link.
                                                                                int j = 0;

                                                                                // Duplicate shared step steps with new Ids
                                                                                var sharedSteps = new List<TestCasesStep>();
                                                                                // Shared steps get their Id from the 1-based
                                                                                // position of the step that holds them. A shared
                                                                                // group inside the third step gets Id 3, so its
                                                                                // records can later form "Step ID" values like 3.x.
                                                                                for (var i = 0; i < info.Steps.Count; i++)
                                                                                {
                                                                                    var nextStepId = i + 1; // Next Id to assign to new shared steps
                                                                                    var item1 = info.Steps[i];
                                                                                    if (item1 != null && item1.SharedSteps != null)
                                                                                    {
                                                                                        foreach (var stepToShare in item1.SharedSteps)
                                                                                        {
                                                                                            if (stepToShare != null)
                                                                                            {                           
                                                                                                 
                                                                                                // Assign Id to shared step
                                                                                                stepToShare.Id = nextStepId;
                                                                                            }
                                                                                        }

                                                                                        // Add shared steps to temp list
                                                                                        sharedSteps.AddRange(item1.SharedSteps);
                                                                                    }
                                                                                }

                                                                                // This extends info.Steps itself. The shared steps
                                                                                // are appended after all the original steps, so j
                                                                                // numbers them after the originals. With 4 steps and
                                                                                // 2 shared steps, the shared ones become records 5
                                                                                // and 6.
                                                                                var allSteps = info.Steps;
                                                                                // Add new shared steps to item array 
                                                                                allSteps.AddRange(sharedSteps);
                                                                                // j counts every entry, including null ones, so
                                                                                // record numbers keep the list position even when a
                                                                                // step is skipped.
                                                                                foreach (var stepToTest in allSteps)
                                                                                {
                                                                                    j++;
                                                                                    
                                                                                    if (stepToTest != null)
                                                                                    {
                                                                                        //Action result will contain step status and comments
                                                                                        //This is contains all the test steps but it won't produce ordered list.
                                                                                        var actionModel = GetActionOfStep(stepToTest.StepIdentifier, detail.ActionResults);
                                                                                        var parameters = GetParametersOfStep(stepToTest.StepIdentifier, detail.Parameters);
                                                                                        var attachments = "";
                                                                                        // Attachment links are built only when the result
                                                                                        // URL holds "/_api". The host part before it is
                                                                                        // reused as the base of the download link.
                                                                                        var urlSuffix = result.Url.IndexOf("/_api");
                                                                                        //Each steps has its own attachments and referred by its action path.
                                                                                        //WIT_Temp env have attachments have url with dev.visulastudio.com
                                                                                        var url = result.Url;
                                                                                        if (urlSuffix > -1)
                                                                                        {

                                                                                            // dev.azure.com hosts use the per-iteration download
                                                                                            // endpoint, which also needs an iteration id. Other
                                                                                            // hosts use the plain attachment download.
                                                                                            var hostUrlSplit = url.IndexOf("dev.azure.com");
                                                                                            if (hostUrlSplit > -1)
                                                                                            {
                                                                                                url = string.Format("{0}/_api/_testresult/DownloadTestIterationAttachment?attachmentId=@attachmentId&runId=@runId&resultId=@resultId&iterationId=@iterationId", result.Url.Substring(0, urlSuffix));
                                                                                            }
                                                                                            else {
                                                                                                url = string.Format("{0}/_api/_testresult/DownloadAttachment?attachmentId=@attachmentId&runId=@runId&resultId=@resultId", result.Url.Substring(0, urlSuffix));
                                                                                            }

                                                                                            if (detail.Attachments != null)
                                                                                            {
                                                                                                for (int k = 0; k < detail.Attachments.Count; k++)
                                                                                                {
                                                                                                    if (!String.IsNullOrEmpty(detail.Attachments[k].ActionPath))
                                                                                                    {
                                                                                                        var html = "<img src='@url' style='max-width:85px;max-height:45px; '>";
                                                                                                        var attachment = detail.Attachments[k];
                                                                                                        // This replaces the placeholder in url itself, not
                                                                                                        // in a copy, so the value set by the first
                                                                                                        // attachment with an action path stays for the later
                                                                                                        // ones.
                                                                                                        url = url.Replace("@iterationId", attachment.IterationId.ToString());
                                                                                                        // Only attachments whose action path equals the
                                                                                                        // matched action's path belong to this step. With an
                                                                                                        // empty action model nothing matches, and the step
                                                                                                        // gets no images.
                                                                                                        if (detail.Attachments[k].ActionPath == actionModel.ActionPath)
                                                                                                        {
                                                                                                            // @url must be replaced first. The @attachmentId,
                                                                                                            // @resultId and @runId placeholders live inside the
                                                                                                            // URL text, so they can only be filled once it is in
                                                                                                            // the html.
                                                                                                            html = html.Replace("@url", url);
                                                                                                            html = html.Replace("@attachmentId", attachment.Id.ToString());
                                                                                                            html = html.Replace("@name", attachment.Name);
                                                                                                            html = html.Replace("@resultId", result.Id.ToString());
                                                                                                            html = html.Replace("@runId", result.TestRun.Id);
                                                                                                            // A "<br>" is put before every matching attachment
                                                                                                            // except the one at index 0, so images after the
                                                                                                            // first sit on their own lines.
                                                                                                            if (k > 0 && detail.Attachments.Count > 1)
                                                                                                            {
                                                                                                                attachments = attachments + "<br>" + html;
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                attachments = attachments + html;
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                        else {
                                                                                            DebugLogger.LogDebug("Url not correct, so no attachment added.");
                                                                                        }

                                                                                        VirtualWorkItem virResult = new VirtualWorkItem();
                                                                                        //Create new virtual work item for test steps during new object of the current step
                                                                                        //Name, Duration, ErrorMessage, Comment and Test Parameters issues fixed.

                                                                                        virResult = CreateVirtualWorkItem(random, stepToTest, actionModel, title, j, attachments, parameters);
                                                                                        //Add the test step to the result links.
                                                                                        if (link.Links == null)
                                                                                        {
                                                                                            link.Links = new List<VirtualWorkItem>();
                                                                                        }
                                                                                        link.Links.Add(virResult);
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                   
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                DebugLogger.LogError("Second");
                                                                DebugLogger.LogError(ex);
                                                            }
                                                        }
                                                    }

                                                }

                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            DebugLogger.LogError("Three");
                                            DebugLogger.LogError(ex);
                                        }
                                    }
                                }
                            }
                        }
                        else if (item.Links != null && item.Links.Count > 0)
                        {
                            if (updateForReq)
                            {
                                item.Links = ExtractAndUpdateData(item.Links, overAllresults, random, updateForReq);
                            }
                            else {
                                // When a test plan links suites, requirement, user story and
                                // product backlog item branches are not walked, so runs below them
                                // get no step records.
                                if (!(item.VType == "Requirement" || item.VType == "User Story" || item.VType == "Product Backlog Item"))
                                {
                                    item.Links = ExtractAndUpdateData(item.Links, overAllresults, random, updateForReq);
                                }
                            
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugLogger.LogError("Four");
                        DebugLogger.LogError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError("Five");
                DebugLogger.LogError(ex);
            }
            return items;
        }

        /// <summary>
        /// Finds the action result for a step, or an empty model when none matches. Results without
        /// a StepIdentifier are matched through ActionPath, read as hexadecimal.
        /// </summary>
        private TestActionResultModel GetActionOfStep(string testStepId, List<TestActionResultModel> actionResults)
        {
            var resultModel = new TestActionResultModel();
            try
            {
                if (actionResults != null)
                {
                    foreach (var item in actionResults)
                    {
                        try
                        {
                            // Test step actual results were removed after migration.
                            // In few instances parameterised test case ActionPath hexvalue string convert to single int value, so handled.
                            // TFS secify test steps with hexa decimal binary numbers so convert it as long.
                            if (string.IsNullOrEmpty(item.StepIdentifier))
                            {
                                if (!string.IsNullOrEmpty(item.ActionPath))
                                {
                                    string value;
                                    // An ActionPath longer than 8 characters is read in
                                    // 8-character hex chunks joined by ';'. "0000000300000002"
                                    // becomes "3;2". A shorter one is read as a single number, so
                                    // "0000000A" becomes "10".
                                    if (item.ActionPath.Length > 8) {
                                        value = ConvertHexToFormattedString(item.ActionPath);
                                    }
                                    else{
                                        long iValue = Convert.ToInt64(item.ActionPath, 16);
                                        value = iValue.ToString();
                                    }
                                    if (testStepId == value) {
                                        resultModel = item;
                                        break;
                                    }
                                }
                            
                            }
                            else {
                                string actionValue = string.Empty;
                                // A ';' identifier is compared by its first part only, so the
                                // results of a shared group are found under the parent step. For
                                // "3;2" that part is "3".
                                if (item.StepIdentifier.Contains(";")) {
                                    var values = item.StepIdentifier.Split(';');
                                    if (!string.IsNullOrEmpty(values[0])) {
                                        actionValue = values[0];
                                    }
                                }
                                else {
                                    actionValue = item.StepIdentifier;
                                }
                                // When the step id itself has ';', which is the case for a shared
                                // step, the full identifier is compared instead, so "3;2" only
                                // matches "3;2".
                                if (testStepId.Contains(";"))
                                {
                                    actionValue = item.StepIdentifier;
                                }
                                if (testStepId == actionValue) {
                                    resultModel = item;
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return resultModel;
        }

        /// <summary>
        /// Turns a hex string into decimal numbers, one for each 8 characters, joined by ';'. If
        /// the length is not a multiple of 8, the error is logged and an empty string is returned.
        /// </summary>
        private string ConvertHexToFormattedString(string hexValue)
        {
            StringBuilder concatenatedString = new StringBuilder();
            if (hexValue.Length % 8 != 0)
            {
                DebugLogger.LogError("Hexadecimal string length must be a multiple of 8.");
            }
            else
            {
                // Loop through the hexadecimal value in chunks of 8 characters
                for (int i = 0; i < hexValue.Length; i += 8)
                {
                    // Extract 8 characters from the hexadecimal string
                    string chunk = hexValue.Substring(i, 8);

                    // Convert the 8-character hexadecimal chunk to a long integer
                    long longValue = Convert.ToInt64(chunk, 16);
                    if (concatenatedString.Length > 0)
                    {
                        concatenatedString.Append(";"); // Add semicolon before subsequent integers
                    }
                    concatenatedString.Append(longValue);
                }
            }
            return concatenatedString.ToString();
        }

        /// <summary>
        /// Unlike actions, parameters match only on the exact identifier, with no trimming at ';'.
        /// Every match is returned, so one step can carry several parameters.
        /// </summary>
        private List<TestResultParameterModel> GetParametersOfStep(string testStepId, List<TestResultParameterModel> parameters)
        {
            List<TestResultParameterModel> results = new List<TestResultParameterModel>();
            try
            {
                if (parameters != null)
                {
                    foreach (var item in parameters)
                    {
                        try
                        {
                            // Test step actual results were removed after migration.
                            // In few instances parameterised test case ActionPath hexvalue string convert to single int value, so handled.
                            // TFS secify test steps with hexa decimal binary numbers so convert it as long.                            
                            if (string.IsNullOrEmpty(item.StepIdentifier))
                            {
                                if (!string.IsNullOrEmpty(item.ActionPath))
                                {
                                    string value;
                                    if (item.ActionPath.Length > 8)
                                    {
                                        value = ConvertHexToFormattedString(item.ActionPath);
                                    }
                                    else
                                    {
                                        // A non-hex character makes Convert throw. The throw is
                                        // logged, and only that parameter is skipped.
                                        long iValue = Convert.ToInt64(item.ActionPath, 16);
                                        value = iValue.ToString();
                                    }
                                    if (testStepId == value)
                                    {
                                        results.Add(item);                                        
                                    }
                                }

                            }
                            else
                            {
                                string actionValue = string.Empty;                               
                                actionValue = item.StepIdentifier;
                                if (testStepId == actionValue)
                                {
                                    results.Add(item);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugLogger.LogError(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            return results;
        }

        private VirtualWorkItem CreateVirtualWorkItem(Random random, TestCasesStep itemStep, TestActionResultModel actionModel, string runTitle, int stepNumber, string attachments,
            List<TestResultParameterModel> parameters)
        {
            VirtualWorkItem results = new VirtualWorkItem();
            try
            {
                if (random != null)
                {
                    // Without a Random instance, Uid is left unset.
                    results.Uid = random.Next().ToString();
                }
                string title = runTitle;
                results.Id = stepNumber.ToString();
                // results.Id always holds the running record number, while the "Step ID" field
                // below may hold the dotted form.
                double stepId = stepNumber;
                // A shared step "3;2" with Id 3 gets Step ID 3.2, so it sorts right after its
                // parent step. Other steps use the running record number.
                if (itemStep.StepIdentifier.Contains(";"))
                {
                    string[] ids = itemStep.StepIdentifier.Split(';');
                    stepId = Convert.ToDouble(itemStep.Id.ToString() + '.' + ids[1], CultureInfo.InvariantCulture);
                }
                results.Title = title;
                results.VType = "Test Step Run";
                results.State = "Open";
                //Add the values to the virtual work item to fetch the test step details such as ID,A action, expected and actual result.
                var tuples = new List<Tuple<string, Object, string>>();
                tuples.Add(new Tuple<string, Object, string>("System.Id", results.Id.ToString(), WIFieldType.String.ToString()));
                tuples.Add(new Tuple<string, Object, string>("System.Title", results.Title, WIFieldType.String.ToString()));
                tuples.Add(new Tuple<string, Object, string>("Outcome", actionModel.Outcome, WIFieldType.String.ToString()));
                tuples.Add(new Tuple<string, Object, string>("System.WorkItemType", results.VType, WIFieldType.String.ToString()));
                tuples.Add(new Tuple<string, Object, string>("Step ID", stepId, WIFieldType.Double.ToString()));
                var testStepAction = itemStep.ActionInnerHtml;
                // Check if the test step is a shared step
                if (itemStep.isSharedStep)
                {
                    // Wrap the test step action inner HTML with bold tags
                    testStepAction = "<b>" + testStepAction + "</b>";
                }
                tuples.Add(new Tuple<string, Object, string>("System.State", itemStep.Id.ToString(), WIFieldType.String.ToString()));
                tuples.Add(new Tuple<string, Object, string>("Action", testStepAction, WIFieldType.Html.ToString()));
                tuples.Add(new Tuple<string, Object, string>("Expected Result", itemStep.ExpectedResult, WIFieldType.String.ToString()));
                tuples.Add(new Tuple<string, Object, string>("Comment", actionModel.ErrorMessage, WIFieldType.String.ToString()));
                // Dates and duration are added only for steps that have an outcome. Duration is
                // the span between start and completion.
                if (!String.IsNullOrEmpty(actionModel.Outcome))
                {
                    tuples.Add(new Tuple<string, Object, string>("Completed Date", actionModel.CompletedDate, WIFieldType.DateTime.ToString()));
                    tuples.Add(new Tuple<string, Object, string>("Start Date", actionModel.StartedDate, WIFieldType.DateTime.ToString()));
                    tuples.Add(new Tuple<string, Object, string>("Duration", actionModel.CompletedDate - actionModel.StartedDate, WIFieldType.String.ToString()));
                }
                tuples.Add(new Tuple<string, Object, string>("Attachment", attachments, WIFieldType.Html.ToString()));
                string par = string.Empty;
                List<Tuple<string, string>> pars = new List<Tuple<string, string>>();
                // Parameters are stored as a serialized list of name/value pairs. With no
                // parameters the field is an empty string.
                if (parameters.Count > 0)
                {
                    foreach (var parameter in parameters)
                    {
                        Tuple<string, string> keyvalue = new Tuple<string, string>(parameter.ParameterName, parameter.Value);
                        pars.Add(keyvalue);
                    }
                    if (pars.Count > 0)
                    {
                        par = CommonUtility.Serialize(pars);
                    }
                }
                tuples.Add(new Tuple<string, Object, string>("Test Parameters", par, WIFieldType.String.ToString()));
                tuples.Add(new Tuple<string, Object, string>("Attachment", attachments, WIFieldType.Html.ToString()));
                tuples.Add(new Tuple<string, Object, string>("Iteration", actionModel.IterationId, WIFieldType.Integer.ToString()));
                results.VirtualProperties = populateProperties(tuples);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError("Error at CreateVirtualWorkItem()");
                DebugLogger.LogError(ex);
            }
            return results;
        }

        /// <summary>
        /// Each tuple is field name, value and field type. The name also serves as the reference
        /// name, and Html fields are flagged so their value is shown as markup.
        /// </summary>
        private List<VirtualProperty> populateProperties(List<Tuple<string, Object, string>> tuples)
        {
            List<VirtualProperty> virs = new List<VirtualProperty>();
            foreach (var tuple in tuples)
            {
                VirtualProperty vir = new VirtualProperty();
                vir.Name = tuple.Item1;
                vir.ReferenceName = tuple.Item1;
                vir.Value = tuple.Item2;
                vir.FieldType = tuple.Item3;
                if (vir.FieldType == WIFieldType.Html.ToString())
                {
                    vir.IsHtml = true;
                }
                virs.Add(vir);
            }
            return virs;
        }
        #endregion IVirtualWorkItemFetcher Members

        /// <summary>
        /// Definition contains values defined at xml during intial compare and update layout
        /// </summary>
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
        /// To maintain the children definition based on the current definition
        /// </summary>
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
        /// To get the child data we need to send it based on the current fetch
        /// </summary>
        public Object ChildData { get; set; }

        /// <summary>
        /// To get the parent data we need to send it based on the current fetch
        /// </summary>
        public Object ParentData { get; set; }

        /// <summary>
        /// To get the parent fetch
        /// </summary>
        public IVirtualWorkItemFetcher ParentFetcher { get; set; }

        /// <summary>
        /// To get the Children fetch
        /// </summary>
        public List<IVirtualWorkItemFetcher> Children { get; set; }
    }
}
