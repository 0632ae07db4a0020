/*
 * Reasons a link operation fails, with Other = 0 as the default. Values 1 to 12 cover link rules,
 * limits and authorization, and 13 to 17 cover conditions of the link target.
 */
namespace torneTo.Web.Common
{
	public enum LinkExceptionType
	{
		#region Members

		Other = 0,

		LinkNotFound = 1,

		AddLinkCannotLinkToSelf = 2,

		AddLinkDisabledType = 3,

		AddLinkCircularity = 4,

		AddLinkExtraParent = 5,

		AddLinkChildIsAncestor = 6,

		AddLinkAlreadyExists = 7,

		AddLinkMaxDepthExceeded = 8,

		DeleteLinkLocked = 9,

		Unauthorized = 10,

		LinkTypeNotFound = 11,

		AddLinkLimitExceeded = 12,
		LINK_TO_ARTIFACT_PROJECT_DELETED = 13,
		LINK_TO_WI_PROJECT_DELETED = 14,
		LINK_TO_COMMENT_OR_TASK = 15,
		PROJECT_NOT_LINKED = 16,
		LINK_TO_BRANCH = 17

		#endregion
	}
}
