/*
 * Handles version operations for files as part of ResourceRepository. Most public methods ask
 * BalFactory for a version-management or rollback component that matches the FileType, forward the
 * call to it, and log the start and end. Any exception is logged and rethrown. When the factory
 * returns no component, the caller gets an empty VersionManagementResult, or null for a rollback.
 * SetVersionStatus reads the JSON link data of each version, looks up the review it names and
 * writes a status and a signature flag back into that data. GetRulesetFileContent reads an XML
 * file, strips its comments and returns it indented, or reports failure as an HTTP 500 fault.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Persistence;
using torneTo.BAL.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml;
using System.Net;
using System.ServiceModel.Web;
using System.Text;
using HtmlAgilityPack;
using Newtonsoft.Json;

namespace torneTo.BAL
{
    public partial class ResourceRepository : IDisposable
    {
        #region Private Members

        /// <summary>
        /// Changes the items of the collection in place and returns the same instance. A null
        /// collection is returned as null without any work.
        /// </summary>
        private FileVersionCollection SetVersionStatus(FileVersionCollection fileVersionCollection)
        {
            DebugLogger.LogStart("ResourceRepository", "SetVersionStatus");

            if (fileVersionCollection != null)
            {
                // The token comes from a header on the current HTTP request, so this method needs
                // HttpContext.Current and only works inside a request.
                string tokenkey = HttpContext.Current.Request.Headers["tokenkey"];
                // One review repository, built with the caller's token, is reused for every item
                // in the loop.
                ReviewRepository objReviewRepository = new ReviewRepository(mPersistenceServer, tokenkey);
                foreach (VersionMeta item in fileVersionCollection)
                {
                    // Items without link data get "N/A". An item whose JSON has no positive
                    // reviewId, or whose review is not found, keeps its existing Status and gets
                    // no signature flag.
                    if (string.IsNullOrEmpty(item.LinkComponentData))
                    {
                        item.Status = "N/A";
                    }
                    else
                    {
                        // The JSON is parsed dynamically so that reviewId can be read by name. If
                        // the property is missing, it reads as null and the item is skipped.
                        dynamic jComponentHisrotyData = JsonConvert.DeserializeObject(item.LinkComponentData);
                        if (jComponentHisrotyData != null && jComponentHisrotyData.reviewId != null && jComponentHisrotyData.reviewId > 0)
                        {
                            ReviewMetaInfo objReviewMetaInfo = objReviewRepository.GetReviewMetaInfoFromMongo(Convert.ToInt32(jComponentHisrotyData.reviewId), true);
                            if (objReviewMetaInfo != null)
                            {
                                // The reviewer list is fetched for every review found, but it is
                                // only used when a closed review is not mapped to Rejected.
                                List<ReviewersInfo> reviewersInfos = objReviewRepository.GetReviwersInfo(objReviewMetaInfo);
                                int ApproversCount = objReviewMetaInfo.Approvers.Count;
                                int StakeholdersCount = objReviewMetaInfo.StakeHolders.Count;
                                item.Status = "Incomplete";

                                // A null IsCancelled counts as not cancelled. Cancellation is
                                // checked before state, so a cancelled review that is also closed
                                // reads "Cancelled".
                                if (objReviewMetaInfo.IsCancelled.HasValue ? objReviewMetaInfo.IsCancelled.Value : false)
                                {
                                    item.Status = "Cancelled";
                                }
                                else if (objReviewMetaInfo.State == ReviewStates.Closed)
                                {
                                    // Any of these four close outcomes maps a closed review to
                                    // "Rejected".
                                    if (objReviewMetaInfo.CloseReviewStatus == ClosedReviewStatus.ApproversUnVoted ||
                                        objReviewMetaInfo.CloseReviewStatus == ClosedReviewStatus.ApproversVotingIncomplete ||
                                        objReviewMetaInfo.CloseReviewStatus == ClosedReviewStatus.ApproversRejected ||
                                        objReviewMetaInfo.CloseReviewStatus == ClosedReviewStatus.RejectWithOneNo)
                                    {
                                        item.Status = "Rejected";
                                    }
                                    else
                                    {
                                        // For the other closed reviews, the status is worked out
                                        // from the reviewers' responses together with the approver
                                        // and stakeholder counts.
                                        item.Status = objReviewRepository.GetReviewResponseState(reviewersInfos, ApproversCount, StakeholdersCount);
                                    }
                                }
                                else
                                {
                                    // Any review state other than Closed is reported as "Active".
                                    item.Status = "Active";
                                }
                                // Signing is allowed only when the review has at least one
                                // approver and the status is one of the four listed. For example,
                                // a cancelled review, or an active review with zero approvers,
                                // gets false.
                                bool istempSignatureAllowed = false;
                                if (ApproversCount > 0)
                                    if ((item.Status == "Rejected" || item.Status == "Approved" || item.Status == "Active" || item.Status == "Incomplete"))
                                        istempSignatureAllowed = true;
                                // The flag is added as a new property of the parsed JSON object,
                                // so the link data must not already contain this key.
                                jComponentHisrotyData.Add("isApprovalSignatureAllowed", istempSignatureAllowed);
                                // The JSON is serialized back into the item, so the flag reaches
                                // the client inside the link data string.
                                item.LinkComponentData = JsonConvert.SerializeObject(jComponentHisrotyData);
                            }
                        }
                    }
                }
            }

            DebugLogger.LogEnd("ResourceRepository", "SetVersionStatus");

            return fileVersionCollection;
        }

        #endregion

        #region Version Management

        /// <summary>
        /// To open version detials by version id (full set of valid items list shoudl be sent back to client for showing author info).
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <param name="versionId">Version Id is the primary identifier which is starts with 1 as Ver: 1.0.</param>
        /// <param name="asOfDate">Use as of today to show the details.</param>
        /// <param name="tzoffset">Browser time zone offset in minutes to get proper date.</param>
        /// <returns> VersionManagementResult with complete details. </returns>
        public VersionManagementResult OpenVersionByVersionId(string filePath, string versionId, string asOfDate, FileType fileType, float tzoffset = 0, bool isDateFormatApply = false)
        {
            DebugLogger.LogStart("ResourceRepository", "OpenVersionByVersionId");

            // This default empty result is returned when the factory has no component for the file
            // type.
            VersionManagementResult objVersionManagementResult = new VersionManagementResult();
            try
            {
                // The factory picks the implementation from the file type, so each file type can
                // open versions in its own way.
                IVersionManagement version = BalFactory.GetVersionManagementComponent(mPersistenceServer, fileType);

                if (version != null)
                {
                    // Every argument is passed on unchanged. tzoffset is the browser offset in
                    // minutes and is used for date display.
                    objVersionManagementResult = version.OpenVersionByVersionId(filePath, versionId, asOfDate, tzoffset, isDateFormatApply);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // The exception is logged first and then rethrown, so the caller still sees the
                // failure.
                throw ex;
            }

            DebugLogger.LogEnd("ResourceRepository", "OpenVersionByVersionId");

            return objVersionManagementResult;
        }

        /// <summary>
        /// To create a version for a file.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <param name="createVersionName">Version name for the version that is about to be created.</param>
        /// <param name="createVersionComment">Version comment for the version that is about to be created.</param>
        /// <returns> VersionManagementResult of the create operation.</returns>
        public VersionManagementResult CreateVersion(string filePath, string createVersionName, string createVersionComment, FileType fileType)
        {
            DebugLogger.LogStart("ResourceRepository", "CreateVersion");
            VersionManagementResult objVersionManagementResult = new VersionManagementResult();
            try
            {
                IVersionManagement version = BalFactory.GetVersionManagementComponent(mPersistenceServer, fileType);

                if (version != null)
                {
                    // Only the name and the comment are supplied. The last two arguments of the
                    // component's CreateVersion are always passed as null here.
                    objVersionManagementResult = version.CreateVersion(filePath, createVersionName, createVersionComment, null, null);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            DebugLogger.LogEnd("ResourceRepository", "CreateVersion");
            return objVersionManagementResult;
        }

        /// <summary>
        /// Delete version by passing version id.
        /// </summary>
        /// <param name="filePath">File patn.</param>
        /// <param name="versionId">Version id that needs to be deleted.</param>
        /// <returns> VersionManagementResult of the delete operation.</returns>
        public VersionManagementResult DeleteVerionByVersionId(string filePath, string versionId, FileType fileType)
        {
            DebugLogger.LogStart("ResourceRepository", "DeleteVerionByVersionId");

            VersionManagementResult objVersionManagementResult = new VersionManagementResult();
            try
            {
                IVersionManagement version = BalFactory.GetVersionManagementComponent(mPersistenceServer, fileType);

                if (version != null)
                {
                    // The file path and version id go straight to the component, which carries out
                    // the delete and reports the result.
                    objVersionManagementResult = version.DeleteVersionByVersionId(filePath, versionId);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }

            DebugLogger.LogEnd("ResourceRepository", "DeleteVerionByVersionId");

            return objVersionManagementResult;
        }

        /// <summary>
        /// Compare versions
        /// </summary>
        /// <param name="versionComparision">V1 and V2 information which has to be compared.</param>
        /// <param name="tzoffset">time zone offset of the browser.</param>
        /// <returns>change information between versions.</returns>
        public VersionManagementResult CompareVerions(VersionComparision versionComparision, FileType fileType, float tzoffset = 0)
        {
            DebugLogger.LogStart("ResourceRepository", "CompareVerions");

            VersionManagementResult objVersionManagementResult = new VersionManagementResult();
            try
            {
                IVersionManagement version = BalFactory.GetVersionManagementComponent(mPersistenceServer, fileType);

                if (version != null)
                {
                    // Both sides of the comparison and the browser offset go to the component,
                    // which builds the change information.
                    objVersionManagementResult = version.VersionsComparision(versionComparision, tzoffset);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }

            DebugLogger.LogEnd("ResourceRepository", "CompareVerions");

            return objVersionManagementResult;
        }

        /// <summary>
        /// Uses to get the Ruleset File Content
        /// </summary>
        /// <param name="filePath">Ruleset File Path</param>
        /// <returns>Ruleset File content</returns>
        public string GetRulesetFileContent(string filePath)
        {
            DebugLogger.LogStart("ResourceRepository", "GetRulesetFileContent");
            string rulesetFileContent;

            try
            {
                string filexml = string.Empty;
                // The cleaned XML is written into this in-memory buffer as UTF-16 and read back as
                // a string at the end.
                MemoryStream stream = new MemoryStream();
                XmlTextWriter textXml = new XmlTextWriter(stream, Encoding.Unicode);
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver set, external resources referenced by the file, such as DTDs,
                // are not fetched while it loads.
                xmldoc.XmlResolver = null;
                // filePath is read from the server's file system as a whole before it is parsed.
                using (StreamReader sr = new StreamReader(filePath))
                {
                    filexml = sr.ReadToEnd();
                }
                // Malformed XML throws here, which leads to the XMLParseFailed fault below.
                xmldoc.LoadXml(filexml);
                // Comments are removed from the document before it is written out, so they never
                // reach the returned content.
                CommonUtility.RemoveCommentsFromXml(xmldoc);
                textXml.Formatting = System.Xml.Formatting.Indented;
                // The document's child nodes are written with indentation into the memory stream.
                xmldoc.WriteContentTo(textXml);
                textXml.Flush();
                stream.Flush();
                // After flushing, the stream is rewound. Without this, the reader would start at
                // the end and return an empty string.
                stream.Position = 0;
                rulesetFileContent = new StreamReader(stream).ReadToEnd();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                // Every failure in the block, including a missing or unreadable file, is reported
                // as XMLParseFailed. The original exception is only logged, and the client
                // receives a 500 fault with this generic message.
                WAStatusCode statusCode = WAStatusCode.XMLParseFailed;
                ExceptionDetails exceptionDetails = new ExceptionDetails
                {
                    Details = "Unable to parse Ruleset File.",
                    Status = (int)statusCode
                };

                throw new WebFaultException<ExceptionDetails>(exceptionDetails, HttpStatusCode.InternalServerError);
            }
            DebugLogger.LogEnd("ResourceRepository", "GetRulesetFileContent");
            return rulesetFileContent;
        }
        /// <summary>
        /// To rollback previous version
        /// </summary>

        public RollbackVersionResult RollbackVersion(RollbackVersionParam rollbackVersionParam, FileType fileType, float tzoffset = 0)
        {
            DebugLogger.LogStart("ResourceRepository", "CopyFileWithNewWorkItems");
            // The result stays null when the factory returns no rollback component for the file
            // type.
            RollbackVersionResult rollbackResult = null;
            try
            {
                // Rollback uses a separate component interface from the factory, not the
                // version-management one used by the other methods.
                IRollback rollbackVersion = BalFactory.GetRollbackVersionComponent(mPersistenceServer, fileType);
                if (rollbackVersion != null)
                {
                    // The rollback parameters and browser offset are forwarded. The component
                    // performs the rollback and builds the result.
                    rollbackResult = rollbackVersion.RollbackVersion(rollbackVersionParam, tzoffset);
                }

            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
                throw ex;
            }
            DebugLogger.LogEnd("ResourceRepository", "CopyFileWithNewWorkItems");

            return rollbackResult;
        }

        #endregion

    }
}
