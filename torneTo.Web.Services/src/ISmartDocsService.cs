using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using System.Web.Http;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.SmartDocs;
namespace torneTo.Web.Services
{
	/// <summary>
	/// Contains all http verbs for SmartDocs operation.
	/// </summary>
	[ServiceContract]
	public interface ISmartDocsService
	{
		/// <summary>
		/// Gets all system defined property collection.
		/// </summary>
		/// <param name="withValue">if set to <c>true</c> [with value].</param>
		/// <param name="rootId">The root id.</param>
		/// <param name="versionId">The version id.</param>
		/// <param name="url">The URL.</param>
		/// <param name="filePath">The file path.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="timezoneOffset">The timezone offset.</param>
		/// <returns>Returns all system-defined property collection.</returns>
		[OperationContract(Name = "GetSystemDefinedProperties")]
		[WebInvoke(UriTemplate = "/GetSystemDefinedProperties?withValue={withValue}&rootId={rootId}&versionId={versionId}&url={url}&filePath={filePath}&fileName={fileName}&timezoneOffset={timezoneOffset}", Method = "GET", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
		DocumentPropertyModelCollection GetSystemDefinedProperties(bool withValue, int rootId, string versionId, string url, string filePath, string fileName, float timezoneOffset);

	    /// <summary>Updates the section.</summary>
	    /// <param name="smartDocsSection">SmartDocs section object.</param>
	    /// <param name="isReArrange">if set to <c>true</c> [is re arrange].</param>
	    /// <param name="displayPropertiesKey">SmartDocs display properties collection key.</param>
	    /// <param name="tzoffset">timezone offset.</param>
	    /// <returns>returns SmartDocsResult object.
	    /// </returns>
	    [OperationContract(Name = "UpdateSection")]
	    [WebInvoke(UriTemplate = "smartdoc/updatesection?isRearrange={isRearrange}&displayPropertiesKey={displayPropertiesKey}&tzoffset={tzoffset}", Method = "POST")]
	    Task<SmartDocsResult> UpdateSection(SmartDocsSectionCollection smartDocsSection, bool isReArrange, string displayPropertiesKey, [FromUri] float tzoffset);

		/// <summary>
		/// filePath and workItemId both come from the query string, so this POST sends no body.
		/// </summary>
		[OperationContract(Name = "UpdateChangeWorkItemType")]
		[WebInvoke(UriTemplate = "smartdoc/updatechangeworkitemtype?filePath={filePath}&workItemId={workItemId}", Method = "POST")]
		SmartDocsResult UpdateChangeWorkItemType(string filePath, int workItemId);

		/// <summary>
		/// Gets the SmartDocs document.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="columnsRefNames">The column reference names.</param>
		/// <param name="displayPropertiesKey">SmartDocs display properties key.</param>
		/// <param name="updateFileToUniqueId">if set to <c>true</c> [update file to unique id].</param>
		/// <param name="tzoffset">The timezone offset.</param>
		[OperationContract(Name = "GetSmartDocsDocument")]
		[WebInvoke(UriTemplate = "smartdoc/getdocument?filePath={filePath}&displayPropertiesKey={displayPropertiesKey}&updateFileToUniqueId={updateFileToUniqueId}&tzoffset={tzoffset}", Method = "POST")]
		SmartDocsResult GetSmartDocsDocument(string filePath, string columnsRefNames, string displayPropertiesKey, bool updateFileToUniqueId, [FromUri] float tzoffset);

		/// <summary>
		/// Updates the section properties.
		/// </summary>
		/// <param name="smartDocsSection">SmartDocs section object.</param>
		[OperationContract(Name = "UpdateSectionProperties")]
		[WebInvoke(UriTemplate = "smartdoc/updatesectionproperties", Method = "POST")]
		WAStatusCode UpdateSectionProperties(SmartDocsSection smartDocsSection);

		/// <summary>
		/// Removes the specified section.
		/// </summary>
		/// <param name="sectionForRemoveUniqueIds">The unique section guids for remove.</param>
		/// <param name="filePath">The file path.</param>
		/// <param name="displayPropertiesKey">The display properties key.</param>
		/// <param name="tzoffset">The timezone offset.</param>
		/// <returns>returns SmartDocs result object</returns>
		[OperationContract(Name = "RemoveSection")]
		[WebInvoke(UriTemplate = "smartdoc/removesection?filePath={filePath}&displayPropertiesKey={displayPropertiesKey}&tzoffset={tzoffset}", Method = "POST")]
		SmartDocsResult RemoveSection(string sectionForRemoveUniqueIds, string filePath, string displayPropertiesKey, [FromUri] float tzoffset);

		/// <summary>Indents the section.</summary>
		/// <param name="smartDocsSection">SmartDocs indent outdent section result.</param>
		/// <param name="displayPropertiesKey">The display properties.</param>
		/// <param name="tzoffset">The tzoffset.</param>
		/// <returns>
		/// returns SmartDocs result object
		/// </returns>
		[OperationContract(Name = "IndentSection")]
		[WebInvoke(UriTemplate = "smartdoc/indentsection?displayPropertiesKey={displayPropertiesKey}&tzoffset={tzoffset}", Method = "POST")]
		SmartDocsResult IndentSection(SmartDocsIdentOutdentSectionInfo smartDocsSection, string displayPropertiesKey, [FromUri] float tzoffset);

		/// <summary>Outdents the section.</summary>
		/// <param name="smartDocsSection">SmartDocs indent outdent section result.</param>
		/// <param name="displayPropertiesKey">The display properties key.</param>
		/// <param name="tzoffset">The tzoffset.</param>
		/// <returns>
		/// returns SmartDocs result object
		/// </returns>
		[OperationContract(Name = "OutdentSection")]
		[WebInvoke(UriTemplate = "smartdoc/outdentsection?displayPropertiesKey={displayPropertiesKey}&tzoffset={tzoffset}", Method = "POST")]
		SmartDocsResult OutdentSection(SmartDocsIdentOutdentSectionInfo smartDocsSection, string displayPropertiesKey, [FromUri] float tzoffset);

		/// <summary>
		/// Gets the display properties.
		/// </summary>
		/// <param name="guids">The GUID's.</param>
		/// <param name="displayPropertiesKey">The display properties key.</param>
		/// <returns>returns update workitem collection</returns>
		[OperationContract(Name = "GetDisplayProperties")]
		[WebInvoke(UriTemplate = "smartdoc/getdisplayproperties?displayPropertiesKey={displayPropertiesKey}", Method = "POST")]
		UpdateWorkItemCollection GetDisplayProperties(string guids, string displayPropertiesKey);

		/// <summary>
		///  Updates the section.
		/// </summary>
		/// <param name="collection">The SmartDocs section collection.</param>
		/// <param name="dragType">Type of the drag.</param>
		/// <param name="displayPropertiesKey">SmartDocs display key.</param>
		/// <param name="tzoffset">The timezone offset.</param>
		[OperationContract(Name = "UpdateSectionThroughDrag")]
		[WebInvoke(UriTemplate = "smartdoc/updatesectionthroughdrag?dragType={dragType}&displayPropertiesKey={displayPropertiesKey}&tzoffset={tzoffset}", Method = "POST")]
		Task<SmartDocsResult> UpdateSectionThroughDrag(SmartDocsSectionCollection collection, DragType dragType, string displayPropertiesKey, [FromUri] float tzoffset = 0);

		/// <summary>
		/// Updates the template.
		/// </summary>
		/// <param name="filePath">File path</param>
		/// <returns>return file save status</returns>
		[OperationContract(Name = "UpdateTemplate")]
		[WebInvoke(UriTemplate = "smartdoc/updateTemplate", Method = "POST")]
		WAStatusCode UpdateTemplate(string filePath);

		/// <summary>
		/// The wire name starts with a lowercase letter, unlike the method name. The query key
		/// isversionopened is all lowercase while the parameter is isVersionOpened; because
		/// filePath is not in the template, it is read from the body.
		/// </summary>
		[OperationContract(Name = "getSmartDocsReport")]
		[WebInvoke(UriTemplate = "smartdoc/getSmartDocsReport?isversionopened={isVersionOpened}&openedversionId={openedversionId}", Method = "POST")]
		SmartDocsReport GetSmartDocsReport(string filePath, bool isVersionOpened, string openedversionId);

		/// <summary>
		/// Gets HumanMade SmartDocs Report Data.
		/// </summary>
		/// <param name="workItemInfos">The work item infos.</param>
		/// <param name="tzoffset">The timezone offset.</param>
		/// <returns>returns export file result</returns>
		[OperationContract]
		[WebInvoke(UriTemplate = "/smartdoc/GetHMSmartReportDatasource?tzoffset={tzoffset}", Method = "POST")]
		ExportFileResult GetHMSmartReportDatasource(SmartReportParamCollection workItemInfos, [FromUri] float tzoffset);

		/// <summary>
		/// Generates SmartDocs document
		/// </summary>
		/// <param name="smartDocExportFileInfo">SmartDocs export document object</param>
		/// <param name="displayPropertiesKey">The display properties key.</param>
		[OperationContract]
		[WebInvoke(UriTemplate = "/smartdoc/GenerateDocument?displayPropertiesKey={displayPropertiesKey}", Method = "POST")]
		ExportFileResult GenerateDocument(SmartDocExportFileInfo smartDocExportFileInfo, string displayPropertiesKey);
		/// <summary>
		/// Manages SmartDocs template activate and deactivate work.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <returns>Returns whether template successfully changed or not.</returns>
		[OperationContract(Name = "ChangeTemplate")]
		[WebInvoke(UriTemplate = "smartdoc/ChangeTemplate", Method = "POST")]
		WAStatusCode ChangeTemplate(ChangeTemplateInfo info);
    }
}
