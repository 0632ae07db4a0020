namespace Integration.Mongo.Security
{
    /// <summary>
    /// What a stored group is tied to; stored as an integer.
    /// </summary>
    public enum GroupAssociation
    {
        Collection = 1,
        Project = 2
    }
}
