/*
 * Data contract grouping three strings for one app (a local name, a package name and a menu name),
 * each serialized under the same name it has in code.
 */
using System;
using System.Runtime.Serialization;

namespace AppStore.NetWork
{
    [DataContract]
    public class AppInfoMap
    {
        /// <summary>
        /// localName
        /// </summary>
        [DataMember(Name = "localName")]
        public String localName { get; set; }

        /// <summary>
        /// packageName
        /// </summary>
        [DataMember(Name = "packageName")]
        public String packageName { get; set; }


        /// <summary>
        /// menuName
        /// </summary>
        [DataMember(Name = "menuName")]
        public String menuName { get; set; }
    }
}
