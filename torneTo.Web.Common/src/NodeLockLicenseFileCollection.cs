/*
 * A list of NodeLockLicenseFile that serializes as a collection contract named
 * NodeLockLicenseFileCollection in the empty namespace.
 */
namespace torneTo.Web.Common
{
    using System.Runtime.Serialization;

    [CollectionDataContract(Name = "NodeLockLicenseFileCollection", Namespace = "")]
    public class NodeLockLicenseFileCollection : System.Collections.Generic.List<NodeLockLicenseFile>
    {
    }
}
