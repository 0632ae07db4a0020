/*
 * Enumerations used by the UI models for tree widgets, component names, external commands, tabs,
 * menu buttons, reauthentication operations, template sources and user blocking durations. Every
 * enum numbers its members explicitly and consecutively from zero. A member converted to an
 * integer maps back to the same member only while that numbering stays as it is, so inserting or
 * renumbering a member changes what existing numbers mean.
 */
using System.ComponentModel.DataAnnotations;

namespace torneTo.Web.UI.Models
{
    /// <summary>
    /// The default value of this type is JQxWidget, because JQxWidget is 0.
    /// </summary>
    public enum ComboTreeTypes
    {
        JQxWidget = 0,
        JEasyUi = 1,
        Kendo = 2,
        EjTreeGrid = 3,
        JQxTreeGrid = 4,
        TreeGrid = 5,
        ComboTree = 6
    }

    /// <summary>
    /// None is last, with value 15, rather than 0, so default(ComponentName) is torneToWebBaseline,
    /// not None.
    /// </summary>
    public enum ComponentName
    {
        torneToWebBaseline = 0,
        torneToWebSimulation = 1,
        torneToWebUsecase = 2,
        torneToWebTraceability = 3,
        torneToWebReviewManagement = 4,
        torneToWebModel = 5,
        torneToVstsQueriesSmartReport = 6,
        torneToVstsBacklogsSmartReport = 7,
        torneToVstsTestPlanSmartReport = 8,
        torneToWebQWizard = 9,
        torneToWebReporting = 10,
        torneToWebSmartNote = 11,
        torneToWebSmartDocs = 12,
        torneToWebAliceBot = 13,
        torneToWebVersionPackages = 14,
        None = 15
    }

    public enum ExternalModuleCommandType
    {
        CreateNewBaseline = 0,
        OpenCachedDataResource = 1,
        DownloadCachedReportFile = 2,
        RegisterMrCredentialsAndSendResponse = 3,
        ResetMrCredentials = 4
    }

    /// <summary>
    /// MRTab orders its tabs differently from ComponentName. For example, simulation is 0 here but
    /// torneToWebSimulation is 1 there, so one cannot be cast into the other by number.
    /// </summary>
    public enum MRTab
    {
        simulation = 0,
        baseline = 1,
        reviewmanagement = 2,
        traceability = 3,
        diagram = 4,
        smartofficelibrary = 5,
        qwizard = 6,
        advreporting = 7,
        smartnote = 8,
        smartdocs = 9,
        alicebot = 10,
        versionpackages = 11,
        usecase = 12
    }

    public enum MenuButtonType
    {
        Default = 0,
        Custom = 1,
        Seprator = 2,
        PartialView = 3
    }

    /// <summary>
    /// With a single member at 0, an unset value of this type already reads as SendReviewResponse.
    /// </summary>
    public enum OperationsForReauthentication
    {
        SendReviewResponse = 0
    }

    /// <summary>
    /// None is 0, so an unset TemplateType is None.
    /// </summary>
    public enum TemplateType
    {
        None = 0,
        BasicTemplates = 1,
        MyTemplates = 2
    }

    /// <summary>
    /// How long a user stays blocked.
    /// </summary>
    public enum UserBlockingTimeDuration
    {
        /// <summary>
        /// Each member's value equals its minute count, from ZeroMinute at 0 to TwentyMinutes at
        /// 20, so a value can be used directly as minutes. The Display names give the text read
        /// through DataAnnotations.
        /// </summary>
        [Display(Name = "0 minute")]
        ZeroMinute = 0,
        [Display(Name = "1 minute")]
        OneMinute = 1,
        [Display(Name = "2 minutes")]
        TwoMinutes = 2,
        [Display(Name = "3 minutes")]
        ThreeMinutes = 3,
        [Display(Name = "4 minutes")]
        FourMinutes = 4,
        [Display(Name = "5 minutes")]
        FiveMinutes = 5,
        [Display(Name = "6 minutes")]
        SixMinutes = 6,
        [Display(Name = "7 minutes")]
        SevenMinutes = 7,
        [Display(Name = "8 minutes")]
        EightMinutes = 8,
        [Display(Name = "9 minutes")]
        NineMinutes = 9,
        [Display(Name = "10 minutes")]
        TenMinutes = 10,
        [Display(Name = "11 minutes")]
        ElevenMinutes = 11,
        [Display(Name = "12 minutes")]
        TwelveMinutes = 12,
        [Display(Name = "13 minutes")]
        ThirteenMinutes = 13,
        [Display(Name = "14 minutes")]
        FourteenMinutes = 14,
        [Display(Name = "15 minutes")]
        FifteenMinutes = 15,
        [Display(Name = "16 minutes")]
        SixteenMinutes = 16,
        [Display(Name = "17 minutes")]
        SeventeenMinutes = 17,
        [Display(Name = "18 minutes")]
        EighteenMinutes = 18,
        [Display(Name = "19 minutes")]
        NineteenMinutes = 19,
        [Display(Name = "20 minutes")]
        TwentyMinutes = 20
    }
}
