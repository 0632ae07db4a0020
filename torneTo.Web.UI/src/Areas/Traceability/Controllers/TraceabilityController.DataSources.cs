/*
 * Keeps a cached traceability grid in step with link edits, and fetches grid, horizontal-matrix
 * and smart-report data from a remote service over HTTP. The add and delete link methods find rows
 * by work item id in CurrentTraceabilityDataSource.rowDataSource and change both ends of a link.
 * The forward side is built by ConvertToTraceabilityLinkCollection and the reverse side by
 * ConvertToTraceabilityLink, which uses the opposite link name. The service methods post JSON with
 * a tokenkey header, and error bodies are kept in mLastExceptionOccured or mLastExceptionDetails.
 * The two grid fetches store their result as CurrentTraceabilityDataSource, which is the state the
 * link methods later edit.
 */
#region NameSpace References

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using System.Configuration;
using System.Web.UI;

using Syncfusion.XlsIO;

using torneTo.Web.Common;
using torneTo.Web.UI.Controllers;
using torneTo.Web.UI.Models;
using torneTo.Web.UI.Models.Interfaces;


using HtmlAgilityPack;

#endregion

namespace torneTo.Web.UI.Areas.Traceability.Controllers
{
    public partial class TraceabilityController : BaseController, IFileManagement, IWIManagment, ICountableComponent, IJobManagement, ISmartReportGenerator
    {
        #region update traceability data source
        /// <summary>
        /// Adds each linked work item as a link on the row for wId, then adds a link back to wId on
        /// each linked item's row, so both rows of the cached grid show the new link without a
        /// reload. It does nothing when there is no cached grid, wId is negative, linkType is
        /// empty, or the collection is null or empty. Ids with no row in rowDataSource are skipped.
        /// </summary>
        private void AddLinkToCurrentDataSource(LinkedWorkItemCollectionModel workItemCollection, string linkType, string wId)
        {
            DebugLogger.LogDebug("TraceabilityController.AddLinkToCurrentDataSource: Start");
            TraceabilityGridDataSource tGridDataSource = this.CurrentTraceabilityDataSource;
            // Convert.ToInt32 gives 0 for a null string, which passes the negative-id check below,
            // and throws FormatException for non-numeric text.
            int intCurrentWId = Convert.ToInt32(wId);
            DebugLogger.LogDebug("update link for wiId: " + intCurrentWId+", linkType: "+ linkType);
            if (tGridDataSource == null || intCurrentWId < 0 || string.IsNullOrEmpty(linkType) || workItemCollection == null || workItemCollection.Count==0)
            {
                DebugLogger.LogDebug("TraceabilityController.AddLinkToCurrentDataSource: End");
                return;
            }

            if (tGridDataSource.rowDataSource != null && tGridDataSource.rowDataSource.Count > 0)
            {
                // FindIndex returns -1 when no row has this id. The reverse-link loop below is
                // outside this block, so it still runs when the current item has no row.
                int index = tGridDataSource.rowDataSource.FindIndex(x => x.id == intCurrentWId);
                if (index > -1)
                {
                    TraceabilityWIModel objWi = tGridDataSource.rowDataSource[index];

                    if (objWi!=null && objWi.id == intCurrentWId)
                    {
                        // For example, linked ids 12 and 15 give two entries on this row, each
                        // titled with linkType and carrying the type found in
                        // TfsProjectInfo.LinkTypes.
                        TraceabilityWILinkCollection linkCol = ConvertToTraceabilityLinkCollection(workItemCollection, linkType);
                        if (linkCol != null && linkCol.Count > 0)
                        {
                            if (objWi.links == null)
                            {
                                objWi.links = new TraceabilityWILinkCollection();
                            }
                            objWi.links.AddRange(linkCol);
                            // linkCount is recomputed from the list rather than incremented, so it
                            // always matches links.Count after the append.
                            objWi.linkCount = objWi.links == null ? 0 : objWi.links.Count;
                        }
                        DebugLogger.LogDebug("WI " + intCurrentWId+ " at row has been updated for link count: " + linkCol.Count+" now");
                    }
                    else
                        DebugLogger.LogDebug("WI " + intCurrentWId + " at row doesnot exist in session");
                }

                // Each linked item with a positive id gets a link pointing back to wId. Example:
                // linking 12 to row 7 with link type L adds {id 12, title L} to row 7 and {id 7,
                // title opposite of L} to row 12.
                for (int i = 0; i < workItemCollection.Count; i++)
                {
                    int intLinkedWId = workItemCollection[i].WorkItemId;
                    if (intLinkedWId > 0)
                    {
                        index = tGridDataSource.rowDataSource.FindIndex(x => x.id == intLinkedWId);
                        if (index > -1)
                        {
                            TraceabilityWIModel objWi = tGridDataSource.rowDataSource[index];

                            if (objWi != null && objWi.id == intLinkedWId)
                            {
                                // isOppositeLink true makes the stored title the opposite link
                                // name. If linkType is not a known link type name, the title stays
                                // linkType and the type field is empty.
                                TraceabilityWILinkCollection linkCol = ConvertToTraceabilityLink(intCurrentWId, linkType, true);
                                if (linkCol != null && linkCol.Count > 0)
                                {
                                    if (objWi.links == null)
                                    {
                                        objWi.links = new TraceabilityWILinkCollection();
                                    }
                                    objWi.links.AddRange(linkCol);
                                    objWi.linkCount = objWi.links == null ? 0 : objWi.links.Count;
                                }
                                DebugLogger.LogDebug("WI " + intLinkedWId + " at row is having duplicate link, has been updated for link count: " + linkCol.Count+" now");
                            }
                            else
                                DebugLogger.LogDebug("WI " + intLinkedWId + " at row having duplicate doesnot exist in session");
                        }
                    }
                }
            }
            DebugLogger.LogDebug("TraceabilityController.AddLinkToCurrentDataSource: End");
        }

        /// <summary>
        /// Removes the link between wId and linkedWid from both cached rows. Only the first
        /// matching entry is removed on each side, and a missing row on either side is skipped. The
        /// other side is still processed.
        /// </summary>
        private void DeleteLinkFromCurrentDataSource(string wId, string linkedWid, string linkType)
        {
            DebugLogger.LogDebug("TraceabilityController.DeleteLinkFromCurrentDataSource: Start");
            TraceabilityGridDataSource tGridDataSource = this.CurrentTraceabilityDataSource;
            int intCurrentWId = Convert.ToInt32(wId);
            // Both ids go through Convert.ToInt32, so null gives 0 and non-numeric text throws
            // before any check.
            int intLinkWId = Convert.ToInt32(linkedWid);
            DebugLogger.LogDebug("update link for wiId: " + intCurrentWId +", linkID: " + intLinkWId + " and linkType: " + linkType);
            if (tGridDataSource == null || intCurrentWId < 0 || string.IsNullOrEmpty(linkType) || intLinkWId < 0)
            {
                DebugLogger.LogDebug("TraceabilityController.DeleteLinkFromCurrentDataSource: End");
                return;
            }

            if (tGridDataSource.rowDataSource != null && tGridDataSource.rowDataSource.Count > 0)
            {
                int index = tGridDataSource.rowDataSource.FindIndex(x => x.id == intCurrentWId);
                if (index > -1)
                {
                    TraceabilityWIModel objWi = tGridDataSource.rowDataSource[index];

                    if (objWi != null && objWi.id == intCurrentWId)
                    {
                        if (objWi.links == null || objWi.links.Count == 0)
                        {
                            DebugLogger.LogDebug("WI " + intCurrentWId + " doesnot have any link in it.");
                        }
                        else
                        {
                            // The forward side is matched by id and by title ignoring case under
                            // the current culture, because AddLinkToCurrentDataSource stores
                            // linkType itself as the title on this row.
                            int intIndex = objWi.links.FindIndex(x => x.id == intLinkWId && string.Equals(x.linkTitle, linkType, StringComparison.CurrentCultureIgnoreCase));
                            if (intIndex > -1)
                            {
                                objWi.links.RemoveAt(intIndex);
                                objWi.linkCount = objWi.links == null ? 0 : objWi.links.Count;
                                DebugLogger.LogDebug("removed the link having id: " + intLinkWId + ", and linkType: " + linkType+" from wiID: "+wId);
                            }
                        }
                    }
                    else
                        DebugLogger.LogDebug("WI " + intCurrentWId + " doesnot exist in session");
                }
                // This runs even when wId has no row, so the reverse link is still removed from
                // the linked item's row.
                index = tGridDataSource.rowDataSource.FindIndex(x => x.id == intLinkWId);
                if (index > -1)
                {
                    TraceabilityWIModel objWi = tGridDataSource.rowDataSource[index];

                    if (objWi != null && objWi.id == intLinkWId)
                    {
                        if (objWi.links == null || objWi.links.Count == 0)
                        {
                            DebugLogger.LogDebug("WI " + intLinkWId + " as duplicate link doesnot have any link in it.");
                        }
                        else
                        {
                            // The reverse entry is matched by id alone because its title is the
                            // opposite link name, not linkType. If this row holds several links to
                            // wId of different types, the first one in list order is removed,
                            // whatever its type.
                            int intIndex = objWi.links.FindIndex(x => x.id == intCurrentWId);
                            if (intIndex > -1)
                            {
                                objWi.links.RemoveAt(intIndex);
                                objWi.linkCount = objWi.links == null ? 0 : objWi.links.Count;
                                DebugLogger.LogDebug("removed the link having id: " + intCurrentWId + ", and linkType: " + linkType + " from wiID: " + intLinkWId);
                            }
                        }
                    }
                    else
                        DebugLogger.LogDebug("WI " + intLinkWId + " as duplicate link doesnot exist in session");
                }
            }
            DebugLogger.LogDebug("TraceabilityController.DeleteLinkFromCurrentDataSource: End");
        }

        /// <summary>
        /// Builds one link per entry that is not null and has a positive WorkItemId; other entries
        /// are skipped. It never returns null: empty or null input gives an empty collection.
        /// </summary>
        private TraceabilityWILinkCollection ConvertToTraceabilityLinkCollection(LinkedWorkItemCollectionModel wiCol, string linkType)
        {
            DebugLogger.LogDebug("TraceabilityController.ConvertToTraceabilityLinkCollection: Start");
            TraceabilityWILinkCollection linkCol = new TraceabilityWILinkCollection();
            if (wiCol == null || wiCol.Count == 0)
            {
                DebugLogger.LogDebug("link count to be converted is: 0" );
                DebugLogger.LogDebug("TraceabilityController.ConvertToTraceabilityLinkCollection: End");
                return linkCol;
            }
            DebugLogger.LogDebug("link count to be converted is: "+ wiCol.Count);
            LinkedWorkItemModel wi = null;
            for (int i = 0; i < wiCol.Count; i++)
            {
                wi = wiCol[i];
                if (wi != null && wi.WorkItemId>0)
                {
                    string strlinkType = "";
                    // The lookup compares link type names ignoring case under the invariant
                    // culture. When no name matches, the stored linkType is an empty string while
                    // the title keeps the given name.
                    var objLink = TfsProjectInfo.LinkTypes.FirstOrDefault(x => string.Equals(x.Name, linkType, StringComparison.InvariantCultureIgnoreCase));
                    if (objLink != null)
                    {
                        strlinkType = objLink.LinkType;
                    }
                    linkCol.Add(new TraceabilityWILink { id = wi.WorkItemId, linkTitle = linkType ,linkType= strlinkType});
                }
            }
            DebugLogger.LogDebug("TraceabilityController.ConvertToTraceabilityLinkCollection: End");
            return linkCol;
        }

        /// <summary>
        /// Builds a single-entry collection for one target id. Unlike
        /// ConvertToTraceabilityLinkCollection, it returns null rather than an empty collection
        /// when wiID is not positive or linkType is empty.
        /// </summary>
        private TraceabilityWILinkCollection ConvertToTraceabilityLink(int wiID, string linkType, bool isOppositeLink)
        {
            DebugLogger.LogDebug("TraceabilityController.ConvertToTraceabilityLink: Start");
            TraceabilityWILinkCollection linkCol = new TraceabilityWILinkCollection();
            if (wiID<=0 || string.IsNullOrEmpty(linkType))
            {
                DebugLogger.LogDebug("TraceabilityController.ConvertToTraceabilityLink: End");
                return null;

            }
            string strlinkType = "";
            var objLink = TfsProjectInfo.LinkTypes.FirstOrDefault(x => string.Equals(x.Name, linkType, StringComparison.InvariantCultureIgnoreCase));
            if (objLink != null)
            {
                strlinkType = objLink.LinkType;
                // The title is swapped to the opposite name only when the link type was found. An
                // unknown name keeps the title passed in, even when isOppositeLink is true.
                if (isOppositeLink)
                {
                    linkType = objLink.OppositeLinkName;
                }
            }
            linkCol.Add(new TraceabilityWILink { id = wiID, linkTitle = linkType, linkType = strlinkType });
            DebugLogger.LogDebug("TraceabilityController.ConvertToTraceabilityLink: End");
            return linkCol;
            
        }
        #endregion

        /// <summary>
        /// Posts the report parameters to Horizontal/SmartReport and returns the deserialized
        /// ExportFileResult. An error response with a readable ExceptionDetails body is logged, and
        /// the empty result created below is returned. Other failures, including
        /// EnsureSuccessStatusCode on an error without details, are logged and rethrown to the
        /// caller rather than swallowed. The service address is read from configuration on each
        /// call.
        /// </summary>
        private async Task<ExportFileResult> GetSmartReportDataFromService(SmartReportParamCollection workItemInfos, string tokenKey = null, float timeZoneOffset = 0.0f)
        {
            DebugLogger.LogDebug("TraceabilityController.GetHierarchyData: Start");
            // Only null falls back to TokenKey; an empty string is sent as given.
            if (tokenKey == null) tokenKey = TokenKey;
            string ServiceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
            ExportFileResult objFileResult = new ExportFileResult();
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(ServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);
                    // The timeout is two hours, longer than any other call here.
                    client.Timeout = new TimeSpan(2, 0, 0);
                    // The offset is appended with float.ToString(), which formats with the current
                    // culture.
                    string url = string.Format("{0}{1}/Horizontal/SmartReport?tzoffset="+ timeZoneOffset.ToString(), ServiceAddress, SERVICE_TRACEABILITY);
                    // .Result blocks until the post completes. Failures raised through this wait
                    // arrive wrapped in AggregateException, which is why that catch logs
                    // InnerException.
                    HttpResponseMessage response = client.PostAsJsonAsync<SmartReportParamCollection>(url, workItemInfos).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        objFileResult = await response.Content.ReadAsAsync<ExportFileResult>();
                    }
                    else
                    {
                        // Error details go to mLastExceptionDetails, not the mLastExceptionOccured
                        // field the grid fetches use.
                        mLastExceptionDetails = await response.Content.ReadAsAsync<ExceptionDetails>();
                        if (mLastExceptionDetails != null)
                        {
                            DebugLogger.LogError(mLastExceptionDetails.Details);
                        }
                        else
                        {
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
                throw ex;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            DebugLogger.LogDebug("TraceabilityController.GetHierarchyData: End");
            return objFileResult;
        }

        /// <summary>
        /// Fetches the grid for a row type and column type within an area path and iteration path.
        /// It returns null without calling the service when any of the four is empty. On success,
        /// the grid is stored as the session data source that the link methods edit. Errors are
        /// logged and swallowed, so callers get null and must read mLastExceptionOccured for
        /// details.
        /// </summary>
        private async Task<TraceabilityGridDataSource> GetWIQueryGridDataSourceFromService(TraceabilityMatrixCustomeFields tmCustomeFields, string tokenKey = null)
        {
            DebugLogger.LogDebug("TraceabilityController.GetWIQueryGridDataSourceFromService: Start");
            DebugLogger.LogDebug("rowWIType: " + tmCustomeFields.rowWIType + ",  colWIType: " + tmCustomeFields.colWIType + ",  areaPath:" + tmCustomeFields.areaPath + ",  iterationPath: " + tmCustomeFields.iterationPath);

            TraceabilityGridDataSource gridDataSource = null;
            // This is cleared first so that after the call it holds only this request's error.
            mLastExceptionOccured = null;

            if (string.IsNullOrEmpty(tmCustomeFields.rowWIType) || string.IsNullOrEmpty(tmCustomeFields.colWIType))
            {
                DebugLogger.LogDebug("rowWIType/colWIType should not be empty");
                DebugLogger.LogDebug("TraceabilityController.GetWIQueryGridDataSourceFromService: End");
                return gridDataSource;
            }
            if (string.IsNullOrEmpty(tmCustomeFields.areaPath) || string.IsNullOrEmpty(tmCustomeFields.iterationPath))
            {
                DebugLogger.LogDebug("areaPath/iterationPath should not be empty");
                DebugLogger.LogDebug("TraceabilityController.GetWIQueryGridDataSourceFromService: End");
                return gridDataSource;
            }
            // The URL uses the mServiceAddress field rather than the configuration value read by
            // the smart-report call.
            var url1 = $"/Traceability/GetWIQueryDataSource";
            var url = $"{this.mServiceAddress}{SERVICE_TRACEABILITY}{url1}";
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(this.mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // A null or empty tokenKey falls back to TokenKey.
                    client.DefaultRequestHeaders.Add("tokenkey", (string.IsNullOrEmpty(tokenKey)) ? TokenKey : tokenKey);

                    //Increasing Timeout reqd for big Project
                    client.Timeout = new TimeSpan(0, 10, 0);

                    HttpResponseMessage responseMessage = client.PostAsJsonAsync<TraceabilityMatrixCustomeFields>(url,tmCustomeFields).Result;

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        gridDataSource = await responseMessage.Content.ReadAsAsync<TraceabilityGridDataSource>();
                        // The sorted instance is both cached and returned, so later link edits on
                        // the cache apply to the same grid the caller received.
                        gridDataSource = SortTraceabilityGridDataSource(gridDataSource);
                        this.CurrentTraceabilityDataSource = gridDataSource;
                    }
                    else
                    {
                        mLastExceptionOccured = await responseMessage.Content.ReadAsAsync<ExceptionDetails>();
                        // The cache is cleared on failure so that link updates do not act on a
                        // grid from an earlier query.
                        this.CurrentTraceabilityDataSource = null;
                        if (mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        else
                        {
                            // With no readable error body, this throws and the catch below logs
                            // it, so the method returns null while mLastExceptionOccured stays
                            // null.
                            responseMessage.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("TraceabilityController.GetWIQueryGridDataSourceFromService: End");
            return gridDataSource;
        }

        /// <summary>
        /// Follows the same flow as the type-based fetch, but selects rows and columns by two
        /// stored query GUIDs. A null argument, or either GUID equal to Guid.Empty, returns null
        /// without a request. tokenKey goes straight into the header with no fallback.
        /// </summary>
        private async Task<TraceabilityGridDataSource> GetTraceabilityGridDataSourceFromService(TraceabilityMatrixQueryTypeField tmCustomField, string tokenKey)
        {
            DebugLogger.LogDebug("TraceabilityController.GetTraceabilityGridDataSourceFromService: Start");
            TraceabilityGridDataSource gridDataSource = null;
            mLastExceptionOccured = null;
            if (tmCustomField == null || Guid.Empty == tmCustomField.RowQueryGuid || Guid.Empty == tmCustomField.ColumnQueryGuid)
            {
                DebugLogger.LogDebug("rowQueryGuid/colQueryGuid should not be empty");
                DebugLogger.LogDebug("TraceabilityController.GetTraceabilityGridDataSourceFromService: End");
                return gridDataSource;
            }
            
            DebugLogger.LogDebug("rowQueryGuid: " + tmCustomField.RowQueryGuid);
            DebugLogger.LogDebug("colQueryGuid: " + tmCustomField.ColumnQueryGuid);
            var url = $"{this.mServiceAddress}{SERVICE_TRACEABILITY}/Traceability/GetGridDataSource";
            try
            {                
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(this.mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Unlike GetWIQueryGridDataSourceFromService, a null or empty tokenKey is not
                    // replaced by TokenKey here.
                    client.DefaultRequestHeaders.Add("tokenkey", tokenKey);

                    //Increasing Timeout reqd for big Project
                    client.Timeout = new TimeSpan(0, 10, 0);

                    HttpResponseMessage responseMessage = client.PostAsJsonAsync<TraceabilityMatrixQueryTypeField>(url, tmCustomField).Result;

                    
                    if (responseMessage.IsSuccessStatusCode)
                    {
                        gridDataSource = await responseMessage.Content.ReadAsAsync<TraceabilityGridDataSource>();
                        gridDataSource = SortTraceabilityGridDataSource(gridDataSource);
                        // Success replaces the cached grid that AddLinkToCurrentDataSource and
                        // DeleteLinkFromCurrentDataSource work on.
                        this.CurrentTraceabilityDataSource = gridDataSource;
                    }
                    else
                    {
                        mLastExceptionOccured = await responseMessage.Content.ReadAsAsync<ExceptionDetails>();
                        this.CurrentTraceabilityDataSource = null;
                        if (mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        else
                        {
                            responseMessage.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("TraceabilityController.GetTraceabilityGridDataSourceFromService: End");
            return gridDataSource;
        }
        /// <summary>
        /// Fetches the horizontal matrix for one query. It needs a non-empty QueryGuid and at least
        /// one custom row, and otherwise returns null. The result is cached in
        /// CurrentHorizontalTraceabilityDataSource, while the grid cache used by the link methods
        /// is left untouched.
        /// </summary>
        private async Task<HorizontalMatrixDataSource> GetHorizontalMatrixTypeDataSourceFromService(HorizontalMatrixQueryTypeField hmCustomFields)
        {
            DebugLogger.LogDebug("TraceabilityController.GetHorizontalMatrixQueryTypeDataSourceFromService: Start");
            DebugLogger.LogDebug("QueryGuid: " + hmCustomFields.QueryGuid);
            HorizontalMatrixDataSource gridDataSource = null;
            mLastExceptionOccured = null;
            if (hmCustomFields == null || hmCustomFields.QueryGuid == Guid.Empty || hmCustomFields.CustomRows.Count == 0)
            {
                DebugLogger.LogDebug("queryGuid should not be empty");
                DebugLogger.LogDebug("TraceabilityController.GetHorizontalMatrixQueryTypeDataSourceFromService: End");
                return gridDataSource;
            }
            // The client's time zone offset is sent as a query string value, formatted with the
            // current culture.
            float tzoffset = GetTimeZoneOffsetByUtcSetting();
            var url1 = $"/Horizontal/GetHorizontalMatrixQueryTypeDataSource?tzoffset=" + tzoffset.ToString();
            var url = $"{this.mServiceAddress}{SERVICE_TRACEABILITY}{url1}";
            try
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri(this.mServiceAddress);
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    client.DefaultRequestHeaders.Add("tokenkey", TokenKey);

                    //Increasing Timeout reqd for big Project
                    client.Timeout = new TimeSpan(0, 30, 0);

                    HttpResponseMessage responseMessage = client.PostAsJsonAsync<HorizontalMatrixQueryTypeField>(url, hmCustomFields).Result;

                    if (responseMessage.IsSuccessStatusCode)
                    {
                        gridDataSource = await responseMessage.Content.ReadAsAsync<HorizontalMatrixDataSource>();

                        CurrentHorizontalTraceabilityDataSource = gridDataSource;
                        // A successful response with a null body is replaced by an empty instance,
                        // so on success both the cache and the return value are non-null.
                        if (gridDataSource == null)
                        {
                            gridDataSource = new HorizontalMatrixDataSource();
                            CurrentHorizontalTraceabilityDataSource = gridDataSource;
                        }
                    }
                    else
                    {
                        mLastExceptionOccured = await responseMessage.Content.ReadAsAsync<ExceptionDetails>();
                        // On an error response, the cache gets an empty instance while the method
                        // still returns null.
                        CurrentHorizontalTraceabilityDataSource = new HorizontalMatrixDataSource();
                        if (mLastExceptionOccured != null)
                        {
                            DebugLogger.LogError(mLastExceptionOccured.Details);
                        }
                        else
                        {
                            responseMessage.EnsureSuccessStatusCode();
                        }
                    }
                }
            }
            catch (AggregateException ex)
            {
                // Exceptions set the cache to null, unlike the empty instance stored for an error
                // response. This lets the two cases be told apart after the call.
                CurrentHorizontalTraceabilityDataSource = null;
                DebugLogger.LogError(ex.InnerException ?? ex);
            }
            catch (Exception ex)
            {
                CurrentHorizontalTraceabilityDataSource = null;
                DebugLogger.LogError(ex);
            }
            DebugLogger.LogDebug("TraceabilityController.GetHorizontalMatrixQueryTypeDataSourceFromService: End");
            return gridDataSource;
        }
    }
}
