namespace torneTo.Web.Services
{
    /// <summary>
    /// Status codes of the faults the version-package operations send, one per failed operation.
    /// </summary>
    public enum SmartDocsExceptionCodes
    {
        FailedToCreatePackage = 1,
        FailedToFetchPackage,
        FailedToSaveAsPackage,
        FailedToGetVariantPackages,
        FailedToAddNewWorkItem,
        FailedToAddExistingWorkItem,
        FailedToAddWorkItem,
        FailedToRemoveWorkItem,
        FailedToLockPackage,
        FailedToUnLockPackage,
        FailedToChangeWorkItemType,
        FailedToSetWorkItemVersion,
        FailedToCreateLinkedPackage,
        FailedToUpdateLinkedPackage,
        FailedToGetLinkPackages,
        FailedToRemoveLinkedPackage,
        FailedToCreateSubPackage,
        FailedToGetSubPackages,
        FailedToRemoveSubPackage,
        FailedToRemovePackageVariant,
        FailedToRefreshModel
    }

    /// <summary>
    /// Status codes of faults common to the services.
    /// </summary>
    public enum CommonExceptionCodes
    {
        TfsNoPermissionAccess = 1
    }
}
