namespace torneTo.Web.UI.Areas.RequirementToolkit.Resources
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class ToolTips
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal ToolTips()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("torneTo.Web.UI.Areas.RequirementToolkit.Resources.ToolTips", typeof(ToolTips).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        
        public static string AddWorkItem {
            get {
                return ResourceManager.GetString("AddWorkItem", resourceCulture);
            }
        }
        
        public static string Analyze {
            get {
                return ResourceManager.GetString("Analyze", resourceCulture);
            }
        }
        
        public static string BackButtonIcon {
            get {
                return ResourceManager.GetString("BackButtonIcon", resourceCulture);
            }
        }
        
        public static string BaselineDetailedReport {
            get {
                return ResourceManager.GetString("BaselineDetailedReport", resourceCulture);
            }
        }
        
        public static string baselinesFound {
            get {
                return ResourceManager.GetString("baselinesFound", resourceCulture);
            }
        }
        
        public static string ClearDate {
            get {
                return ResourceManager.GetString("ClearDate", resourceCulture);
            }
        }
        
        public static string ColHeaderAddWorkItem {
            get {
                return ResourceManager.GetString("ColHeaderAddWorkItem", resourceCulture);
            }
        }
        
        public static string ColHeaderClearDate {
            get {
                return ResourceManager.GetString("ColHeaderClearDate", resourceCulture);
            }
        }
        
        public static string ColHeaderCreateBaseline {
            get {
                return ResourceManager.GetString("ColHeaderCreateBaseline", resourceCulture);
            }
        }
        
        public static string ColHeaderOpenWebAccess {
            get {
                return ResourceManager.GetString("ColHeaderOpenWebAccess", resourceCulture);
            }
        }
        
        public static string ColHeaderRemoveWorkItem {
            get {
                return ResourceManager.GetString("ColHeaderRemoveWorkItem", resourceCulture);
            }
        }
        
        public static string ColHeaderSetRevision {
            get {
                return ResourceManager.GetString("ColHeaderSetRevision", resourceCulture);
            }
        }
        
        public static string ColHeaderSetVersion {
            get {
                return ResourceManager.GetString("ColHeaderSetVersion", resourceCulture);
            }
        }
        
        public static string ColumnAreaPath {
            get {
                return ResourceManager.GetString("ColumnAreaPath", resourceCulture);
            }
        }
        
        public static string ColumnCompareRevID {
            get {
                return ResourceManager.GetString("ColumnCompareRevID", resourceCulture);
            }
        }
        
        public static string ColumnCompareStatus {
            get {
                return ResourceManager.GetString("ColumnCompareStatus", resourceCulture);
            }
        }
        
        public static string ColumnID {
            get {
                return ResourceManager.GetString("ColumnID", resourceCulture);
            }
        }
        
        public static string ColumnIterationPath {
            get {
                return ResourceManager.GetString("ColumnIterationPath", resourceCulture);
            }
        }
        
        public static string ColumnRevDate {
            get {
                return ResourceManager.GetString("ColumnRevDate", resourceCulture);
            }
        }
        
        public static string ColumnRevNumber {
            get {
                return ResourceManager.GetString("ColumnRevNumber", resourceCulture);
            }
        }
        
        public static string ColumnState {
            get {
                return ResourceManager.GetString("ColumnState", resourceCulture);
            }
        }
        
        public static string ColumnTitle {
            get {
                return ResourceManager.GetString("ColumnTitle", resourceCulture);
            }
        }
        
        public static string ColumnVerDate {
            get {
                return ResourceManager.GetString("ColumnVerDate", resourceCulture);
            }
        }
        
        public static string ColumnVerNumber {
            get {
                return ResourceManager.GetString("ColumnVerNumber", resourceCulture);
            }
        }
        
        public static string ColumnWorkItemType {
            get {
                return ResourceManager.GetString("ColumnWorkItemType", resourceCulture);
            }
        }
        
        public static string Comparing {
            get {
                return ResourceManager.GetString("Comparing", resourceCulture);
            }
        }
        
        public static string CopyWorkItem {
            get {
                return ResourceManager.GetString("CopyWorkItem", resourceCulture);
            }
        }
        
        public static string CreateBaseline {
            get {
                return ResourceManager.GetString("CreateBaseline", resourceCulture);
            }
        }
        
        public static string DifferenceReport {
            get {
                return ResourceManager.GetString("DifferenceReport", resourceCulture);
            }
        }
        
        public static string New {
            get {
                return ResourceManager.GetString("New", resourceCulture);
            }
        }
        
        public static string NewBaseline {
            get {
                return ResourceManager.GetString("NewBaseline", resourceCulture);
            }
        }
        
        public static string NoBaselinesFound {
            get {
                return ResourceManager.GetString("NoBaselinesFound", resourceCulture);
            }
        }
        
        public static string NoOfWorkItems {
            get {
                return ResourceManager.GetString("NoOfWorkItems", resourceCulture);
            }
        }
        
        public static string NoWorkItemAdded {
            get {
                return ResourceManager.GetString("NoWorkItemAdded", resourceCulture);
            }
        }
        
        public static string NoWorkItemChanged {
            get {
                return ResourceManager.GetString("NoWorkItemChanged", resourceCulture);
            }
        }
        
        public static string Of {
            get {
                return ResourceManager.GetString("Of", resourceCulture);
            }
        }
        
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        public static string OpenInWebAccess {
            get {
                return ResourceManager.GetString("OpenInWebAccess", resourceCulture);
            }
        }
        
        public static string OpenRollbackBaseLine {
            get {
                return ResourceManager.GetString("OpenRollbackBaseLine", resourceCulture);
            }
        }
        
        public static string OpenRollbackWorkItem {
            get {
                return ResourceManager.GetString("OpenRollbackWorkItem", resourceCulture);
            }
        }
        
        public static string OutOf {
            get {
                return ResourceManager.GetString("OutOf", resourceCulture);
            }
        }
        
        public static string ReuseWorkItem {
            get {
                return ResourceManager.GetString("ReuseWorkItem", resourceCulture);
            }
        }
        
        public static string RevisionOf {
            get {
                return ResourceManager.GetString("RevisionOf", resourceCulture);
            }
        }
        
        public static string SelectAsOfDate {
            get {
                return ResourceManager.GetString("SelectAsOfDate", resourceCulture);
            }
        }
        
        public static string SelectBaselineToCompare {
            get {
                return ResourceManager.GetString("SelectBaselineToCompare", resourceCulture);
            }
        }
        
        public static string SelectRevisionToCompare {
            get {
                return ResourceManager.GetString("SelectRevisionToCompare", resourceCulture);
            }
        }
        
        public static string SetRevision {
            get {
                return ResourceManager.GetString("SetRevision", resourceCulture);
            }
        }
        
        public static string SetVersion {
            get {
                return ResourceManager.GetString("SetVersion", resourceCulture);
            }
        }
        
        public static string ShowingDetails {
            get {
                return ResourceManager.GetString("ShowingDetails", resourceCulture);
            }
        }
        
        public static string SmartReport {
            get {
                return ResourceManager.GetString("SmartReport", resourceCulture);
            }
        }
        
        public static string SmartWordCustomReport {
            get {
                return ResourceManager.GetString("SmartWordCustomReport", resourceCulture);
            }
        }
        
        public static string SmartWordDefaultReport {
            get {
                return ResourceManager.GetString("SmartWordDefaultReport", resourceCulture);
            }
        }
        
        public static string SmartWordReport {
            get {
                return ResourceManager.GetString("SmartWordReport", resourceCulture);
            }
        }
        
        public static string test {
            get {
                return ResourceManager.GetString("test", resourceCulture);
            }
        }
        
        public static string ViewBaselines {
            get {
                return ResourceManager.GetString("ViewBaselines", resourceCulture);
            }
        }
        
        public static string ViewDetails {
            get {
                return ResourceManager.GetString("ViewDetails", resourceCulture);
            }
        }
        
        public static string ViewSummary {
            get {
                return ResourceManager.GetString("ViewSummary", resourceCulture);
            }
        }
        
        public static string WorkItemDetailsPane {
            get {
                return ResourceManager.GetString("WorkItemDetailsPane", resourceCulture);
            }
        }
        
        public static string WorkItemsAdded {
            get {
                return ResourceManager.GetString("WorkItemsAdded", resourceCulture);
            }
        }
        
        public static string WorkItemsChanged {
            get {
                return ResourceManager.GetString("WorkItemsChanged", resourceCulture);
            }
        }
        
        public static string WorkItemsFound {
            get {
                return ResourceManager.GetString("WorkItemsFound", resourceCulture);
            }
        }
    }
}
