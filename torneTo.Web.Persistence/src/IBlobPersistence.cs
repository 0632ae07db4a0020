/*
 * A storage handle whose only member is the IsSourceControl flag.
 */
namespace torneTo.Web.Persistence
{
    public interface IBlobPersistence { bool IsSourceControl { get; } }
}
