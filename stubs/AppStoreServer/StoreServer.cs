// Stand-in for the app-store server, which can't be had here. It answers the calls of
// AppStore.NetWork (search by name, download address, the package file with Content-Length,
// upgrade check, feedback) from a folder: apps.txt holds one app a line as "name|id|file", the
// files sit in packages/, and feedback is appended to feedback.txt. It binds to 127.0.0.1 only.
//   AppStoreServer.exe <port> <folder> [latest version]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

namespace AppStoreServer
{
    public class StoreServer
    {
        [DataContract] class SearchReq { [DataMember] public string[] packageNames; }
        [DataContract] class SearchHit { [DataMember] public long appId; [DataMember] public string appName; [DataMember] public long size; }
        [DataContract] class DownloadReq { [DataMember] public long appId; }
        [DataContract] class DownloadRes { [DataMember] public long appId; [DataMember] public string downloadUrl; [DataMember] public string providerAppId; [DataMember] public string fileName; }
        [DataContract] class UpgradeReq { [DataMember] public string versionName; [DataMember] public string softName; [DataMember] public string softChannel; }
        [DataContract] class UpgradeRes { [DataMember] public string downloadUrl; [DataMember] public string sizeStr; [DataMember] public long size; [DataMember] public string versionName; [DataMember] public string changeLog; [DataMember] public int isEnforced; }

        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private readonly string latest;
        private readonly string prefix;

        public StoreServer(int port, string folder, string latest)
        {
            this.folder = folder;
            this.latest = latest;
            prefix = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            var server = new StoreServer(int.Parse(args[0]), args[1], args.Length > 2 ? args[2] : null);
            server.Start();
            Console.WriteLine("listening on " + server.prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private List<string[]> Apps()
        {
            string file = Path.Combine(folder, "apps.txt");
            return File.Exists(file) ? File.ReadAllLines(file, Encoding.UTF8).Where(l => l.Contains('|')).Select(l => l.Split('|')).ToList() : new List<string[]>();
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                if (path.StartsWith("/files/"))
                {
                    string file = Path.Combine(folder, "packages", Path.GetFileName(Uri.UnescapeDataString(path.Substring(7))));
                    if (!File.Exists(file)) { context.Response.StatusCode = 404; context.Response.Close(); return; }
                    byte[] bytes = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                    return;
                }
                string answer;
                switch (path)
                {
                    case "/app/search":
                        var names = Read<SearchReq>(body).packageNames ?? new string[0];
                        answer = Write(Apps().Where(a => names.Contains(a[0])).Select(a => new SearchHit
                        {
                            appName = a[0],
                            appId = long.Parse(a[1]),
                            size = new FileInfo(Path.Combine(folder, "packages", a[2])).Length,
                        }).ToList());
                        break;
                    case "/app/download":
                        long id = Read<DownloadReq>(body).appId;
                        var app = Apps().FirstOrDefault(a => long.Parse(a[1]) == id);
                        answer = app == null ? "" : Write(new DownloadRes { appId = id, providerAppId = app[1], fileName = app[2], downloadUrl = prefix + "files/" + Uri.EscapeDataString(app[2]) });
                        break;
                    case "/soft/checkUpgrade":
                        var asked = Read<UpgradeReq>(body);
                        string setup = Path.Combine(folder, "packages", "setup.exe");
                        answer = latest == null || new Version(asked.versionName) >= new Version(latest) ? "" : Write(new UpgradeRes
                        {
                            versionName = latest,
                            downloadUrl = prefix + "files/setup.exe",
                            size = File.Exists(setup) ? new FileInfo(setup).Length : 0,
                            sizeStr = File.Exists(setup) ? new FileInfo(setup).Length / 1024 + "KB" : "0KB",
                            changeLog = "",
                        });
                        break;
                    case "/asstFeedback/encRAInsert":
                        lock (this) File.AppendAllText(Path.Combine(folder, "feedback.txt"), path + " " + body + Environment.NewLine);
                        answer = "ok";
                        break;
                    default:
                        context.Response.StatusCode = 404;
                        answer = "";
                        break;
                }
                byte[] data = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                try { context.Response.StatusCode = 500; context.Response.Close(); } catch { }
            }
        }


        private static T Read<T>(string json)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
            }
        }

        private static string Write(object o)
        {
            using (var ms = new MemoryStream())
            {
                new DataContractJsonSerializer(o.GetType()).WriteObject(ms, o);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
