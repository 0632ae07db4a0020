/*
 * Turns a set of server elements into a tree of SmartReportParam nodes that follows their work
 * item links, and renders a smart report section as HTML. GetLinksStructure gets link lists from
 * GetLinksStructureInfo and passes them to GetLinksMultiFormationHierarchy. That method walks
 * links depth first through GetRecursiveLinksMultiFormationHierarchy, then
 * AdjustHierarchyToDesiredLevel lifts nodes deeper than SMART_REPORT_MAXIMUM_HIERARCHY_LEVEL into
 * the top-level list. During one walk, a hyphen-joined StringBuilder of visited ids and a
 * dictionary of current roots are shared by reference, so the order of lstServerElements decides
 * which items end up as roots. SetLinkStructureList and the single-argument GetLinksStructure
 * build the structure through GetLinksStructureRecursive overloads instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using System.Text;
using System.Net;
using System.ServiceModel.Web;
using System.Xml.Linq;
using HtmlAgilityPack;
using MessagePack.Formatters;
using System.Security.Principal;

namespace torneTo.BAL
{
  /// <summary>
  /// Contains implementations for smart reports
  /// </summary>
  partial class SmartReportUtility
  {
    /// <summary>
    /// Both paths are checked with GetValidExtentionedFilePath, and the data source is built
    /// through the passed smartReportUtility rather than this instance. The data source is always
    /// requested as FileType.Html, then formatted with the caller's fileType. If the checked
    /// reportPath is empty, an empty string is returned. A null or empty serverElements array is
    /// rejected with a WebFaultException carrying INVALID_PARAMETERS and HTTP 500.
    /// </summary>
    public string GetSmartSectionHtml(SmartReportUtility smartReportUtility, string reportPath, string cssPath, IServerElementBase[] serverElements, string workItemUrl, FileType fileType, bool isApplySorting, bool onlyBodyHtml = false, float tzoffset=0)
    {
      SmartReportDataSource outputDataSource = null;
      string outputData = string.Empty;

      if (serverElements != null && serverElements.Length > 0)
      {
        // Cast throws InvalidCastException if any non-null element does not implement
        // IServerElement.
        List<IServerElement> lstSE = serverElements.Cast<IServerElement>().ToList();
        reportPath = GetValidExtentionedFilePath(reportPath, ConfigurationItem.Xml);
        cssPath = GetValidExtentionedFilePath(cssPath, ConfigurationItem.Css);
        if (!string.IsNullOrEmpty(reportPath))
        {
          outputDataSource = smartReportUtility.GenerateSmartReportDatasource(lstSE, null, workItemUrl, reportPath,
                                                                isApplySorting, null, tzoffset, null, FileType.Html, true);
          outputData = smartReportUtility.GetSmartReportHtmlFormat(outputDataSource,
                                                        fileType,
                                                        reportPath, cssPath, onlyBodyHtml: onlyBodyHtml);
        }
      }
      else
      {
        ExceptionDetails expDetail = new ExceptionDetails();
        expDetail.Status = (int)WAStatusCode.INVALID_PARAMETERS;
        DebugLogger.LogDebug("ProjectRepository.GetSmartReportHtmlByQueryString::End");
        throw new WebFaultException<ExceptionDetails>(expDetail, HttpStatusCode.InternalServerError);
      }

      return outputData;
    }

    /// <summary>
    /// Method for getting the links in a multiformation hierarchy.
    /// </summary>
    private void GetRecursiveLinksMultiFormationHierarchy(SmartReportParam parentParam, int[] linkedIds, StringBuilder cateredIds, List<SmartReportParam> workItemInfos,
                                  List<IServerElement> lstServerElements, Dictionary<int, List<LinkInfo>> dicListInfo, Dictionary<int, SmartReportParam> multiFormationDataDictionary,
                                  List<int> allWorkItemIDs)
    {
      DebugLogger.LogStart(nameof(SmartReportUtility), nameof(GetRecursiveLinksMultiFormationHierarchy));
      // Adds each id in linkedIds as a child of parentParam and recurses into that child's own
      // links, sharing cateredIds and multiFormationDataDictionary with the caller. Ids of 0 are
      // skipped, which matters because callers size relatedIds to the full link count and leave
      // unmatched slots at 0.
      foreach (int linkedId in linkedIds)
      {
        if (linkedId > 0)
        {
          // cateredIds holds text such as "3-7-". Splitting it gives "3", "7" and "", and Contains
          // compares whole tokens, so 3 never matches 13. An id already visited is still taken if
          // it is a key in multiFormationDataDictionary, meaning it was stored earlier as a
          // top-level node and can now be moved under this parent.
          if (!cateredIds.ToString().Split(new char[] { '-' }).Contains(linkedId.ToString()) || multiFormationDataDictionary.ContainsKey(linkedId))
          {
            cateredIds.Append(linkedId).Append("-");

            // First throws InvalidOperationException when no element has this id rather than
            // returning null, so every linked id must appear in lstServerElements.
            var element = lstServerElements.First(item => item.Id == linkedId);
            if (element != null)
            {
              // Find returns null when the list has no entry for the id, and the revision is read
              // from it two lines below, so every reachable id needs an entry.
              var workItemInfo = workItemInfos.Find(info => info.WorkItemId == element.Id);
              SmartReportParam smartReportParam = new SmartReportParam();

              smartReportParam.WorkItemId = element.Id;
              smartReportParam.WorkItemRevisionId = workItemInfo.WorkItemRevisionId;

              if (parentParam.Links == null)
              {
                parentParam.Links = new List<SmartReportParam>();
              }

              // An existing root is moved here with its subtree intact and removed from the
              // dictionary so it stops being a root. No recursion runs for it because its links
              // were walked when it was added.
              if (multiFormationDataDictionary.ContainsKey(element.Id))
              {
                SmartReportParam existingSRParam = multiFormationDataDictionary[element.Id];
                parentParam.Links.Add(existingSRParam);
                multiFormationDataDictionary.Remove(element.Id);
              }
              else
              {
                parentParam.Links.Add(smartReportParam);

                int[] relatedIds = null;

                // First throws if dicListInfo has no key for this id, so the dictionary must hold
                // an entry, possibly an empty list, for every reachable id.
                var dicTwoWayLinks = dicListInfo.First(x => x.Key == element.Id);

                var workItemLinkInfos = dicTwoWayLinks.Value;

                if (workItemLinkInfos.Count > 0)
                {
                  // Only targets listed in allWorkItemIDs are copied, packed at the front.
                  // Example: links to 5, 9 and 12 with only 5 and 12 known give [5, 12, 0], and
                  // the trailing 0 is skipped by the recursive call.
                  relatedIds = new int[workItemLinkInfos.Count];
                  int index = 0;
                  for (int iteratorForLinks = 0; iteratorForLinks < workItemLinkInfos.Count; iteratorForLinks++)
                  {
                    LinkInfo workItemLinkInfo = workItemLinkInfos[iteratorForLinks];
                    if (allWorkItemIDs.Contains(workItemLinkInfo.RelatedWorkItemId))
                    {
                      relatedIds[index] = workItemLinkInfo.RelatedWorkItemId;
                      index++;
                    }
                  }
                }

                // Length is the full link count, so the call runs whenever any link exists, even
                // if every slot stayed 0.
                if (relatedIds != null && relatedIds.Length > 0)
                {
                  GetRecursiveLinksMultiFormationHierarchy(smartReportParam, relatedIds, cateredIds, workItemInfos,
                                        lstServerElements, dicListInfo, multiFormationDataDictionary, allWorkItemIDs);
                }
              }
            }

          }

        }
      }
      DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(GetRecursiveLinksMultiFormationHierarchy));
    }

    /// <summary>
    /// Entry method for getting LinkInfor based on requirements Multiple Formation
    /// </summary>
    public List<SmartReportParam> GetLinksMultiFormationHierarchy(SmartReportParamCollection workItemInfos, List<IServerElement> lstServerElements,
                                       Dictionary<int, List<LinkInfo>> dicListInfo)
    {
      DebugLogger.LogStart(nameof(SmartReportUtility), nameof(GetLinksMultiFormationHierarchy));
      // Keyed by work item id, this holds the current roots. The recursive walk removes entries it
      // adopts as children, so a root added for an earlier element can end up nested under a later
      // element that links to it.
      Dictionary<int, SmartReportParam> multiFormationLinkStructure = new Dictionary<int, SmartReportParam>();
      StringBuilder cateredIds = new StringBuilder();
      // Elements that are null or have no WorkItemList entry are skipped. So are ids already in
      // cateredIds, because an earlier walk reached them as children.
      foreach (IServerElement element in lstServerElements)
      {
        if (element != null)
        {
          var workItemInfo = workItemInfos.WorkItemList.Find(info => info.WorkItemId == element.Id);
          if (workItemInfo != null)
          {
            SmartReportParam smartReportParam = new SmartReportParam();

            smartReportParam.WorkItemId = element.Id;
            smartReportParam.WorkItemRevisionId = workItemInfo.WorkItemRevisionId;

            if (!cateredIds.ToString().Split(new char[] { '-' }).Contains(element.Id.ToString()))
            {
              cateredIds.Append(element.Id).Append("-");
              int[] relatedIds = null;

              var dicTwoWayLinks = dicListInfo.First(x => x.Key == element.Id);

              var workItemLinkInfos = dicTwoWayLinks.Value;

              if (workItemLinkInfos.Count > 0)
              {
                relatedIds = new int[workItemLinkInfos.Count];
                int index = 0;
                for (int iteratorForLinks = 0; iteratorForLinks < workItemLinkInfos.Count; iteratorForLinks++)
                {
                  LinkInfo workItemLinkInfo = workItemLinkInfos[iteratorForLinks];
                  // Filtering by AllWorkItemIDs keeps the tree within the report's own items. The
                  // array is packed as in the recursive method, with trailing zeros for rejected
                  // links.
                  if (workItemInfos.AllWorkItemIDs.Contains(workItemLinkInfo.RelatedWorkItemId))
                  {
                    relatedIds[index] = workItemLinkInfo.RelatedWorkItemId;
                    index++;
                  }
                }
              }

              if (relatedIds != null && relatedIds.Length > 0)
              {
                // The recursion runs before this element is put in the dictionary, while its id is
                // already in cateredIds. A descendant that links back to it is therefore skipped,
                // which is what stops a cycle such as A to B to A.
                GetRecursiveLinksMultiFormationHierarchy(smartReportParam, relatedIds, cateredIds,
                                      workItemInfos.WorkItemList, lstServerElements, dicListInfo, multiFormationLinkStructure, workItemInfos.AllWorkItemIDs);

                // The ContainsKey guard keeps Add from throwing ArgumentException on a duplicate
                // key. Both branches store the node the same way.
                if (!multiFormationLinkStructure.ContainsKey(element.Id))
                {
                  multiFormationLinkStructure.Add(element.Id, smartReportParam);
                }
              }
              else
              {
                if (!multiFormationLinkStructure.ContainsKey(element.Id))
                {
                  multiFormationLinkStructure.Add(element.Id, smartReportParam);
                }
              }
            }
          }
        }
      }

      // Only roots not adopted during the walk are still in the dictionary and reach the depth
      // adjustment.
      var finalStructureList = AdjustHierarchyToDesiredLevel(multiFormationLinkStructure.Values.ToList());

      DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(GetLinksMultiFormationHierarchy));
      return finalStructureList;
    }

    /// <summary>
    /// Moves links nested deeper than the allowed level to the top level of the hierarchy.
    /// </summary>
    /// <param name="dataSource"></param>
    /// <returns></returns>
    private List<SmartReportParam> AdjustHierarchyToDesiredLevel(List<SmartReportParam> dataSource)
    {
      DebugLogger.LogStart(nameof(SmartReportUtility), nameof(AdjustHierarchyToDesiredLevel));
      List<SmartReportParam> adjustedHierarchy = new List<SmartReportParam>();

      // Roots count as level 1. The recursive call raises this to 2 for their direct children.
      int levelCount = 1;

      foreach (SmartReportParam smartReportParentParam in dataSource)
      {
        AdjustHierarchyToDesiredLevelRecursively(smartReportParentParam.Links, levelCount, adjustedHierarchy, smartReportParentParam);
      }
      // Lifted nodes are appended after the roots in the same list, which is returned. They are
      // not checked again, so their own subtrees keep whatever depth they had.
      dataSource.AddRange(adjustedHierarchy);
      DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(AdjustHierarchyToDesiredLevel));
      return dataSource;
    }


    /// <summary>
    /// To adjust with specific desired levels
    /// </summary>
    private void AdjustHierarchyToDesiredLevelRecursively(List<SmartReportParam> dataSource, int levelCount, List<SmartReportParam> adjustedHierarchy, SmartReportParam smartReportParentParam)
    {
      DebugLogger.LogStart(nameof(SmartReportUtility), nameof(AdjustHierarchyToDesiredLevelRecursively));
      // Entering for the Links of a node at level n makes this level n+1. Example: if
      // SMART_REPORT_MAXIMUM_HIERARCHY_LEVEL were 2, a root's children at level 2 stay. At a
      // child's links levelCount becomes 3, so the child's Links are emptied and the grandchildren
      // move to the top with their subtrees.
      levelCount++;
      if (levelCount > SMART_REPORT_MAXIMUM_HIERARCHY_LEVEL)
      {
        // Links is replaced with a new list rather than cleared, so dataSource still refers to the
        // old list whose children AddRange then copies.
        smartReportParentParam.Links = new List<SmartReportParam>();
        if (dataSource != null)
        {
          adjustedHierarchy.AddRange(dataSource);
        }
      }
      else
      {
        if (dataSource != null)
        {
          foreach (var smartReportParam in dataSource)
          {
            // Only nodes with links are descended into; leaves need no work.
            if (smartReportParam.Links != null && smartReportParam.Links.Count > 0)
            {
              AdjustHierarchyToDesiredLevelRecursively(smartReportParam.Links, levelCount, adjustedHierarchy, smartReportParam);
            }
          }
        }

      }
      DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(AdjustHierarchyToDesiredLevelRecursively));
    }


    /// <summary>
    /// Builds the link structure for all the work items, using the given links information.
    /// </summary>
    /// <param name="workItemInfos"></param>
    /// <param name="lstServerElements"></param>
    /// <param name="fileCreationTime"></param>
    /// <returns></returns>
    private List<SmartReportParam> SetLinkStructureList(SmartReportParamCollection workItemInfos, List<IServerElement> lstServerElements, DateTime fileCreationTime, Dictionary<int, List<LinkInfo>> dicListInfo)
    {
      DebugLogger.LogDebug("SmartReportUtility.SetLinkStructureList: Start");
      // Builds one entry per not-yet-visited element and fills its children through
      // GetLinksStructureRecursive. Unlike the multi-formation path, every link target is passed
      // on with no AllWorkItemIDs filter, and no depth adjustment runs.
      List<SmartReportParam> updatedStructureForLinks = new List<SmartReportParam>();
      StringBuilder cateredIds = new StringBuilder();

      foreach (IServerElement workItem in lstServerElements)
      {

        // recursionCount is set to 1 before the call and passed by reference, so the callee can
        // change it.
        int recursionCount = 0;
        SmartReportParam param = new SmartReportParam();
        // Find returns null if WorkItemList lacks this id, and the next line reads from it, so
        // every element needs an entry.
        var prevFileParam = workItemInfos.WorkItemList.Find(info => info.WorkItemId == workItem.Id);
        param.WorkItemRevisionId = prevFileParam.WorkItemRevisionId;
        param.WorkItemId = workItem.Id;

        // Same whole-token check on the hyphen-joined id list as in the multi-formation walk.
        // cateredIds is also handed to the recursive call.
        if (!cateredIds.ToString().Split(new char[] { '-' }).Contains(workItem.Id.ToString()))
        {
          cateredIds.Append(workItem.Id.ToString()).Append("-");
          int[] relatedWorkItemIds = null;

          var dicTwoWayLinks = dicListInfo.First(x => x.Key == workItem.Id);

          var lstTWL = dicTwoWayLinks.Value;

          // Every link target is copied in order, so index always equals i and the array has no
          // trailing zeros.
          if (lstTWL.Count > 0)
          {
            relatedWorkItemIds = new int[lstTWL.Count];
            int index = 0;
            for (int i = 0; i < lstTWL.Count; i++)
            {
              LinkInfo twl = lstTWL[i];
              relatedWorkItemIds[index] = twl.RelatedWorkItemId;
              index++;
            }
          }


          if (relatedWorkItemIds != null && relatedWorkItemIds.Length > 0)
          {
            recursionCount++;
            GetLinksStructureRecursive(relatedWorkItemIds, workItemInfos, param, ref recursionCount, workItem.Id, cateredIds, fileCreationTime, lstServerElements);
          }
          // Links is set to an empty list when the call did not run or left it null, so each
          // returned entry has a non-null Links.
          if (param.Links == null)
          {
            param.Links = new List<SmartReportParam>();
          }
          updatedStructureForLinks.Add(param);

        }
      }
      DebugLogger.LogDebug("SmartReportUtility.SetLinkStructureList: End");
      return updatedStructureForLinks;
    }

    /// <summary>
    /// General method used for getting links structure
    /// </summary>
    /// <param name="workItemInfos"></param>
    /// <returns></returns>
    public List<SmartReportParam> GetLinksStructure(SmartReportParamCollection workItemInfos, List<IServerElement> lstServerElements)
    {
      DebugLogger.LogStart(nameof(SmartReportUtility), nameof(GetLinksStructure));

      // includeOnlyChildLinks true reaches GetServerElementsLinksInfo as includeAllLinks false.
      Dictionary<int, List<LinkInfo>> dicListInfo = GetLinksStructureInfo(workItemInfos, lstServerElements, includeOnlyChildLinks: true);

      List<SmartReportParam> updatedStructureForLinks = GetLinksMultiFormationHierarchy(workItemInfos,  lstServerElements, dicListInfo);

      DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(GetLinksStructure));
      return updatedStructureForLinks;
    }

    /// <summary>
    /// Returns link lists from BalCommonUtility.GetServerElementsLinksInfo, which callers look up
    /// by element id. When FileCreationDateTime parses, each element is first swapped for its
    /// fetched revision one past the stored WorkItemRevisionId, if that revision came back. Both
    /// async calls are waited on through .Result, blocking the calling thread.
    /// </summary>
    public Dictionary<int, List<LinkInfo>> GetLinksStructureInfo(SmartReportParamCollection workItemInfos, List<IServerElement> lstServerElements, bool includeOnlyChildLinks= true)
    {
      DebugLogger.LogStart(nameof(SmartReportUtility), nameof(GetLinksStructureInfo));
      // "(UTC)" is stripped before parsing with the invariant culture. A value the parse rejects
      // becomes DateTime.MaxValue, which also skips the revision swap below.
      bool result = DateTime.TryParse(workItemInfos.FileCreationDateTime.Replace("(UTC)", "").Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var creationDateTime);
      DebugLogger.LogDebug("Date time creationDateTime:" + creationDateTime.ToString());
      DebugLogger.LogDebug("Date time parsed:" + result.ToString());

      if (!result)
      {
        creationDateTime = DateTime.MaxValue;
      }

      if (creationDateTime != DateTime.MaxValue)
      {
        // Both arrays are sized to the full id count, and ids without a WorkItemList entry are
        // skipped, leaving trailing zeros. Example: ids [4, 9, 11] with entries for 4 (revision 3)
        // and 11 (revision 6) give [4, 11, 0] and [4, 7, 0].
        int[] newIDs = new int[workItemInfos.AllWorkItemIDs.Count];
        int[] beforeRevisions = new int[workItemInfos.AllWorkItemIDs.Count];
        int counterForIds = 0;
        foreach (var id in workItemInfos.AllWorkItemIDs)
        {
          var info = workItemInfos.WorkItemList.Find(item => item.WorkItemId == id);
          if (info != null)
          {
            newIDs[counterForIds] = id;
            beforeRevisions[counterForIds] = info.WorkItemRevisionId + 1;
            counterForIds++;
          }
        }

        List<IServerElement> lstServerElementsBeforeReview =
                      mPersistenceServer.ServerElements.GetItemsInBatchAsync(newIDs, beforeRevisions, true, true, true).Result;

        // The list keeps the order of lstServerElements. Null elements are dropped, and an element
        // with no fetched match is kept as it was.
        List<IServerElement> prevFileList = new List<IServerElement>();
        for (int i = 0; i < lstServerElements.Count; i++)
        {
          var elem = lstServerElements[i];
          if (elem != null)
          {
            var itemSearched = lstServerElementsBeforeReview.Find(item => item != null && item.Id == elem.Id);
            if (itemSearched != null)
            {
              prevFileList.Add(itemSearched);
            }
            else
            {
              prevFileList.Add(lstServerElements[i]);
            }
          }
        }
        lstServerElements = prevFileList;
      }

      // creationDateTime is passed even when it is MaxValue.
      var task = torneTo.BAL.BalCommonUtility.GetServerElementsLinksInfo(lstServerElements, creationDateTime, 
                                includeAllLinks: !includeOnlyChildLinks, null, false, workItemInfos.AllWorkItemIDs);

      DebugLogger.LogEnd(nameof(SmartReportUtility), nameof(GetLinksStructureInfo));

      return task.Result;
    }

    /// <summary>
    /// Older logic, general method used for getting links structure
    /// </summary>
    /// <param name="workItemInfos"></param>
    /// <returns></returns>
    public List<SmartReportParam> GetLinksStructure(SmartReportParamCollection workItemInfos)
    {
      // The string is parsed as it stands, without removing "(UTC)". Failure gives
      // DateTime.MaxValue.
      bool result = DateTime.TryParse(workItemInfos.FileCreationDateTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out var creationDateTime);
      if (!result)
      {
        creationDateTime = DateTime.MaxValue;
      }
      DebugLogger.LogDebug("Baseline creation time parsed " + result.ToString() + ": string value: " + workItemInfos.FileCreationDateTime);
      DebugLogger.LogDebug("Baseline creation time parsed " + result.ToString() + ": " + creationDateTime.ToString(CultureInfo.CurrentCulture));
      // With DateTimeStyles.None, a parsed value without an offset has Kind Unspecified, which
      // ToUniversalTime treats as local time.
      DateTime dt = creationDateTime.ToUniversalTime();
      //Creating 2 lists, one with the stored revision, other with the next revision
      int[] newIDs = new int[workItemInfos.AllWorkItemIDs.Count * 2];
      // Each id fills two slots, once with its stored revision and once with the next. Example:
      // ids [4, 9] with revisions 3 and 7 give newIDs [4, 4, 9, 9] and beforeRevisions [3, 4, 7,
      // 8].
      int[] beforeRevisions = new int[workItemInfos.AllWorkItemIDs.Count * 2];
      int counterForIds = 0;
      foreach (var id in workItemInfos.AllWorkItemIDs)
      {
        var info = workItemInfos.WorkItemList.Find(item => item.WorkItemId == id);
        //Added because of the import issue, to avoid blank screen - While creating these list, make sure to append top 1 element in both lists.
        newIDs[counterForIds] = id;
        // info is read without a null test, so every id in AllWorkItemIDs needs a WorkItemList
        // entry.
        beforeRevisions[counterForIds] = info.WorkItemRevisionId;
        counterForIds++;
        newIDs[counterForIds] = id;
        beforeRevisions[counterForIds] = info.WorkItemRevisionId + 1;
        counterForIds++;
      }

      // .Result blocks until the fetch finishes. The dictionary indexer throws
      // KeyNotFoundException if either list key is absent.
      var taskServerElement = this.GetWorkItemsTask(newIDs, beforeRevisions);


      List<IServerElement> lstServerElementsAfter = taskServerElement.Result["LatestRevisionList"];

      List<IServerElement> lstServerElementsBefore = taskServerElement.Result["CurrentRevisionList"];

      StringBuilder cateredIds = new StringBuilder();
      SmartReportParam param = null;

      List<SmartReportParam> updatedStructureForLinks = new List<SmartReportParam>();

      // The loop runs over "LatestRevisionList". Each param takes its revision from WorkItemList
      // and its id from the element with the same id in "CurrentRevisionList", so both lookups
      // must succeed.
      foreach (IServerElement workItem in lstServerElementsAfter)
      {

        int recursionCount = 0;
        param = new SmartReportParam();
        var prevFileParam = workItemInfos.WorkItemList.Find(info => info.WorkItemId == workItem.Id);
        param.WorkItemRevisionId = prevFileParam.WorkItemRevisionId;

        var element = lstServerElementsBefore.Find(info => info.Id == workItem.Id);
        param.WorkItemId = element.Id;

        if (!cateredIds.ToString().Split(new char[] { '-' }).Contains(workItem.Id.ToString()))
        {
          cateredIds.Append(workItem.Id.ToString()).Append("-");
          int[] relatedWorkItemIds = null;
          int[] beforeRevisionss = null;

          // Links are read as of dt, the creation time converted to UTC above.
          var lstTWL = BalCommonUtility.GetWorkItemLinkInfoCollection(workItem, dt, false, null);

          if (lstTWL.Count > 0)
          {
            // Each accepted link fills two slots, mirroring newIDs. Example: three links with only
            // one to id 9 (revision 7) accepted give ids [9, 9, 0, 0, 0, 0] and revisions [7, 8,
            // 0, 0, 0, 0].
            relatedWorkItemIds = new int[lstTWL.Count * 2];
            int relatedRevision = 0;

            beforeRevisionss = new int[lstTWL.Count * 2];


            int index = 0;
            for (int i = 0; i < lstTWL.Count; i++)
            {
              LinkInfo twl = lstTWL[i];
              // newIDs holds every id in AllWorkItemIDs, so this limits targets to the report's
              // items. relatedInfo is then read without a null test.
              if (newIDs.Contains(twl.RelatedWorkItemId))
              {
                relatedWorkItemIds[index] = twl.RelatedWorkItemId;

                var relatedInfo = workItemInfos.WorkItemList.Find(item => item.WorkItemId == twl.RelatedWorkItemId);
                relatedRevision = relatedInfo.WorkItemRevisionId;

                beforeRevisionss[index] = relatedRevision;

                index++;

                //Added because of the import issue, to avoid blank screen
                relatedWorkItemIds[index] = twl.RelatedWorkItemId;
                beforeRevisionss[index] = relatedRevision + 1;

                index++;

              }

            }
          }


          // Length is twice the link count, so the recursive overload is called whenever any link
          // exists, even if none was accepted and all slots are 0.
          if (relatedWorkItemIds != null && relatedWorkItemIds.Length > 0)
          {
            recursionCount++;

            GetLinksStructureRecursive(relatedWorkItemIds, beforeRevisionss, workItemInfos, param, ref recursionCount, workItem.Id, cateredIds, dt, lstServerElementsAfter, lstServerElementsBefore);
          }
          if (param.Links == null)
          {
            param.Links = new List<SmartReportParam>();
          }
          // Only elements not yet in cateredIds are added, one entry each, in the order of the
          // fetched list.
          updatedStructureForLinks.Add(param);

        }
      }

      return updatedStructureForLinks;
    }
  }
}
