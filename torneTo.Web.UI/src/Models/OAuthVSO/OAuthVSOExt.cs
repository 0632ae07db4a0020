/*
 * Looks up a stored OAuth token entity in an Azure table by partition key (the hub type) and row
 * key (the email, lower-cased and trimmed the same way TokenModel builds its key). Any failure is
 * logged and swallowed, so callers get null both when no row matches and when the query throws.
 */
#region

using System;
using System.Linq;
using torneTo.Web.Common;
using Microsoft.WindowsAzure.Storage.Table;

#endregion

namespace torneTo.Web.UI.Models.OAuthVSO
{
    public static class OAuthVSOExt
    {
        public static TokenModel GetToken(this CloudTable cloudTable, string hubType, string email)
        {
            TokenModel tokenModel = null;

            try
            {
                string partitionKeyFilter = TableQuery.GenerateFilterCondition("PartitionKey",
                    QueryComparisons.Equal, hubType);
                string rowKeyFilter = TableQuery.GenerateFilterCondition("RowKey",
                    QueryComparisons.Equal, email.ToLower().Trim());
                var combineFilter = TableQuery.CombineFilters(partitionKeyFilter, TableOperators.And, rowKeyFilter);

                TableQuery<TokenModel> query = new TableQuery<TokenModel>()
                    .Where(combineFilter);

                var results = cloudTable.ExecuteQuery(query);
                if (results.Any()) tokenModel = results.First();
            }
            catch (Exception ex)
            {
                DebugLogger.LogError(ex);
            }

            return tokenModel;
        }
    }
}
