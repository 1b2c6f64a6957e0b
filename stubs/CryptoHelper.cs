// Stand-in for the protector's runtime helper class. GetString stands in for its hidden-string
// lookup: it decodes nothing and holds no text, and returns a placeholder made from the id
// alone. The crypto members hand the real work on to .NET.
using System.Reflection;
using System.Security.Cryptography;

namespace Hashing
{
    internal static class CryptoHelper
    {
        internal static string GetString(int id)
        {
            return "s" + id;
        }

        internal static SymmetricAlgorithm CreateSymmetricAlgorithm()
        {
            SymmetricAlgorithm algorithm = Aes.Create();
            algorithm.KeySize = 256;
            algorithm.BlockSize = 128;
            return algorithm;
        }

        internal static byte[] ComputeHash2(byte[] data)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return sha.ComputeHash(data);
            }
        }

        internal static string FindAssemblyLocation(Assembly assembly)
        {
            return assembly.Location;
        }
    }
}
