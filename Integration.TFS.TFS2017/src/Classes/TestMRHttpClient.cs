/*
 * Declares a test-management HTTP client that adds nothing to TestHttpClientBase and passes the
 * server URL and credentials straight to its constructor.
 */
using Microsoft.TeamFoundation.TestManagement.WebApi;
using Microsoft.VisualStudio.Services.Common;
using System;
using System.Net.Http;

namespace Integration.TFS.TFS2017.Classes
{
    public class TestMRHttpClient : TestHttpClientBase
    {
        public TestMRHttpClient(Uri baseUrl, VssCredentials credentials)
            : base(baseUrl, credentials)
        {
        }
    }
}
