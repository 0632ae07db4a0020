namespace torneTo.Web.Persistence
{
    /// <summary>
    /// This enum has Updated and Changed, and also NotApplicable, which
    /// AttachmentComparisonResultEnum lacks. The two enums cannot be cast into each other.
    /// </summary>
    public enum ComparisonResultEnum { Updated, Changed, Deleted, Added, None , NotApplicable, Removed}

    /// <summary>
    /// To get basic comparison result between two baselines
    /// </summary>
    public interface IFieldComparisonResult
    {
        string FieldName { get; }
        string FieldReferenceName { get; }
        string FieldType { get; }
        object FieldFirstValue { get; }
        object FieldSecondValue { get; }
        ComparisonResultEnum FieldComparisonStatus { get; }
    }
}
