/*
 * Wraps a few server calls and one config read in blocking static methods. Request objects are
 * filled, turned into JSON with Strings.ObjectToJson and passed with a path to
 * NetWorks.CreateTheNetTask. Each caller then waits on the task, so the calling thread blocks
 * until the request ends. GetPriVersion reads a stored config entry instead and parses its JSON
 * value.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AppStore.NetWork;
using TelneTor.Utils;

namespace TelneTor.NetWork
{
    public class MagicNet
    {
        public static readonly bool IS_REAL = true;

        /// <summary>
        /// Read once when the type is initialized, from the running assembly, and sent with each
        /// feedback request.
        /// </summary>
        public static string VERSION = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public static string GetTimeTmp()
        {
            // Hashing a fixed prefix plus the UTC tick count gives a new value for calls made at
            // different ticks.
            return Strings.MD5("D" + DateTime.UtcNow.Ticks);
        }

        public static string GetPriVersion()
        {
            var code = AppMaps.GetConfig("mi_asst_privacy_version");
            // A missing entry or an empty value returns null, which differs from the empty string
            // returned when parsing fails.
            if (code == null || String.IsNullOrEmpty(code.configValue))
            {
                return null;
            }

            var configValue = code.configValue;
            if (string.IsNullOrEmpty(configValue))
            {
                return "";
            }

            // Only the code key of the stored JSON is returned; size is parsed but not used.
            var res = (UpPriverRes)Strings.JsonToObject(configValue, new UpPriverRes());
            if (res == null)
            {
                return "";
            }

            return res.code;
        }

        public static void UpPriVersion(string version)
        {
            var priver = new UpPriverReq();
            priver.privacyVersion = version;
            var json = Strings.ObjectToJson(priver);
            // Wait blocks until the post completes, and the ConfigNoRes reply is discarded.
            Task.Run(() => NetWorks.CreateTheNetTask<ConfigNoRes>("/asstPrivacy/add", json))
                .Wait();
        }

        public static string EncRAInsert(string content, string mobile)
        {
            var req = new AsstFeedbackReq();
            req.content = content;
            req.mobile = mobile;
            req.versionName = VERSION;
            var json = Strings.ObjectToJson(req);
            // A failed request makes Wait throw an AggregateException; otherwise Result holds the
            // reply as a string.
            var tsk = Task.Run(() => NetWorks.CreateTheNetTask<string>("/asstFeedback/encRAInsert", json));
            tsk.Wait();
            return tsk.Result;
        }

        [DataContract]
        public class UpPriverReq
        {
            [DataMember(Name = "privacyVersion")]
            public string privacyVersion;
        }

        [DataContract]
        public class UpPriverRes
        {
            [DataMember(Name = "code")] public string code;
            [DataMember(Name = "size")] public string size;
        }

        [DataContract]
        public class AsstFeedbackReq
        {
            [DataMember(Name = "content")] public string content;
            [DataMember(Name = "mobile")] public string mobile;
            [DataMember(Name = "versionName")] public string versionName;
            /// <summary>
            /// EncRAInsert never sets mebUserId, so it is always sent as 0.
            /// </summary>
            [DataMember(Name = "mebUserId")] public int mebUserId;
        }
    }
}
