/*
 * Each call gets a fresh Aes from Create, set from the key and IV decoded once in the constructor,
 * so a value decrypts only with the key and IV it was encrypted with.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WelraFenFramework.Security
{
    /// <summary>
    /// AES (CBC, PKCS7) encryption of column values with the plug-in's key and IV, both given as
    /// base64 text; the cipher text is stored as base64.
    /// </summary>
    public class SecurityFips
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public SecurityFips(string aesKey, string aesIV)
        {
            // Malformed base64 throws FormatException here. A key that is not 16, 24 or 32 bytes,
            // or an IV that is not 16 bytes, throws only later, when Create assigns it.
            _key = Convert.FromBase64String(aesKey);
            _iv = Convert.FromBase64String(aesIV);
        }

        public string EncryptToBase64String(string plain)
        {
            using (var aes = Create())
            using (var encryptor = aes.CreateEncryptor())
            {
                // Null is encrypted as an empty string, which PKCS7 pads to one 16-byte block, or
                // 24 base64 characters.
                var bytes = Encoding.UTF8.GetBytes(plain ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public string DecryptFromBase64String(string cipher)
        {
            // Null or empty input gives "" without decrypting, so an encrypted null also comes
            // back as "".
            if (string.IsNullOrEmpty(cipher)) return string.Empty;
            using (var aes = Create())
            using (var decryptor = aes.CreateDecryptor())
            {
                var bytes = Convert.FromBase64String(cipher);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        private Aes Create()
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = _key;
            aes.IV = _iv;
            return aes;
        }
    }
}
