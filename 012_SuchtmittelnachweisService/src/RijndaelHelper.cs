/*
 * Encrypts UTF-8 strings with a Rijndael instance built from a caller-supplied key and IV, and
 * returns the ciphertext as uppercase hex without separators; Decrypt turns that hex form back
 * into the string. Key and IV are fixed for each instance, so the same input always gives the same
 * output.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System;

namespace SuchtmittelnachweisService
{
    public class RijndaelHelper : IDisposable
    {
        private Rijndael rijndael;
        private UTF8Encoding encoding;

        public RijndaelHelper(byte[] key, byte[] vector)
        {
            encoding = new UTF8Encoding();
            rijndael = Rijndael.Create();
            // The setters throw CryptographicException when the key or IV length is not valid for
            // the algorithm, e.g. an IV that is not 16 bytes under the default block size.
            rijndael.Key = key;
            rijndael.IV = vector;
        }

        private static byte[] GetBytes(string str)
        {
            int length = str.Length;
            // An odd-length string makes the last Substring run past the end and throw.
            byte[] res = new byte[length / 2];
            for (int i = 0; i < length; i += 2)
            {
                res[i / 2] = Convert.ToByte(str.Substring(i, 2), 16);
            }
            return res;
        }

        private static string GetString(byte[] bytes)
        {
            // Produces the same two-characters-per-byte hex form that GetBytes reads, so Encrypt
            // output can be passed straight to Decrypt.
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        public string Encrypt(string valueToEncrypt)
        {
            var bytes = encoding.GetBytes(valueToEncrypt);

            using (var encryptor = rijndael.CreateEncryptor())
            {
                using (var stream = new MemoryStream())
                {
                    using (var crypto = new CryptoStream(stream, encryptor, CryptoStreamMode.Write))
                    {
                        crypto.Write(bytes, 0, bytes.Length);
                        // FlushFinalBlock writes the padded last block. Without it, reading the
                        // stream back before the CryptoStream is disposed would miss that block.
                        crypto.FlushFinalBlock();
                        stream.Position = 0;
                        var encrypted = new byte[stream.Length];
                        stream.Read(encrypted, 0, encrypted.Length);
                        return GetString(encrypted);
                    }
                }
            }
        }

        public string Decrypt(string strin)
        {
            var bytesin = GetBytes(strin);
            using (var decryptor = rijndael.CreateDecryptor())
            {
                using (var stream = new MemoryStream())
                {
                    using (var crypto = new CryptoStream(stream, decryptor, CryptoStreamMode.Write))
                    {
                        crypto.Write(bytesin, 0, bytesin.Length);
                        // Here FlushFinalBlock strips the padding and can throw
                        // CryptographicException when it does not check out, as with a wrong key
                        // or IV.
                        crypto.FlushFinalBlock();
                        stream.Position = 0;
                        var decrypted = new byte[stream.Length];
                        stream.Read(decrypted, 0, decrypted.Length);
                        return encoding.GetString(decrypted);
                    }
                }
            }
        }

        /// <summary>
        /// Releases the algorithm's resources; the object should not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            if (rijndael != null)
                rijndael.Dispose();
        }
    }
}
