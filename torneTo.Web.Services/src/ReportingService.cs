/*
 * Builds report "smart section" results for one section type per method. Each method logs its
 * start, asks BALCommon for a persistence server, wraps that server in a new ReportingRepository,
 * passes the section collection to the repository method for its type, then logs its end and
 * returns the result. Calls share no state, since every call fetches its own server and builds its
 * own repository. If the server is null, or for baselines its BaselinePersistance is null, the
 * method logs that and returns the collection it created at the start instead of repository
 * output.
 */
namespace torneTo.Web.Services
{
    using torneTo.BAL.Repositories;
    using torneTo.Web.Common;
    using torneTo.Web.Common.Entities.Report;
    using torneTo.Web.Persistence;
    using System;


    /// <summary>
    /// The class has no fields, so its methods can be called in any order and on any instance.
    /// </summary>
    public class ReportingService : IReportingService
    {
        /// <summary>
        /// Generate the Smart Section Using the Query Section Type
        /// </summary>
        /// <param name="smartSectionCollection"></param>
        /// <returns>
        /// Smart Report Results
        /// </returns>
        public SmartReportResultCollection GenerateSmartSectionOfQueries(SmartSectionCollection smartSectionCollection, float tzOffset = 0)
        {
            DebugLogger.LogStart("ReportingService", "GenerateSmartSectionOfQueries");
            // The repository result assigned below always replaces this initial instance.
            SmartReportResultCollection smartReportResults = new SmartReportResultCollection();
            // All three arguments are null here, as in every method of this class.
            IPersistenceServer persistanceServer = BALCommon.GetPersistenceServer(null, null, null);
            ReportingRepository reportingRepository = new ReportingRepository(persistanceServer);
            // tzOffset is passed on unchanged, so a caller that omits it sends 0 to the
            // repository.
            smartReportResults = reportingRepository.GetSmartSectionOfQueryType(smartSectionCollection, tzOffset);
            DebugLogger.LogEnd("ReportingService", "GenerateSmartSectionOfQueries");
            return smartReportResults;
        }

        /// <summary>
        /// Generate the Smart Section Using the Baseline Section Type
        /// </summary>
        /// <param name="smartSectionCollection"></param>
        /// <returns>
        /// Smart Report Results
        /// </returns>
        public SmartReportResultCollection GenerateSmartSectionOfBaselines(SmartSectionCollection smartSectionCollection, float tzOffset = 0)
        {
            DebugLogger.LogStart("ReportingService", "GenerateSmartSectionOfBaselines");
            SmartReportResultCollection smartReportResults = new SmartReportResultCollection();
            IPersistenceServer persistanceServer = BALCommon.GetPersistenceServer(null, null, null);
            // Baseline reports also need the server's BaselinePersistance, so a server without it
            // is handled like no server at all. Because || short-circuits, BaselinePersistance is
            // read only when the server is not null.
            if (persistanceServer == null || persistanceServer.BaselinePersistance == null)
            {
                DebugLogger.LogInfo("Persistance Server is Null.");
            }
            else
            {
                ReportingRepository reportingRepository = new ReportingRepository(persistanceServer);
                // This runs only when both the server and its BaselinePersistance are non-null,
                // and its result replaces the collection created above.
                smartReportResults = reportingRepository.GetSmartSectionOfBaselineType(smartSectionCollection, tzOffset);
            }

            DebugLogger.LogEnd("ReportingService", "GenerateSmartSectionOfBaselines");
            return smartReportResults;
        }

        /// <summary>
        /// Generate the Smart Section Using the Review Section Type
        /// </summary>
        /// <param name="smartSectionCollection"></param>
        /// <returns>
        /// Smart Report Results
        /// </returns>
        public SmartReportResultCollection GenerateSmartSectionOfReviews(SmartSectionCollection smartSectionCollection, float tzOffset = 0)
        {
            DebugLogger.LogStart("ReportingService", "GenerateSmartSectionOfReviews");
            // This instance is what the caller receives whenever the persistence server turns out
            // to be null.
            SmartReportResultCollection smartReportResults = new SmartReportResultCollection();
            IPersistenceServer persistanceServer = BALCommon.GetPersistenceServer(null, null, null);
            // Only the server itself is checked here; BaselinePersistance is not required for
            // reviews.
            if (persistanceServer == null)
                DebugLogger.LogInfo("Persistance Server is Null.");
            else
            {
                ReportingRepository reportingRepository = new ReportingRepository(persistanceServer);
                smartReportResults = reportingRepository.GetSmartSectionOfReviewType(smartSectionCollection, tzOffset);
            }
            DebugLogger.LogEnd("ReportingService", "GenerateSmartSectionOfReviews");
            return smartReportResults;
        }

        /// <summary>
        /// Generate the Smart Section Using the Traceability Section Type
        /// </summary>
        /// <param name="smartSectionCollection"></param>
        /// <returns>
        /// Smart Report Results
        /// </returns>
        public SmartReportResultCollection GenerateSmartSectionOfTraceabilities(SmartSectionCollection smartSectionCollection)
        {
            DebugLogger.LogStart("ReportingService", "GenerateSmartSectionOfTraceabilities");
            SmartReportResultCollection smartReportResults = new SmartReportResultCollection();
            IPersistenceServer persistanceServer = BALCommon.GetPersistenceServer(null, null, null);
            if (persistanceServer == null)
                DebugLogger.LogInfo("Persistance Server is Null.");
            else
            {
                ReportingRepository reportingRepository = new ReportingRepository(persistanceServer);
                // Unlike the other three methods, this one takes no time-zone offset and passes
                // none to the repository.
                smartReportResults = reportingRepository.GetSmartSectionOfTraceabilityType(smartSectionCollection);
            }
            DebugLogger.LogEnd("ReportingService", "GenerateSmartSectionOfTraceabilities");
            // This is either the repository's result or, when the server was null, the collection
            // created at the start of the method.
            return smartReportResults;
        }
    }
}
