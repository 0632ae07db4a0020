/*
 * Plain data holder for comparing the basic details of two work items side by side: each
 * First/Second pair holds one attribute for each side, and three field comparison results cover
 * the title, description and test case steps. Nothing here fills, derives or checks any value; the
 * code that builds it sets every property.
 */
namespace torneTo.Web.Persistence.Implementation.TFS
{
    class WorkItemBasicsComparisonResult : IWorkItemBasicsComparisonResult
    {
        public int FirstWorkItemId
        {
            get;
            set;
        }

        public int SecondWorkItemId
        {
            get;
            set;
        }

        public int FirstWorkItemRevisionNumber
        {
            get;
            set;
        }

        public int SecondWorkItemRevisionNumber
        {
            get;
            set;
        }


        public string FirstWorkItemCreatedBy
        {
            get;
            set;
        }

        public string SecondWorkItemCreatedBy
        {
            get;
            set;
        }

        /// <summary>
        /// Created and changed dates are held as strings, so their format is whatever the filling
        /// code chose, and comparing them as text may not order them by time.
        /// </summary>
        public string FirstWorkItemCreatedDate
        {
            get;
            set;
        }

        public string SecondWorkItemCreatedDate
        {
            get;
            set;
        }

        public string FirstWorkItemChangedBy
        {
            get;
            set;
        }

        public string FirstWorkItemChangedDate
        {
            get;
            set;
        }

        public string SecondWorkItemChangedBy
        {
            get;
            set;
        }

        public string SecondWorkItemChangedDate
        {
            get;
            set;
        }

        public string FirstWorkItemType
        {
            get;
            set;
        }

        public string SecondWorkItemType
        {
            get;
            set;
        }

        /// <summary>
        /// Set separately from both revision numbers; nothing here ties it to them.
        /// </summary>
        public int LatestRevisonNumber
        {
            get;
            set;
        }

        /// <summary>
        /// These stay null until a caller assigns them.
        /// </summary>
        public IFieldComparisonResult TitleFieldComparisonResult
        {
            get;
            set;
        }

        public IFieldComparisonResult DescriptionFieldComparisonResult
        {
            get;
            set;
        }

        public IFieldComparisonResult TestCaseStepsFieldComparisonResult
        {
            get;
            set;
        }
    }
}
