/*
 * Carries the inputs for comparing two baselines: for each side, a work-item info collection, a
 * read-only list of server elements, a label and a creation date held as text. Nothing is
 * validated here.
 */
using System.Collections.Generic;
using torneTo.Web.Persistence;

namespace torneTo.BAL
{
    internal class BaselineComparerParam
    {
        public WorkItemInfoCollection FirstBaselineWorkItemInfoList { get; set; }
        public WorkItemInfoCollection SecondBaselineWorkItemInfoList { get; set; }

        public IReadOnlyList<IServerElement> FirstBaselineWorkItemList { get; set; }
        public IReadOnlyList<IServerElement> SecondBaselineWorkItemList { get; set; }

        public string FirstBaselineLabel { get; set; }

        public string SecondBaselineLabel { get; set; }

        public string FirstBaselineCreationDate { get; set; }

        public string SecondBaselineCreationDate { get; set; }
    }
}
