/*
 * Checks a licence blob against an RSA key that is built once and kept in the shared Instance. On
 * the first call, an embedded resource is decrypted with AES in CBC mode and split into
 * length-prefixed segments: first the modulus and exponent, then the private parts if enough bytes
 * remain. The blob is then split into its signature and signed data, which go to VerifySignature
 * with that key. An exception while building the key is swallowed and the check goes on; one while
 * splitting or verifying the blob ends in false.
 */
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;
using FloatingLicense;
using System.Runtime.CompilerServices;
using Hashing;

namespace Licensing
{
    internal partial class LicenseKeyGenerator : LicenseProvider
    {
        internal partial class LicenseState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool Validate(byte[] licenseData)
            {
                BinaryReader reader; byte[] encrypted, key, iv; SymmetricAlgorithm algorithm; ICryptoTransform decryptor; MemoryStream plainStream; CryptoStream cryptoStream; byte[] decrypted; int offset;
                try
                {
                    try
                    {
                        // Instance is assigned before its fields are read, so a read that fails
                        // part-way leaves it non-null and this block does not run again.
                        if (Instance == null)
                        {
                            reader = new BinaryReader(typeof(LicenseKeyGenerator.LicenseState).Assembly.GetManifestResourceStream("__ds_secret.dat"));
                            reader.BaseStream.Position = 0; encrypted = reader.ReadBytes((int)reader.BaseStream.Length);
                            // The 32-byte key fits the 256-bit key size set by
                            // CreateSymmetricAlgorithm, and the 16-byte IV is one 128-bit block.
                            key = new byte[32]; // key placeholder
                            iv = new byte[16]; // IV placeholder
                            algorithm = CryptoHelper.CreateSymmetricAlgorithm();
                            algorithm.Mode = CipherMode.CBC;
                            decryptor = algorithm.CreateDecryptor(key, iv);
                            plainStream = new MemoryStream();
                            cryptoStream = new CryptoStream(plainStream, decryptor, CryptoStreamMode.Write);
                            cryptoStream.Write(encrypted, 0, encrypted.Length);
                            // FlushFinalBlock decrypts the last block and strips its padding;
                            // without it, ToArray would lack the final block.
                            cryptoStream.FlushFinalBlock();
                            decrypted = plainStream.ToArray();
                            plainStream.Close();
                            cryptoStream.Close();
                            reader.Close();
                            Instance = new LicenseRecord(1024);
                            offset = 0;
                            // Each segment is one length byte followed by that many bytes, and
                            // offset moves past both: at offset 1 in 9,2,7,8,5 the segment is 7,8
                            // and offset becomes 4.
                            Instance.Modulus = new LicenseField(ReadLengthPrefixed(ref offset, decrypted));
                            Instance.Exponent = new LicenseField(ReadLengthPrefixed(ref offset, decrypted));
                            // With 140 decrypted bytes and offset 139, the test 139 < 139 fails,
                            // so only Modulus and Exponent are set.
                            if (offset < decrypted.Length - 1) {
                                Instance.P = new LicenseField(ReadLengthPrefixed(ref offset, decrypted));
                                Instance.Q = new LicenseField(ReadLengthPrefixed(ref offset, decrypted));
                                Instance.DP = new LicenseField(ReadLengthPrefixed(ref offset, decrypted));
                                Instance.DQ = new LicenseField(ReadLengthPrefixed(ref offset, decrypted));
                                Instance.InverseQ = new LicenseField(ReadLengthPrefixed(ref offset, decrypted));
                                Instance.D = new LicenseField(ReadLengthPrefixed(ref offset, decrypted));
                            }
                        }
                    }
                    catch { }
                    if (licenseData == null) { return false; }
                    using (var input = new MemoryStream(licenseData))
                    {
                        using (var inputReader = new BinaryReader(input))
                        {
                            byte[] signature;
                            byte[] data;
                            input.Position = 0;
                            // The leading Int32 is read little-endian. A blob of 4 + 128 + 3 bytes
                            // that starts 128,0,0,0 gives a 128-byte signature and 3 data bytes.
                            signature = inputReader.ReadBytes(inputReader.ReadInt32());
                            data = inputReader.ReadBytes((int)(input.Length - 4 - signature.Length));
                            inputReader.Close();
                            return LicenseKeyGenerator.VerifySignature(Instance, data, signature);
                        }
                    }
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
