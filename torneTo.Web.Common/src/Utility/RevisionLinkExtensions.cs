namespace torneTo.Web.Common.Utility
{
    using System.Collections.Generic;
    using System.Linq;
    using torneTo.Web.Common.Entities.RevisionLink;

    /// <summary>
    /// Helpers over version packages and smart document sections: the links of a package from a
    /// work item, a link by id, the work items excluded from a package, and section order.
    /// </summary>
    public static class RevisionLinkExtensions
    {
        /// <summary>The package's links from the given work item to its children.</summary>
        /// <remarks>
        /// The generators' parallel tasks change Items under a lock on the list, so it is read under
        /// the same lock.
        /// </remarks>
        public static RevLink[] GetLinksTo(this RevVersionPackage package, RevWorkItemInfo fromWorkItem)
        {
            List<RevLink> items = package.Items ?? new List<RevLink>();
            lock (items)
            {
                return items.Where(link => link.FromWorkItem == fromWorkItem).ToArray();
            }
        }

        public static RevLink GetRevLink(this RevVersionPackage package, string revLinkId)
        {
            List<RevLink> items = package.Items ?? new List<RevLink>();
            lock (items)
            {
                return items.FirstOrDefault(link => link.Id == revLinkId);
            }
        }

        /// <summary>Excludes the work item, at its place in the package tree (its Path), from the package.</summary>
        public static void AddExcludedWorkItem(this RevVersionPackage package, RevWorkItemInfo workItem)
        {
            if (!package.ExcludedWorkItems.Contains(workItem.Path))
            {
                package.ExcludedWorkItems.Add(workItem.Path);
            }
        }

        public static void RemoveExcludedWorkItem(this RevVersionPackage package, RevWorkItemInfo workItem)
        {
            package.ExcludedWorkItems.Remove(workItem.Path);
        }

        /// <summary>Whether the work item with that id is excluded under the given parent.</summary>
        public static bool IsExcludedWorkItem(this RevVersionPackage package, RevWorkItemInfo parent, int workItemId)
        {
            string prefix = parent.Path + "\\" + workItemId + "_";
            return package.ExcludedWorkItems.Any(path => path.StartsWith(prefix));
        }

        /// <summary>Puts the sections in document order (by Index), in place.</summary>
        public static void SortEx(this SmartDocsSectionCollection sections)
        {
            List<SmartDocsSection> ordered = sections.OrderBy(section => section.Index).ToList();
            sections.Clear();
            sections.AddRange(ordered);
        }

        public static string Serialize(this SmartDocsSectionCollection sections)
        {
            return CommonUtility.Serialize(sections);
        }

        public static string Serialize(this SmartDocsResult result)
        {
            return CommonUtility.Serialize(result);
        }
    }
}
