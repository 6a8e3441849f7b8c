using ProtectorNet.NetworkingHeleprs;

namespace Backend.Tests.NetworkingHelpers
{
    /// <summary>
    /// Panels are known by the MAC address that they send as a number and that is stored as twelve
    /// hex digits; the two forms must turn into each other without loss.
    /// </summary>
    public class MacAndIPFormatterTests
    {
        [Fact]
        public void MacAddressIsPaddedToTwelveDigitsAndReadBack()
        {
            var text = MacAndIPFormatter.MacIntToString(0x001A2B3C4DUL);

            Assert.Equal("00001A2B3C4D", text);
            Assert.Equal(0x001A2B3C4DUL, MacAndIPFormatter.MacStringToInt(text));
        }
    }
}
