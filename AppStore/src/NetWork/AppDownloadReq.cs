/*
 * Data contract carrying one app id, typed long here, serialized under appId.
 */
using System.Runtime.Serialization;

namespace AppStore.NetWork
{
    [DataContract]
    public class AppDownloadReq
    {
        /// <summary>
        /// app id
        /// </summary>
        [DataMember(Name = "appId")]
        public long appId { get; set; }
    }
}
