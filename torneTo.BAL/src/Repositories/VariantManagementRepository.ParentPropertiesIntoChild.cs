/*
 * Overwrites a child server element's property values with those of its parent, but only for the
 * property names listed in a display-property collection. Properties that are missing from either
 * element are skipped, and any exception is logged rather than thrown to the caller.
 */
using torneTo.Web.Common;
using torneTo.Web.Common.Interfaces;
using torneTo.Web.Common.Interfaces.Mongo;
using torneTo.Web.Persistence;
using System;

namespace torneTo.BAL.Repositories
{
    public partial class VariantManagementRepository : IContentModel, ISaveAsTemplateComponent, IVersionManagement, IRollback, IIndexableMongoMeta, ISyncToSourceControl
    {
        /// <summary>
        /// Copies the values of the given display properties from the parent server element into the child server element
        /// </summary>
        private void SetSelectedParentServerElemPropIntoChild(IServerElement childServerElement, IServerElement pServerElement, SmartDocDisplayPropsCollection propCollection)
        {
            DebugLogger.LogStart("VariantManagementRepository", "SetSelectedParentServerElemPropIntoChild");
            try
            {
                // Only names in propCollection are considered, so the child's other properties
                // keep their own values.
                foreach (var item in propCollection)
                {
                    if (childServerElement.Properties.Contains(item.Name) && pServerElement.Properties.Contains(item.Name))
                    {
                        IServerElementProperty spropImage = childServerElement.Properties[item.Name];
                        IServerElementProperty parentServerElementProperty = pServerElement.Properties[item.Name];
                        // Both lookups are null-checked even after Contains succeeds, so a null
                        // entry is skipped instead of throwing.
                        if (spropImage != null && parentServerElementProperty != null)
                        {
                            spropImage.Value = parentServerElementProperty.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Values already assigned before a failure stay in the child, so the copy can be
                // partial.
                DebugLogger.LogError(ex);
            }
            // Runs even after an error, because the catch does not rethrow.
            DebugLogger.LogEnd("VariantManagementRepository", "SetSelectedParentServerElemPropIntoChild");
        }

    }
}
