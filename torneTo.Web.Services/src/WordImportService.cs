/*
 * Exposes Word import and ruleset file operations as a WCF service. Each call builds a
 * WordImportRepository over the persistence server from BALCommon and hands the work to it.
 * Results come back in an OperationResult: on success its Tag is cast to the method's output type,
 * and on failure the method throws a WebFaultException with HTTP 500 and a WAStatusCode in
 * ExceptionDetails.Status. A Word document must sit in the temp folder, which GetUploadedFilePath
 * checks before any read. GetPreviewHTML compiles the document against a ruleset and caches the
 * resulting work item metadata in Redis under a new GUID returned to the caller.
 */
using System;
using System.IO;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using Integration.Mongo;
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using System.Threading.Tasks;

namespace torneTo.Web.Services
{
    /// <summary>
    /// Errors that leave the service are handled by ErrorHandler.
    /// </summary>
    [ErrorBehavior(EnforceFaultContract = false, ErrorHandlerType = typeof(ErrorHandler))]
    public class WordImportService : IWordImportService
    {
        GemBox.Document.DocumentModel documentGem;

        /// <summary>
        /// Used to Upload wordImportTemplate.
        /// </summary>
        /// <param name="uploadfileinfo"></param>
        /// <returns></returns>
        public WordImportOutput UploadWordImportFile(UploadFile uploadfileinfo)
        {
            // FilePath is rewritten to its full path before the repository sees it, and a null
            // FilePath is passed on as null. A path outside the temp folder raises
            // ArgumentException, which the catch below rethrows unchanged.
            DebugLogger.LogStart("CommonService", "UploadWordImportFile");
            WordImportOutput document = new WordImportOutput();
            try
            {
                var server = BALCommon.GetPersistenceServer(null, null, null);
                // A missing server is only logged; the repository is still built with null. The
                // ruleset methods below do the same.
                if (server == null)
                    DebugLogger.LogInfo("Persistance Server is Null.");
                WordImportRepository wordImportRepository = new WordImportRepository(server);
                if (uploadfileinfo.FilePath != null)
                {
                    uploadfileinfo.FilePath = GetUploadedFilePath(uploadfileinfo.FilePath);
                }

                document = wordImportRepository.UploadWordImportFile(uploadfileinfo);
            }
            catch (Exception e)
            {
                throw;
            }
            DebugLogger.LogEnd("CommonService", "UploadWordImportFile");
            return document;
        }

        /// <summary>
        /// The full path of a Word document that the UI has uploaded: the UI leaves it in the temp folder, and a path
        /// outside that folder is refused.
        /// </summary>
        /// <param name="filePath">The document's path.</param>
        /// <returns>The full path of the document.</returns>
        private static string GetUploadedFilePath(string filePath)
        {
            // The allowed folder is the current process's temp folder from Path.GetTempPath, and
            // the test runs on the path exactly as given.
            if (!CommonUtility.IsPathInsideFolder(Path.GetTempPath(), filePath))
            {
                throw new ArgumentException("The file is not in the upload folder.", nameof(filePath));
            }

            // Relative segments are resolved here: with temp folder C:\Temp\, the path
            // C:\Temp\in\..\a.docx comes back as C:\Temp\a.docx.
            return Path.GetFullPath(filePath);
        }

        /// <summary>
        /// When no persistence server is available, returns an empty PreviewOutput with no fault.
        /// </summary>
        public async Task<PreviewOutput> GetPreviewHTML(PreviewParam previewParam)
        {
            PreviewOutput previewOutput = new PreviewOutput();
            WorkItemMetaInfo intermediateObj = new WorkItemMetaInfo();
            DebugLogger.LogStart("WordImportService", "GetPreviewHTML");

            long maxTicks = DateTime.Now.Ticks;                     //find the Start Ticks
            try
            {
                BALCommon.LogRequestInfo();
                var server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                {
                    DebugLogger.LogInfo(@"Persistance Server is Null.");
                }
                else
                {
                    WordImportRepository wordImportRepository = new WordImportRepository(server);
                    // The whole document is read into memory and compiled from a MemoryStream, so
                    // the file is not held open during compilation.
                    byte[] wordByteArray = File.ReadAllBytes(GetUploadedFilePath(previewParam.FilePath));
                    Stream docStream = new MemoryStream(wordByteArray);
                    // On success the result's Tag is taken as the PreviewOutput; on failure it may
                    // carry a WAStatusCode, which is checked below.
                    OperationResult result = await wordImportRepository.CompileWord(docStream, previewParam.RuleSet);

                    if (result.OperationStatus == OperationStatusTypes.Success)
                    {
                        previewOutput = result.Tag as PreviewOutput;

                        // The caller receives only this GUID. The serialized WorkItemMetaInfoColl
                        // is stored under it for 24 hours, after which the entry expires.
                        string guid = Guid.NewGuid().ToString();
                        previewOutput.RedisGuidId = guid;
                        // in redis.
                        RedisHelper.SaveInCache(guid, CommonUtility.Serialize(previewOutput.WorkItemMetaInfoColl), TimeSpan.FromHours(24));
                    }
                    else
                    {
                        // A WAStatusCode tag becomes the fault's status, along with the
                        // repository's message.
                        if (result.Tag is WAStatusCode)
                        {
                            WAStatusCode waStatusCode = (WAStatusCode)result.Tag;
                            ExceptionDetails details = new ExceptionDetails();
                            details.Details = result.Message;
                            details.Status = (int)waStatusCode;
                            WebFaultException<ExceptionDetails> exception = new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
                            throw exception;
                        }
                        {
                            // Runs only when the tag is not a WAStatusCode, because the branch
                            // above always throws; this fault carries WAUnhandledException and no
                            // details.
                            DebugLogger.LogError(@"Some Unhandled exception has occured.");
                            ExceptionDetails details2 = new ExceptionDetails();
                            details2.Status = (int)WAStatusCode.WAUnhandledException;
                            WebFaultException<ExceptionDetails> exception2 = new WebFaultException<ExceptionDetails>(details2, System.Net.HttpStatusCode.InternalServerError);
                            throw exception2;
                        }
                    }
                }
            }
            catch (WebFaultException<ExceptionDetails> e)
            {
                // Rethrown here so the general catch below cannot replace the specific status with
                // WAUnhandledException.
                throw e;
            }
            catch (Exception e)
            {
                // Every other exception ends as WAUnhandledException with no message, including a
                // missing file and the ArgumentException for a file outside the temp folder.
                DebugLogger.LogError(e);
                ExceptionDetails details = new ExceptionDetails();
                details.Status = (int)WAStatusCode.WAUnhandledException;
                WebFaultException<ExceptionDetails> exception = new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
                throw exception;
            }
            ///Logging for Time Taken to Compile Word.
            maxTicks = DateTime.Now.Ticks - maxTicks;//calculate total ticks taken.
            // Reached only when no fault was thrown. Elapsed ticks are read as a time of day:
            // 754,000,000 ticks (75.4 s) logs 1mins and 15secs, and whole hours are dropped.
            DateTime dt = new DateTime(maxTicks); //creating DateTime to print minutes and seconds.           
            DebugLogger.LogInfo("Time taken to compile word is: " + dt.Minute.ToString()
              + "mins and " + dt.Second.ToString() + "secs.");
            DebugLogger.LogEnd("WordImportService", "GetPreviewHTML");
            return previewOutput;
        }

        /// <summary>
        ///  <description>Method to delete the ruleset file uploaded.</description>
        ///  <note> Method used to delete the ruleset file uploaded by a user.</note>
        /// </summary>
        /// <param name="uploadfileinfo"></param>
        /// <returns></returns>
        public RulesetDeleteFileInfo DeleteRulesetFile(UploadFile uploadfileinfo)
        {
            // Replaced by the repository's Tag on success; when the delete fails, a fault is
            // thrown instead.
            RulesetDeleteFileInfo document = new RulesetDeleteFileInfo();
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogStart("WordImportService", "DeleteRulesetFile");
            try
            {
                var server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                    DebugLogger.LogInfo(@"Persistance Server is Null.");
                WordImportRepository wordImportRepository = new WordImportRepository(server);

                operationResult = wordImportRepository.DeleteRulesetFile(uploadfileinfo);

                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    // The as cast yields null when the Tag is of another type, and that null is
                    // what gets returned.
                    document = operationResult.Tag as RulesetDeleteFileInfo;
                }
                else
                {
                    // A failed delete is reported as RulesetFileNotDeleted, with the repository's
                    // message as the details.
                    ExceptionDetails details = new ExceptionDetails();
                    details.Details = operationResult.Message;
                    details.Status = (int)WAStatusCode.RulesetFileNotDeleted;
                    WebFaultException<ExceptionDetails> exception = new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
                    // LogEnd is written on every exit from this method, before each throw as well
                    // as before the return.
                    DebugLogger.LogEnd("WordImportService", "DeleteRulesetFile");
                    throw exception;
                }
            }
            catch (WebFaultException<ExceptionDetails> e)
            {
                // The specific fault passes through unchanged; only other exceptions reach the
                // catch below, and they lose their message.
                DebugLogger.LogEnd("WordImportService", "DeleteRulesetFile");
                throw e;
            }
            catch (Exception ex)
            {
                // The caught exception itself is not logged here, only a fixed line.
                DebugLogger.LogError(@"Some Unhandled exception has occured.");
                ExceptionDetails details = new ExceptionDetails();
                details.Status = (int)WAStatusCode.WAUnhandledException;
                WebFaultException<ExceptionDetails> exception = new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
                DebugLogger.LogEnd("WordImportService", "DeleteRulesetFile");
                throw exception;
            }
            DebugLogger.LogEnd("WordImportService", "DeleteRulesetFile");
            return document;
        }

        /// <summary>
        ///  <description>Method to rename the ruleset file in the source control server.</description>
        ///  <note> Method used to rename the ruleset file uploaded by a user.</note>
        /// </summary>
        /// <param name="renamefileinfo"></param>
        /// <returns></returns>
        public RulesetRenameFileInfo RenameRulesetFile(RenameFile renamefileinfo)
        {
            RulesetRenameFileInfo document = new RulesetRenameFileInfo();
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogStart("WordImportService", "RenameRulesetFile");
            try
            {
                var server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                    DebugLogger.LogInfo(@"Persistance Server is Null.");
                WordImportRepository wordImportRepository = new WordImportRepository(server);

                // Same flow as DeleteRulesetFile: a successful Tag is cast to
                // RulesetRenameFileInfo, and a failed rename is reported as RulesetFileNotRenamed.
                operationResult = wordImportRepository.RenameRulesetFile(renamefileinfo);

                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    document = operationResult.Tag as RulesetRenameFileInfo;
                }
                else
                {
                    ExceptionDetails details = new ExceptionDetails();
                    details.Details = operationResult.Message;
                    details.Status = (int)WAStatusCode.RulesetFileNotRenamed;
                    WebFaultException<ExceptionDetails> exception = new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
                    DebugLogger.LogEnd("WordImportService", "RenameRulesetFile");
                    throw exception;
                }
            }
            catch (WebFaultException<ExceptionDetails> e)
            {
                // Passes the specific fault on unchanged, after logging the end.
                DebugLogger.LogEnd("WordImportService", "RenameRulesetFile");
                throw e;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(@"Some Unhandled exception has occured.");
                ExceptionDetails details = new ExceptionDetails();
                details.Status = (int)WAStatusCode.WAUnhandledException;
                WebFaultException<ExceptionDetails> exception = new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
                DebugLogger.LogEnd("WordImportService", "RenameRulesetFile");
                throw exception;
            }
            DebugLogger.LogEnd("WordImportService", "RenameRulesetFile");
            return document;
        }



        /// <summary>
        ///  <description>Method to Upload the ruleset template.</description>
        ///  <note> Method used to Upload the ruleset template in the source control server.</note>
        /// </summary>
        /// <param name="uploadfileinfo"></param>
        /// <returns></returns>
        public RulesetUploadFileInfo UploadRulesetFile(UploadFile uploadfileinfo)
        {
            RulesetUploadFileInfo document = new RulesetUploadFileInfo();
            OperationResult operationResult = new OperationResult(OperationStatusTypes.Failed);
            DebugLogger.LogStart("WordImportService", "UploadRulesetFile");
            try
            {
                var server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                    DebugLogger.LogInfo(@"Persistance Server is Null.");
                WordImportRepository wordImportRepository = new WordImportRepository(server);

                // Same flow as DeleteRulesetFile, with RulesetFileNotUploaded on failure; here the
                // end is logged only on the success path.
                operationResult = wordImportRepository.UploadRulesetFile(uploadfileinfo);

                if (operationResult.OperationStatus == OperationStatusTypes.Success)
                {
                    document = operationResult.Tag as RulesetUploadFileInfo;

                }
                else
                {
                    ExceptionDetails details = new ExceptionDetails();
                    details.Details = operationResult.Message;
                    details.Status = (int)WAStatusCode.RulesetFileNotUploaded;
                    WebFaultException<ExceptionDetails> exception = new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
                    throw exception;
                }
            }
            catch (WebFaultException<ExceptionDetails> e)
            {
                // Rethrown so the catch below cannot replace RulesetFileNotUploaded with
                // WAUnhandledException.
                throw e;
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(@"Some Unhandled exception has occured.");
                ExceptionDetails details = new ExceptionDetails();
                details.Status = (int)WAStatusCode.WAUnhandledException;
                WebFaultException<ExceptionDetails> exception = new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
                throw exception;
            }
            DebugLogger.LogEnd("WordImportService", "UploadWordImportFile");
            return document;
        }


        /// <summary>
        ///  <description>Method to ChekFile Exists.</description>
        ///  <note> Method used to Check FileExists at the source control server.</note>
        /// </summary>
        /// <param name="uploadfileinfo"></param>
        /// <returns></returns>
        public bool IsRulesetFileExists(UploadFile uploadfileinfo)
        {
            // Existence is checked by FileName alone; the other UploadFile fields play no part.
            DebugLogger.LogStart("WordImportService", "isRulesetFileExists");
            bool document = false;
            try
            {
                var server = BALCommon.GetPersistenceServer(null, null, null);
                if (server == null)
                    DebugLogger.LogInfo(@"Persistance Server is Null.");
                WordImportRepository wordImportRepository = new WordImportRepository(server);

                document = wordImportRepository.IsRulesetFileExist(uploadfileinfo.FileName);



            }

            catch (Exception ex)
            {
                // Any failure, including a null uploadfileinfo, is logged at debug level and
                // reported as WAUnhandledException, so a false result always means the repository
                // answered that the file is absent.
                DebugLogger.LogDebug(ex);
                DebugLogger.LogError(@"Some Unhandled exception has occured.");
                ExceptionDetails details = new ExceptionDetails();
                details.Status = (int)WAStatusCode.WAUnhandledException;
                WebFaultException<ExceptionDetails> exception = new WebFaultException<ExceptionDetails>(details, System.Net.HttpStatusCode.InternalServerError);
                throw exception;
            }

            DebugLogger.LogEnd("WordImportService", "isRulesetFileExists");
            return document;
        }



    } /// End Of Class.
}
