/*
 * Checks that the generated resource class returns German or English texts depending on the
 * culture assigned to it.
 */
using System.Globalization;
using bradalio.Language.Properties;
using Xunit;

namespace eeDrive.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void ResourcesFollowTheChosenCulture()
        {
            try
            {
                Resources.Culture = new CultureInfo("de-DE");
                Assert.Equal("Verbinden", Resources.ConnectString);
                Assert.Equal("Der Wert für die '{0}' muss zwischen 0 und 200 liegen", Resources.Exception_ValidateAcceleration0_200);

                Resources.Culture = new CultureInfo("en-US");
                Assert.Equal("Connect", Resources.ConnectString);
                Assert.Equal("The value for the '{0}' must lie between 0 and 200", Resources.Exception_ValidateAcceleration0_200);
            }
            finally
            {
                // Null makes the resources follow the thread's UI culture again, so other tests
                // are not left with the last culture set here.
                Resources.Culture = null;
            }
        }
    }
}
