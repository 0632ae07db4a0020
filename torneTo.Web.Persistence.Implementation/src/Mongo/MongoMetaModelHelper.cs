/*
 * Offers static add, get, update and delete calls for meta models stored in a named Mongo
 * collection. Each call builds a new MongoMetaController for that collection and returns its
 * OperationResult unchanged, so no controller state is kept between calls.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Common.Mongo;

using Integration.Mongo.MongoMeta;

using MongoDB.Driver;

using System;
using System.Collections.Generic;

namespace torneTo.Web.Persistence.Implementation.Mongo
{
    public static class MongoMetaModelHelper
    {
        public static OperationResult AddMongoMetaModel<T>(string mongoColName, T metaFile)
        {
            // A fresh controller per call means each operation opens its own access to the
            // collection named by mongoColName.
            MongoMetaController<T> controller = new MongoMetaController<T>(mongoColName);
            return controller.AddMetaFile(metaFile, false);
        }

        public static OperationResult GetMongoMetaModel<T>(string mongoColName, Guid projectId, Guid fileId)
        {
            MongoMetaController<T> controller = new MongoMetaController<T>(mongoColName);
            return controller.GetMetaFile(projectId, fileId);
        }

        public static OperationResult UpdateMongoMetaModel<T>(string mongoColName, Guid projectId, Guid fileId, T meta, List<ISearchPart> searchPart = null)
        {
            MongoMetaController<T> controller = new MongoMetaController<T>(mongoColName);
            // Without search parts the update passes a null filter; otherwise MongoGenericUtility
            // converts the parts into a FilterDefinition that the controller uses for the update.
            if (searchPart == null)
            {
                return controller.UpdateMetaFile(projectId, fileId, meta, null);
            }
            else
            {
                FilterDefinition<T> convertedFilterDef = Integration.Mongo.Utility.MongoGenericUtility<T>.GenerateFilterDefinition(searchPart);
                return controller.UpdateMetaFile(projectId, fileId, meta, convertedFilterDef);
            }
        }

        public static OperationResult DeleteMongoMetaModel<T>(string mongoColName, Guid projectId, List<Guid> fileIds, bool isSoftDelete)
        {
            MongoMetaController<T> controller = new MongoMetaController<T>(mongoColName);
            // The whole list of file ids goes to the controller in one call, with the soft-delete
            // choice passed through as given.
            return controller.DeleteMetaFile(projectId, fileIds, isSoftDelete);
        }
    }
}
