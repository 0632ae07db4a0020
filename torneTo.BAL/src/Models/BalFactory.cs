using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities;
using torneTo.Web.Common.Entities.RevisionLink;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using System.Collections.Generic;

namespace torneTo.BAL.Models
{
    /// <summary>
    /// Fetch BAL component based on the type
    /// </summary>
    public static class BalFactory
    {
        /// <summary>
        /// Build The Content object to be used for Content Model components
        /// </summary>
        /// <param name="persistenceServer">Persistence server</param>
        /// <param name="fileType">file type</param>
        /// <param name="typeMapping">type mapping for the work items</param>
        /// <returns>file specific content model object</returns>
        public static IContentModel GetContentModelComponent(IPersistenceServer persistenceServer, FileType fileType, IList<string> typeMapping)
        {
            // Null is returned for every file type except VariantManagement, so callers must check
            // the result before using it.
            IContentModel contentModel = null;
           if (fileType == FileType.VariantManagement)
            {
                // Only content models get the caller's type mapping and the mode that loads all
                // work item fields; the other factory methods build this repository from the
                // persistence server alone.
                contentModel = new VariantManagementRepository(persistenceServer, typeMapping, RevWIFieldsDetailMode.getAllWIFields);
            }

            return contentModel;
        }

        /// <summary>
        /// Build The SaveAsTemplate object to be used for SaveAsTemplate components
        /// </summary>
        /// <param name="persistenceServer">Persistence server</param>
        /// <param name="fileType">file type</param>
        /// <returns>file specific SaveAsTemplate object</returns>
        public static ISaveAsTemplateComponent GetSaveAsTemplateComponent(IPersistenceServer persistenceServer, FileType fileType)
        {
            ISaveAsTemplateComponent saveAsTemplateComponent = null;
            // Only SmartDocs, AliceBot and VariantManagement produce a component; any other file
            // type returns null.
            switch (fileType)
            {
                case FileType.SmartDocs:
                    // The enum member's name is passed as text, for example "SmartDocs", so
                    // renaming the member changes the value this repository receives.
                    saveAsTemplateComponent = new SmartDocsRepository(persistenceServer, fileType.ToString());
                    break;
                case FileType.AliceBot:
                    saveAsTemplateComponent = new AliceBotRepository(persistenceServer, fileType.ToString());
                    break;
                case FileType.VariantManagement:
                    saveAsTemplateComponent = new VariantManagementRepository(persistenceServer);
                    break;
            }

            return saveAsTemplateComponent;
        }

        /// <summary>
        /// Build the Version management object.
        /// </summary>
        /// <param name="persistenceServer">Persistence server</param>
        /// <param name="fileType">The file type</param>
        /// <returns>file specific version management object</returns>
        public static IVersionManagement GetVersionManagementComponent(IPersistenceServer persistenceServer, FileType fileType)
        {
            IVersionManagement versionManagement = null;
            // Version management exists only for SmartDocs and VariantManagement; other file types
            // return null.
            switch (fileType)
            {
                case FileType.SmartDocs:
                    versionManagement = new SmartDocsRepository(persistenceServer, fileType.ToString());
                    break;
                case FileType.VariantManagement:
                    versionManagement = new VariantManagementRepository(persistenceServer);
                    break;

            }
            return versionManagement;
        }

        /// <summary>
        /// Gets the copy file component.
        /// </summary>
        /// <param name="persistenceServer">The persistence server.</param>
        /// <param name="fileType">Type of the file.</param>
        /// <param name="secondaryPersistenceServer">The secondary persistence server.</param>
        /// <returns>file specific copy file object</returns>
        public static ICopyFile GetCopyFileComponent(IPersistenceServer persistenceServer, FileType fileType, IPersistenceServer secondaryPersistenceServer = null)
        {
            ICopyFile copyFile = null;
            // Only SmartDocs supports copying. The optional secondary server is passed through as
            // given and may be null.
            if (fileType == FileType.SmartDocs)
            {
                copyFile = new SmartDocsRepository(persistenceServer, fileType.ToString(), secondaryPersistenceServer);
            }
            return copyFile;
        }

        /// <summary>
        /// Rollback Version based on the file type
        /// </summary>
        /// <param name="persistenceServer">persistence server</param>
        /// <param name="fileType">file type</param>
        /// <returns>Rollback Component</returns>
        public static IRollback GetRollbackVersionComponent(IPersistenceServer persistenceServer, FileType fileType)
        {
            IRollback rollbackComponent = null;

            // Rollback is built only for SmartDocs and VariantManagement; other file types return
            // null.
            switch (fileType)
            {
                case FileType.SmartDocs:
                    rollbackComponent = new SmartDocsRepository(persistenceServer, fileType.ToString());
                    break;
                case FileType.VariantManagement:
                    rollbackComponent = new VariantManagementRepository(persistenceServer);
                    break;
            }
            return rollbackComponent;
        }

        /// <summary>
        /// Method: GetIndexableRepo
        /// </summary>
        /// <param name="persistenceServer">Persistence server</param>
        /// <param name="fileType">file type</param>
        /// <returns>file type specific indexable repository, or null for other file types</returns>
        public static IIndexableMongoMeta GetIndexableRepo(IPersistenceServer persistenceServer, FileType fileType)
        {
            DebugLogger.LogStart("BalFactory", "GetIndexableRepo");
            IIndexableMongoMeta indexableMongoMeta = null;

            // Four file types have an indexable repository; any other file type returns null. Here
            // SmartDocs is built without the file type name, unlike in the other factory methods.
            switch (fileType)
            {
                case FileType.SmartDocs:
                    indexableMongoMeta = new SmartDocsRepository(persistenceServer);
                    break;

                case FileType.Baselining:
                    indexableMongoMeta = new BaselineRepository(persistenceServer);
                    break;
                    
                case FileType.ReviewManagement:
                    indexableMongoMeta = new ReviewRepository(persistenceServer);
                    break;
                case FileType.VariantManagement:
                    indexableMongoMeta = new VariantManagementRepository(persistenceServer);
                    break;
            }
            DebugLogger.LogEnd("BalFactory", "GetIndexableRepo");
            return indexableMongoMeta;
        }
    }
}
