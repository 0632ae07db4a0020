/*
 * Plain settings classes for a dashboard. DashboardConfigData holds the module tiles, pinned
 * items, impact settings and display flags, plus the server, collection, project and team the
 * dashboard is for. They carry no serialization attributes or logic. No list is created up front,
 * so each list stays null until it is set.
 */
using System.Collections.Generic;

namespace torneTo.Web.UI.Models
{
    public class DashboardConfigData
    {
        public List<ModuleConfigData> ModuleConfigureData { get; set; }
        public ImpactAnalyzeConfigData ImpactAnalyzeConfigData { get; set; }
        public List<PinnedItemsConfigData> PinnedItemsConfigData { get; set; }
        public bool ShowRequestFeedBackItem { get; set; }
        public bool ShowPinnedItem { get; set; }
        /// <summary>
        /// This is not checked against the number of modules, so any int, including zero or a
        /// negative number, is stored as given.
        /// </summary>
        public int VisableTileCount { get; set; }
        public string ServerName { get; set; }
        public string ProjectName { get; set; }
        public string TeamName { get; set; }
        public string CollectionName { get; set; }
        public List<string> WorkItemTypes { get; set; }
        public List<string> NotificationList { get; set; }
    }

    public class PinnedItemsConfigData
    {
        public string Name { get; set; }
        public string DataUrl { get; set; }
        public string Color { get; set; }
        public string ComponentName { get; set; }
    }



    public class ModuleConfigData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public string TileColor { get; set; }
        public string Identification { get; set; }
        public List<CommandConfigData> CommandConfigureData { get; set; }
        public bool IsTileAllowed { get; set; }
    }
}
