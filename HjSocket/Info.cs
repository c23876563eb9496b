using System.Runtime.Serialization;

namespace HjSocket.Info
{
    /// <summary>Why a transfer is stopped. toCloseApp (the window closes) ends it as a break.</summary>
    public enum AskCloseType
    {
        CANCEL = 0,
        BREAK = 1,
        toCloseApp = BREAK,
    }

    /// <summary>What the receiver does when the file already exists at DestPath.</summary>
    public enum FileDealType
    {
        /// <summary>keep both: the new file gets a numbered name</summary>
        KeepBoth = 0,
        /// <summary>skip the old computer's copy</summary>
        Skip = 1,
        /// <summary>overwrite the new computer's copy</summary>
        Cover = 2,
    }

    public enum TransResType
    {
        /// <summary>the file is partly sent: the FileResourceInfo resumes it</summary>
        NEXT,
        SUC,
        FAIL,
    }

    public enum TransFinishType
    {
        SUC,
        CANCEL,
    }

    [DataContract]
    public class SendFileData
    {
        [DataMember]
        public string SrcPath { get; set; }
        [DataMember]
        public string DestPath { get; set; }
    }

    /// <summary>Where a partly sent file goes on: its index in the pushed list and the bytes sent.</summary>
    [DataContract]
    public class FileResourceInfo
    {
        [DataMember]
        public int index { get; set; }
        [DataMember]
        public long HasSendLength { get; set; }
    }
}
