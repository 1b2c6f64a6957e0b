/*
 * Tests LicenseData: encrypted round trips, reading fields from key and value text, refusal of bad
 * values, the higher-serial rule of LoadFromRegistry, and ComputeHexHash. Encrypt lets a test
 * build a record field by field instead of going through SerializeEncrypted.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Licensing;
using Microsoft.Win32;
using Xunit;

namespace FloatingLicense.Tests
{
    public class LicenseDataTests
    {
        // Encrypts record text as SerializeEncrypted does, so that a test can give fields.
        private static string Encrypt(string text)
        {
            using (Aes aes = Aes.Create())
            {
                byte[] plain = Encoding.Unicode.GetBytes(text);
                // Aes.Create defaults to CBC with PKCS7 padding; the UTF-16 bytes are encrypted
                // with the generator's key and IV and returned as Base64.
                ICryptoTransform encryptor = aes.CreateEncryptor(LicenseKeyGenerator.LicenseKey, LicenseKeyGenerator.InitVector);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        [Fact]
        public void RecordDecryptsWithItsKeyOnly()
        {
            LicenseKeyGenerator.LicenseData data = new LicenseKeyGenerator.LicenseData();
            data.CreatedDate = new DateTime(2020, 1, 2);
            data.CheckedDate = new DateTime(2020, 1, 2);
            string text = data.SerializeEncrypted(LicenseKeyGenerator.LicenseKey, LicenseKeyGenerator.InitVector);
            Assert.True(new LicenseKeyGenerator.LicenseData().TryLoadEncrypted(text, LicenseKeyGenerator.LicenseKey, LicenseKeyGenerator.InitVector));
            byte[] wrongKey = new byte[32];
            wrongKey[0] = 1;
            // Decrypting with a different key throws CryptographicException instead of making
            // TryLoadEncrypted return false.
            Assert.ThrowsAny<CryptographicException>(() => new LicenseKeyGenerator.LicenseData().TryLoadEncrypted(text, wrongKey, LicenseKeyGenerator.InitVector));
        }

        [Fact]
        public void FieldsAreReadByKey()
        {
            // Keys and values alternate with a bar between them, and a date is read as yyyyMMdd,
            // so 20200102 gives year 2020, month 1, day 2.
            string text = LicenseKeyGenerator.Defaults.CreatedDateKey + "|20200102|" + LicenseKeyGenerator.Defaults.FailureCountKey + "|3|" + LicenseKeyGenerator.Defaults.IsTrialKey + "|" + Hashing.CryptoHelper.GetString(4190);
            LicenseKeyGenerator.LicenseData data = new LicenseKeyGenerator.LicenseData();
            Assert.True(data.TryLoadEncrypted(Encrypt(text), LicenseKeyGenerator.LicenseKey, LicenseKeyGenerator.InitVector));
            Assert.Equal(new DateTime(2020, 1, 2), data.CreatedDate);
            Assert.Equal(3, data.FailureCount);
            Assert.False(data.IsTrial);
        }

        [Fact]
        public void BadValuesAreRefused()
        {
            LicenseKeyGenerator.LicenseData data = new LicenseKeyGenerator.LicenseData();
            // A value that fails to parse makes TryLoadEncrypted return false, while ParseInt
            // called directly throws.
            Assert.False(data.TryLoadEncrypted(Encrypt(LicenseKeyGenerator.Defaults.FailureCountKey + "|x"), LicenseKeyGenerator.LicenseKey, LicenseKeyGenerator.InitVector));
            Assert.Throws<FormatException>(() => data.ParseInt("x"));
            // Text shorter than eight digits and a month of 13 both end in
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => data.ParseDate("2020"));
            Assert.Throws<ArgumentOutOfRangeException>(() => data.ParseDate("20201301"));
            Assert.False(data.ParseBool(null));
            Assert.True(data.ParseBool(Hashing.CryptoHelper.GetString(472)));
        }

        [Fact]
        public void HigherSerialWinsAndTieKeepsFirst()
        {
            string root = @"Software\FloatingLicense.Tests\";
            // With keyName empty, LoadFromRegistry opens root plus lookup string 412, which is
            // this same key.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(root + Hashing.CryptoHelper.GetString(412));
            LicenseKeyGenerator.LicenseData first = new LicenseKeyGenerator.LicenseData();
            first.Serial = 5;
            LicenseKeyGenerator.LicenseData loaded = first;
            key.SetValue(Hashing.CryptoHelper.GetString(472), Encrypt(LicenseKeyGenerator.Defaults.SerialKey + "|5"));
            // Serial 5 only ties with loaded.Serial 5, so the stored copy is dropped and the same
            // object stays. The later copy, with serial 7, replaces it.
            LicenseKeyGenerator.LoadFromRegistry(ref loaded, root, "");
            Assert.Same(first, loaded);
            key.SetValue(Hashing.CryptoHelper.GetString(472), Encrypt(LicenseKeyGenerator.Defaults.SerialKey + "|7"));
            LicenseKeyGenerator.LoadFromRegistry(ref loaded, root, "");
            Assert.Equal(7UL, loaded.Serial);
        }

        [Fact]
        public void HexHashIsEmptyForEmptyTextAndSha1Otherwise()
        {
            // Empty text gives an empty string. For "abc" the expected value is the well-known
            // SHA-1 digest in upper-case hex pairs, passed through Replace with lookup string 242.
            Assert.Equal("", LicenseKeyGenerator.ComputeHexHash(""));
            Assert.Equal("A9-99-3E-36-47-06-81-6A-BA-3E-25-71-78-50-C2-6C-9C-D0-D8-9D".Replace(Hashing.CryptoHelper.GetString(242), ""), LicenseKeyGenerator.ComputeHexHash("abc"));
        }
    }
}
