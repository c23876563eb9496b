/*
 * Data contract carrying an array of package names, serialized as packageNames.
 */
using System.Runtime.Serialization;

namespace AppStore.NetWork
{
    [DataContract]
    public class AppSearchReq
    {
        [DataMember(Name = "packageNames")]
        public string[] packageNames;
    }
}
