/*
 * Turns the remembered password into base64 text for the user settings file and back again.
 * TripleDES with a built-in key and IV is used in the default CBC mode with PKCS7 padding.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace LansaTra.Helpers
{
    /// <summary>
    /// Encrypts the remembered password for the user settings file (base64 text), so that it is
    /// not stored in the clear.
    /// </summary>
    internal static class TripleDES
    {
        /// <summary>
        /// 24 ASCII bytes, the three-key size for TripleDES. The IV is 8 bytes, one cipher block.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("LansaTra remembered pass");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("LTra-IV8");

        public static string Encrypt(string plainText)
        {
            byte[] data = Encoding.UTF8.GetBytes(plainText);
            using (var alg = System.Security.Cryptography.TripleDES.Create())
            using (ICryptoTransform t = alg.CreateEncryptor(Key, IV))
            {
                // Padding rounds the output up to whole 8-byte blocks: a 5-byte password gives 8
                // bytes, or 12 base64 characters, and an empty one still gives a full block.
                return Convert.ToBase64String(t.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string cipherText)
        {
            // Text that is not base64 throws here. Text encrypted with another key or IV normally
            // fails at the padding check below.
            byte[] data = Convert.FromBase64String(cipherText);
            using (var alg = System.Security.Cryptography.TripleDES.Create())
            using (ICryptoTransform t = alg.CreateDecryptor(Key, IV))
            {
                return Encoding.UTF8.GetString(t.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
