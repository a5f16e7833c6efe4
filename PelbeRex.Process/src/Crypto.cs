using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PelbeRex.Process
{
    /// <summary>
    /// Password-based encryption of text: AES-256 (CBC) with a key derived from the password
    /// (PBKDF2, random salt) and an HMAC-SHA256 over the result, all as one Base64 string.
    /// </summary>
    internal static class Crypto
    {
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int MacSize = 32;
        private const int Iterations = 10000;

        internal static string Encrypt(string plainText, string password)
        {
            byte[] salt = new byte[SaltSize];
            byte[] iv = new byte[IvSize];

            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
                rng.GetBytes(iv);
            }

            DeriveKeys(password, salt, out byte[] encryptionKey, out byte[] macKey);

            byte[] cipherText;

            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(encryptionKey, iv))
            {
                byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
                cipherText = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
            }

            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(salt, 0, salt.Length);
                ms.Write(iv, 0, iv.Length);
                ms.Write(cipherText, 0, cipherText.Length);

                byte[] body = ms.ToArray();
                byte[] mac = ComputeMac(macKey, body, body.Length);
                ms.Write(mac, 0, mac.Length);

                return Convert.ToBase64String(ms.ToArray());
            }
        }

        internal static string Decrypt(string encryptedText, string password)
        {
            byte[] data = Convert.FromBase64String(encryptedText.Trim());

            if (data.Length < SaltSize + IvSize + MacSize + 16)
            {
                throw new CryptographicException("The encrypted text is too short.");
            }

            byte[] salt = new byte[SaltSize];
            byte[] iv = new byte[IvSize];
            Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
            Buffer.BlockCopy(data, SaltSize, iv, 0, IvSize);

            DeriveKeys(password, salt, out byte[] encryptionKey, out byte[] macKey);

            int bodyLength = data.Length - MacSize;
            byte[] expectedMac = ComputeMac(macKey, data, bodyLength);
            int diff = 0;

            for (int i = 0; i < MacSize; i++)
            {
                diff |= expectedMac[i] ^ data[bodyLength + i];
            }

            if (diff != 0)
            {
                throw new CryptographicException("The encrypted text has been altered or the password is wrong.");
            }

            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(encryptionKey, iv))
            {
                int offset = SaltSize + IvSize;
                byte[] plainBytes = decryptor.TransformFinalBlock(data, offset, bodyLength - offset);
                return Encoding.UTF8.GetString(plainBytes);
            }
        }

        private static void DeriveKeys(string password, byte[] salt, out byte[] encryptionKey, out byte[] macKey)
        {
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(password, salt, Iterations))
            {
                encryptionKey = kdf.GetBytes(32);
                macKey = kdf.GetBytes(32);
            }
        }

        private static byte[] ComputeMac(byte[] macKey, byte[] data, int count)
        {
            using (HMACSHA256 hmac = new HMACSHA256(macKey))
            {
                return hmac.ComputeHash(data, 0, count);
            }
        }
    }
}
