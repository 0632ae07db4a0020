/*
 * Reads serialized review records stored as files in a source control and saves them through
 * review persistence. ImportCore loads the items and gets the latest for the active root. It
 * passes each file item to Copy, which deserializes the item's stream into a
 * ReviewSourceControlFile. Copy saves the review meta info first and then each response. The abort
 * flag decides whether the first failure stops the loop. In either case the first failure is what
 * the import returns.
 */
using System;
using System.Collections.Generic;
using torneTo.Web.Common;
using torneTo.Web.Persistence.Interfaces;
using Integration.Mongo.Review;
using System.IO;
using Integration.TFS.Common;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    internal class SourceControlToReviewMongoImport
    {
        private ISourceControl mFromSourceControl;
        private IReviewPersistence mReviewPersistence;
        private bool mAbortOnError;

        /// <summary>
        /// The destination is stored as review persistence. With abortOnError false by default,
        /// every file is tried even after failures.
        /// </summary>
        public SourceControlToReviewMongoImport(ISourceControl fromSourceControl, IReviewPersistence toSourceControl, bool abortOnError = false)
        {
            mFromSourceControl = fromSourceControl;
            mReviewPersistence = toSourceControl;
            mAbortOnError = abortOnError;
        }

        #region Public Methods

        public OperationResult Import()
        {
            DebugLogger.LogDebug("SourceControlToReviewMongoImport- Import() : Start");

            OperationResult operationResult = ImportCore();

            DebugLogger.LogDebug("SourceControlToReviewMongoImport- Import() : End");

            return operationResult;
        }
        #endregion

        #region Private Methods

        private OperationResult ImportCore()
        {
            DebugLogger.LogDebug("SourceControlToReviewMongoImport- ImportCore() : Start");

            OperationResult operationResult = null;
            OperationResult failedResult = null;
            try
            {
                // Discover all.
                mFromSourceControl.GetSourceControlItems();
                // Items are read only after this call and GetSourceControlItems, so the list
                // reflects the latest state.
                mFromSourceControl.ActiveRootDirectory.GetLatest(true);
                IEnumerable<ISourceControlItem> sourceControlItems = mFromSourceControl.ActiveRootDirectory.Items;
                foreach (ISourceControlItem sourceControlItem in sourceControlItems)
                {
                    // Only file items hold serialized reviews, so folders are skipped.
                    if (!sourceControlItem.IsFile)
                    {
                        continue;
                    }

                    operationResult = Copy(sourceControlItem);
                    // With abort off, a failure is not fatal, and the first failure is returned
                    // in place of the last file's result. With no files at all the result is null.
                    if (operationResult.OperationStatus != OperationStatusTypes.Success)
                    {
                        if (failedResult == null)
                        {
                            failedResult = operationResult;
                        }

                        if (mAbortOnError)
                        {
                            break;
                        }
                    }
                }

                // For example, if file A succeeds and files B and C fail with abort off, B's
                // result is returned, not C's.
                if (failedResult != null)
                {
                    operationResult = failedResult;
                }
            }
            catch (Exception e)
            {
                // An exception anywhere replaces all earlier results, including a recorded first
                // failure.
                operationResult = new OperationResult(OperationStatusTypes.Failed, null, e);
            }

            DebugLogger.LogDebug("SourceControlToReviewMongoImport- ImportCore() : End");

            return operationResult;
        }

        /// <summary>
        /// Reads one file as a serialized ReviewSourceControlFile. The result reflects whether
        /// the stream was read and the record was saved.
        /// </summary>
        private OperationResult Copy(ISourceControlItem sourceControlItem)
        {
            DebugLogger.LogDebug("SourceControlToReviewMongoImport- Copy() : Start");

            OperationResult operationResult = null;

            ISourceControlFile sourceControlFile = (ISourceControlFile)sourceControlItem;
            if (sourceControlFile == null)
            {
                DebugLogger.LogDebug("Unable to cast sourceControlItem into sourceControlFile");
                return new OperationResult(OperationStatusTypes.Failed);
            }
            // The stream fetch result is the default return value and stands unless a later step
            // replaces it.
            operationResult = sourceControlFile.GetFileStream();
            if (operationResult.OperationStatus == OperationStatusTypes.Success)
            {
                Stream stream = (Stream)operationResult.Tag;
                if (stream != null)
                {
                    // Rewinds the stream so the whole content is read, wherever the producer left
                    // the position.
                    stream.Position = 0;
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // The entire stream text is deserialized at once. A null record fails the
                        // file without saving anything.
                        ReviewSourceControlFile reviewFile = CommonUtility.Deserialize<ReviewSourceControlFile>(reader.ReadToEnd());
                        if (reviewFile != null)
                        {
                            OperationResult opMetaInfo = mReviewPersistence.SaveReviewMetaInfo(reviewFile.ReviewMetaInfo, true);
                            // Responses are saved only after their review meta info is saved;
                            // a failed save is reported in the result.
                            if (opMetaInfo == null || opMetaInfo.OperationStatus != OperationStatusTypes.Success)
                            {
                                operationResult = opMetaInfo ?? new OperationResult(OperationStatusTypes.Failed);
                            }
                            else
                            {
                                // Each failing response save overwrites the result, and the loop
                                // keeps going. With two failing responses, the second one's result
                                // is returned.
                                List<ReviewResponseMetaInfo> responses = reviewFile.ReviewResponseMetaInfos;
                                if (responses != null)
                                {
                                    foreach (ReviewResponseMetaInfo response in responses)
                                    {
                                        OperationResult opResponse = mReviewPersistence.SaveResponseMetaInfo(response, true, false);
                                        if (opResponse == null || opResponse.OperationStatus != OperationStatusTypes.Success)
                                        {
                                            operationResult = opResponse ?? new OperationResult(OperationStatusTypes.Failed);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            operationResult = new OperationResult(OperationStatusTypes.Failed);
                        }
                    }
                }
            }

            DebugLogger.LogDebug("SourceControlToReviewMongoImport- Copy() : End");

            return operationResult;
        }

        #endregion
    }
}
