using System;
using System.ComponentModel;
using System.IO;
using TelneTor.Utils;

namespace TelneTor.MsgManager
{
    /// <summary>
    /// The user profiles of this computer (the folders beside this user's profile that hold a
    /// registry hive), with their sizes.
    /// </summary>
    public class UserManager
    {
        private static UserManager instance = null;
        private static readonly object obj = new object();

        public static UserManager Instance
        {
            get
            {
                lock (obj)
                {
                    return instance ?? (instance = new UserManager());
                }
            }
        }

        public BindingList<UserData> UserDataList = new BindingList<UserData>();

        private UserManager()
        {
            try
            {
                foreach (var dir in Directory.GetParent(FileTools.UserProfile).GetDirectories())
                {
                    if (dir.Name == "Default" || !File.Exists(Path.Combine(dir.FullName, "NTUSER.DAT"))) continue;
                    long size = Catalog.SizeOf(dir.FullName);
                    UserDataList.Add(new UserData
                    {
                        Name = dir.Name,
                        Path = dir.FullName,
                        Size = size,
                        SizeStr = FileTools.GetSizeStr(size),
                        Icon = "pack://application:,,,/MPCmover;component/Resource/icon_dir_user.png",
                    });
                }
            }
            catch (Exception e)
            {
                ToolManager.Logcat.Log(e);
            }
        }
    }
}
