/*
 * Holds one flat table of string keys for the web product, each a public constant. Every value
 * starts with "torneTo.Web." and then names an area (review management, models, simulations,
 * notes, documents, version packages and others), often followed by a surface such as a toolbar,
 * context menu, tab or panel, and ends with an action or view. The keys have no behaviour or
 * shared state of their own, and nothing here depends on call order. Their meaning comes only from
 * the exact text, so any code comparing against these values depends on spelling and letter case
 * staying exactly as written.
 */
namespace torneTo.Web.Common
{
    /// <summary>
    /// A static class cannot be instantiated, and const fields are implicitly static, so callers
    /// read each key as LicenseConstants.NAME. Each const value is copied into every assembly that
    /// reads it at compile time, so a changed value reaches other assemblies only once they are
    /// rebuilt against this one. The C# identifier and the string value are independent: renaming
    /// an identifier leaves the key text as it was, and editing the text leaves the identifier
    /// unchanged. Where identifier and text seem to disagree, the string is what any comparison
    /// sees.
    /// </summary>
    public static class LicenseConstants
    {
        /// <summary>
        /// Review management keys all use the third segment "ReviewManagement" followed by one
        /// action segment, with no toolbar or menu segment in between. For example,
        /// CONST_REVIEWMNGT_CLOSEREVIEW is "torneTo.Web.ReviewManagement.CloseReview": four
        /// dot-separated parts, with "CloseReview" as the last. The C# == operator on strings
        /// compares ordinally and is case-sensitive, so a key spelled "closereview" would not match
        /// this one.
        /// </summary>
        public const string CONST_REVIEWMNGT_NEW = "torneTo.Web.ReviewManagement.New";
        public const string CONST_REVIEWMNGT_REFRESH = "torneTo.Web.ReviewManagement.Refresh";
        public const string CONST_REVIEWMNGT_UPDATELEGACYREVIEWS = "torneTo.Web.ReviewManagement.UpdateLegacyReviews";
        public const string CONST_REVIEWMNGT_OPEN = "torneTo.Web.ReviewManagement.Open";
        public const string CONST_REVIEWMNGT_OPENWORKITEM = "torneTo.Web.ReviewManagement.OpenWorkItem";
        public const string CONST_REVIEWMNGT_ANALYZEWORKITEM = "torneTo.Web.ReviewManagement.AnalyzeWorkItem";
        /// <summary>
        /// The stored action segment reads "GeneratesSmartWordReport", with the extra "s" after
        /// "Generate". Matching code has to use this exact spelling, because the value is the key
        /// and the identifier plays no part in a comparison.
        /// </summary>
        public const string CONST_REVIEWMNGT_GENERATESSMARTWORDREPORT = "torneTo.Web.ReviewManagement.GeneratesSmartWordReport";
        public const string CONST_REVIEWMNGT_RESENDREMINDER = "torneTo.Web.ReviewManagement.ResendReminder";
        public const string CONST_REVIEWMNGT_CLOSEREVIEW = "torneTo.Web.ReviewManagement.CloseReview";
        public const string CONST_REVIEWMNGT_CANCELREVIEW = "torneTo.Web.ReviewManagement.CancelReview";
        public const string CONST_REVIEWMNGT_DETAILS = "torneTo.Web.ReviewManagement.Details";
        public const string CONST_REVIEWMNGT_RULES = "torneTo.Web.ReviewManagement.Rules";
        public const string CONST_REVIEWMNGT_PURPOSE = "torneTo.Web.ReviewManagement.Purpose";
        public const string CONST_REVIEWMNGT_APPROVER = "torneTo.Web.ReviewManagement.Approver";
        public const string CONST_REVIEWMNGT_REVIEWER = "torneTo.Web.ReviewManagement.Reviewer";
        public const string CONST_REVIEWMNGT_COMMENTS = "torneTo.Web.ReviewManagement.Comments";
        /// <summary>
        /// The panel and its part are joined into one segment here ("DetailPanelToolBar",
        /// "DetailPanelComments"), not split by a dot as the later groups split "Toolbar" or
        /// "ContextMenu". Anything that splits these keys on dots therefore sees four parts, not
        /// five.
        /// </summary>
        public const string CONST_REVIEWMNGT_DETAILPANELTOOLBAR = "torneTo.Web.ReviewManagement.DetailPanelToolBar";
        public const string CONST_REVIEWMNGT_DETAILPANELCOMMENTS = "torneTo.Web.ReviewManagement.DetailPanelComments";
        public const string CONST_REVIEWMNGT_RESPONSECOMMENTS = "torneTo.Web.ReviewManagement.ResponseComments";
        public const string CONST_REVIEWMNGT_REVIEWACTION = "torneTo.Web.ReviewManagement.ReviewAction";
        /// <summary>
        /// Both CreateReviewFromReview and ReviewAuditReport stay at the same depth as the other
        /// review keys. All review entries remain distinct strings, so no two identifiers in this
        /// group share a value.
        /// </summary>
        public const string CONST_REVIEWMNGT_CREATEREVIEWFROMREVIEW = "torneTo.Web.ReviewManagement.CreateReviewFromReview";
        public const string CONST_REVIEWMNGT_REVIEWAUDITREPORT = "torneTo.Web.ReviewManagement.ReviewAuditReport";
        public const string CONST_REVIEWMNGT_SHOWACROSSREVIEW = "torneTo.Web.ReviewManagement.ShowAcrossReview";
        /// <summary>
        /// The underscores in the identifier do not appear in the value. The last segment is the
        /// single word "OpenInSmartDocs".
        /// </summary>
        public const string CONST_REVIEWMNGT_OPEN_IN_SMARTDOCS = "torneTo.Web.ReviewManagement.OpenInSmartDocs";
        
        /// <summary>
        /// Six link-plugin keys, all under the "AllLinkPlugin" area segment. The blank lines
        /// between them only separate the declarations visually and do not affect the values.
        /// </summary>
        public const string CONST_ALL_LINK_PLUGIN_NEW = "torneTo.Web.AllLinkPlugin.New";

        public const string CONST_ALL_LINK_PLUGIN_EXISTING = "torneTo.Web.AllLinkPlugin.Existing";

        public const string CONST_ALL_LINK_PLUGIN_REFRESH = "torneTo.Web.AllLinkPlugin.Refresh";

        public const string CONST_ALL_LINK_PLUGIN_OPEN = "torneTo.Web.AllLinkPlugin.Open";

        public const string CONST_ALL_LINK_PLUGIN_DELETE = "torneTo.Web.AllLinkPlugin.Delete";

        public const string CONST_ALL_LINK_PLUGIN_ANALYZEWORKITEM = "torneTo.Web.AllLinkPlugin.AnalyzeWorkItem";

        /// <summary>
        /// The first of two simulation groups; the second starts with CONST_SIMULATION_NEW further
        /// down. Both groups share the prefix "torneTo.Web.Simulation." and every action segment
        /// across the two is different, so together they form one set of distinct simulation keys.
        /// Unlike the note keys, these have no "Toolbar" segment; the action follows the area
        /// directly.
        /// </summary>
        public const string CONST_SIMULATION_SAVE = "torneTo.Web.Simulation.Save";
        public const string CONST_SIMULATION_CUT = "torneTo.Web.Simulation.Cut";
        public const string CONST_SIMULATION_COPY = "torneTo.Web.Simulation.Copy";
        public const string CONST_SIMULATION_PASTE = "torneTo.Web.Simulation.Paste";
        public const string CONST_SIMULATION_DELETE = "torneTo.Web.Simulation.Delete";
        public const string CONST_SIMULATION_UNDO = "torneTo.Web.Simulation.Undo";
        public const string CONST_SIMULATION_REDO = "torneTo.Web.Simulation.Redo";
        public const string CONST_SIMULATION_ZOOM = "torneTo.Web.Simulation.Zoom";
        public const string CONST_SIMULATION_PREVIEW = "torneTo.Web.Simulation.Preview";
        public const string CONST_SIMULATION_TABLE = "torneTo.Web.Simulation.Table";
        public const string CONST_SIMULATION_ANALYZE = "torneTo.Web.Simulation.Analyze";
        public const string CONST_SIMULATION_MEDIA = "torneTo.Web.Simulation.Media";
        public const string CONST_SIMULATION_ANNOTATION = "torneTo.Web.Simulation.Annotation";
        public const string CONST_SIMULATION_SETTINGS = "torneTo.Web.Simulation.Settings";
        public const string CONST_SIMULATION_DOWNLOAD = "torneTo.Web.Simulation.Download";
        public const string CONST_SIMULATION_CONTROLS = "torneTo.Web.Simulation.Controls";
        /// <summary>
        /// The value's last segment is "Links", so the key is "torneTo.Web.Simulation.Links". It
        /// differs from CONST_MODEL_ALLLINKS only in the area segment.
        /// </summary>
        public const string CONST_SIMULATION_ALLLINKS = "torneTo.Web.Simulation.Links";
        public const string CONST_SIMULATION_COMMENTS = "torneTo.Web.Simulation.Comments";
        public const string CONST_SIMULATION_FEEDBACK = "torneTo.Web.Simulation.Feedback";

        /// <summary>
        /// Model editor keys follow the same pattern as the first simulation group: area "Model",
        /// then one action. Many action words recur across areas (Save, Cut, Copy, Paste, Delete,
        /// Undo, Redo, Zoom), so the area segment is the only thing that tells
        /// "torneTo.Web.Model.Save" from "torneTo.Web.Simulation.Save".
        /// </summary>
        public const string CONST_MODEL_SAVE = "torneTo.Web.Model.Save";
        public const string CONST_MODEL_CUT = "torneTo.Web.Model.Cut";
        public const string CONST_MODEL_COPY = "torneTo.Web.Model.Copy";
        public const string CONST_MODEL_PASTE = "torneTo.Web.Model.Paste";
        public const string CONST_MODEL_DELETE = "torneTo.Web.Model.Delete";
        public const string CONST_MODEL_REFRESH = "torneTo.Web.Model.Refresh";
        public const string CONST_MODEL_UNDO = "torneTo.Web.Model.Undo";
        public const string CONST_MODEL_REDO = "torneTo.Web.Model.Redo";
        public const string CONST_MODEL_ZOOM = "torneTo.Web.Model.Zoom";
        public const string CONST_MODEL_PREVIEW = "torneTo.Web.Model.Preview";
        public const string CONST_MODEL_POINTER = "torneTo.Web.Model.Pointer";
        public const string CONST_MODEL_TEXT = "torneTo.Web.Model.Text";
        public const string CONST_MODEL_CONNECTOR = "torneTo.Web.Model.Connector";
        public const string CONST_MODEL_ANALYZE = "torneTo.Web.Model.Analyze";
        public const string CONST_MODEL_SMART_REPORT = "torneTo.Web.Model.SmartReport";
        public const string CONST_MODEL_MEDIA = "torneTo.Web.Model.Media";
        public const string CONST_MODEL_ANNOTATION = "torneTo.Web.Model.Annotation";
        public const string CONST_MODEL_SETTINGS = "torneTo.Web.Model.Settings";
        public const string CONST_MODEL_DOWNLOAD = "torneTo.Web.Model.Download";
        public const string CONST_MODEL_CONTROLS = "torneTo.Web.Model.Controls";
        public const string CONST_MODEL_ALLLINKS = "torneTo.Web.Model.Links";
        /// <summary>
        /// The model group uses "Discussion" where the first simulation group uses "Comments". The
        /// two keys therefore differ in the action segment as well as the area.
        /// </summary>
        public const string CONST_MODEL_DISCUSSION = "torneTo.Web.Model.Discussion";
        public const string CONST_MODEL_FEEDBACK = "torneTo.Web.Model.Feedback";

        /// <summary>
        /// For models, the hover actions are written as one segment that starts with "Hover" (for
        /// example "HoverEdit"). The note keys further down use a separate "Hover" segment instead
        /// ("Hover.Edit"). The stored text of CONST_MODEL_HOVERDETAILS ends in "HoverDeatils", and
        /// a comparison must use that exact text.
        /// </summary>
        public const string CONST_MODEL_HOVEREDIT = "torneTo.Web.Model.HoverEdit";
        public const string CONST_MODEL_HOVERCHANGELINK = "torneTo.Web.Model.HoverChangeLink";
        public const string CONST_MODEL_HOVERBREAKLINK = "torneTo.Web.Model.HoverBreaklink";
        public const string CONST_MODEL_HOVERDETAILS = "torneTo.Web.Model.HoverDeatils";

        /// <summary>
        /// Model creation and tree-menu keys. Here the context-menu actions carry a "ContextMenu"
        /// segment ("Model.ContextMenu.Rename"), while "New" and "AnalysisTab" sit directly under
        /// the area. CONST_MODEL_DELETE ("Model.Delete") and CONST_MODEL_CONTEXTMENU_DELETE
        /// ("Model.ContextMenu.Delete") are therefore different keys.
        /// </summary>
        public const string CONST_MODEL_NEW = "torneTo.Web.Model.New";
        public const string CONST_MODEL_CONTEXTMENU_RENAME = "torneTo.Web.Model.ContextMenu.Rename";
        public const string CONST_MODEL_CONTEXTMENU_DELETE = "torneTo.Web.Model.ContextMenu.Delete";
        public const string CONST_MODEL_ANALYSIS_TAB = "torneTo.Web.Model.AnalysisTab";
        public const string CONST_MODEL_CONTEXTMENU_COPY = "torneTo.Web.Model.ContextMenu.Copy";
        public const string CONST_MODEL_CONTEXTMENU_PASTE = "torneTo.Web.Model.ContextMenu.Paste";

        /// <summary>
        /// Note toolbar keys carry an explicit "Toolbar" segment, giving five parts, for example
        /// "torneTo.Web.SmartNote.Toolbar.Save". They are distinct from the model and simulation
        /// keys of the same action because both the area and the extra segment differ.
        /// </summary>
        public const string CONST_SMARTNOTE_SAVE = "torneTo.Web.SmartNote.Toolbar.Save";
        public const string CONST_SMARTNOTE_CUT = "torneTo.Web.SmartNote.Toolbar.Cut";
        public const string CONST_SMARTNOTE_COPY = "torneTo.Web.SmartNote.Toolbar.Copy";
        public const string CONST_SMARTNOTE_PASTE = "torneTo.Web.SmartNote.Toolbar.Paste";
        public const string CONST_SMARTNOTE_DELETE = "torneTo.Web.SmartNote.Toolbar.Delete";
        public const string CONST_SMARTNOTE_UNDO = "torneTo.Web.SmartNote.Toolbar.Undo";
        public const string CONST_SMARTNOTE_REDO = "torneTo.Web.SmartNote.Toolbar.Redo";
        public const string CONST_SMARTNOTE_ZOOM = "torneTo.Web.SmartNote.Toolbar.Zoom";
        public const string CONST_SMARTNOTE_TAG = "torneTo.Web.SmartNote.Toolbar.Tag";
        public const string CONST_SMARTNOTE_INSERT_TABLE = "torneTo.Web.SmartNote.Toolbar.InsertTable";
        public const string CONST_SMARTNOTE_ADD_HYPERLINK = "torneTo.Web.SmartNote.Toolbar.AddHyperlink";
        public const string CONST_SMARTNOTE_DEL_HYPERLINK = "torneTo.Web.SmartNote.Toolbar.DelHyperlink";
        public const string CONST_SMARTNOTE_SMART_TAG = "torneTo.Web.SmartNote.Toolbar.SmartTag";
        public const string CONST_SMARTNOTE_LINK_FILE = "torneTo.Web.SmartNote.Toolbar.LinkFile";
        public const string CONST_SMARTNOTE_MEDIA = "torneTo.Web.SmartNote.Toolbar.Media";
        public const string CONST_SMARTNOTE_EMAIL = "torneTo.Web.SmartNote.Toolbar.Email";
        public const string CONST_SMARTNOTE_INSERT_FILE = "torneTo.Web.SmartNote.Toolbar.InsertFile";


        /// <summary>
        /// Note hover keys split "Hover" into its own segment. Their stored action ends are "Edit",
        /// "ChangeLink", "Breaklink" and "Details", with a lower-case "l" in "Breaklink".
        /// </summary>
        public const string CONST_SMARTNOTE_HOVEREDIT = "torneTo.Web.SmartNote.Hover.Edit";
        public const string CONST_SMARTNOTE_HOVERCHANGELINK = "torneTo.Web.SmartNote.Hover.ChangeLink";
        public const string CONST_SMARTNOTE_HOVERBREAKLINK = "torneTo.Web.SmartNote.Hover.Breaklink";
        public const string CONST_SMARTNOTE_HOVERDETAILS = "torneTo.Web.SmartNote.Hover.Details";


        /// <summary>
        /// Keys for the note list panel. New and Refresh sit under "LeftPanel", while the tree-menu
        /// actions use "ContextMenu", following the same four-action pattern (Rename, Delete, Copy,
        /// Paste) that the FAQ, bot, simulation and document groups also use.
        /// </summary>
        public const string CONST_SMARTNOTE_NEW = "torneTo.Web.SmartNote.LeftPanel.New";
        public const string CONST_SMARTNOTE_REFRESH = "torneTo.Web.SmartNote.LeftPanel.Refresh";
        public const string CONST_SMARTNOTE_CONTEXTMENU_RENAME = "torneTo.Web.SmartNote.ContextMenu.Rename";
        public const string CONST_SMARTNOTE_CONTEXTMENU_DELETE = "torneTo.Web.SmartNote.ContextMenu.Delete";
        public const string CONST_SMARTNOTE_CONTEXTMENU_COPY = "torneTo.Web.SmartNote.ContextMenu.Copy";
        public const string CONST_SMARTNOTE_CONTEXTMENU_PASTE = "torneTo.Web.SmartNote.ContextMenu.Paste";

        /// <summary>
        /// Question-wizard keys. Most are four segments deep, but the topic refresh key adds a
        /// "Topic" segment, giving "torneTo.Web.QWizard.Topic.Refresh".
        /// </summary>
        public const string CONST_QWIZARD_SAVE = "torneTo.Web.QWizard.Save";
        public const string CONST_QWIZARD_DELETE = "torneTo.Web.QWizard.Delete";
        public const string CONST_QWIZARD_TOPIC_REFRESH = "torneTo.Web.QWizard.Topic.Refresh";

        public const string CONST_QWIZARD_NEW = "torneTo.Web.QWizard.New";
        public const string CONST_QWIZARD_ADDANSWER = "torneTo.Web.QWizard.AddAnswer";
        public const string CONST_QWIZARD_ADDQUESTION = "torneTo.Web.QWizard.AddQuestion";
        public const string CONST_QWIZARD_MOVEUP = "torneTo.Web.QWizard.MoveUp";
        public const string CONST_QWIZARD_MOVEDOWN = "torneTo.Web.QWizard.MoveDown";

        /// <summary>
        /// FAQ keys cover the four tree-menu actions plus a report key. The report key sits
        /// directly under "FAQ" with no "ContextMenu" segment.
        /// </summary>
        public const string CONST_FAQ_CONTEXTMENU_RENAME = "torneTo.Web.FAQ.ContextMenu.Rename";
        public const string CONST_FAQ_CONTEXTMENU_DELETE = "torneTo.Web.FAQ.ContextMenu.Delete";
        public const string CONST_FAQ_CONTEXTMENU_COPY = "torneTo.Web.FAQ.ContextMenu.Copy";
        public const string CONST_FAQ_CONTEXTMENU_PASTE = "torneTo.Web.FAQ.ContextMenu.Paste";
        public const string CONST_FAQ_SMART_REPORT = "torneTo.Web.FAQ.SmartReport";

        /// <summary>
        /// Bot keys. The first four sit directly under "AliceBot". The conversation key adds a
        /// segment, so its value is "torneTo.Web.AliceBot.New.Conversation", and the tree-menu keys
        /// use "ContextMenu" as in the other areas.
        /// </summary>
        public const string CONST_ALICEBOT_SAVE = "torneTo.Web.AliceBot.Save";
        public const string CONST_ALICEBOT_DELETE = "torneTo.Web.AliceBot.Delete";
        public const string CONST_ALICEBOT_RENAME = "torneTo.Web.AliceBot.Rename";
        public const string CONST_ALICEBOT_REFRESH = "torneTo.Web.AliceBot.Refresh";

        public const string CONST_ALICEBOT_NEW_CONVERSATION = "torneTo.Web.AliceBot.New.Conversation";
        public const string CONST_ALICEBOT_CONTEXTMENU_RENAME = "torneTo.Web.AliceBot.ContextMenu.Rename";
        public const string CONST_ALICEBOT_CONTEXTMENU_DELETE = "torneTo.Web.AliceBot.ContextMenu.Delete";
        public const string CONST_ALICEBOT_CONTEXTMENU_COPY = "torneTo.Web.AliceBot.ContextMenu.Copy";
        public const string CONST_ALICEBOT_CONTEXTMENU_PASTE = "torneTo.Web.AliceBot.ContextMenu.Paste";
        public const string CONST_ALICEBOT_SMART_REPORT = "torneTo.Web.AliceBot.SmartReport";

        /// <summary>
        /// The second simulation group covers creation, refresh, feedback requests and tree-menu
        /// actions. The feedback request here ("Simulation.RequestFeedBack") is a different string
        /// from CONST_SIMULATION_FEEDBACK ("Simulation.Feedback") and from
        /// CONST_FEEDBACK_REQUESTFEEDBACK ("FeedBack.RequestFeedBack").
        /// </summary>
        public const string CONST_SIMULATION_NEW = "torneTo.Web.Simulation.New";
        public const string CONST_SIMULATION_REFRESH = "torneTo.Web.Simulation.Refresh";
        public const string CONST_SIMULATION_REQUEST_FEED_BACK = "torneTo.Web.Simulation.RequestFeedBack";
        public const string CONST_SIMULATION_CONTEXTMENU_RENAME = "torneTo.Web.Simulation.ContextMenu.Rename";
        public const string CONST_SIMULATION_CONTEXTMENU_DELETE = "torneTo.Web.Simulation.ContextMenu.Delete";
        public const string CONST_SIMULATION_CONTEXTMENU_COPY = "torneTo.Web.Simulation.ContextMenu.Copy";
        public const string CONST_SIMULATION_CONTEXTMENU_PASTE = "torneTo.Web.Simulation.ContextMenu.Paste";

        /// <summary>
        /// Although these identifiers start with CONST_SIM_UC, the stored area segment is
        /// "UsecaseEditor", not "Simulation". The next segment names the tab, here "DetailsTab",
        /// and the last names the formatting or insert action.
        /// </summary>
        public const string CONST_SIM_UC_DT_SAVE = "torneTo.Web.UsecaseEditor.DetailsTab.Save";
        public const string CONST_SIM_UC_DT_SMARTTAG = "torneTo.Web.UsecaseEditor.DetailsTab.SmartTag";
        public const string CONST_SIM_UC_DT_SELECTCOLOR = "torneTo.Web.UsecaseEditor.DetailsTab.SelectColor";
        public const string CONST_SIM_UC_DT_BACKGROUNDCOLOR = "torneTo.Web.UsecaseEditor.DetailsTab.BackgroundColor";
        public const string CONST_SIM_UC_DT_SELECTFONTFAMILY = "torneTo.Web.UsecaseEditor.DetailsTab.SelectFontFamily";
        public const string CONST_SIM_UC_DT_SELECTFONTSIZE = "torneTo.Web.UsecaseEditor.DetailsTab.SelectFontSize";
        public const string CONST_SIM_UC_DT_BOLD = "torneTo.Web.UsecaseEditor.DetailsTab.Bold";
        public const string CONST_SIM_UC_DT_ITALIC = "torneTo.Web.UsecaseEditor.DetailsTab.Italic";
        /// <summary>
        /// The stored text ends in "UnderLine", with a capital L. The case-sensitive == on strings
        /// would not match "Underline".
        /// </summary>
        public const string CONST_SIM_UC_DT_UNDERLINE = "torneTo.Web.UsecaseEditor.DetailsTab.UnderLine";

        public const string CONST_SIM_UC_DT_CLEARFORMAT = "torneTo.Web.UsecaseEditor.DetailsTab.ClearFormat";
        /// <summary>
        /// Unlike the steps tab below, the details tab has list and indent actions. The steps tab
        /// instead has branching and step actions that the details tab lacks.
        /// </summary>
        public const string CONST_SIM_UC_DT_INSERTUNORDEREDLIST = "torneTo.Web.UsecaseEditor.DetailsTab.InsertUnorderedList";
        public const string CONST_SIM_UC_DT_INSERTORDEREDLIST = "torneTo.Web.UsecaseEditor.DetailsTab.InsertOrderedList";
        public const string CONST_SIM_UC_DT_DECREASEINDENT = "torneTo.Web.UsecaseEditor.DetailsTab.DecreaseIndent";
        public const string CONST_SIM_UC_DT_INCREASEINDENT = "torneTo.Web.UsecaseEditor.DetailsTab.IncreaseIndent";
        public const string CONST_SIM_UC_DT_INSERTTABLE = "torneTo.Web.UsecaseEditor.DetailsTab.InsertTable";
        public const string CONST_SIM_UC_DT_INSERTIMAGE = "torneTo.Web.UsecaseEditor.DetailsTab.InsertImage";
        public const string CONST_SIM_UC_DT_INSERTHYPERLINK = "torneTo.Web.UsecaseEditor.DetailsTab.InsertHyperlink";
        public const string CONST_SIM_UC_DT_REMOVEHYPERLINK = "torneTo.Web.UsecaseEditor.DetailsTab.RemoveHyperlink";
        public const string CONST_SIM_UC_DT_ANALYZE = "torneTo.Web.UsecaseEditor.DetailsTab.Analyze";


        /// <summary>
        /// Steps-tab keys use the same "UsecaseEditor" area with "StepsTab" as the tab segment. A
        /// formatting action present in both tabs, such as Bold, yields two distinct keys that
        /// differ only in that segment.
        /// </summary>
        public const string CONST_SIM_UC_ST_SAVE = "torneTo.Web.UsecaseEditor.StepsTab.Save";
        public const string CONST_SIM_UC_ST_BRANCH = "torneTo.Web.UsecaseEditor.StepsTab.Branch";
        public const string CONST_SIM_UC_ST_MERGE = "torneTo.Web.UsecaseEditor.StepsTab.Merge";
        public const string CONST_SIM_UC_ST_CALLUSECASE = "torneTo.Web.UsecaseEditor.StepsTab.CallUsecase";
        public const string CONST_SIM_UC_ST_SMARTTAG = "torneTo.Web.UsecaseEditor.StepsTab.SmartTag";
        public const string CONST_SIM_UC_ST_DELETESTEP = "torneTo.Web.UsecaseEditor.StepsTab.DeleteStep";
        public const string CONST_SIM_UC_ST_SELECTFONTFAMILY = "torneTo.Web.UsecaseEditor.StepsTab.SelectFontFamily";
        public const string CONST_SIM_UC_ST_SELECTFONTSIZE = "torneTo.Web.UsecaseEditor.StepsTab.SelectFontSize";
        public const string CONST_SIM_UC_ST_BOLD = "torneTo.Web.UsecaseEditor.StepsTab.Bold";
        public const string CONST_SIM_UC_ST_ITALIC = "torneTo.Web.UsecaseEditor.StepsTab.Italic";
        public const string CONST_SIM_UC_ST_UNDERLINE = "torneTo.Web.UsecaseEditor.StepsTab.UnderLine";
        public const string CONST_SIM_UC_ST_SELECTCOLOR = "torneTo.Web.UsecaseEditor.StepsTab.SelectColor";
        public const string CONST_SIM_UC_ST_BACKGROUNDCOLOR = "torneTo.Web.UsecaseEditor.StepsTab.BackgroundColor";
        public const string CONST_SIM_UC_ST_CLEARFORMAT = "torneTo.Web.UsecaseEditor.StepsTab.ClearFormat";

        /// <summary>
        /// Insert and analyze actions for the steps tab. These mirror the details-tab entries of
        /// the same names and differ from them only in the "StepsTab" segment.
        /// </summary>
        public const string CONST_SIM_UC_ST_INSERTTABLE = "torneTo.Web.UsecaseEditor.StepsTab.InsertTable";
        public const string CONST_SIM_UC_ST_INSERTIMAGE = "torneTo.Web.UsecaseEditor.StepsTab.InsertImage";
        public const string CONST_SIM_UC_ST_INSERTHYPERLINK = "torneTo.Web.UsecaseEditor.StepsTab.InsertHyperlink";
        public const string CONST_SIM_UC_ST_REMOVEHYPERLINK = "torneTo.Web.UsecaseEditor.StepsTab.RemoveHyperlink";
        public const string CONST_SIM_UC_ST_ANALYZE = "torneTo.Web.UsecaseEditor.StepsTab.Analyze";

        public const string CONST_SIM_UC_DIAGRAMTAB_SELECTCOLORCONFIGURATION = "torneTo.Web.UsecaseEditor.RightPanel.Links";
        public const string CONST_SIM_UC_DIAGRAMTAB_SAVEASIMAGE = "torneTo.Web.UsecaseEditor.RightPanel.Comments";
        public const string CONST_SIM_UC_DIAGRAMTAB_ZOOM = "torneTo.Web.UsecaseEditor.RightPanel.FeedBackResponse";

        /// <summary>
        /// Right-panel keys of the use-case editor, under the "RightPanel" segment.
        /// "FeedBackResponse" is stored with a capital B.
        /// </summary>
        public const string CONST_SIM_UC_RP_LINKS = "torneTo.Web.UsecaseEditor.RightPanel.Links";
        public const string CONST_SIM_UC_RP_COMMENT = "torneTo.Web.UsecaseEditor.RightPanel.Comments";
        public const string CONST_SIM_UC_RP_FEED_BACK_RESPONSE = "torneTo.Web.UsecaseEditor.RightPanel.FeedBackResponse";

        /// <summary>
        /// Impact analysis has a single key, with "AnalyzeWorkItem" as its action. The same action
        /// word appears under the review and link-plugin areas, so only the area segment separates
        /// them.
        /// </summary>
        public const string CONST_IMPACTANALYZER_ANALYZEWORKITEM = "torneTo.Web.ImpactAnalyzer.AnalyzeWorkItem";

        /// <summary>
        /// A single roll-back key. Its area segment is "RollBack", with a capital B.
        /// </summary>
        public const string CONST_ROLLBACK_SHOW = "torneTo.Web.RollBack.Show";

        /// <summary>
        /// Feedback request and response keys under the area segment "FeedBack".
        /// </summary>
        public const string CONST_FEEDBACK_REQUESTFEEDBACK = "torneTo.Web.FeedBack.RequestFeedBack";
        public const string CONST_FEEDBACK_RESPONSEFEEDBACK = "torneTo.Web.FeedBack.ResponseFeedBack";

        /// <summary>
        /// One report key whose area segment is "SmartReport" and whose action is
        /// "OpenSmartReport".
        /// </summary>
        public const string CONST_SMARTREPORT_OPENSMARTREPORT = "torneTo.Web.SmartReport.OpenSmartReport";

        /// <summary>
        /// Document keys. The first six sit directly under "SmartDocs". The rest add a
        /// "ContextMenu", "Toolbar" or "Grid" segment, so CONST_SMARTDOCS_NEW,
        /// CONST_SMARTDOCS_CONTEXTMENU_NEW and CONST_SMARTDOCS_TOOLBAR_NEW are three different
        /// strings.
        /// </summary>
        public const string CONST_SMARTDOCS_NEW = "torneTo.Web.SmartDocs.New";
        public const string CONST_SMARTDOCS_RENAME = "torneTo.Web.SmartDocs.Rename";
        public const string CONST_SMARTDOCS_WORD_IMPORT = "torneTo.Web.SmartDocs.WordImport";
        public const string CONST_SMARTDOCS_DELETE = "torneTo.Web.SmartDocs.Delete";
        public const string CONST_SMARTDOCS_UPDATEALLTEMPLATES = "torneTo.Web.SmartDocs.UpdateAllTemplates";
        public const string CONST_SMARTDOCS_TEMPLATE_DESIGNER = "torneTo.Web.SmartDocs.TemplateDesigner";
        public const string CONST_SMARTDOCS_CONTEXTMENU_NEW = "torneTo.Web.SmartDocs.ContextMenu.New";
        public const string CONST_SMARTDOCS_CONTEXTMENU_RENAME = "torneTo.Web.SmartDocs.ContextMenu.Rename";
        public const string CONST_SMARTDOCS_CONTEXTMENU_DELETE = "torneTo.Web.SmartDocs.ContextMenu.Delete";
        public const string CONST_SMARTDOCS_CONTEXTMENU_COPY = "torneTo.Web.SmartDocs.ContextMenu.Copy";
        public const string CONST_SMARTDOCS_CONTEXTMENU_PASTE = "torneTo.Web.SmartDocs.ContextMenu.Paste";
        /// <summary>
        /// Document toolbar keys, each five segments deep. Their action segments repeat in the
        /// version-package group ("AddChildWorkItem", for example), where only the area segment
        /// keeps them apart.
        /// </summary>
        public const string CONST_SMARTDOCS_TOOLBAR_NEW = "torneTo.Web.SmartDocs.Toolbar.New";
        public const string CONST_SMARTDOCS_TOOLBAR_OPEN_EDITOR = "torneTo.Web.SmartDocs.Toolbar.OpenEditor";
        public const string CONST_SMARTDOCS_TOOLBAR_INSERT_WORKITEMS = "torneTo.Web.SmartDocs.Toolbar.InsertWorkItems";
        public const string CONST_SMARTDOCS_TOOLBAR_SMART_REPORT = "torneTo.Web.SmartDocs.Toolbar.SmartReport";
        public const string CONST_SMARTDOCS_TOOLBAR_REMOVE = "torneTo.Web.SmartDocs.Toolbar.Remove";
        public const string CONST_SMARTDOCS_TOOLBAR_INDENT = "torneTo.Web.SmartDocs.Toolbar.Indent";
        public const string CONST_SMARTDOCS_TOOLBAR_OUTDENT = "torneTo.Web.SmartDocs.Toolbar.Outdent";
        public const string CONST_SMARTDOCS_TOOLBAR_UPDATE_TEMPLATE = "torneTo.Web.SmartDocs.Toolbar.UpdateTemplate";
        public const string CONST_SMARTDOCS_TOOLBAR_REVIEW_REQUEST = "torneTo.Web.SmartDocs.Toolbar.ReviewRequest";
        public const string CONST_SMARTDOCS_TOOLBAR_CREATE_BASELINE = "torneTo.Web.SmartDocs.Toolbar.CreateBaseline";
        public const string CONST_SMARTDOCS_TOOLBAR_SAVE_AS_TEMPLATE = "torneTo.Web.SmartDocs.Toolbar.SaveAsTemplate";
        public const string CONST_SMARTDOCS_TOOLBAR_ADD_CHILD_WORKITEM = "torneTo.Web.SmartDocs.Toolbar.AddChildWorkItem";
        /// <summary>
        /// The drag-and-drop key uses a "Grid" segment, not "Toolbar". The version-package group
        /// mirrors it with "VersionPackageManagement.Grid.DragAndDrop".
        /// </summary>
        public const string CONST_SMARTDOCS_GRID_DRAG_AND_DROP = "torneTo.Web.SmartDocs.Grid.DragAndDrop";
        public const string CONST_SMARTDOCS_TOOLBAR_COPY_FILE = "torneTo.Web.SmartDocs.Toolbar.CopyFile";
        public const string CONST_SMARTDOCS_TOOLBAR_ROLLBACK = "torneTo.Web.SmartDocs.Toolbar.Rollback";
        public const string CONST_SMARTDOCS_TOOLBAR_OPEN_REVIEW = "torneTo.Web.SmartDocs.Toolbar.OpenReview";
        public const string CONST_SMARTDOCS_TOOLBAR_COPY_URL = "torneTo.Web.SmartDocs.Toolbar.CopyUrl";
        /// <summary>
        /// Declared static instead of const, this field is read at run time rather than copied into
        /// callers at compile time. Because its value is not a compile-time constant, it cannot
        /// appear in a switch case label, an attribute argument or another const initializer,
        /// unlike the fields around it.
        /// </summary>
        public static string CONST_SMARTDOCS_TOOLBAR_USER_DEFINED_PROPERTIES = "torneTo.Web.SmartDocs.Toolbar.UserDefinedProperties";
        public const string CONST_SMARTDOCS_TOOLBAR_EXPORTFILE = "torneTo.Web.SmartDocs.Toolbar.ExportFile";
        public const string CONST_SMARTDOCS_TOOLBAR_EDIT_WORKITEMS = "torneTo.Web.SmartDocs.Toolbar.EditWorkItems";


        //Version Package

        public const string CONST_VERSIONPACKAGE_BrowsePage_AllTab = "torneTo.Web.VersionPackageManagement.BrowsePage.AllTab";
        /// <summary>
        /// Version-package keys use the area segment "VersionPackageManagement". The browse page
        /// has a "BrowsePage" segment naming the tab or refresh action. Many later declarations
        /// wrap the string onto the next line; that is only layout, because each value is one
        /// literal.
        /// </summary>
        public const string CONST_VERSIONPACKAGE_BrowsePage_Refresh = "torneTo.Web.VersionPackageManagement.BrowsePage.Refresh";
        public const string CONST_VERSIONPACKAGE_BrowsePage_PackageTemplatesTab =
            "torneTo.Web.VersionPackageManagement.BrowsePage.PackageTemplatesTab";

        /// <summary>
        /// Toolbar keys for the "All" tab, six segments deep: area, "AllTab", "Toolbar", then the
        /// action.
        /// </summary>
        public const string CONST_VERSIONPACKAGE_AllTab_Toolbar_Refresh =
            "torneTo.Web.VersionPackageManagement.AllTab.Toolbar.Refresh";

        public const string CONST_VERSIONPACKAGE_AllTab_Toolbar_NewPackage =
            "torneTo.Web.VersionPackageManagement.AllTab.Toolbar.NewPackage";

        public const string CONST_VERSIONPACKAGE_AllTab_Toolbar_NewFolder =
            "torneTo.Web.VersionPackageManagement.AllTab.Toolbar.NewFolder";

        public const string CONST_VERSIONPACKAGE_AllTab_Toolbar_UpdateAllTemplate =
            "torneTo.Web.VersionPackageManagement.AllTab.Toolbar.UpdateAllTemplate";

        public const string CONST_VERSIONPACKAGE_AllTab_Toolbar_OpenPackages =
            "torneTo.Web.VersionPackageManagement.AllTab.Toolbar.OpenPackages";

        public const string CONST_VERSIONPACKAGE_AllTab_Toolbar_DragAndDrop =
            "torneTo.Web.VersionPackageManagement.AllTab.Toolbar.DragAndDrop";

        /// <summary>
        /// Context-menu keys for a package row. The "Package" part of the identifier does not
        /// appear in the value, which runs straight from "AllTab.ContextMenu" to the action.
        /// </summary>
        public const string CONST_VERSIONPACKAGE_Package_AllTab_ContextMenu_Run =
            "torneTo.Web.VersionPackageManagement.AllTab.ContextMenu.Run";

        public const string CONST_VERSIONPACKAGE_Package_AllTab_ContextMenu_Rename =
            "torneTo.Web.VersionPackageManagement.AllTab.ContextMenu.Rename";

        public const string CONST_VERSIONPACKAGE_Package_AllTab_ContextMenu_Delete =
            "torneTo.Web.VersionPackageManagement.AllTab.ContextMenu.Delete";

        public const string CONST_VERSIONPACKAGE_Package_AllTab_ContextMenu_UpdateTemplate =
            "torneTo.Web.VersionPackageManagement.AllTab.ContextMenu.UpdateTemplate";

        public const string CONST_VERSIONPACKAGE_Package_AllTab_ContextMenu_CopyURL =
            "torneTo.Web.VersionPackageManagement.AllTab.ContextMenu.CopyURL";

        /// <summary>
        /// Context-menu keys for a folder row share the "AllTab.ContextMenu" path with the package
        /// keys above. The folder Rename and Delete identifiers hold exactly the same strings as
        /// the package Rename and Delete identifiers, so comparing either identifier's value gives
        /// the same result. NewPackage and NewFolder have no package counterpart.
        /// </summary>
        public const string CONST_VERSIONPACKAGE_Folder_AllTab_ContextMenu_NewPackage =
            "torneTo.Web.VersionPackageManagement.AllTab.ContextMenu.NewPackage";

        public const string CONST_VERSIONPACKAGE_Folder_AllTab_ContextMenu_NewFolder =
            "torneTo.Web.VersionPackageManagement.AllTab.ContextMenu.NewFolder";

        public const string CONST_VERSIONPACKAGE_Folder_AllTab_ContextMenu_Rename =
            "torneTo.Web.VersionPackageManagement.AllTab.ContextMenu.Rename";

        public const string CONST_VERSIONPACKAGE_Folder_AllTab_ContextMenu_Delete =
            "torneTo.Web.VersionPackageManagement.AllTab.ContextMenu.Delete";

        /// <summary>
        /// Tab keys inside an opened package: Results, Compare, Variants and Info. Each tab name is
        /// the last segment under "OpenPackage".
        /// </summary>
        public const string CONST_VERSIONPACKAGE_OpenPackage_ResultsTab =
            "torneTo.Web.VersionPackageManagement.OpenPackage.ResultsTab";

        public const string CONST_VERSIONPACKAGE_OpenPackage_CompareTab =
            "torneTo.Web.VersionPackageManagement.OpenPackage.CompareTab";

        public const string CONST_VERSIONPACKAGE_OpenPackage_VariantsTab =
            "torneTo.Web.VersionPackageManagement.OpenPackage.VariantsTab";

        public const string CONST_VERSIONPACKAGE_OpenPackage_InfoTab =
            "torneTo.Web.VersionPackageManagement.OpenPackage.InfoTab";

        /// <summary>
        /// Results-tab toolbar keys. These also sit five segments below the prefix, but under
        /// "ResultsTab.Toolbar", so actions shared with other toolbars stay distinct.
        /// </summary>
        public const string CONST_VERSIONPACKAGE_ResultsTab_Toolbar_Run =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.Run";

        public const string CONST_VERSIONPACKAGE_ResultsTab_Toolbar_Add =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.Add";

        public const string CONST_VERSIONPACKAGE_ResultsTab_Toolbar_Version =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.Version";

        public const string CONST_VERSIONPACKAGE_ResultsTab_Toolbar_SaveAsWordAndPDF =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.SaveAsWordAndPDF";

        public const string CONST_VERSIONPACKAGE_ResultsTab_Toolbar_CreateRequest =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.CreateRequest";

        public const string CONST_VERSIONPACKAGE_ResultsTab_Toolbar_SmartReport =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.SmartReport";

        public const string CONST_VERSIONPACKAGE_ResultsTab_Toolbar_UpdateTemplate =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.UpdateTemplate";

        public const string CONST_VERSIONPACKAGE_ResultsTab_Toolbar_LockUnlockPackage =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.LockUnlockPackage";

        public const string CONST_VERSIONPACKAGE_ResultsTab_Toolbar_RightPanelDropdown =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.RightPanelDropdown";

        public const string CONST_VERSIONPACKAGE_ResultsTab_Toolbar_AddWorkItem =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.AddWorkItem";

        public const string CONST_VERSIONPACKAGE_ResultsTab_Toolbar_OpenSmartView =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.OpenSmartView";

        public const string CONST_VERSIONPACKAGE_ResultsTab_Toolbar_OpenADOEditor =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.OpenADOEditor";

        public const string CONST_VERSIONPACKAGE_ResultsTab_Toolbar_Search =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.Search";

        public const string CONST_VERSIONPACKAGE_ResultsTab_Toolbar_Copilot4DevOps =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.Copilot4DevOps";

        public const string CONST_VERSIONPACKAGE_ResultsTab_Toolbar_ColumnOptions =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Toolbar.ColumnOptions";

        /// <summary>
        /// Results-tab context-menu keys, covering work-item, version, variant, link and
        /// sub-package actions. "Copilot4DevOps" appears both here and in the results toolbar, and
        /// the "ContextMenu" versus "Toolbar" segment keeps the two keys apart.
        /// </summary>
        public const string CONST_VERSIONPACKAGE_ResultsTab_ContextMenu_SmartView =
            "torneTo.Web.VersionPackageManagement.ResultsTab.ContextMenu.SmartView";

        public const string CONST_VERSIONPACKAGE_ResultsTab_ContextMenu_OpenWorkItem =
            "torneTo.Web.VersionPackageManagement.ResultsTab.ContextMenu.OpenWorkItem";

        public const string CONST_VERSIONPACKAGE_ResultsTab_ContextMenu_EditWorkItem =
            "torneTo.Web.VersionPackageManagement.ResultsTab.ContextMenu.EditWorkItem";

        public const string CONST_VERSIONPACKAGE_ResultsTab_ContextMenu_SmartEditor =
            "torneTo.Web.VersionPackageManagement.ResultsTab.ContextMenu.SmartEditor";

        public const string CONST_VERSIONPACKAGE_ResultsTab_ContextMenu_SetVersion =
            "torneTo.Web.VersionPackageManagement.ResultsTab.ContextMenu.SetVersion";

        public const string CONST_VERSIONPACKAGE_ResultsTab_ContextMenu_RemoveFromPackage =
            "torneTo.Web.VersionPackageManagement.ResultsTab.ContextMenu.RemoveFromPackage";

        public const string CONST_VERSIONPACKAGE_ResultsTab_ContextMenu_CreateVariantAndReplace =
            "torneTo.Web.VersionPackageManagement.ResultsTab.ContextMenu.CreateVariantAndReplace";

        public const string CONST_VERSIONPACKAGE_ResultsTab_ContextMenu_SwitchVariant =
            "torneTo.Web.VersionPackageManagement.ResultsTab.ContextMenu.SwitchVariant";

        public const string CONST_VERSIONPACKAGE_ResultsTab_ContextMenu_BreakLink =
            "torneTo.Web.VersionPackageManagement.ResultsTab.ContextMenu.BreakLink";

        public const string CONST_VERSIONPACKAGE_ResultsTab_ContextMenu_LinkToExistingWorkItem =
            "torneTo.Web.VersionPackageManagement.ResultsTab.ContextMenu.LinkToExistingWorkItem";

        public const string CONST_VERSIONPACKAGE_ResultsTab_ContextMenu_NewSubPackage =
            "torneTo.Web.VersionPackageManagement.ResultsTab.ContextMenu.NewSubPackage";

        public const string CONST_VERSIONPACKAGE_ResultsTab_ContextMenu_NewLinkedPackage =
            "torneTo.Web.VersionPackageManagement.ResultsTab.ContextMenu.NewLinkedPackage";

        public const string CONST_VERSIONPACKAGE_ResultsTab_ContextMenu_Copilot4DevOps =
            "torneTo.Web.VersionPackageManagement.ResultsTab.ContextMenu.Copilot4DevOps";

        /// <summary>
        /// Version actions inside the results tab. Its Refresh key, "ResultsTab.Version.Refresh",
        /// differs from the "All" tab toolbar refresh and the browse-page refresh.
        /// </summary>
        public const string CONST_VERSIONPACKAGE_ResultsTab_Version_CreateVersion =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Version.CreateVersion";
        public const string CONST_VERSIONPACKAGE_ResultsTab_Version_OpenVersion =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Version.OpenVersion";
        public const string CONST_VERSIONPACKAGE_ResultsTab_Version_DeleteVersion =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Version.DeleteVersion";
        public const string CONST_VERSIONPACKAGE_ResultsTab_Version_RollBackVersion =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Version.RollBackVersion";
        public const string CONST_VERSIONPACKAGE_ResultsTab_Version_Refresh =
            "torneTo.Web.VersionPackageManagement.ResultsTab.Version.Refresh";

        /// <summary>
        /// SmartView keys within the results tab cover roll-back, variant actions and three view
        /// tabs. The tab entries keep "Tab" inside the final segment ("DetailsTab", "LinksTab",
        /// "AttachmentTab").
        /// </summary>
        public const string CONST_VERSIONPACKAGE_ResultsTab_SmartView_RollBack =
            "torneTo.Web.VersionPackageManagement.ResultsTab.SmartView.RollBack";

        public const string CONST_VERSIONPACKAGE_ResultsTab_SmartView_CreateVariant =
            "torneTo.Web.VersionPackageManagement.ResultsTab.SmartView.CreateVariant";

        public const string CONST_VERSIONPACKAGE_ResultsTab_SmartView_LinkVariant =
            "torneTo.Web.VersionPackageManagement.ResultsTab.SmartView.LinkVariant";

        public const string CONST_VERSIONPACKAGE_ResultsTab_SmartView_VariantTabOptions =
            "torneTo.Web.VersionPackageManagement.ResultsTab.SmartView.VariantTabOptions";

        public const string CONST_VERSIONPACKAGE_ResultsTab_SmartView_DetailsTab =
            "torneTo.Web.VersionPackageManagement.ResultsTab.SmartView.DetailsTab";

        public const string CONST_VERSIONPACKAGE_ResultsTab_SmartView_LinksTab =
            "torneTo.Web.VersionPackageManagement.ResultsTab.SmartView.LinksTab";

        public const string CONST_VERSIONPACKAGE_ResultsTab_SmartView_AttachmentTab =
            "torneTo.Web.VersionPackageManagement.ResultsTab.SmartView.AttachmentTab";

        /// <summary>
        /// Keys for the package right panel. Some final segments end in "Tab" and others, such as
        /// "AssociatedPackages", "Search" and "ColumnOptions", do not.
        /// </summary>
        public const string CONST_VERSIONPACKAGE_RightPanel_InsertWorkItemsTab =
            "torneTo.Web.VersionPackageManagement.RightPanel.InsertWorkItemsTab";

        public const string CONST_VERSIONPACKAGE_RightPanel_SmartEditorTab =
            "torneTo.Web.VersionPackageManagement.RightPanel.SmartEditorTab";

        public const string CONST_VERSIONPACKAGE_RightPanel_LinksTab =
            "torneTo.Web.VersionPackageManagement.RightPanel.LinksTab";

        public const string CONST_VERSIONPACKAGE_RightPanel_AssociatedPackages =
            "torneTo.Web.VersionPackageManagement.RightPanel.AssociatedPackages";

        public const string CONST_VERSIONPACKAGE_RightPanel_Search =
            "torneTo.Web.VersionPackageManagement.RightPanel.Search";

        public const string CONST_VERSIONPACKAGE_RightPanel_ColumnOptions =
            "torneTo.Web.VersionPackageManagement.RightPanel.ColumnOptions";

        /// <summary>
        /// The stored action segment is "CompareDropDown", with a capital D, even though the
        /// identifier ends in "Dropdown". An ordinal, case-sensitive comparison has to use the
        /// stored form.
        /// </summary>
        public const string CONST_VERSIONPACKAGE_CompareTab_Toolbar_CompareDropdown =
            "torneTo.Web.VersionPackageManagement.CompareTab.Toolbar.CompareDropDown";

        public const string CONST_VERSIONPACKAGE_CompareTab_Toolbar_OpenWorkItem =
            "torneTo.Web.VersionPackageManagement.CompareTab.Toolbar.OpenWorkItem";

        public const string CONST_VERSIONPACKAGE_CompareTab_Toolbar_SaveAsWordPDF =
            "torneTo.Web.VersionPackageManagement.CompareTab.Toolbar.SaveAsWordPDF";

        /// <summary>
        /// The variants tab has one toolbar key and three context-menu keys. They follow the same
        /// "Toolbar" versus "ContextMenu" split as the other package tabs.
        /// </summary>
        public const string CONST_VERSIONPACKAGE_VariantsTab_Toolbar_NewPackageVariant =
            "torneTo.Web.VersionPackageManagement.VariantsTab.Toolbar.NewPackageVariant";

        public const string CONST_VERSIONPACKAGE_VariantsTab_ContextMenu_EditRules =
            "torneTo.Web.VersionPackageManagement.VariantsTab.ContextMenu.EditRules";

        public const string CONST_VERSIONPACKAGE_VariantsTab_ContextMenu_EditComment =
            "torneTo.Web.VersionPackageManagement.VariantsTab.ContextMenu.EditComment";

        public const string CONST_VERSIONPACKAGE_VariantsTab_ContextMenu_RemoveLink =
            "torneTo.Web.VersionPackageManagement.VariantsTab.ContextMenu.RemoveLink";

        /// <summary>
        /// Info-tab keys all sit under "InfoTab.Toolbar", including the two read-only ones and the
        /// tag add/delete actions.
        /// </summary>
        public const string CONST_VERSIONPACKAGE_InfoTab_Toolbar_Save =
            "torneTo.Web.VersionPackageManagement.InfoTab.Toolbar.Save";

        public const string CONST_VERSIONPACKAGE_InfoTab_Toolbar_Rename =
            "torneTo.Web.VersionPackageManagement.InfoTab.Toolbar.Rename";


        public const string CONST_VERSIONPACKAGE_InfoTab_Toolbar_AssociatedMetaTemplate =
            "torneTo.Web.VersionPackageManagement.InfoTab.Toolbar.AssociatedMetaTemplate";

        public const string CONST_VERSIONPACKAGE_InfoTab_Toolbar_DescriptionReadOnly =
            "torneTo.Web.VersionPackageManagement.InfoTab.Toolbar.DescriptionReadOnly";

        public const string CONST_VERSIONPACKAGE_InfoTab_Toolbar_TagsReadOnly =
            "torneTo.Web.VersionPackageManagement.InfoTab.Toolbar.TagsReadOnly";

        public const string CONST_VERSIONPACKAGE_InfoTab_Toolbar_AddTag =
            "torneTo.Web.VersionPackageManagement.InfoTab.Toolbar.AddTag";

        public const string CONST_VERSIONPACKAGE_InfoTab_Toolbar_DeleteTag =
            "torneTo.Web.VersionPackageManagement.InfoTab.Toolbar.DeleteTag";

        /// <summary>
        /// Sub-package keys use "SubPackages" as the segment after the area. The "VersionPackage"
        /// repeated in the identifier is not part of the value.
        /// </summary>
        public const string CONST_VERSIONPACKAGE_VersionPackage_SubPackagesAdd =
            "torneTo.Web.VersionPackageManagement.SubPackages.Add";

        public const string CONST_VERSIONPACKAGE_VersionPackage_SubPackagesContextMenuOptions =
            "torneTo.Web.VersionPackageManagement.SubPackages.ContextMenuOptions";

        /// <summary>
        /// Linked-package keys follow the sub-package pattern: an add entry and a single
        /// context-menu entry for the whole menu.
        /// </summary>
        public const string CONST_VERSIONPACKAGE_LinkedPackagesAddDropdown =
            "torneTo.Web.VersionPackageManagement.LinkedPackages.AddDropdown";

        public const string CONST_VERSIONPACKAGE_LinkedPackagesContextMenuOptions =
            "torneTo.Web.VersionPackageManagement.LinkedPackages.ContextMenuOptions";

        /// <summary>
        /// These two keys carry the same final segments as the document toolbar and grid keys. They
        /// differ only in the "VersionPackageManagement" area.
        /// </summary>
        public const string CONST_VERSIONPACKAGE_TOOLBAR_ADD_CHILD_WORKITEM = "torneTo.Web.VersionPackageManagement.Toolbar.AddChildWorkItem";
        public const string CONST_VERSIONPACKAGE_GRID_DRAG_AND_DROP = "torneTo.Web.VersionPackageManagement.Grid.DragAndDrop";


        //Version

        public const string CONST_VERSION_MANAGEMENT_SHOW = "torneTo.Web.VersionManagement.Show";
        /// <summary>
        /// Version-management keys cover showing, creating and deleting versions. They are separate
        /// from the "ResultsTab.Version.*" keys in the package group.
        /// </summary>
        public const string CONST_VERSION_MANAGEMENT_CREATE_VERSION = "torneTo.Web.VersionManagement.CreateVersion";
        public const string CONST_VERSION_MANAGEMENT_DELETE_VERSION = "torneTo.Web.VersionManagement.DeleteVersion";

        /// <summary>
        /// Unlike the rest, these two keys have only one segment after the "torneTo.Web." prefix,
        /// with no separate action part.
        /// </summary>
        public const string CONST_TRACE_TEST_API_WORK = "torneTo.Web.TestManagementAPI";
        public const string CONST_CONFIGURE_PARAMETER = "torneTo.Web.ConfigureParameter";

        /// <summary>
        /// Three keys, each one segment after the prefix. They differ only in the suffix of that
        /// segment: "Lite", "Plus" and "Ultimate".
        /// </summary>
        public const string CONST_COPILOT4DEVOPS = "torneTo.Web.Copilot4DevOpsLite";
        public const string CONST_COPILOT4DEVOPS_PLUS = "torneTo.Web.Copilot4DevOpsPlus";
        public const string CONST_COPILOT4DEVOPS_TEAMS = "torneTo.Web.Copilot4DevOpsUltimate";

    }
}
