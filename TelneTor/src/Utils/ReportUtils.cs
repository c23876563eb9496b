/*
 * Defines two data-contract records whose public fields serialise under the snake_case JSON keys
 * given in their DataMember names, each pairing an application or system-settings name with a
 * check status.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;
using TelneTor.Data;
using ToolManager;
using System.Reflection.Emit;

namespace TelneTor.Utils
{
    [DataContract]
    public class AppReport
    {
        [DataMember(Name = "application")]
        public string application;
        [DataMember(Name = "check_status")]
        public string check_status;
    }

    [DataContract]
    public class SysReport
    {
        [DataMember(Name = "system_settings_name")]
        public string system_settings_name;
        [DataMember(Name = "check_status")]
        public string check_status;
    }
}
