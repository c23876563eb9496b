using System.Runtime.Serialization;

namespace AppStore.NetWork
{
    /// <summary>A newer version of this program; isEnforced is 1 when the update can't be declined.</summary>
    [DataContract]
    public class CheckUpRes
    {
        [DataMember(Name = "downloadUrl")]
        public string downloadUrl;
        [DataMember(Name = "sizeStr")]
        public string sizeStr;
        [DataMember(Name = "size")]
        public long size;
        [DataMember(Name = "versionName")]
        public string versionName;
        [DataMember(Name = "changeLog")]
        public string changeLog;
        [DataMember(Name = "isEnforced")]
        public int isEnforced;
    }
}
