/*
 * Encrypts and decrypts strings with DES. Encrypt turns UTF-8 text into Base64 ciphertext and
 * Decrypt reverses it, both using a key built from the first eight characters of EncryptionKey and
 * the fixed IV. Any failure is rethrown as EncryptionException, while TryDecrypt swallows it and
 * returns null.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ExchangeCloudConnector.Exceptions;

namespace ExchangeCloudConnector.Helpers
{
    public class EncryptionHelper
    {
        const string EncryptionKey = "KEY_HERE";
        /// <summary>
        /// Static and overwritten at the start of each Encrypt or Decrypt call, so every instance
        /// shares it.
        /// </summary>
        private static byte[] key = new byte[] { };
        private static readonly byte[] IV = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xab, 0xcd, 0xef };

        public string Decrypt(string stringToDecrypt)
        {
            try
            {
                // DES takes an 8-byte key, which this gives only if those eight characters are
                // single-byte in UTF-8. Substring throws if EncryptionKey is shorter than eight
                // characters.
                key = Encoding.UTF8.GetBytes(EncryptionKey.Substring(0, 8));
                var des = new DESCryptoServiceProvider();
                var inputByteArray = Convert.FromBase64String(stringToDecrypt);
                var ms = new MemoryStream();
                var cs = new CryptoStream(ms, des.CreateDecryptor(key, IV), CryptoStreamMode.Write);

                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // Writes the final block and handles its padding; without this call the last block
                // would be missing from ms.
                cs.FlushFinalBlock();
                return Encoding.UTF8.GetString(ms.ToArray());
            }
            catch (Exception ex)
            {
                throw new EncryptionException("Unable to decrypt string.", ex);
            }
        }

        public string Encrypt(string stringToEncrypt)
        {
            try
            {
                key = Encoding.UTF8.GetBytes(EncryptionKey.Substring(0, 8));
                var des = new DESCryptoServiceProvider();
                var inputByteArray = Encoding.UTF8.GetBytes(stringToEncrypt);
                var ms = new MemoryStream();
                var cs = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);

                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception ex)
            {
                throw new EncryptionException(string.Format("Unable to encrypt."), ex);
            }
        }

        public string TryDecrypt(string stringToDecrypt)
        {
            try
            {
                return Decrypt(stringToDecrypt);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
