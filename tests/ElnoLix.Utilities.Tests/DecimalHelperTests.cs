using ElnoLix.Utilities.Helper;
using Xunit;

namespace ElnoLix.Utilities.Tests
{
    public class DecimalHelperTests
    {
        [Fact]
        public void RoundDownTruncatesToThePlacesAsked()
        {
            Assert.Equal(1.23m, 1.239m.RoundDown(2));
        }
    }
}
