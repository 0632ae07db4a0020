namespace torneTo.Web.Persistence
{
    /// <summary>
    /// Marks the blob persistence that keeps baselines; callers cast it to ISourceControl for the items.
    /// </summary>
    public interface IBaselineSourceControl
    {
    }
}
