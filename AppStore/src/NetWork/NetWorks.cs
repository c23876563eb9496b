using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;

namespace AppStore.NetWork
{
    /// <summary>
    /// Posts JSON to the app-store server named by the setting "AppStoreServer" in the program's
    /// App.config, and reads the answer as text or as a DataContract type.
    /// </summary>
    public static class NetWorks
    {
        public static string BaseUrl
        {
            get { return (ConfigurationManager.AppSettings["AppStoreServer"] ?? "").TrimEnd('/'); }
        }

        /// <returns>the answer, or default(T) when the server can't be reached or the answer doesn't fit T</returns>
        public static T CreateTheNetTask<T>(string path, string json)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(BaseUrl + path);
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Timeout = 15000;
                byte[] body = Encoding.UTF8.GetBytes(json ?? "");
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    string text = reader.ReadToEnd();
                    if (typeof(T) == typeof(string)) return (T)(object)text;
                    if (string.IsNullOrWhiteSpace(text)) return default(T);
                    using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                    {
                        return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("CreateTheNetTask " + path + " " + e.Message);
                return default(T);
            }
        }

        public static string ToJson(object o)
        {
            using (var ms = new MemoryStream())
            {
                new DataContractJsonSerializer(o.GetType()).WriteObject(ms, o);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
