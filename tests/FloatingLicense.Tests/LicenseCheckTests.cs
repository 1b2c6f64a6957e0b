/*
 * Checks the licence path end to end. A type marked with LicenseProvider is refused by
 * LicenseManager.Validate when no stored record exists, yet a record can be read from the registry
 * afterwards, and LicenseService reports Invalid.
 */
using System;
using System.ComponentModel;
using FloatingLicense;
using Licensing;
using Microsoft.Win32;
using Xunit;

namespace FloatingLicense.Tests
{
    [LicenseProvider(typeof(LicenseKeyGenerator))]
    public class Protected
    {
    }

    public class LicenseCheckTests
    {
        [Fact]
        public void CheckRefusesWithoutLicenceFileAndStoresRecord()
        {
            string path = LicenseKeyGenerator.Defaults.RegistryPath + LicenseKeyGenerator.LastLicenseKey + Hashing.CryptoHelper.GetString(412);
            // Passing false lets DeleteSubKeyTree skip a key that is already missing, so each run
            // starts with no stored record.
            Registry.CurrentUser.DeleteSubKeyTree(path, false);
            Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(Protected)));
            Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(Protected)));
            LicenseKeyGenerator.LicenseData stored = null;
            LicenseKeyGenerator.LoadFromRegistry(ref stored, null, LicenseKeyGenerator.LastLicenseKey);
            Assert.NotNull(stored);
        }

        [Fact]
        public void ServiceReportsInvalidWithoutLicence()
        {
            Assert.Equal(LicenseState.Status.Invalid, LicenseService.GetInstance().GetStatus());
        }
    }
}
