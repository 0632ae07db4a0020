using torneTo.Web.Common;
using Xunit;

namespace torneTo.Tests.Common
{
    public class CommonUtilityDatesTests
    {
        /// <summary>As the UI reads a discussion whose data-datelength marker ends it, with fewer characters after it than the date length.</summary>
        [Fact]
        public void ADateMarkerTooNearTheEndLeavesTheTextAsItIs()
        {
            string text = "Due date agreed: 1/2/2026 <i data-datelength=\"8\"/>";

            Assert.Equal(text, CommonUtility.ExtractAndReplaceDateWithFormattedDateInString(text, "data-datelength", "M/d/yyyy", "dd-MMM-yyyy", 8, 3));
        }
    }
}
