using System;
using Xunit;

namespace bridazo.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void SetLicenseKey_EmptyKeyStaysUnlicensed_UnknownKeyThrows()
        {
            Assert.False(SDSigner.SetLicenseKey("user", "site", ""));
            Assert.Throws<Exception>(() => SDSigner.SetLicenseKey("user", "site", "XYZ-not-a-key"));
            Assert.False(SDSigner.SetLicenseKey("user", "site", ""));
        }
    }
}
