using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Brirotro.TelneVia.Custom.Password
{
    internal static class EncryptionHelper
    {
        /// <summary>A stable hash of the value, as hexadecimal text (used for folder and file names).</summary>
        internal static string GetHashCode(string value)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(value)).Select(b => b.ToString("x2")));
        }

        /// <summary>Hash of the value with the salt, as Base64 (used as key).</summary>
        internal static string GenerateHashWithSalt(string value, string salt)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(value + salt)));
        }

        /// <summary>Encrypts the message with AES under the key; the result is Base64 (IV first).</summary>
        internal static string EncryptMessage(string message, string key)
        {
            using (var aes = CreateAes(key))
            using (var output = new MemoryStream())
            {
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var plain = Encoding.UTF8.GetBytes(message ?? "");
                    crypto.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>Decrypts a message that <see cref="EncryptMessage"/> encrypted under the same key.</summary>
        internal static string DecryptMessage(string encryptedMessage, string key)
        {
            var data = Convert.FromBase64String(encryptedMessage);
            using (var aes = CreateAes(key))
            {
                aes.IV = data.Take(aes.BlockSize / 8).ToArray();
                using (var crypto = new CryptoStream(new MemoryStream(data, aes.IV.Length, data.Length - aes.IV.Length), aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}
