/*
 * Writes a temporary mapping XML with two Product elements whose ids differ only in case, and
 * checks which features the reader returns for each spelling.
 */
using System.IO;
using torneTo.BAL;
using Xunit;

namespace torneTo.Tests.BAL
{
    public class MRAzureLicenseMappingReaderTests
    {
        [Fact]
        public void ProductFeaturesAreReadUnderTheLowerCasedProductId()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            File.WriteAllText(path, "<MRAzureLicense><Product id=\"Pro\"><Feature code=\"F1\"/><Feature code=\"F2\"/></Product>"
                + "<Product id=\"PRO\"><Feature code=\"F9\"/></Product></MRAzureLicense>");
            try
            {
                var reader = new MRAzureLicenseMappingReader(path);

                // "Pro" and "PRO" both lower-case to "pro". Only F1 and F2 from the first product
                // are expected, so F9 is not added.
                Assert.Equal(new[] { "F1", "F2" }, reader.GetAllowedFeatures("pro"));
                // Lookup does not fold case, so the mixed-case id finds nothing.
                Assert.Empty(reader.GetAllowedFeatures("Pro"));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
