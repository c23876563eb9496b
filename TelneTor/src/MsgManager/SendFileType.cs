/*
 * Enums marking what is being sent and how a send ended.
 */
namespace TelneTor.MsgManager
{
    /// <summary>
    /// 当前发送的是目录还是文件，目录需要发送文件结构之类的东西
    /// </summary>
    public enum SendFileType
    {
        Directory,
        File
    }

    public enum SendFileFailCode
    {
        /// <summary>
        /// Trance is 0, so it is the default value.
        /// </summary>
        Trance,
        Success,
        Fail,
        AuthErro,
        Canceled
    }
}
