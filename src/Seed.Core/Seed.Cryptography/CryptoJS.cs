/*
 * Encrypts and decrypts strings with a passphrase using AES-256 in CBC mode, and packs the result
 * as Base64 of the ASCII marker "Salted__", an 8-byte random salt and the ciphertext. Encode draws
 * the salt. Both methods derive key and IV from passphrase and salt through GenerateKeyIv. Decode
 * reads the salt back from bytes 8 to 15, so it needs the same passphrase to get the same key. A
 * null or empty value or passphrase throws ArgumentNullException in both directions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VallaLio.Seed.Cryptography
{
    public static class CryptoJS
    {
        public static string Encode(string value, string pass)
        {
            if (value == null || value.Length <= 0)
                throw new ArgumentNullException("value");
            if (pass == null || pass.Length <= 0)
                throw new ArgumentNullException("pass");

            // The salt is 8 fresh random bytes, none of them zero. It is stored in the output so
            // Decode can rebuild the same key and IV.
            var keyData = new byte[8];
            var rng = new RNGCryptoServiceProvider();
            rng.GetNonZeroBytes(keyData);
            
            byte[] keyBytes;
            byte[] ivBytes;
            GenerateKeyIv(pass, keyData, out keyBytes, out ivBytes);

            MemoryStream encryptedStream = null;
            RijndaelManaged rijndaelCipher = null;
            try
            {
                // A 128-bit block makes Rijndael AES. Key is set after KeySize so the 32-byte key
                // matches the declared size. Padding stays at the default, PKCS7.
                rijndaelCipher = new RijndaelManaged
                {
                    Mode = CipherMode.CBC,
                    KeySize = 256,
                    BlockSize = 128,
                    Key = keyBytes,
                    IV = ivBytes
                };
                var transform = rijndaelCipher.CreateEncryptor(rijndaelCipher.Key, rijndaelCipher.IV);

                encryptedStream = new MemoryStream();
                using (var cryptoStream = new CryptoStream(encryptedStream, transform, CryptoStreamMode.Write))
                {
                    // Disposing the writer closes the CryptoStream, which writes the final padded
                    // block. The text is written as UTF-8, the StreamWriter default.
                    using (var streamWriter = new StreamWriter(cryptoStream))
                    {
                        streamWriter.Write(value);
                        streamWriter.Flush();
                        streamWriter.Close();
                    }
                }

                rijndaelCipher.Dispose();
            }
            finally
            {
                if (encryptedStream != null)
                    encryptedStream.Close();
                if (rijndaelCipher != null)
                    rijndaelCipher.Clear();
            }
            // MemoryStream.ToArray still returns the contents after the finally block has closed
            // the stream.
            var encrypted = encryptedStream.ToArray();

            // The layout is 8 marker bytes, then 8 salt bytes, then ciphertext in whole 16-byte
            // blocks. A 5-byte ASCII value pads to 16 bytes, giving 32 bytes and 44 Base64
            // characters.
            var encryptedBytesWithSalt = new byte[keyData.Length + encrypted.Length + 8];
            Buffer.BlockCopy(Encoding.ASCII.GetBytes("Salted__"), 0, encryptedBytesWithSalt, 0, 8);
            Buffer.BlockCopy(keyData, 0, encryptedBytesWithSalt, 8, keyData.Length);
            Buffer.BlockCopy(encrypted, 0, encryptedBytesWithSalt, keyData.Length + 8, encrypted.Length);

            return Convert.ToBase64String(encryptedBytesWithSalt);
        }

        public static string Decode(string value, string pass)
        {
            if (value == null || value.Length <= 0)
                throw new ArgumentNullException("value");
            if (pass == null || pass.Length <= 0)
                throw new ArgumentNullException("pass");

            var encryptedWithSaltBytes = Convert.FromBase64String(value);

            // The first 8 bytes, the marker, are skipped without being checked. Input shorter than
            // 16 bytes gives a negative array length, and the allocation throws.
            var encryptedKeyData = new byte[8];
            var encryptedBytes = new byte[encryptedWithSaltBytes.Length - encryptedKeyData.Length - 8];
            Buffer.BlockCopy(encryptedWithSaltBytes, 8, encryptedKeyData, 0, encryptedKeyData.Length);
            Buffer.BlockCopy(encryptedWithSaltBytes, encryptedKeyData.Length + 8, encryptedBytes, 0, encryptedBytes.Length);

            byte[] keyBytes;
            byte[] ivBytes;
            GenerateKeyIv(pass, encryptedKeyData, out keyBytes, out ivBytes);

            RijndaelManaged rijndaelCipher = null;
            string plaintext;
            try
            {
                // Same cipher settings as Encode. A wrong passphrase gives a different key, which
                // usually makes the padding check throw a CryptographicException during ReadToEnd.
                rijndaelCipher = new RijndaelManaged
                {
                    Mode = CipherMode.CBC,
                    KeySize = 256,
                    BlockSize = 128,
                    Key = keyBytes,
                    IV = ivBytes
                };
                var transform = rijndaelCipher.CreateDecryptor(rijndaelCipher.Key, rijndaelCipher.IV);
                using (var memoryStream = new MemoryStream(encryptedBytes))
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read))
                    {
                        using (var streamReader = new StreamReader(cryptoStream))
                        {
                            plaintext = streamReader.ReadToEnd();
                            streamReader.Close();
                        }
                    }
                }

                rijndaelCipher.Dispose();
            }
            finally
            {
                if (rijndaelCipher != null)
                    rijndaelCipher.Clear();
            }

            return plaintext;
        }

        /// <summary>
        /// Derives 48 bytes by chained MD5. The first round hashes passphrase plus salt, and each
        /// later round hashes the previous digest plus passphrase plus salt. Each round adds 16
        /// bytes, so three rounds run. Bytes 0 to 31 become the 256-bit key and bytes 32 to 47 the
        /// 128-bit IV.
        /// </summary>
        private static void GenerateKeyIv(string passphrase, byte[] salt, out byte[] key, out byte[] iv)
        {
            var keyIvarray = new List<byte>(48);
            var passphraseBytes = Encoding.UTF8.GetBytes(passphrase);
            var arrHash = new byte[0];
            var md5 = MD5.Create();
            var hashed = false;

            while (!hashed)
            {
                var combined = arrHash.Length + passphraseBytes.Length + salt.Length;
                var combinedBytes = new byte[combined];

                Buffer.BlockCopy(arrHash, 0, combinedBytes, 0, arrHash.Length);
                Buffer.BlockCopy(passphraseBytes, 0, combinedBytes, arrHash.Length, passphraseBytes.Length);
                Buffer.BlockCopy(salt, 0, combinedBytes, arrHash.Length + passphraseBytes.Length, salt.Length);

                arrHash = md5.ComputeHash(combinedBytes);
                keyIvarray.AddRange(arrHash);

                if (keyIvarray.Count >= 48)
                    hashed = true;
            }

            key = new byte[32];
            iv = new byte[16];
            keyIvarray.CopyTo(0, key, 0, 32);
            keyIvarray.CopyTo(32, iv, 0, 16);

            md5.Clear();
            md5.Dispose();
        }
    }
}
