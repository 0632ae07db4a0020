namespace torneTo.Web.Common.Mongo
{
    using System;

    /// <summary>
    /// One part of a MongoDB search: a condition on a field (SearchParam) or the operator that joins
    /// it to the next condition (SearchOperator). MongoGenericUtility turns a list of them into a filter.
    /// </summary>
    public interface ISearchPart
    {
    }

    /// <summary>A condition: the field Name compared by Operator with Value, of type TypeofValue.</summary>
    public class SearchParam : ISearchPart
    {
        public string Name { get; set; }

        public OperatorInParam Operator { get; set; }

        public object Value { get; set; }

        public Type TypeofValue { get; set; }
    }

    /// <summary>The operator joining the conditions before and after it.</summary>
    public class SearchOperator : ISearchPart
    {
        public OperatorBtwClause OperatorBtwClauses { get; set; }
    }

    /// <summary>Comparison of a field with a value. The other spellings callers use share a value.</summary>
    public enum OperatorInParam
    {
        Equal = 0,
        Equals = Equal,
        EqualTo = Equal,
        EQUAL_TO = Equal,
        Eq = Equal,
        eq = Equal,
        NotEqual,
        NOT_EQUAL = NotEqual,
        GreaterThan,
        LessThan,
        GreaterThanEqual,
        LessThanEqual,
        In,
        IN = In,
        NotIn,
        Nin = NotIn,
        Contains
    }

    /// <summary>Operator between two conditions. The other spellings callers use share a value.</summary>
    public enum OperatorBtwClause
    {
        And = 0,
        AND = And,
        AndAlso = And,
        Or,
        OR = Or
    }

    /// <summary>What a SearchClause looks for.</summary>
    public enum SearchCriteria
    {
        ArtifactsUsingWorkItem,
        ByWorkItemId,
        ElementIdWithinSmartDocs,
        FileIdWithVersion,
        IsTeamIndexed,
        TemplateId,
        TemplateGuid,
        SearchByTemplateGuid,
        SearchByRelServerPath,
        VersionId
    }

    /// <summary>A search of indexed file meta data: Data looked up by Criteria among files of FileType.</summary>
    public class SearchClause
    {
        public SearchCriteria Criteria { get; set; }

        public string Data { get; set; }

        public FileType FileType { get; set; }
    }
}
