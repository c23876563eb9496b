/*
 * Data contract for a download reply: the app id, a download URL, a provider app id and a file
 * name, each serialized under the name in its DataMember attribute.
 */
using System.Runtime.Serialization;

namespace AppStore.NetWork
{
    /// <summary>
    /// Members are public get/set properties, so a data contract serializer can fill each of them
    /// when reading a reply.
    /// </summary>
    [DataContract]
    public class AppDownloadRes
    {
        /// <summary>
        /// app id
        /// </summary>
        [DataMember(Name = "appId")]
        public long appId { get; set; }

        /// <summary>
        /// 下载urL
        /// </summary>
        [DataMember(Name = "downloadUrl")]
        public string downloadUrl { get; set; }

        /// <summary>
        /// 提供方应用id
        /// </summary>
        [DataMember(Name = "providerAppId")]
        public string providerAppId { get; set; }

        /// <summary>
        /// 文件名称
        /// </summary>
        [DataMember(Name = "fileName")]
        public string fileName { get; set; }

    }
}
