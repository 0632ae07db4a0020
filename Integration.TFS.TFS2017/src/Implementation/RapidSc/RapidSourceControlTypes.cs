/*
 * Numeric codes that tell TFVC and Git source control apart, starting at one.
 */
namespace Integration.TFS.TFS2017.Implementation.RapidSc
{
    public enum RapidSourceControlTypes
    {
        Tfvc = 1,
        Git = 2
    }
}
