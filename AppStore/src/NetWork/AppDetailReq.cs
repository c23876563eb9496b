/*
 * Data contract carrying one integer app id, serialized under the member name appId.
 */
using System.Runtime.Serialization;

namespace AppStore.NetWork
{
    [DataContract]
    public class AppDetailReq
    {
        /// <summary>
        /// app id
        /// </summary>
        [DataMember(Name = "appId")]
        public int appId;
    }
}
