using System;
using System.Security.Cryptography;
using System.Text;

namespace Common.Class
{
    /// <summary>
    /// The text format of the files the engine writes and reads itself (settings, licence, the
    /// script pack): TripleDES over UTF-8, written as Base64.
    /// </summary>
    public static class CryptorEngine
    {
        const string securityKey = "DRALETEC.Common.CryptorEngine";

        static TripleDESCryptoServiceProvider provider(bool useHashing)
        {
            byte[] key = Encoding.UTF8.GetBytes(securityKey);
            if (useHashing)
            {
                using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
                    key = md5.ComputeHash(key);
            }
            else
            {
                Array.Resize(ref key, 24);
            }
            return new TripleDESCryptoServiceProvider { Key = key, Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 };
        }

        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            if (toEncrypt == null)
                return null;
            byte[] data = Encoding.UTF8.GetBytes(toEncrypt);
            using (TripleDESCryptoServiceProvider des = provider(useHashing))
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
        }

        /// <summary>Null gives null, so a missing entry stays missing.</summary>
        public static string Decrypt(string cipherString, bool useHashing)
        {
            if (cipherString == null)
                return null;
            byte[] data = Convert.FromBase64String(cipherString);
            using (TripleDESCryptoServiceProvider des = provider(useHashing))
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
        }
    }
}
