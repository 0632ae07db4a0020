using torneTo.Web.Persistence.Implementation.TFS;
using torneTo.Web.Common;
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation
{
    /// <summary>
    /// This is the base class for all the factory classes found in this Library.
    /// </summary>
    public abstract class FactoryBase
    {
        #region Public Methods

        /// <summary>
        /// Sets the logger instance used for logging from this library
        /// </summary>
        public static void SetLoggerInstance(ILogger logger)
        {
            PersistenceUtility.SetLogger(logger);
            // The argument is dereferenced right after it is stored, so passing null throws.
            logger.LogInfo("Logging started");
        }

        /// <summary>
        /// Gets a value indicating whether this instance has logger.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has logger; otherwise, <c>false</c>.
        /// </value>
        public static bool HasLogger
        {
            get
            {
                return PersistenceUtility.HasLogger;
            }
        }

        #endregion
    }
}
