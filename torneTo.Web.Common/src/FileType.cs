namespace torneTo.Web.Common
{
    public enum FileType
    {
        Simulation = 0,
        Scenario = 1,
        Diagram = 2,
        Baselining = 3,
        Traceability = 4,
        Usecase = 5,
        ReviewManagement = 6,
        VstsQueriesSmartReport = 7,
        VstsBacklogsSmartReport = 8,
        VstsTestPlanSmartReport = 9,
        QWizard = 10,
        Reporting = 11,
        SmartNote = 12,
        SmartDocs = 13,
        AliceBot = 14,
        VersionManagement = 15,
        Word = 16,
        Excel = 17,
        VariantManagement = 18,
        /// <summary>
        /// None is 19, not 0, so default(FileType) is Simulation. New members need explicit values
        /// that clash with none of these.
        /// </summary>
        None = 19,
        // Other kinds of file the code names. Callers' other spellings point at the existing
        // kinds (SMARTDOCS, SmartDoc, SmartDocument -> SmartDocs; BaseLine -> Baselining;
        // Review -> ReviewManagement; UseCase -> Usecase; VPM, Variant -> VariantManagement; ...).
        Template = 20,
        Document = 21,
        Html = 22,
        Text = 23,
        Css = 24,
        Rms = 25,
        iRise = 26,
        FAQ = 27,
        Attachment = 28,
        Folder = 29,
        PORTFOLIO_GENERICDOCUMENT = 30,
        SmartReport = 31,
        Default = 32,
        ExploratoryReview = 33,
        MDRAssetDocs = 34,
        SMARTDOCSVERSION = 35,
        FlatDocument = 36,
        AdvanceDocument = 37,
        baf = 38,
        PDOC = 39,
        Model = 40,
        SDTMMLSchema = 41,
        VaraintsSmartReport = 42,
        ConfigFile = 43,
        // A profile artifact: its work item mapping is the "Profile" mapping section, and adding one fills it from its template.
        Profile = 44
    }
}
