using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;

namespace TelneTor.Utils
{
    /// <summary>
    /// JSON through DataContractJsonSerializer, and the digests and encryption the messages use.
    /// </summary>
    public static class Strings
    {
        public static string ObjectToJson(this object o)
        {
            using (var ms = new MemoryStream())
            {
                new DataContractJsonSerializer(o.GetType()).WriteObject(ms, o);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <returns>an object of template's type, or null for empty or unreadable text</returns>
        public static object JsonToObject(this string json, object template)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    return new DataContractJsonSerializer(template.GetType()).ReadObject(ms);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static string MD5(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Encrypts with the feedback server's public key (setting "FeedbackPublicKey", RSA key
        /// XML), block by block, as Base64.
        /// </summary>
        public static string RSAEncrypt(string text)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(ConfigurationManager.AppSettings["FeedbackPublicKey"]);
                byte[] data = Encoding.UTF8.GetBytes(text ?? "");
                int block = rsa.KeySize / 8 - 11;
                var output = new List<byte>();
                for (int i = 0; i < data.Length; i += block)
                {
                    byte[] part = new byte[Math.Min(block, data.Length - i)];
                    Array.Copy(data, i, part, 0, part.Length);
                    output.AddRange(rsa.Encrypt(part, false));
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }
    }
}
