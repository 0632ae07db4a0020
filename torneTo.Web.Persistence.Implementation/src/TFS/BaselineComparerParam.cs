/*
 * Carries the inputs for comparing two baselines: the label, the stored work item infos and a
 * read-only list of client-library work items for each of the first and second baseline.
 */
using System.Collections.Generic;
using Torrarix.TfsClients.Api;

namespace torneTo.Web.Persistence.Implementation.TFS
{
    internal class BaselineComparerParam
    {
        public IWorkItemInfoCollection FirstBaselineWorkItemInfoList { get; set; }
        public IWorkItemInfoCollection SecondBaselineWorkItemInfoList { get; set; }
        public IReadOnlyList<IWorkItem> FirstBaselineWorkItemList{ get; set; }
        public IReadOnlyList<IWorkItem> SecondBaselineWorkItemList { get; set; }
        public string FirstBaselineLabel { get; set; }
        public string SecondBaselineLabel { get; set; }
    }
}
