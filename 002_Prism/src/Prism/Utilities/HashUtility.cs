/*
 * Computes the 32-byte SHA-256 digest of a byte array, creating and disposing a provider on each
 * call.
 */
using System.Security.Cryptography;


namespace Prism.Utilities
{
    public static class HashUtility
    {
        public static byte[] Sha256(byte[] input)
        {
            using (var algorithm = new SHA256CryptoServiceProvider())
            {
                return algorithm.ComputeHash(input);
            }
        }
    }
}
