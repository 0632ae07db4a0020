/*
 * Checks two business-layer helpers. Utility.GetScItem should turn a virtual file into a
 * source-control item whose check-out flags follow the file's status. An as-of date lookup,
 * reached by reflection on a type named only as a string, should return null when asked with an
 * update number the work item never had.
 */
using torneTo.BAL;
using torneTo.Web.Common;
using torneTo.Web.Persistence;
using Xunit;

namespace torneTo.Tests.BAL
{
    public class UtilityTests
    {
        /// <summary>
        /// Fixed IVirtualFile values with Status as the only settable member, so each theory case
        /// changes just the check-out state.
        /// </summary>
        private class File : IVirtualFile
        {
            public int Id => 7;
            public string DisplayName => "Spec.docx";
            public string FileType => "Word";
            public string Name => "Spec.docx";
            public string ServerPath => "/Docs/Spec.docx";
            public string LocalPath => null;
            public ItemStatuses Status { get; set; }
            public string CheckedOutBy => "bob";
        }

        [Theory]
        [InlineData(ItemStatuses.CheckedOut, true, false)]
        [InlineData(ItemStatuses.CheckedOutToOther, false, true)]
        [InlineData(ItemStatuses.CheckedIn, false, false)]
        public void SourceControlFileShowsWhoHasItCheckedOut(ItemStatuses status, bool byMe, bool byOther)
        {
            // The cast expects GetScItem to return a ScFileItem for a file; any other result type
            // throws InvalidCastException before the asserts run.
            var item = (ScFileItem)Utility.GetScItem(new File { Status = status });

            // IsCheckedOut on the item is true for either holder, while Status keeps them apart:
            // CheckedOut sets only IsCheckedOut, CheckedOutToOther sets only IsCheckedByOther, and
            // CheckedIn sets neither.
            Assert.Equal(byMe || byOther, item.IsCheckedOut);
            Assert.Equal(byMe, item.Status.IsCheckedOut);
            Assert.Equal(byOther, item.Status.IsCheckedByOther);
            Assert.Equal("/Docs/Spec.docx", item.RelServerPath);
        }

        [Fact]
        public void AnAsOfDateAskedWithAnUpdateTheItemNeverHadIsNoDate()
        {
            // GetType returns null if the name does not resolve, so a renamed type ends here with
            // a NullReferenceException rather than a failed assert.
            var asOf = typeof(Utility).Assembly.GetType("torneTo.BAL.Models.VariantManagement.VariantManagementUtility").GetMethod("GetAsofDateTime")
                .Invoke(null, new object[] { BaselineRepositoryTests.Connect(), 2, 999, 1 });

            Assert.Null(asOf);
        }
    }
}
