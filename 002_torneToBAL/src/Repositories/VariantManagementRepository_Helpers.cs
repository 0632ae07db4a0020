using System.Collections.Generic;
using torneTo.BAL.Models.VariantManagement;
using torneTo.Web.Common;
using torneTo.Web.Common.Entities.RevisionLink;

namespace torneTo.BAL.Repositories
{
    /// <summary>
    /// Lookups of VariantManagementRepository over a package and its template.
    /// </summary>
    public partial class VariantManagementRepository
    {
        /// <summary>
        /// The items of the package's template for the work item type, at any level of the template.
        /// </summary>
        private SmartDocsTemplateItemCollection GetTemplateItemsByType(RevVersionPackage package, string workItemType)
        {
            var items = new SmartDocsTemplateItemCollection();
            SmartDocsTemplate template = VariantManagementUtility.GetSmartDocsTemplate(mPersistenceServer, package.Template, package.Id);
            var pending = new Stack<SmartDocsTemplateItem>(template?.WIMappings ?? new List<SmartDocsTemplateItem>());
            var visited = new HashSet<SmartDocsTemplateItem>();
            while (pending.Count > 0)
            {
                SmartDocsTemplateItem item = pending.Pop();
                // Recursive items can lead back to themselves, so each item is looked at once.
                if (!visited.Add(item))
                {
                    continue;
                }
                if (item.wiType == workItemType)
                {
                    items.Add(item);
                }
                (item.links ?? new SmartDocsTemplateItemCollection()).ForEach(pending.Push);
            }
            return items;
        }
    }
}
