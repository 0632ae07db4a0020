// Stands in for the SharePoint client object model (CSOM), which holds the reference documents. So far only the types a
// services session keeps (the client contexts per portal and the library folders); the document operations are not here yet.
namespace Microsoft.SharePoint.Client
{
    public class ClientContext
    {
        public ClientContext(string webFullUrl) { Url = webFullUrl; }
        public string Url { get; private set; }
    }

    public class Folder
    {
        public string Name { get; set; }
        public string ServerRelativeUrl { get; set; }
    }
}
