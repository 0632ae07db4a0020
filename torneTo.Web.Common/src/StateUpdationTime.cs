namespace torneTo.Web.Common
{
    /// <summary>When a review updates the state of the reviewed work items.</summary>
    public enum StateUpdationTime
    {
        Never = 0,
        UponIndividualApproval,
        OnItemApproval
    }
}
