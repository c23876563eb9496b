using System.Runtime.Serialization;

namespace AppStore.NetWork
{
    /// <summary>One hit of a search by package names.</summary>
    [DataContract]
    public class AppSearchRes
    {
        [DataMember(Name = "appId")]
        public long appId;
        [DataMember(Name = "appName")]
        public string appName;
        [DataMember(Name = "size")]
        public long size;
    }
}
