/*
 * Data contract describing the software by channel, name and version name: three public string
 * fields, each serialized under its DataMember name.
 */
using System.Runtime.Serialization;

namespace AppStore.NetWork
{
    [DataContract]
    public class CheckUpReq
    {
        /// <summary>
        /// 软件渠道
        /// </summary>
        [DataMember(Name = "softChannel")]
        public string softChannel;

        /// <summary>
        /// 软件名称
        /// </summary>
        [DataMember(Name = "softName")]
        public string softName;

        /// <summary>
        /// 版本号
        /// </summary>
        [DataMember(Name = "versionName")]
        public string versionName;
    }
}
