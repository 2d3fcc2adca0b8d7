using SynoLix;
using Xunit;

namespace AlleNor.Tests
{
    public class HaspTests
    {
        [Fact]
        public void HostIdIsTheSerialInHexAndANonNumberIsAnError()
        {
            var hasp = new Hasp();
            Assert.Equal("", hasp.hostIdFromSerial("12AB"));
            Assert.Equal("Dongle serial is not a number: 12AB", hasp.getLastError());
            Assert.Equal("3039", hasp.hostIdFromSerial("12345"));
            Assert.Equal("", hasp.getLastError());
        }

        [Fact]
        public void LicenceAgreesWhenEachLineIsBlankForTheSerialOrDci()
        {
            var hasp = new Hasp();
            Assert.True(hasp.checkLicenseAgreesWithSerial("1234567890-A\r\n\r\nDCI-B\r\n", "1234567890"));
            Assert.False(hasp.checkLicenseAgreesWithSerial("1234567890-A\nDCI-B", ""));
            Assert.Equal("License does not match dongle.", hasp.getLastError());
            Assert.True(hasp.checkLicenseAgreesWithSerial("DCI-B\n", ""));
            Assert.Equal("", hasp.getLastError());
        }
    }
}
