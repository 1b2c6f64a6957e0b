/*
 * Tests the signature side: blobs that Validate and VerifySignature refuse, CreateRsaKey with
 * VerifySignature on a fresh SHA-1 RSA signature, the ReadLengthPrefixed segment reader called
 * through reflection, and the type named by the token that App.Main validates.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Security.Cryptography;
using System.Text;
using Licensing;
using Xunit;

namespace FloatingLicense.Tests
{
    public class SignatureTests
    {
        [Fact]
        public void LicenceChecksRefuseBadBlob()
        {
            // The first byte makes the length 128, so a zero signature and 3 data bytes follow.
            // The 2-byte array is too short to hold the length.
            byte[] blob = new byte[4 + 128 + 3];
            blob[0] = 128;
            Assert.False(LicenseKeyGenerator.LicenseState.Validate(blob));
            Assert.False(new LicenseKeyGenerator.LicenseState().VerifySignature(blob));
            Assert.False(new LicenseKeyGenerator.LicenseState().VerifySignature(new byte[2]));
        }

        [Fact]
        public void SignatureOfTestKeyIsAcceptedAndTamperedRefused()
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
            {
                byte[] data = Encoding.ASCII.GetBytes("licence");
                byte[] signature = rsa.SignData(data, SHA1.Create());
                // Only the public key is exported, so the check runs without private parts.
                // Flipping one bit of the data makes the same signature fail.
                LicenseKeyGenerator.LicenseRecord record = LicenseKeyGenerator.CreateRsaKey(rsa.ToXmlString(false), 1024);
                Assert.True(LicenseKeyGenerator.VerifySignature(record, data, signature));
                data[0] ^= 1;
                Assert.False(LicenseKeyGenerator.VerifySignature(record, data, signature));
            }
        }

        [Fact]
        public void LengthPrefixedSegmentIsReadAndOffsetMoved()
        {
            MethodInfo read = typeof(LicenseKeyGenerator.LicenseState).GetMethod("ReadLengthPrefixed", BindingFlags.NonPublic | BindingFlags.Static);
            // Invoke writes the ref argument back into args, so args[0] shows the new offset, 4. A
            // length of 4 with one byte left throws ArgumentException, which reflection wraps.
            object[] args = { 1, new byte[] { 9, 2, 7, 8, 5 } };
            Assert.Equal(new byte[] { 7, 8 }, (byte[])read.Invoke(null, args));
            Assert.Equal(4, args[0]);
            args = new object[] { 1, new byte[] { 9, 4, 7 } };
            Assert.IsType<ArgumentException>(Assert.Throws<TargetInvocationException>(() => read.Invoke(null, args)).InnerException);
        }

        [Fact]
        public void StartValidatesTheAppType()
        {
            // App.Main validates the type at this token; WPF's App does not load here, so the
            // name is read from the metadata.
            using (PEReader reader = new PEReader(File.OpenRead(typeof(LicenseKeyGenerator).Assembly.Location)))
            {
                MetadataReader metadata = reader.GetMetadataReader();
                // 33554443 is 0x0200000B, which is row 11 of the TypeDef table.
                TypeDefinition app = metadata.GetTypeDefinition((TypeDefinitionHandle)MetadataTokens.EntityHandle(33554443));
                Assert.Equal("FloatingLicense.WPF.App", metadata.GetString(app.Namespace) + "." + metadata.GetString(app.Name));
            }
        }
    }
}
