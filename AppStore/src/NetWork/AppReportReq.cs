using System.Runtime.Serialization;

namespace AppStore.NetWork
{
    /// <summary>
    /// Both fields are ints with no null state, so an unset type goes out as 0.
    /// </summary>
    [DataContract]
    public class AppReportReq
    {
        /// <summary>
        /// app id
        /// </summary>
        [DataMember(Name = "appId")]
        public int appId;

        /// <summary>
        /// 上报类型
        /// </summary>
        [DataMember(Name = "type")]
        public int type;
    }
}
