/*
 * Checks how SystemConfigHandler.CheckFor45PlusVersion turns a release key into a version label
 * and an acceptance flag, probing each side of two boundaries.
 */
using FFME.Properties;
using Xunit;

namespace FFME.Tests
{
    public class SystemConfigHandlerTests
    {
        [Fact]
        public void CheckFor45PlusVersion_MapsReleaseKeysAndAcceptsOnlyFrom472()
        {
            Assert.Equal(("4.8 or later", true), SystemConfigHandler.CheckFor45PlusVersion(528040));
            Assert.Equal(("4.7.2", true), SystemConfigHandler.CheckFor45PlusVersion(461808));
            // 461808 is the lowest key accepted; one less is still labelled but refused.
            Assert.Equal(("4.7.1", false), SystemConfigHandler.CheckFor45PlusVersion(461807));
            Assert.Equal(("4.5", false), SystemConfigHandler.CheckFor45PlusVersion(378389));
            Assert.Equal(("No 4.5 or later version detected", false), SystemConfigHandler.CheckFor45PlusVersion(378388));
        }
    }
}
