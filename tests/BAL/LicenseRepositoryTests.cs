/*
 * Writes a node-lock licence file that names user alice into the workspace folder.
 * GetLicenseStatus for "1:alice" is expected to fail with a message other than the
 * missing-or-unreadable-file one, and with no LicenseInfo in its Tag.
 */
using System;
using System.IO;
using Integration.Mongo.License;
using torneTo.BAL.Repositories;
using torneTo.Web.Common;
using Xunit;

namespace torneTo.Tests.BAL
{
    public class LicenseRepositoryTests
    {
        [Fact]
        public void NodeLockLicenceFileOfAListedUserIsStillRefused()
        {
            // The repository reads WorkspaceFolder + "\" + the file name, as written.
            string file = CommonUtility.WorkspaceFolder + "\\nodelocklicense.txt";
            Directory.CreateDirectory(CommonUtility.WorkspaceFolder);
            // The file holds a key line, the user name and a separator line.
            File.WriteAllLines(file, new[] { "SOME-ENCRYPTED-KEY", "alice", "$$sep$$" });
            try
            {
                OperationResult result = new LicenseRepository().GetLicenseStatus("1:alice");

                Assert.Equal(OperationStatusTypes.Failed, result.OperationStatus);
                Assert.NotEqual("Unable to read from license file or either file does not exist.", result.Message);
                Assert.Null(result.Tag as LicenseInfo);
            }
            finally
            {
                File.Delete(file);
                // Cleanup also removes the node-lock licence info from Mongo, so later tests don't
                // find it.
                new MongoLicenseController().RemoveLicenseInfo(LicenseType.NODELOCK, string.Empty);
            }
        }
    }
}
