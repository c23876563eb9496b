using System.Collections.Generic;
using System.ComponentModel;
using HjSocket.Info;
using TelneTor.Pages.OldCom;

namespace TelneTor.MsgManager
{
    /// <summary>
    /// One move task on the old computer: its selection, where it stands, and what failed.
    /// </summary>
    public class TaskInfo
    {
        public string Id;
        /// <summary>UTC ticks</summary>
        public long StartDateTime;
        public long RunTime;
        public bool HasAppSend;
        public bool HasSysSend;
        public int HasSendCount;
        public int CurSenIndex;
        public int HasSetAppCount;
        public int HasSetSysCount;
        public int CurSetSysIndex;
        public int CurSendAppIndex;
        public int AppDataHasSending;
        public string CurSendName;
        public long TotalSize;
        public long HasSendSize;
        public TheTaskState TheState;
        public List<FileResourceInfo> FileResInfoList;
        public BindingList<SysShowInfo> TheSysShowList;
        public BindingList<AppShowInfo> TheAppShowList;
        public BindingList<UserData> UserDataList;
        public List<DirData> TheFiles;
        public List<SendFileData> TheSendFileDataList;
        public List<SendFailFiles> FailFiles;
        public List<AppList.AppInfo> FailAppList;
        public List<SysData> FailSysList;
    }

    /// <summary>
    /// What SaveTaskInfo writes of a task and GetLastTaskInfo reads back (JSON).
    /// </summary>
    public class TaskInfoSave
    {
        public string Id;
        public long StartDateTime;
        public long RunTime;
        public bool HasAppSend;
        public bool HasSysSend;
        public int HasSendCount;
        public int CurSenIndex;
        public int HasSetAppCount;
        public int HasSetSysCount;
        public int CurSendAppIndex;
        public int AppDataHasSending;
        public long TotalSize;
        public long HasSendSize;
        public TheTaskState TheState;
        public List<FileResourceInfo> FileResInfo;
        public List<SysData> TheSysList;
        public List<AppList.AppInfo> TheAppList;
        public List<UserSaveData> TheUseList;
        public List<FileData> TheFiles;
        public List<SendFileData> TheSendFileDataList;
        public List<SendFailFiles> FailFiles;
        public List<AppList.AppInfo> FailAppList;
        public List<SysData> FailSysList;
    }

    public class SendFailFiles
    {
        public SendFileType Type;
        public SendFileFailCode FailCode;
        public string FilePath;
        public string FileName;
    }

    public class SysData
    {
        public string SysName;
        public bool IsChecked;
    }

    public class UserSaveData
    {
        public string Name;
        public int IsChecked;
        public string TargetPath;
        public string TargetDriver;
    }

    /// <summary>A chosen folder or file of the tree, by its full path.</summary>
    public class FileData
    {
        public string DirPath;
        public int DirState;
        public int TargetDriver;
    }

    /// <summary>A drive of the new computer that files can go to.</summary>
    public class DriverInfo
    {
        public string Name { get; set; }
        /// <summary>Destination prefix on the new computer, ending in "\".</summary>
        public string Path { get; set; }
        /// <summary>The drive root, such as "D:\".</summary>
        public string Real { get; set; }
        public long FreeSize { get; set; }
        /// <summary>Bytes the task still writes to this drive.</summary>
        public long totalSize { get; set; }
    }
}

namespace AppList
{
    /// <summary>An app of the task as saved, or as failed.</summary>
    public class AppInfo
    {
        public string AppName;
        public string Icon;
        public bool IsChecked;
    }
}
