/*
 * Encrypts and decrypts UTF-8 text with AES and Base64-encodes the ciphertext. The constructor
 * derives a 32-byte key and a 16-byte IV from the password and salt with Rfc2898DeriveBytes over
 * 1000 iterations. Decrypt works only with an instance built from the same password and salt. Null
 * passes through both methods as null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common.Utils
{
    /// <summary>
    /// Symmetric (AES) encryption of text, keyed by a password and a salt.
    /// </summary>
    public class Encryption
    {
        private readonly byte[] key;
        private readonly byte[] iv;

        public Encryption(string password, string salt)
        {
            using (var derived = new Rfc2898DeriveBytes(password, Encoding.UTF8.GetBytes(salt), 1000))
            {
                // The key and the IV are read one after the other from the same derived stream;
                // swapping these two calls changes both values and no earlier ciphertext would
                // decrypt.
                key = derived.GetBytes(32);
                iv = derived.GetBytes(16);
            }
        }

        public string Encrypt(string plainText)
        {
            if (plainText == null)
                return null;
            using (var aes = Aes.Create())
            using (var output = new MemoryStream())
            {
                // The CryptoStream must be disposed before output.ToArray runs so the final padded
                // block is flushed; this is why ToArray sits after this inner using.
                using (var stream = new CryptoStream(output, aes.CreateEncryptor(key, iv), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(plainText);
                    stream.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public string Decrypt(string cipherText)
        {
            if (cipherText == null)
                return null;
            using (var aes = Aes.Create())
            using (var input = new MemoryStream(Convert.FromBase64String(cipherText)))
            using (var stream = new CryptoStream(input, aes.CreateDecryptor(key, iv), CryptoStreamMode.Read))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
