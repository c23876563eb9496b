/*
 * Declares the message shapes exchanged as JSON. Each DataContract class maps its public fields to
 * the wire key given in DataMember, so renaming a C# field keeps the key, while editing a Name
 * string changes it. PostMsgData<T> wraps any payload type in a code and index envelope, and the
 * other contracts are payloads or replies. TaskResult and AppData carry no contract attributes and
 * expose properties instead of fields.
 */
using System.Runtime.Serialization;

namespace TelneTor.Data
{
    [DataContract]
    public class PostMsgData<T>
    {
        /// <summary>
        /// The caller picks T when reading or writing the envelope, so one class serves every
        /// payload type.
        /// </summary>
        [DataMember(Name = "code")] public string code;

        [DataMember(Name = "data")] public T data;

        [DataMember(Name = "index")] public string index;
    }


    [DataContract]
    public class SimpleMsgReq
    {
        [DataMember(Name = "taskId")] public string taskId;
        [DataMember(Name = "comName")] public string comName;
        [DataMember(Name = "needTime")] public string needTime;
    }


    [DataContract]
    public class SimpleMsgAck
    {
        [DataMember(Name = "result")] public int result;
        [DataMember(Name = "comName")] public string comName;
        [DataMember(Name = "jsonMsg")] public string jsonMsg;
    }

    [DataContract]
    public class MsgVersion
    {
        [DataMember(Name = "taskId")] public string taskId;
        [DataMember(Name = "version")] public string version;
    }


    [DataContract]
    public class MsgTaskID
    {
        [DataMember(Name = "taskId")] public string taskId;

        [DataMember(Name = "apps")] public string apps;
        /// <summary>
        /// Both the field and its key are spelled dirvers; the key string, not the field name,
        /// decides which JSON key is read or written.
        /// </summary>
        [DataMember(Name = "dirvers")] public string dirvers;
        [DataMember(Name = "users")] public string users;
        [DataMember(Name = "usrPath")] public string usrPath;
        [DataMember(Name = "modal")] public string modal;
    }

    [DataContract]
    public class MsgAppInfo
    {
        [DataMember(Name = "wechatDataPath")] public string wechatDataPath;
        [DataMember(Name = "qqDataPath")] public string qqDataPath;

        [DataMember(Name = "localPath")] public string localPath;


        [DataMember(Name = "sucApp")] public string sucApp;

        [DataMember(Name = "failApp")] public string failApp;
    }

    [DataContract]
    public class MsgSigAppInfo
    {
        [DataMember(Name = "name")] public string name;

        [DataMember(Name = "path")] public string path;

        /// <summary>
        /// suc and pro are ints, so a JSON message without these keys leaves them at 0.
        /// </summary>
        [DataMember(Name = "suc")] public int suc;

        [DataMember(Name = "pro")] public int pro;
    }

    [DataContract]
    public class AppInfoTask
    {
        [DataMember(Name = "appName")] public string appName;

        [DataMember(Name = "appTip")] public string appTip;
    }

    public class TaskResult
    {
        public int Result { get; set; }
    }

    /// <summary>
    /// Inheriting Result lets one object carry both the outcome code and the app's name, download
    /// address and icon.
    /// </summary>
    public class AppData : TaskResult
    {
        public string AppName { get; set; }

        public string DownloadUrl { get; set; }

        public string Icon { get; set; }
    }
}
