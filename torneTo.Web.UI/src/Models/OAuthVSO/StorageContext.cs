/*
 * Opens an Azure Storage account from a named configuration setting and hands out table
 * references, creating each table when first requested. The account and table client are static,
 * so the first constructor call fixes them for the process and later connection-string arguments
 * are ignored.
 */
#region

using System;
using System.Configuration;
using Microsoft.WindowsAzure.ServiceRuntime;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;

#endregion

namespace torneTo.Web.UI.Models.OAuthVSO
{
    public class StorageContext
    {
        private const string CLOUD_CONFIG_STORAGE_CONNECTION_STRING = "VSTS.AzureStorage01";
        private static CloudStorageAccount _storageAccount;
        private static CloudTableClient _tableClient;

        public StorageContext() : this(CLOUD_CONFIG_STORAGE_CONNECTION_STRING)
        {
        }

        public StorageContext(string connectionString)
        {
            if (_storageAccount == null)
            {
                // When running in an Azure role, the setting is read through the cloud
                // configuration manager; otherwise it comes from the application's app settings.
                if (RoleEnvironment.IsAvailable)
                {
                    _storageAccount = CloudStorageAccount.Parse(Microsoft.Azure.CloudConfigurationManager.GetSetting(connectionString));
                }
                else
                {
                    _storageAccount = CloudStorageAccount.Parse(ConfigurationManager.AppSettings.Get(connectionString));
                } 
            }

            if (_tableClient == null) _tableClient = _storageAccount.CreateCloudTableClient();
        }

        public CloudTable Table(string tableName)
        {
            var table = _tableClient.GetTableReference(tableName.ToLower());
            // A failed create is only traced, and the reference is still returned, so later
            // operations on that table may fail instead.
            try
            {
                table.CreateIfNotExists();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError($"Error: {ex.Message}, Stack Trace:{ex.StackTrace}");
            }

            return table;
        }
    }
}
