/*
 * Two data contracts for a config lookup: the request sends a configNo string, and the reply
 * carries a configNo together with its configValue, both as plain strings.
 */
using System.Runtime.Serialization;

namespace AppStore.NetWork
{
    [DataContract]
    public class ConfigNoReq
    {
        /// <summary>
        /// 配置ID
        /// </summary>
        [DataMember(Name = "configNo")]
        public string configNo;
    }

    [DataContract]
    public class ConfigNoRes
    {
        /// <summary>
        /// 配置ID
        /// </summary>
        [DataMember(Name = "configNo")]
        public string configNo;

        /// <summary>
        /// 配置内容
        /// </summary>
        [DataMember(Name = "configValue")]
        public string configValue;
    }
}
