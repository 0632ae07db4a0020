/*
 * Provides the common web service operations: sending email through the configured SMTP settings,
 * building smart and baseline reports as docx, pdf or html files in the system temp folder, and
 * handing configuration files, document management uploads, folder listings, test configurations,
 * user registration and user-defined properties to CommonRepository. Most public methods first ask
 * BALCommon for the persistence server, return an empty or default result when it is null, and
 * otherwise build a CommonRepository over it. Report files are named through GetTempFilePath,
 * which keeps every name inside the temp folder, and CheckTemplatePath keeps templates inside the
 * workspace template folders. Several methods read the tokenkey request header and, for an
 * authorized session that has a user, pass that user's OAuth access token to the repository.
 */
#pragma warning disable MQ1003
namespace torneTo.Web.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Configuration;
    using System.Net.Mail;
    using System.ServiceModel.Web;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;
    using Aspose.Words;
    using Aspose.Words.Loading;
    using Aspose.Words.Properties;
    using torneTo.BAL;
    using torneTo.Web.Common;
    using torneTo.Web.Common.Entities;
    using torneTo.Web.Common.Entities.IgPlugin;
    using torneTo.Web.Common.Entities.JQX_FoldersAndFilesTreeDropDown;
    using torneTo.Web.Persistence;
    using torneTo.Web.Services.OAuth;
    using Newtonsoft.Json;

    /// <summary>
    /// commonservice class
    /// </summary>
    public class CommonService : ICommonService
    {
        #region Service Methods

        /// <summary>
        /// Gets the comma separated email list.
        /// </summary>
        /// <param name="param">The param.</param>
        /// <returns>comma separated email list</returns>
        private string GetCommaSeparatedEmailList(List<string> param)
        {
            // Joins the addresses in list order with a comma between each pair and none after the
            // last. For example, ["a@x", "b@x", "c@x"] gives "a@x,b@x,c@x", a single item comes
            // back unchanged, and an empty list gives an empty string.
            DebugLogger.LogDebug("CommonService.GetCommaSeparatedEmailList::Start");
            string value = string.Empty;
            for (int i = 0; i < param.Count; i++)
            {
                value += param[i];
                // The separator is skipped only for the last index (Count - 1). That is why a
                // one-element list gets no trailing comma.
                if (param.Count - 1 != i)
                {
                    value += ",";
                }
            }

            DebugLogger.LogDebug("CommonService.GetCommaSeparatedEmailList::End");
            return value;
        }

        /// <summary>
        /// Gets the full path of a file inside the temp folder.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>The full path of the file.</returns>
        private static string GetTempFilePath(string fileName)
        {
            // Normalizes the temp folder to an absolute path that ends in exactly one separator.
            // This lets the prefix test below match only real children of the folder. Without the
            // separator, a temp folder "C:\Temp" would also prefix-match a sibling such as
            // "C:\TempOther\x.docx".
            string tempFolder = Path.GetFullPath(Path.GetTempPath());
            if (!tempFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                tempFolder += Path.DirectorySeparatorChar;
            }

            // Path.Combine followed by GetFullPath resolves ".." segments and absolute names
            // before the check. A fileName of "..\x.docx" resolves to the temp folder's parent and
            // fails the prefix test. An absolute fileName replaces the folder entirely and also
            // fails. A name that resolves to the folder itself, such as an empty one, is rejected
            // by the length check. The prefix comparison ignores case.
            string fullPath = Path.GetFullPath(Path.Combine(tempFolder, fileName));
            if (!fullPath.StartsWith(tempFolder, StringComparison.OrdinalIgnoreCase) || fullPath.Length == tempFolder.Length)
            {
                // Callers build names from report names and GUIDs, so a name that leaves the temp
                // folder surfaces here as an ArgumentException. It happens before any file is
                // written.
                throw new ArgumentException("The file name is not valid.", nameof(fileName));
            }

            return fullPath;
        }

        /// <summary>
        /// Checks that a report's template is in the workspace's template folders (Templates or My Templates), where the
        /// template listing finds it; an empty path (no template) passes.
        /// </summary>
        /// <param name="templatePath">The template path.</param>
        private static void CheckTemplatePath(string templatePath)
        {
            // A null or empty path means no template and passes without any check. Callers then
            // decide through File.Exists or IsNullOrEmpty whether a template is used at all.
            if (string.IsNullOrEmpty(templatePath))
            {
                return;
            }

            // The only two accepted roots are the Templates and My Templates folders under the
            // workspace folder's torneTo4TFS directory. The first root that contains the path ends
            // the check. If neither does, the ArgumentException below is thrown.
            foreach (string folder in new[] { "Templates", "My Templates" })
            {
                if (CommonUtility.IsPathInsideFolder(Path.Combine(BALCommon.WorkspaceFolder, "torneTo4TFS", folder), templatePath))
                {
                    return;
                }
            }

            throw new ArgumentException("The template is not in a template folder.", nameof(templatePath));
        }

        /// <summary>
        /// This function sends the specified content.
        /// </summary>
        /// <returns>
        /// The <see cref="OperationResult" />.
        /// </returns>
        private OperationResult ReSendEmail(SmtpSection smtpSection, List<string> lstStakeHolders, string emailContent, string emailSubject)
        {
            DebugLogger.LogDebug("CommonService.ReSendEmail::Start");
            // The result starts as a plain failure and every branch below replaces it. The caller
            // therefore always receives an OperationResult, and exceptions raised by the send
            // itself never escape this method.
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            // A null recipient list or missing SMTP settings produces a MandatoryParameterNull tag
            // without any attempt to send.
            if (lstStakeHolders == null || smtpSection == null)
            {
                operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.MandatoryParameterNull);
            }
            else if (smtpSection.DeliveryMethod == SmtpDeliveryMethod.Network)
            {
                // Only the Network delivery method is attempted. Any other delivery method takes
                // the else branch and reports SendEmailFailed.
                try
                {
                    // The empty UserInfo list and the null last argument are passed through to
                    // CommonUtility.SendEmail, whose result is returned as is.
                    operationResult = CommonUtility.SendEmail(smtpSection, lstStakeHolders, emailContent, emailSubject, new List<UserInfo>(), null);
                }
                catch (System.Exception error)
                {
                    DebugLogger.LogError(error);
                    // An exception from the send is logged and turned into a SendEmailFailed tag,
                    // so SendEmail can report it as a fault.
                    operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.SendEmailFailed);
                }
            }
            else
            {
                DebugLogger.LogError("SMTP delivery method is not network.");
                operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.SendEmailFailed);
            }

            DebugLogger.LogDebug("CommonService.ReSendEmail::End");
            return operationResult;
        }

        /// <summary>
        /// This function sends the specified email
        /// </summary>
        /// <returns>
        /// The <see cref="WAStatusCode" />.
        /// </returns>
        public WAStatusCode SendEmail(EmailInfo emailParam)
        {
            DebugLogger.LogStart(nameof(CommonService), "SendEmail");
            // The return value starts as Failed and becomes Success only when the send succeeds.
            // The early returns for a missing persistence server or invalid input leave it as
            // Failed.
            WAStatusCode retValue = WAStatusCode.Failed;
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
                DebugLogger.LogEnd(nameof(CommonService), "SendEmail");
                return retValue;
            }

            // Starts from the configured SMTP section. When the AIEnabled configuration state is
            // set, the settings helper gets that section together with the collection name and id
            // read from the server settings, and its result replaces the section. The settings are
            // resolved before the input is validated.
            SmtpSection smtpSection = BALCommon.SMTPServerSettings;
            if (CommonUtility.HasConfigurationState(ConfigurationStateFields.AIEnabled))
            {
                string collectionId = persistenceServer.ServerSettings.Settings["collectionId"] as string;
                string collectionName = persistenceServer.ServerSettings.Settings["collectionName"] as string;
                smtpSection = SettingsHelper.GetSmtpSectionFromAdminPanel(smtpSection, collectionName, collectionId);
            }

            // Content and at least one recipient are required. A null EmailInfo, null content, or
            // null or empty EmailTo list returns Failed without contacting any SMTP server. The
            // subject may be null or empty.
            if (emailParam == null || emailParam.EmailContent == null || emailParam.EmailTo == null || emailParam.EmailTo.Count <= 0)
            {
                DebugLogger.LogEnd(nameof(CommonService), "SendEmail");
                return retValue;
            }

            if (emailParam.EmailTo != null)
            {
                // Null entries are only skipped for logging. They stay in the list that is handed
                // to ReSendEmail.
                foreach (string emailId in emailParam.EmailTo)
                {
                    if (emailId != null)
                    {
                        DebugLogger.LogDebug("Selected Email Id: " + emailId);
                    }
                }
            }

            if (!string.IsNullOrEmpty(emailParam.EmailSubject))
            {
                // The subject arrives URL-encoded and is decoded in place on the caller's object.
                // For example, "Weekly%20Report+A" becomes "Weekly Report A". A null or empty
                // subject is passed on unchanged.
                emailParam.EmailSubject = HttpUtility.UrlDecode(emailParam.EmailSubject);
            }

            OperationResult operationResult = this.ReSendEmail(smtpSection, emailParam.EmailTo, emailParam.EmailContent, emailParam.EmailSubject);
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                retValue = WAStatusCode.Success;
                DebugLogger.LogDebug("Successfull in sending email.");
            }
            else
            {
                DebugLogger.LogDebug("Failed in sending email.");
                // A failure that carries a WAStatusCode tag becomes an HTTP 500 WebFaultException
                // with that code as Status and the result message as Details. Every failure built
                // by ReSendEmail's own checks carries such a tag. A failure without a tag falls
                // through and returns Failed.
                if (operationResult.Tag is WAStatusCode waStatusCode)
                {
                    ExceptionDetails exceptionDetails = new ExceptionDetails
                    {
                        Details = operationResult.Message,
                        Status = (int)waStatusCode
                    };
                    throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
                }
            }

            DebugLogger.LogEnd(nameof(CommonService), "SendEmail");
            return retValue;
        }

        /// <summary>
        /// Gets the smart report configuration data.
        /// </summary>
        /// <returns>
        /// The <see cref="SmartReportConfiguration" />.
        /// </returns>
        public SmartReportConfiguration GetSmartReportConfigurationData(FileType module, string configurationItem)
        {
            DebugLogger.LogStart(nameof(CommonService), "GetSmartReportConfigurationData");
            BALCommon.LogRequestInfo();

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            // The result starts as an empty SmartReportConfiguration. Callers therefore get a
            // non-null object even when the server is unavailable or configurationItem is null or
            // empty, with only a log entry to tell the cases apart.
            SmartReportConfiguration smartReportConfiguration = new SmartReportConfiguration();
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else if (string.IsNullOrEmpty(configurationItem))
            {
                DebugLogger.LogInfo("Parameter/s is snull");
            }
            else
            {
                CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
                // The repository looks up the configuration for this module and item name.
                smartReportConfiguration = commonRepositoryObj.GetReportConfigurationData(module, configurationItem);
            }

            DebugLogger.LogEnd(nameof(CommonService), "GetSmartReportConfigurationData");
            return smartReportConfiguration;
        }

        /// <summary>
        /// Gets the word import configuration data.
        /// </summary>
        /// <returns>
        /// The <see cref="WordImportRuleset" />.
        /// </returns>
        public WordImportRuleset GetWordImportConfigurationData(FileType module)
        {
            DebugLogger.LogStart(nameof(CommonService), "GetWordImportConfigurationData");

            BALCommon.LogRequestInfo();

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            // Defaults to an empty ruleset, so a missing persistence server still returns a
            // non-null object.
            WordImportRuleset wordImportRuleset = new WordImportRuleset();
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
                // The folder name from GetUniqueFolderName scopes the lookup to the server host,
                // and also to the collection when the unique-folder setting is Collection.
                string folderName = this.GetUniqueFolderName(persistenceServer);
                wordImportRuleset = commonRepositoryObj.GetWordImportConfigurationData(module, folderName);
            }

            DebugLogger.LogEnd(nameof(CommonService), "GetWordImportConfigurationData");
            return wordImportRuleset;
        }

        /// <summary>
        /// This function is used to generate smart report
        /// </summary>
        public DifferenceReportOutput GenerateSmartReport(ReportGenerationParameters reportGenerationParameters)
        {
            // Serves a report that has been prepared elsewhere into the temp folder. It is keyed
            // by DocGuid in the Redis cache, whose value for that key is the Complete, Fail or
            // Running name of BalCommonUtility.TaskResult. Docx output is merged into the
            // template, and html output is read back and its images rewritten.
            DebugLogger.LogStart(nameof(CommonService), nameof(this.GenerateSmartReport));
            DifferenceReportOutput differenceReportOutput = new DifferenceReportOutput();
            try
            {
                // This check is inside the try, so a template outside the template folders is only
                // logged here. The default output is returned instead of the exception reaching
                // the caller.
                CheckTemplatePath(reportGenerationParameters.TemplatePath);
                // The docx branch needs an existing template file. Any other combination, such as
                // pdf output or docx whose template is absent, falls to the html test. If that
                // test also fails, the default output is returned.
                if (string.Compare(reportGenerationParameters.ReportOutputType.ToString(), ReportOutputType.docx.ToString(), StringComparison.CurrentCulture) == 0 && File.Exists(reportGenerationParameters.TemplatePath))
                {
                    Aspose.Words.Document templateDocument = new Aspose.Words.Document(reportGenerationParameters.TemplatePath);
                    var guid = reportGenerationParameters.DocGuid;
                    var redisRegister = RedisHelper.LoadFromCache(guid);

                    // A missing or empty cache entry skips all branches and returns the default
                    // output. Complete merges at once, Fail returns Success false, and Running
                    // waits.
                    if (!string.IsNullOrEmpty(redisRegister))
                    {
                        if (redisRegister == BalCommonUtility.TaskResult.Complete.ToString())
                        {
                            return this.CreateDocFromTemp(reportGenerationParameters, guid, templateDocument);
                        }

                        if (redisRegister == BalCommonUtility.TaskResult.Fail.ToString())
                        {
                            return new DifferenceReportOutput() { Success = false };
                        }

                        if (redisRegister == BalCommonUtility.TaskResult.Running.ToString())
                        {
                            // Polls the cache every 500 ms on the request thread while the value
                            // stays Running. Complete leads to the merge and Fail returns Success
                            // false. Any other value, including an empty one, ends the loop and
                            // returns the default output.
                            while (redisRegister == BalCommonUtility.TaskResult.Running.ToString())
                            {
                                System.Threading.Thread.Sleep(500);
                                redisRegister = RedisHelper.LoadFromCache(guid);
                                if (redisRegister == BalCommonUtility.TaskResult.Complete.ToString())
                                {
                                    differenceReportOutput = this.CreateDocFromTemp(reportGenerationParameters, guid, templateDocument);
                                    return differenceReportOutput;
                                }

                                if (redisRegister == BalCommonUtility.TaskResult.Fail.ToString())
                                {
                                    differenceReportOutput = new DifferenceReportOutput() { Success = false };
                                    return differenceReportOutput;
                                }
                            }
                        }
                    }
                }
                else if (reportGenerationParameters.ReportOutputType == ReportOutputType.html)
                {
                    var data = string.Empty;
                    // The html task uses its own cache key made of DocGuid followed by the html
                    // enum name. For example, DocGuid "abc" gives the key "abchtml" and the
                    // prepared file "abchtml.html" in the temp folder.
                    var guid = string.Format("{0}{1}", reportGenerationParameters.DocGuid, ExportFiletOutputType.html);
                    var redisRegister = RedisHelper.LoadFromCache(guid);
                    IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                    ImageHandler handler = new ImageHandler(persistenceServer);
                    var fileName = reportGenerationParameters.ReportName;

                    // Content is loaded only when the entry is Complete. In every other case data
                    // stays empty, and an empty html report is still written and returned with
                    // Success true.
                    if (!string.IsNullOrEmpty(redisRegister))
                    {
                        if (redisRegister == BalCommonUtility.TaskResult.Complete.ToString())
                        {
                            var serverFilePath = GetTempFilePath(string.Format("{0}.{1}", guid, ExportFiletOutputType.html));
                            data = File.ReadAllText(serverFilePath);
                            // Runs the cached HTML through the image handler with the html and
                            // Aspose flags set and no temp-image GUID or template name.
                            data = handler.EditWorkItemImageHtml(data, true, true, string.Empty, false, string.Empty);
                        }
                    }

                    // The output file is named after the report name, for example "Report1.html".
                    // A report name that resolves outside the temp folder throws here, is caught
                    // below, and yields the default output.
                    var finalPath = GetTempFilePath(string.Format("{0}.{1}", fileName, ReportOutputType.html));

                    if (File.Exists(finalPath))
                    {
                        // Any leftover file from an earlier run with the same report name is
                        // removed before the new content is written.
                        File.Delete(finalPath);
                    }

                    using (StreamWriter writetext = new StreamWriter(finalPath))
                    {
                        // WriteLine adds a line terminator after the content, so the returned
                        // bytes end with a newline even when data is empty.
                        writetext.WriteLine(data);
                        writetext.Close();
                    }

                    FileInfo file = new FileInfo(finalPath);

                    byte[] documentAsFileBytes = null;
                    if (file.Exists)
                    {
                        documentAsFileBytes = File.ReadAllBytes(file.FullName);
                    }

                    differenceReportOutput = new DifferenceReportOutput();
                    differenceReportOutput.ReportName = reportGenerationParameters.ReportName;
                    differenceReportOutput.ReportOutputType = ReportOutputType.html;
                    differenceReportOutput.Success = true;
                    differenceReportOutput.FileBytes = documentAsFileBytes;

                    return differenceReportOutput;
                }
            }
            catch (Exception exception)
            {
                // Any failure, including the template check, the cache, the file access or the
                // Aspose load, is logged at debug level. The output built so far is returned.
                DebugLogger.LogDebug(exception);
            }

            DebugLogger.LogEnd(nameof(CommonService), "GenerateSmartReport");
            return differenceReportOutput;
        }

        /// <summary>
        /// Creates the doc from template.
        /// </summary>
        /// <param name="reportGenerationParameters">The report generation parameters.</param>
        /// <param name="guid">The unique identifier.</param>
        /// <param name="templateDocument">The template document.</param>
        /// <returns>
        /// The <see cref="DifferenceReportOutput" />.
        /// </returns>
        private DifferenceReportOutput CreateDocFromTemp(ReportGenerationParameters reportGenerationParameters, string guid, Aspose.Words.Document templateDocument)
        {
            // Loads the prepared "<guid>.docx" from the temp folder and formats its first section
            // like the template's first section. It appends the result to the template, drops
            // blank sections, saves under the report name and returns the file bytes. On any error
            // the default output is returned without bytes.
            DebugLogger.LogStart(nameof(CommonService), nameof(this.CreateDocFromTemp));
            DifferenceReportOutput differenceReportOutput = new DifferenceReportOutput();
            try
            {
                var serverFilePath = GetTempFilePath(string.Format("{0}.{1}", guid, ExportFiletOutputType.docx));
                Aspose.Words.Document document = new Aspose.Words.Document(serverFilePath);
                // Margins and header/footer distances are copied only onto the first section of
                // the prepared document. Later sections keep their own page setup.
                document.FirstSection.PageSetup.LeftMargin = templateDocument.FirstSection.PageSetup.LeftMargin;
                document.FirstSection.PageSetup.RightMargin = templateDocument.FirstSection.PageSetup.RightMargin;
                document.FirstSection.PageSetup.TopMargin = templateDocument.FirstSection.PageSetup.TopMargin;
                document.FirstSection.PageSetup.BottomMargin = templateDocument.FirstSection.PageSetup.BottomMargin;
                document.FirstSection.PageSetup.HeaderDistance = templateDocument.FirstSection.PageSetup.HeaderDistance;
                document.FirstSection.PageSetup.FooterDistance = templateDocument.FirstSection.PageSetup.FooterDistance;
                // Every paragraph in the prepared document's first section gets the first-line
                // indent of the template's first paragraph, replacing its own indent.
                for (int i = 0; i < document.FirstSection.Body.Paragraphs.Count; i++)
                {
                   document.FirstSection.Body.Paragraphs[i].ParagraphFormat.FirstLineIndent = templateDocument.FirstSection.Body.FirstParagraph.ParagraphFormat.FirstLineIndent;
                }

                // The prepared content goes after the template's own sections.
                // UseDestinationStyles means that when a style name exists in both documents, the
                // template's definition is applied.
                templateDocument.AppendDocument(document, ImportFormatMode.UseDestinationStyles);

                foreach (Aspose.Words.Section section in templateDocument.Sections)
                {
                    // A section whose plain-text rendering is blank after trimming is removed.
                    // This drops empty sections left over from the template or from the appended
                    // document.
                    if (section.ToString(SaveFormat.Text).Trim() == string.Empty)
                    {
                        section.Remove();
                    }
                }

                var fileName = reportGenerationParameters.ReportName;
                // The extension comes from the ReportOutputType name, for example "Report1.docx".
                // Aspose picks the save format from that extension.
                var finalPath = GetTempFilePath(string.Format("{0}.{1}", fileName, reportGenerationParameters.ReportOutputType));
                templateDocument.Save(finalPath);
                var file = new FileInfo(finalPath);
                var documentAsFileBytes = File.ReadAllBytes(file.FullName);

                differenceReportOutput.ReportName = reportGenerationParameters.ReportName;
                differenceReportOutput.ReportOutputType = reportGenerationParameters.ReportOutputType;
                differenceReportOutput.Success = true;
                differenceReportOutput.FileBytes = documentAsFileBytes;
            }
            catch (Exception exception)
            {
                // A failure is only logged, and the returned output keeps its defaults with no
                // file bytes.
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd(nameof(CommonService), "CreateDocFromTemp");
            return differenceReportOutput;
        }

        /// <summary>
        /// Delete Caption Text For Pdf Dowloanding
        /// </summary>
        /// <param name="htmlDoc">htmlDoc</param>
        private void DeleteCaptionTextForPdfDowloanding(Document htmlDoc)
        {
            // Removes hyperlink fields whose bookmark target (SubAddress) equals "Caption" in any
            // casing, so a link to "#caption" is removed. Hyperlinks with another or empty target,
            // and fields of other types, are left in place.
            DebugLogger.LogStart(nameof(CommonService), nameof(this.DeleteCaptionTextForPdfDowloanding));
            try
            {
                // A null document, range or field collection is only logged, and nothing changes.
                if (htmlDoc != null && htmlDoc.Range != null && htmlDoc.Range.Fields != null)
                {
                    string subAddressValue;
                    Aspose.Words.Fields.FieldCollection htmlFields = htmlDoc.Range.Fields;
                    foreach (Aspose.Words.Fields.Field htmlField in htmlFields)
                    {
                        if (htmlField is Aspose.Words.Fields.FieldHyperlink)
                        {
                            if (string.IsNullOrEmpty(((Aspose.Words.Fields.FieldHyperlink)htmlField).SubAddress))
                            {
                                DebugLogger.LogDebug("SubAddress is null");
                                // A hyperlink without a SubAddress is skipped before the
                                // comparison, so the ToLower call never sees null.
                                continue;
                            }

                            subAddressValue = ((Aspose.Words.Fields.FieldHyperlink)htmlField).SubAddress;
                            if (subAddressValue.ToLower() == "Caption".ToLower())
                            {
                                ((Aspose.Words.Fields.FieldHyperlink)htmlField).Remove();
                            }
                            else
                            {
                                DebugLogger.LogDebug("subAddressValue is : " + subAddressValue);
                            }
                        }
                        else
                        {
                            DebugLogger.LogDebug("Aspose.Words.Fields is not FieldHyperlink");
                        }
                    }
                }
                else
                {
                    DebugLogger.LogDebug("htmlDoc or htmlDoc.Range or htmlDoc.Range.Fields is null.");
                }
            }
            catch (Exception exception)
            {
                // An exception stops processing of the remaining fields. It is logged, and the
                // document keeps whatever removals were already made.
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd(nameof(CommonService), "DeleteCaptionTextForPdfDowloanding");
        }

        /// <summary>
        /// Convert Json To Document Property Model Collection
        /// </summary>
        /// <param name="jsonString">jsonString</param>
        /// <returns>DocumentPropertyModelCollection</returns>
        public static DocumentPropertyModelCollection ConvertJsonToDocumentPropertyModelCollection(string jsonString)
        {
            // Expects a JSON array of key/value objects with integer values. For example,
            // [{"Key":"Passed","Value":3}] gives one property whose name and reference name are
            // "Passed", with value "3" and IsSelected false. A non-integer value makes the
            // deserializer throw.
            List<KeyValuePair<string, int>> list = JsonConvert.DeserializeObject<List<KeyValuePair<string, int>>>(jsonString);
            DocumentPropertyModelCollection result = new DocumentPropertyModelCollection
            {
                DocumentProperties = new DocumentPropertyModels()
            };
            // Properties are added in the order of the JSON array. Duplicate keys produce
            // duplicate entries.
            foreach (KeyValuePair<string, int> item in list)
            {
                DocumentPropertyModel prop = new DocumentPropertyModel
                {
                    PropertyName = item.Key,
                    PropertyRefName = item.Key,
                    PropertyValue = item.Value.ToString(),
                    IsSelected = false
                };
                result.DocumentProperties.Add(prop);
            }

            return result;
        }

        /// <summary>
        /// Generate Baseline Smart Report
        /// </summary>
        /// <param name="reportGenerationParameters">reportGenerationParameters</param>
        /// <returns>DifferenceReportOutput</returns>
        public DifferenceReportOutput GenerateBaselineSmartReport(ReportGenerationParameters reportGenerationParameters)
        {
            // Converts the client's HTML in reportGenerationParameters.Data into the requested
            // output. It rewrites images and table captions, then writes the HTML to
            // "<ReportName>.html" in the temp folder. For non-html output it builds the file with
            // Aspose.Words when Aspose reporting is enabled, and otherwise with GemBox.Document.
            // Only the Aspose path can also upload the file to DMS.
            DebugLogger.LogStart(nameof(CommonService), nameof(this.GenerateBaselineSmartReport));
            // This check runs outside any try, so an ArgumentException for a template outside the
            // template folders reaches the caller before any file is written.
            CheckTemplatePath(reportGenerationParameters.TemplatePath);
            // The tokenkey header is URL-decoded and only used for the DMS upload. This line needs
            // a current HTTP request.
            string tokenKey = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["tokenkey"]);
            string dmsAccessToken = string.Empty;
            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            DocumentManagementResponse docmgmtResponse = new DocumentManagementResponse();
            ImageHandler handler = new ImageHandler(persistenceServer);
            // The Aspose flag selects the engine for the whole method and is also passed to the
            // image rewriting below.
            var asposeFlag = BalCommonUtility.IsReportingWithAspose();
            bool isAsposeLicenseSet = false;
            if (asposeFlag)
            {
                isAsposeLicenseSet = BalCommonUtility.SetAsposeLicense();
            }

            #region image-logic

            // A fresh GUID names this request's temporary images, so the cleanup at every exit
            // removes only the images of this call.
            string tempImagesGuid = Guid.NewGuid().ToString();
            // The html and docx flags, the Aspose flag, the image GUID and the template name tell
            // the handler how to rewrite image references for the chosen output.
            var data = handler.EditWorkItemImageHtml(reportGenerationParameters.Data, reportGenerationParameters.ReportOutputType == ReportOutputType.html, asposeFlag, tempImagesGuid, reportGenerationParameters.ReportOutputType == ReportOutputType.docx, reportGenerationParameters.TemplateName);
            data = TableHandler.ValidateTableCaptionHtml(data);
            #endregion

            // Start time in ticks. At each exit it is turned into an elapsed tick count for the
            // timing log.
            var ticksStart = DateTime.Now.Ticks;
            var reportName = reportGenerationParameters.ReportName;
            // The intermediate HTML file is named after the report, for example "Report1.html". It
            // is also the html result, and the fallback after any conversion error.
            var serverFilePath = GetTempFilePath(reportName + ".html");

            if (File.Exists(serverFilePath))
            {
                File.Delete(serverFilePath);
            }

            using (StreamWriter writetext = new StreamWriter(serverFilePath))
            {
                writetext.WriteLine(data);
                writetext.Close();
            }

            DifferenceReportOutput differenceReportOutput = null;
            byte[] documentAsFileBytes = null;
            // Html output skips the conversion entirely and continues with reading the file back
            // at the end of the method.
            if (reportGenerationParameters.ReportOutputType != ReportOutputType.html)
            {
                try
                {
                    BALCommon.LogRequestInfo();
                    var qualityAssurance = BALCommon.GetPersistenceServer(null, null, null);

                    if (asposeFlag)
                    {
                        var content = serverFilePath;

                        var filePath = GetTempFilePath(reportGenerationParameters.ReportName + "." + reportGenerationParameters.ReportOutputType.ToString());

                        // With pdf or docx output and an existing template file, the HTML is
                        // merged into the template. Otherwise an empty template path loads the
                        // HTML alone. A non-empty template path with another output type, or one
                        // whose file is absent, is still passed to
                        // SetWordTemplateSettingsInDocument.
                        if ((reportGenerationParameters.ReportOutputType.ToString() == ReportOutputType.pdf.ToString() || reportGenerationParameters.ReportOutputType.ToString() == ReportOutputType.docx.ToString()) && File.Exists(reportGenerationParameters.TemplatePath))
                        {
                            this.SetWordTemplateSettingsInDocument(reportGenerationParameters, filePath, serverFilePath);
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(reportGenerationParameters.TemplatePath))
                            {
                                // The HTML is read as UTF-8 through Aspose's HTML loader. The
                                // caption hyperlinks are removed and the document properties
                                // updated before it is saved. The save format comes from the
                                // extension of filePath.
                                var htmlDoc = new Aspose.Words.Document(content, new HtmlLoadOptions()
                                {
                                    LoadFormat = Aspose.Words.LoadFormat.Html,
                                    Encoding = Encoding.UTF8
                                });
                                this.DeleteCaptionTextForPdfDowloanding(htmlDoc);
                                BalCommonUtility.UpdateDocumentProperties(htmlDoc, qualityAssurance, false);
                                htmlDoc.Save(filePath);
                            }
                            else
                            {
                                this.SetWordTemplateSettingsInDocument(reportGenerationParameters, filePath, serverFilePath);
                            }
                        }

                        // Reads back the file just saved so its bytes can be returned to the
                        // caller.
                        var file = new FileInfo(filePath);
                        documentAsFileBytes = File.ReadAllBytes(file.FullName);

                        differenceReportOutput = new DifferenceReportOutput();
                        differenceReportOutput.ReportName = reportGenerationParameters.ReportName;
                        differenceReportOutput.ReportOutputType = reportGenerationParameters.ReportOutputType;
                        differenceReportOutput.Success = true;
                        differenceReportOutput.FileBytes = documentAsFileBytes;

                        // The DMS upload uses the signed-in user's OAuth token when the tokenkey
                        // is authorized and its session has a user, and an empty token otherwise.
                        // The upload response then overrides Message, Success and Code. A rendered
                        // file whose upload fails therefore comes back with its bytes but with
                        // Success false.
                        if (reportGenerationParameters.IsSaveInDMS)
                        {
                            CommonRepository commonRepositoryObj = new CommonRepository(qualityAssurance);

                            if (OAuthClient.IsAuthorize(tokenKey))
                            {
                                OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                                if (tokenManager.IsSessionExists(tokenKey))
                                {
                                    WorkSpaceSession session = tokenManager.GetSession(tokenKey);
                                    if (session.User != null)
                                    {
                                        DebugLogger.LogInfo(string.Format("Session.User.Name:{0}", session.User.Login));
                                        dmsAccessToken = session.User.OAuthAccessToken;
                                    }
                                    else
                                    {
                                        DebugLogger.LogDebug("session is null");
                                    }
                                }
                            }

                            docmgmtResponse = commonRepositoryObj.UploadDMSFile(dmsAccessToken, filePath, reportGenerationParameters.RepoFolderPath, reportGenerationParameters.ReportName + "." + reportGenerationParameters.ReportOutputType.ToString(), reportGenerationParameters.IsOverWrite);
                            differenceReportOutput.Message = docmgmtResponse.message;
                            differenceReportOutput.Success = !docmgmtResponse.isError;
                            differenceReportOutput.Code = docmgmtResponse.code;
                        }

                        ticksStart = DateTime.Now.Ticks - ticksStart;
                        // Cleanup of the temporary images runs on a thread-pool task, so the
                        // response does not wait for it.
                        Task.Run(() =>
                        {
                            handler.RemoveTempImages(tempImagesGuid);
                        });
                        // The elapsed ticks are read back through a DateTime, so Minute and Second
                        // give the minute and second parts. For example, an elapsed time of 754
                        // seconds is logged as "12mins 34secs".
                        DebugLogger.LogInfo($"Time taken to generate report is: {new DateTime(ticksStart).Minute}mins {new DateTime(ticksStart).Second}secs.");
                        DebugLogger.LogEnd(nameof(CommonService), nameof(this.GenerateBaselineSmartReport));
                        return differenceReportOutput;
                    }
                    else
                    {
                        // GemBox path: the component license is set first, and the
                        // FreeLimitReached handler makes the library continue in trial mode rather
                        // than stop when the free limit is reached.
                        GemBox.Document.ComponentInfo.SetLicense("GEMBOX-LICENSE-KEY-PLACEHOLDER");
                        GemBox.Document.ComponentInfo.FreeLimitReached += (sender, e) => e.FreeLimitReachedAction = GemBox.Document.FreeLimitReachedAction.ContinueAsTrial;
                        GemBox.Document.DocumentModel document = null;
                        // Docx output with an existing template loads the template and works on
                        // its last section. A page break paragraph is added only when that section
                        // already has more than one block. For example, a last section with 3
                        // blocks gets a page break as block 4 and the "HTML" paragraph as block 5,
                        // at index Count - 1 = 4.
                        if (string.Compare(reportGenerationParameters.ReportOutputType.ToString(), ReportOutputType.docx.ToString(), StringComparison.CurrentCulture) == 0 && File.Exists(reportGenerationParameters.TemplatePath))
                        {
                            document = GemBox.Document.DocumentModel.Load(reportGenerationParameters.TemplatePath);
                            var lastSectionIndex = document.Sections.Count - 1;
                            if (document.Sections[lastSectionIndex].Blocks.Count > 1)
                            {
                                document.Sections[lastSectionIndex].Blocks.Add(new GemBox.Document.Paragraph(document, new GemBox.Document.SpecialCharacter(document, GemBox.Document.SpecialCharacterType.PageBreak)));
                            }

                            document.Sections[lastSectionIndex].Blocks.Add(new GemBox.Document.Paragraph(document, "HTML"));
                            var height = document.Sections[lastSectionIndex].Blocks.Count - 1;
                            // The "HTML" paragraph's content is replaced by the HTML file read
                            // with the default HTML options. This places the report body where
                            // that paragraph was added.
                            document.Sections[lastSectionIndex].Blocks[height].Content.LoadText(File.ReadAllText(serverFilePath), GemBox.Document.LoadOptions.HtmlDefault);
                            // When the merged document holds a table of contents, only the first
                            // one is updated so that it lists the headings coming from the
                            // inserted HTML.
                            if (document.GetChildElements(true, GemBox.Document.ElementType.TableOfEntries).Any())
                            {
                                GemBox.Document.TableOfEntries toc = (GemBox.Document.TableOfEntries)document.GetChildElements(true, GemBox.Document.ElementType.TableOfEntries).First();
                                toc.Update();
                            }
                        }
                        else
                        {
                            // Without a usable template, or for non-docx output, the HTML file is
                            // loaded on its own as UTF-8.
                            document = GemBox.Document.DocumentModel.Load(serverFilePath, new GemBox.Document.HtmlLoadOptions
                            {
                                Encoding = Encoding.UTF8
                            });
                        }

                        // Every "#$PAGE_BREAK$#" marker in the document's text is replaced by a
                        // real page break.
                        foreach (GemBox.Document.ContentRange range in document.Content.Find("#$PAGE_BREAK$#"))
                        {
                            range.Set(new GemBox.Document.SpecialCharacter(document, GemBox.Document.SpecialCharacterType.PageBreak).Content);
                        }

                        // Saved next to the HTML file under the report name with the output type
                        // as extension, for example "Report1.pdf". The format follows the
                        // extension.
                        var serverFilePath2 = GetTempFilePath(reportName + "." + reportGenerationParameters.ReportOutputType.ToString());
                        document.Save(serverFilePath2);

                        var file = new FileInfo(serverFilePath2);
                        documentAsFileBytes = File.ReadAllBytes(file.FullName);

                        differenceReportOutput = new DifferenceReportOutput();
                        differenceReportOutput.ReportName = reportGenerationParameters.ReportName;
                        differenceReportOutput.ReportOutputType = reportGenerationParameters.ReportOutputType;
                        differenceReportOutput.Success = true;
                        differenceReportOutput.FileBytes = documentAsFileBytes;

                        ticksStart = DateTime.Now.Ticks - ticksStart;
                        Task.Run(() =>
                        {
                            handler.RemoveTempImages(tempImagesGuid);
                        });
                        DebugLogger.LogInfo($"Time taken to generate report is: {new DateTime(ticksStart).Minute}mins {new DateTime(ticksStart).Second}secs.");
                        DebugLogger.LogEnd(nameof(CommonService), nameof(this.GenerateBaselineSmartReport));
                        return differenceReportOutput;
                    }
                }
                catch (Exception exception)
                {
                    // An exception in either engine is logged, and control falls through to the
                    // html result below. The caller then receives the HTML bytes, marked as html
                    // with Success true, instead of the requested format.
                    DebugLogger.LogError(exception);
                }
            }

            // Html result, also used after a conversion error. When the file is missing, FileBytes
            // stays null while Success is still true.
            FileInfo file1 = new FileInfo(serverFilePath);
            if (file1.Exists)
            {
                documentAsFileBytes = File.ReadAllBytes(file1.FullName);
            }

            differenceReportOutput = new DifferenceReportOutput();
            differenceReportOutput.ReportName = reportGenerationParameters.ReportName;
            differenceReportOutput.ReportOutputType = ReportOutputType.html;
            differenceReportOutput.Success = true;
            differenceReportOutput.FileBytes = documentAsFileBytes;

            ticksStart = DateTime.Now.Ticks - ticksStart;
            // Same fire-and-forget image cleanup and timing log as the conversion paths, so every
            // normal exit removes this call's temporary images.
            Task.Run(() => handler.RemoveTempImages(tempImagesGuid));
            DebugLogger.LogInfo($"Time taken to generate report is: {new DateTime(ticksStart).Minute}mins {new DateTime(ticksStart).Second}secs.");
            DebugLogger.LogEnd(nameof(CommonService), nameof(this.GenerateBaselineSmartReport));
            return differenceReportOutput;
        }

        /// <summary>
        /// Uploads the file to document management.
        /// </summary>
        /// <returns>The document management response</returns>
        public DocumentManagementResponse UploadFileToDocumentManagement(UploadFile uploadFile)
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.UploadFileToDocumentManagement));
            // Returns null unless the repository responds. A null server, a null uploadFile or a
            // null repository response all give null, and an exception becomes a fault.
            DocumentManagementResponse documentManagementResponse = null;
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);

            try
            {
                string dmsAccessToken = string.Empty;
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

                // A missing persistence server and a null uploadFile are both checked before the
                // tokenkey header is read, so neither case touches the request headers.
                if (persistenceServer == null)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.FALURE_UPLOAD_DMS);
                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else if (uploadFile == null)
                {
                    operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.MandatoryParameterNull);
                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else
                {
                    string tokenKey = HttpContext.Current.Request.Headers["tokenkey"];

                    CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);

                    // The access token stays empty when the tokenkey is not authorized, has no
                    // session, or its session has no user. The upload is attempted with an empty
                    // token in those cases too.
                    if (OAuthClient.IsAuthorize(tokenKey))
                    {
                        OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                        if (tokenManager.IsSessionExists(tokenKey))
                        {
                            WorkSpaceSession session = tokenManager.GetSession(tokenKey);
                            if (session.User != null)
                            {
                                DebugLogger.LogInfo(string.Format("Session.User.Name:{0}", session.User.Login));
                                dmsAccessToken = session.User.OAuthAccessToken;
                            }
                            else
                            {
                                operationResult = new OperationResult(OperationStatusTypes.Failed, WAStatusCode.InvalidSession);
                                DebugLogger.LogDebug("session is null");
                            }
                        }
                    }

                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    // The upload is timed with a stopwatch. The elapsed time and file name are
                    // logged even when the response is null.
                    var docmgmtResponse = commonRepositoryObj.UploadDMSFile(dmsAccessToken, uploadFile);

                    if (docmgmtResponse != null)
                    {
                        // Only code, isError, message and isLicenseExpired are copied into a new
                        // response object that is returned to the caller.
                        documentManagementResponse = new DocumentManagementResponse()
                        {
                            code = docmgmtResponse.code,
                            isError = docmgmtResponse.isError,
                            message = docmgmtResponse.message,
                            isLicenseExpired = docmgmtResponse.isLicenseExpired
                        };
                        DebugLogger.LogDebug(documentManagementResponse);
                    }

                    sw.Stop();
                    DebugLogger.LogInfo(string.Format("Time taken to upload file to DMS is:{0} fileName:{1}", sw.Elapsed, uploadFile.FileName));
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and replaced by a generic "Internal Error." fault with
                // the InternalError status. The fault is sent with HTTP status 404 (NotFound).
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, ex);
                DebugLogger.LogError(ex);
                ExceptionDetails exceptionDetails = new ExceptionDetails();
                exceptionDetails.Details = "Internal Error.";
                exceptionDetails.Status = (int)WAStatusCode.InternalError;
                DebugLogger.LogDebug(exceptionDetails);
                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.NotFound);
            }

            DebugLogger.LogEnd(nameof(CommonService), nameof(this.UploadFileToDocumentManagement));
            return documentManagementResponse;
        }

        /// <summary>
        /// This function is used to attach smart report configureation content into a new or existing document
        /// </summary>
        /// <param name="reportGenerationParameters">The report generation parameters.</param>
        /// <param name="docxFilePath">The docx file path.</param>
        /// <param name="htmlFilePath">The HTML file path.</param>
        private void SetWordTemplateSettingsInDocument(ReportGenerationParameters reportGenerationParameters, string docxFilePath, string htmlFilePath)
        {
            // Loads the template and appends the HTML file to its end. It sets page setup and
            // paragraph spacing or indents, then fills document properties merged from three JSON
            // sources. After applying the body and list styles and dropping blank sections, it
            // saves to docxFilePath. A missing template file makes the first Aspose load throw.
            DebugLogger.LogStart(nameof(CommonService), nameof(this.SetWordTemplateSettingsInDocument));
            DocumentPropertyModelCollection collection = new DocumentPropertyModelCollection();
            DocumentPropertyModelCollection collection1 = null;
            DocumentPropertyModelCollection collection2 = null;

            var template = new Aspose.Words.Document(reportGenerationParameters.TemplatePath);

            // The HTML file is read explicitly as UTF-8 before being inserted.
            string templateHtml = System.IO.File.ReadAllText(htmlFilePath, Encoding.UTF8);
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);

            // The builder works directly on the loaded template, so builder.Document and the
            // htmlDocument below are that same template object.
            var builder = new DocumentBuilder(template);
            builder.MoveToDocumentEnd();
            // InsertHtml with true applies the builder's current formatting at the document end to
            // the inserted content. The field and page layout updates that follow let fields such
            // as tables of contents and page numbers reflect the inserted content.
            builder.InsertHtml(templateHtml, true);
            builder.Document.UpdateFields();
            builder.Document.UpdatePageLayout();
            Aspose.Words.Document htmlDocument = builder.Document;
            htmlDocument.FirstSection.PageSetup.LeftMargin = template.FirstSection.PageSetup.LeftMargin;
            htmlDocument.FirstSection.PageSetup.RightMargin = template.FirstSection.PageSetup.RightMargin;
            htmlDocument.FirstSection.PageSetup.TopMargin = template.FirstSection.PageSetup.TopMargin;
            htmlDocument.FirstSection.PageSetup.BottomMargin = template.FirstSection.PageSetup.BottomMargin;
            htmlDocument.FirstSection.PageSetup.HeaderDistance = template.FirstSection.PageSetup.HeaderDistance;
            htmlDocument.FirstSection.PageSetup.FooterDistance = template.FirstSection.PageSetup.FooterDistance;
            // List paragraphs in the first section get automatic spacing after. All other
            // paragraphs take the first-line indent of the document's first paragraph.
            for (int i = 0; i < htmlDocument.FirstSection.Body.Paragraphs.Count; i++)
            {
                if (htmlDocument.FirstSection.Body.Paragraphs[i].ParagraphFormat.IsListItem)
                {
                    htmlDocument.FirstSection.Body.Paragraphs[i].ParagraphFormat.SpaceAfterAuto = true;
                }
                else
                {
                    htmlDocument.FirstSection.Body.Paragraphs[i].ParagraphFormat.FirstLineIndent = template.FirstSection.Body.FirstParagraph.ParagraphFormat.FirstLineIndent;
                }
            }

            // Properties are gathered in a fixed order: the TestInfoCollection key/integer pairs
            // first, then the DocumentProperties JSON, then the SystemProperties JSON. All go into
            // one list with no de-duplication, and each source is skipped when empty.
            if (reportGenerationParameters != null && !string.IsNullOrEmpty(reportGenerationParameters.TestInfoCollection))
            {
                collection1 = ConvertJsonToDocumentPropertyModelCollection(reportGenerationParameters.TestInfoCollection);
                if (collection1 != null)
                {
                    if (collection.DocumentProperties == null)
                    {
                        collection.DocumentProperties = new DocumentPropertyModels();
                    }

                    collection.DocumentProperties.AddRange(collection1.DocumentProperties);
                }
            }

            if (reportGenerationParameters != null && !string.IsNullOrEmpty(reportGenerationParameters.DocumentProperties))
            {
                // DocumentProperties and SystemProperties hold a serialized
                // DocumentPropertyModelCollection. TestInfoCollection instead holds the key/value
                // array read by ConvertJsonToDocumentPropertyModelCollection.
                collection1 = JsonConvert.DeserializeObject<DocumentPropertyModelCollection>(reportGenerationParameters.DocumentProperties);
                if (collection1 != null)
                {
                    if (collection.DocumentProperties == null)
                    {
                        collection.DocumentProperties = new DocumentPropertyModels();
                    }

                    collection.DocumentProperties.AddRange(collection1.DocumentProperties);
                }
            }

            if (reportGenerationParameters != null && !string.IsNullOrEmpty(reportGenerationParameters.SystemProperties))
            {
                collection2 = JsonConvert.DeserializeObject<DocumentPropertyModelCollection>(reportGenerationParameters.SystemProperties);
                if (collection2 != null)
                {
                    if (collection.DocumentProperties == null)
                    {
                        collection.DocumentProperties = new DocumentPropertyModels();
                    }

                    collection.DocumentProperties.AddRange(collection2.DocumentProperties);
                }
            }

            // The merged collection is written into the document through BalCommonUtility. Any
            // null or empty sources were simply skipped above.
            BalCommonUtility.UpdateDocumentProperties(htmlDocument, persistenceServer, collection, null, null);

            BalCommonUtility.ApplyBodyTextAndNumberListStyle(htmlDocument);

            // Sections whose plain text is blank after trimming are removed before saving, as in
            // CreateDocFromTemp.
            foreach (Section section in htmlDocument.Sections)
            {
                if (section.ToString(SaveFormat.Text).Trim() == string.Empty)
                {
                    section.Remove();
                }
            }

            builder.Document = htmlDocument;
            // The save format follows the extension of docxFilePath, so the same method produces a
            // .pdf or a .docx file.
            builder.Document.Save(docxFilePath);
            DebugLogger.LogEnd(nameof(CommonService), nameof(this.SetWordTemplateSettingsInDocument));
        }

        /// <summary>
        /// This function is used to Create a Configuration file into server
        /// </summary>
        /// <returns>Name of the File</returns>
        public string CreateSmartReportConfigurationFile(string fileName, string module, string fileContent)
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.CreateSmartReportConfigurationFile));
            string returnValue = string.Empty;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            BALCommon.LogRequestInfo();
            try
            {
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else
                {
                    // The module text must exactly match a FileType name, since Enum.Parse is
                    // case-sensitive here. An unknown name throws, is logged below, and the method
                    // returns an empty string.
                    FileType fileType = (FileType)Enum.Parse(typeof(FileType), module);
                    CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
                    string folderName = this.GetUniqueFolderName(persistenceServer);
                    // The repository writes the content under the file name, module type and
                    // unique folder, and returns the file name.
                    returnValue = commonRepositoryObj.CreateSmartReportConfigurationFile(fileContent, fileName, fileType, folderName);
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            sw.Stop();
            // Elapsed time is logged as minutes:seconds:milliseconds, for example "0:2:350" for
            // 2.35 seconds.
            DebugLogger.LogDebug(string.Format("Time taken to CreateSmartReportConfigurationFile is {0}:{1}:{2} min:secs:mil ", sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds));
            DebugLogger.LogEnd(nameof(CommonService), nameof(this.CreateSmartReportConfigurationFile));
            return returnValue;
        }

        /// <summary>
        /// This function is used to Update a Configuration file on server
        /// </summary>
        /// <returns>Name of the File</returns>
        public string UpdateSmartReportConfigurationFile(string fileContent, string fullFileName)
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.UpdateSmartReportConfigurationFile));
            string returnValue = string.Empty;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            BALCommon.LogRequestInfo();
            try
            {
                var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                }
                else
                {
                    // The full file name arrives URL-encoded and is decoded before use. A
                    // WebFaultException from the repository is rethrown to the client. Any other
                    // exception is only logged, and an empty string is returned.
                    fullFileName = HttpUtility.UrlDecode(fullFileName);
                    CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
                    returnValue = commonRepositoryObj.UpdateSmartReportConfigurationFile(fileContent, fullFileName);
                }
            }
            catch (WebFaultException<ExceptionDetails> ex)
            {
                // Throw the bussiness exception manually
                throw ex;
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            sw.Stop();
            DebugLogger.LogDebug(string.Format("Time taken to UpdateSmartReportConfigurationFile is {0}:{1}:{2} min:secs:mil ", sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds));
            DebugLogger.LogEnd(nameof(CommonService), nameof(this.UpdateSmartReportConfigurationFile));
            return returnValue;
        }

        /// <summary>
        /// This function is used to Read a Configuration file from server
        /// </summary>
        /// <returns>File Content</returns>
        public string ReadSmartReportConfigurationFile(string fileName, string module)
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.ReadSmartReportConfigurationFile));
            string returnValue = string.Empty;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            BALCommon.LogRequestInfo();
            OperationResult operationResult = null;
            var persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
                // With no persistence server the method returns an empty string. The failure
                // result built here is not returned.
                operationResult = new OperationResult(OperationStatusTypes.Failed, "parameter is not valid");
            }
            else
            {
                try
                {
                    // A module name that is not a FileType throws, is caught below, and leaves the
                    // return value empty.
                    FileType fileType = (FileType)Enum.Parse(typeof(FileType), module);
                    CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
                    operationResult = commonRepositoryObj.ReadSmartReportConfigurationFile(fileName, fileType);
                    // On success the file content travels in the result's Message. Any non-success
                    // result leaves the return value as an empty string.
                    if (operationResult != null && operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        returnValue = operationResult.Message;
                    }
                }
                catch (Exception exception)
                {
                    DebugLogger.LogError(exception);
                    operationResult = new OperationResult(OperationStatusTypes.Failed, exception);
                    operationResult.Message = "Unable to read the file.";
                }
            }

            sw.Stop();
            DebugLogger.LogDebug(string.Format("Time taken to ReadSmartReportConfigurationFile is {0}:{1}:{2} min:secs:mil ", sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds));
            DebugLogger.LogEnd(nameof(CommonService), nameof(this.ReadSmartReportConfigurationFile));
            return returnValue;
        }

        /// <summary>
        /// Gets all other smart report configuration data.
        /// </summary>
        /// <returns>
        /// The list of configuration data.
        /// </returns>
        public List<string> GetSmartReportAllOtherConfigurationData(FileType module, string configurationItem)
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.GetSmartReportAllOtherConfigurationData));

            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            // Stays null when the server is missing or the lookup fails, so callers must treat
            // null as a failure.
            List<string> allOtherSmartReportConfigurationData = null;
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.orRequired Parameter(s) {0} is/are NULL");
            }
            else
            {
                try
                {
                    // configurationItem must exactly match a ConfigurationItem name. Otherwise
                    // Enum.Parse throws, and the method returns null after logging.
                    ConfigurationItem item = (ConfigurationItem)Enum.Parse(typeof(ConfigurationItem), configurationItem);
                    CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
                    string folderName = this.GetUniqueFolderName(persistenceServer);
                    allOtherSmartReportConfigurationData = commonRepositoryObj.GetSmartReportAllOtherConfigurationData(module, item, folderName);
                }
                catch (Exception exception)
                {
                    DebugLogger.LogError(exception);
                }
            }

            DebugLogger.LogEnd(nameof(CommonService), nameof(this.GetSmartReportAllOtherConfigurationData));
            return allOtherSmartReportConfigurationData;
        }

        /// <summary>
        /// Gets the name of the unique folder.
        /// </summary>
        /// <param name="persistenceServer">The persistenceServer object</param>
        /// <returns>The unique folder name.</returns>
        private string GetUniqueFolderName(IPersistenceServer persistenceServer)
        {
            DebugLogger.LogDebug(nameof(CommonService) + ".GetUniqueFolderName: Start");
            // An empty unique-folder setting gives an empty folder name. Otherwise the name is the
            // host of the SetServerUri server setting. When the setting is "Collection", a
            // backslash and the collection name are appended. For example, host srv01 with
            // collection Default gives "srv01\Default". An empty server URI with Collection gives
            // "\Default".
            string _domainSetting = CommonUtility.GetUniqueFolderName();
            string uniqueFolderName = string.Empty;
            if (!string.IsNullOrEmpty(_domainSetting))
            {
                string serverUri = persistenceServer.ServerSettings.Settings["SetServerUri"].ToString();
                if (!string.IsNullOrEmpty(serverUri))
                {
                    // Only the host part of the URI is kept. Scheme, port and path are dropped, so
                    // all collections on one host share a folder unless the setting is Collection.
                    var hostUri = new Uri(serverUri);
                    uniqueFolderName = hostUri.Host;
                }

                if (_domainSetting == "Collection")
                {
                    uniqueFolderName += "\\" + persistenceServer.ServerSettings.Settings["collectionName"]?.ToString();
                }
            }

            DebugLogger.LogDebug(nameof(CommonService) + ".GetUniqueFolderName: End");
            return uniqueFolderName;
        }

        /// <summary>
        /// Gets work item comparision state.
        /// </summary>
        /// <param name="workItemComparisionModelCollection">The work item ids and versions</param>
        /// <returns>The <see cref="string" />.
        /// </returns>
        public string GetWorkItemComparisionState(string workItemComparisionModelCollection)
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.GetWorkItemComparisionState));
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            // The repository is created without checking for a null server. The JSON input is
            // deserialized into the comparison model first.
            CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
            WorkItemComparisionModelCollection deserializedCollection = CommonUtility.Deserialize<WorkItemComparisionModelCollection>(workItemComparisionModelCollection);
            // Result blocks the request thread until the asynchronous comparison finishes. An
            // exception from it surfaces wrapped in an AggregateException.
            WorkItemComparisionModelCollection comparedCollection = commonRepositoryObj.CompareWorkItemState(deserializedCollection).Result;
            string serializedCollection = CommonUtility.Serialize(comparedCollection);
            DebugLogger.LogEnd(nameof(CommonService), nameof(this.GetWorkItemComparisionState));
            return serializedCollection;
        }

        /// <summary>
        /// Gets the folders and files list of DMS.
        /// </summary>
        /// <returns>The folders collection.</returns>
        public DMSFoldersCollection GetDMSFolders()
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.GetDMSFolders));
            DMSFoldersCollection result = null;
            // The header is read before the try, so this line needs a current HTTP request. Errors
            // after it are logged, and null is returned.
            string tokenKey = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["tokenkey"]);
            string dmsAccessToken = string.Empty;
            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);

                    if (OAuthClient.IsAuthorize(tokenKey))
                    {
                        OAuthConsumerTokenManager tokenManager = Global.TokenManager;
                        if (tokenManager.IsSessionExists(tokenKey))
                        {
                            WorkSpaceSession session = tokenManager.GetSession(tokenKey);
                            if (session.User != null)
                            {
                                DebugLogger.LogInfo(string.Format("Session.User.Name:{0}", session.User.Login));
                                dmsAccessToken = session.User.OAuthAccessToken;
                            }
                        }
                    }

                    // The access token stays empty unless the tokenkey is authorized and its
                    // session has a user. The repository still gets the call with an empty token.
                    result = commonRepositoryObj.GetDMSFolders(dmsAccessToken);
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd(nameof(CommonService), nameof(this.GetDMSFolders));
            return result;
        }

        /// <summary>
        /// Gets the folders and files list by configuration.
        /// </summary>
        /// <param name="fileTypes">The file types to be retrieved.</param>
        /// <param name="selectFilePluginConfig">An enum containing the plugin in which we want to use the selectfile control</param>
        /// <returns>The folders collection</returns>
        public FoldersCollection GetFoldersAndFilesByConfiguration(string[] fileTypes, SelectFilePluginConfig selectFilePluginConfig = SelectFilePluginConfig.Default)
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.GetFoldersAndFilesByConfiguration));
            string tokenKey = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["tokenkey"]);
            FoldersCollection result = null;
            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    string folderName = this.GetUniqueFolderName(persistenceServer);
                    CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
                    // The raw tokenkey, not an OAuth access token, goes to the repository together
                    // with the requested file types, the unique folder name and the plugin
                    // configuration.
                    result = commonRepositoryObj.GetFoldersAndFilesByConfiguration(tokenKey, fileTypes, folderName, selectFilePluginConfig);
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd(nameof(CommonService), nameof(this.GetFoldersAndFilesByConfiguration));
            return result;
        }

        /// <summary>
        /// Uploads the template file by configuration
        /// </summary>
        /// <param name="fileData">The file data.</param>
        /// <param name="selectFilePluginConfig">An enum containing the plugin in which we want to use the selectfile control</param>
        /// <returns>Whether file has been uploaded or not.</returns>
        public bool UploadTemplateFileByConfiguration(FileItem fileData, SelectFilePluginConfig selectFilePluginConfig)
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.UploadTemplateFileByConfiguration));
            bool result = false;
            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    string folderName = this.GetUniqueFolderName(persistenceServer);
                    CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
                    // Returns false when the server is missing or the save throws. Otherwise it
                    // returns the repository's own result.
                    result = commonRepositoryObj.SaveTemplateFile(fileData, folderName, selectFilePluginConfig);
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd(nameof(CommonService), nameof(this.UploadTemplateFileByConfiguration));
            return result;
        }

        /// <summary>
        /// Get Test Configurations
        /// </summary>
        public List<TestConfigurationInfo> GetTestConfigurations()
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.GetTestConfigurations));
            List<TestConfigurationInfo> result = null;
            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    string folderName = this.GetUniqueFolderName(persistenceServer);
                    CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
                    // The repository receives the persistence server again as an argument, and its
                    // list is returned. Null means the server was missing or the call failed.
                    result = commonRepositoryObj.GetTestConfigurations(persistenceServer);
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd(nameof(CommonService), nameof(this.GetTestConfigurations));
            return result;
        }

        /// <summary>
        /// Get Test Configurations
        /// </summary>
        public List<TestConfigModel> GetTestConfigurationModels()
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.GetTestConfigurationModels));
            List<TestConfigModel> result = null;
            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    string folderName = this.GetUniqueFolderName(persistenceServer);
                    CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
                    // Same pattern as GetTestConfigurations, returning the model form. Null marks
                    // a missing server or a logged failure.
                    result = commonRepositoryObj.GetTestConfigurationModels(persistenceServer);
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd(nameof(CommonService), nameof(this.GetTestConfigurationModels));
            return result;
        }

        /// <summary>
        /// Get Category Specific Work Item Types.
        /// </summary>
        public List<string> GetCategorySpecificWorkItemTypes(string category)
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.GetCategorySpecificWorkItemTypes));
            List<string> result = null;
            try
            {
                BALCommon.LogRequestInfo();
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
                    // The category name is passed through unchanged. Null is returned when the
                    // server is missing or the lookup throws.
                    result = commonRepositoryObj.GetCategorySpecificWorkItemTypes(persistenceServer, category);
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd(nameof(CommonService), nameof(this.GetCategorySpecificWorkItemTypes));
            return result;
        }

        /// <summary>
        /// Register The Mr User In DataBase.
        /// </summary>
        public WAStatusCode RegisterMrUser(MrRegisterationUserInfo mrRegisterationUserInfo)
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.RegisterMrUser));
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            WAStatusCode result = WAStatusCode.Failed;
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else if (mrRegisterationUserInfo.Password != mrRegisterationUserInfo.ConfirmPassword)
            {
                result = WAStatusCode.PassWordsNotMatching;
            }
            else
            {
                CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
                // The status from saving the user becomes the result.
                result = commonRepositoryObj.SaveMrUser(mrRegisterationUserInfo);
            }

            DebugLogger.LogEnd(nameof(CommonService), nameof(this.RegisterMrUser));
            return result;
        }

        /// <summary>
        /// Gets the registered Mr User.
        /// </summary>
        public MrUser GetMrRegisteredUser(string userId)
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.GetMrRegisteredUser));
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            // Null when the server is missing, otherwise whatever the repository finds for this
            // user id.
            MrUser mrUser = null;
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
                mrUser = commonRepositoryObj.GetMrRegisteredUser(userId);
            }

            DebugLogger.LogEnd(nameof(CommonService), nameof(this.GetMrRegisteredUser));
            return mrUser;
        }
        
        /// <summary>
        /// Blocks The User For Invalid Attempts.
        /// </summary>
        public WAStatusCode BlockUserForInvalidAttempts(MrUser mrUser, string emailInfoJson)
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.BlockUserForInvalidAttempts));
            IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
            WAStatusCode result = WAStatusCode.Failed;
            if (persistenceServer == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
                // The blocking status is decided before any email is attempted. The email step
                // below cannot change it.
                result = commonRepositoryObj.BlockUserForInvalidAttempts(mrUser);

                try
                {
                    // The notification is optional. An empty JSON string skips it, and any failure
                    // in parsing or sending is logged without affecting the result. This includes
                    // the WebFaultException that SendEmail raises for a tagged failure.
                    if (!string.IsNullOrEmpty(emailInfoJson))
                    {
                        EmailInfo emailInfo = JsonConvert.DeserializeObject<EmailInfo>(emailInfoJson);
                        EmailInfo emailInfo1 = CommonUtility.Deserialize<EmailInfo>(emailInfoJson);
                        if (emailInfo1 != null)
                        {
                            this.SendEmail(emailInfo1);
                        }
                    }
                }
                catch (Exception exception)
                {
                    DebugLogger.LogError(exception);
                }
            }

            DebugLogger.LogEnd(nameof(CommonService), nameof(this.BlockUserForInvalidAttempts));
            return result;
        }

        /// <summary>
        /// Gets the user defined properties
        /// </summary>
        public DocumentPropertyModelCollection GetUserDefinedProperties(DocumentDefinedPropertiesRequestModel documentDefinedPropertiesRequestModel)
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.GetUserDefinedProperties));
            // Null when the server is missing or the repository call throws. The request model is
            // passed through unchanged.
            DocumentPropertyModelCollection result = null;

            try
            {
                IPersistenceServer persistenceServer = BALCommon.GetPersistenceServer(null, null, null);
                if (persistenceServer == null)
                {
                    DebugLogger.LogInfo("Persistance Server is Null.");
                }
                else
                {
                    CommonRepository commonRepositoryObj = new CommonRepository(persistenceServer);
                    result = commonRepositoryObj.GetUserDefinedProperties(documentDefinedPropertiesRequestModel);
                }
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd(nameof(CommonService), nameof(this.GetUserDefinedProperties));
            return result;
        }

        /// <summary>
        /// Update the user defined properties
        /// </summary>
        public bool UpdateUserDefinedProperties(string documentGuid, DocumentPropertyModelCollection udpCollection)
        {
            DebugLogger.LogStart(nameof(CommonService), nameof(this.UpdateUserDefinedProperties));
            bool result = false;

            try
            {
                // This repository is created without a persistence server. The update is keyed
                // only by the document GUID, and any exception yields false.
                CommonRepository commonRepositoryObj = new CommonRepository();
                result = commonRepositoryObj.UpdateUserDefinedProperties(documentGuid, udpCollection);
            }
            catch (Exception exception)
            {
                DebugLogger.LogError(exception);
            }

            DebugLogger.LogEnd(nameof(CommonService), nameof(this.UpdateUserDefinedProperties));
            return result;
        }

        #endregion Service Methods
    }
}
