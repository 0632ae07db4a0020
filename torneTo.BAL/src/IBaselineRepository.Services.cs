/*
 * These are further members of IBaselineRepository, declared in a second part of the partial
 * interface. Both parts make one interface, so an implementer must supply these members too.
 */
using System;
using torneTo.Web.Common;

namespace torneTo.BAL
{
    public partial interface IBaselineRepository
    {
        bool IsValidParentWorkItem(string parentId);

        OperationResult BindBaselineWithBaseline(Baseline sourceBaseline, BaselineInfo targetBaselineInfo, bool isCopiedBaseline = false);

        OperationResult DownloadFileFromTfsServer(Uri fileUri, string downloadPath);

        OperationResult DownloadFileFromTfsServerAsStream(Uri fileUri);

        OperationResult RenameBaseline(string label, string newLabel);

        LinkComparisonConfiguration GetLinkComparisonConfiguration();
    }
}
