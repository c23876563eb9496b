using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AppStore.Utils;
using Microsoft.Win32;
using TelneTor.Data;
using TelneTor.MsgManager;
using TelneTor.NetWork;
using TelneTor.Pages.OldCom;
using TelneTor.Utils;
using ToolManager;
using Xunit;

namespace TelneTor.Tests
{
    [Collection("store")]
    public class EngineTests : IClassFixture<StoreFixture>
    {
        private readonly StoreFixture store;

        public EngineTests(StoreFixture store)
        {
            this.store = store;
            // xUnit builds a new instance for each test, so this resets the selection data before
            // every test.
            DataSelManager.CreateAllData("", "", "", true);
        }

        /// <summary>
        /// Clears the shared file list and builds C:\ → docs (30) holding a.txt (10) and b.txt
        /// (20); returns docs.
        /// </summary>
        private static DirData Tree()
        {
            FileManager.TheFiles.Clear();
            var root = new DirData { DirName = "C", DirPath = "C:\\" };
            var dir = new DirData { DirName = "docs", Parent = root, Type = 1, Flag = 1, Size = 30 };
            dir.ChildrenFile.Add(new DirData { DirName = "a.txt", Parent = dir, Type = 2, Size = 10 });
            dir.ChildrenFile.Add(new DirData { DirName = "b.txt", Parent = dir, Type = 2, Size = 20 });
            root.ChildrenDir.Add(dir);
            FileManager.TheFiles.Add(root);
            return dir;
        }

        [Fact]
        public void SavedTaskResumesWithItsSelectionsFilesIncluded()
        {
            DirData docs = Tree();
            SendFileManager.CreateTask();
            docs.ChildrenFile[1].DirState = 1;
            SysManager.Instance.TheSysShowList[0].IsChecked = true;
            SendFileManager.TheTaskInfo.TheState = TheTaskState.TranceFile;
            SendFileManager.TheTaskInfo.TheSendFileDataList.Add(new HjSocket.Info.SendFileData { SrcPath = "C:\\docs\\b.txt", DestPath = "D:\\docs\\b.txt" });
            SendFileManager.TheTaskInfo.FileResInfoList = new List<HjSocket.Info.FileResourceInfo> { new HjSocket.Info.FileResourceInfo { index = 0, HasSendLength = 7 } };
            string id = SendFileManager.TheTaskInfo.Id;
            SendFileManager.SaveTaskInfo();

            // Undoes the selections and drops the task, so every value checked below must come
            // from the saved task.
            docs.DirState = 0;
            SysManager.Instance.TheSysShowList[0].IsChecked = false;
            SendFileManager.TheTaskInfo = null;

            Assert.True(SendFileManager.GetLastTaskInfo(id));
            var task = SendFileManager.TheTaskInfo;
            Assert.Equal(TheTaskState.TranceFile, task.TheState);
            // The restored task must share the live file list rather than hold a separate copy.
            Assert.Same(FileManager.TheFiles, task.TheFiles);
            Assert.Equal(new[] { 0, 1 }, docs.ChildrenFile.Select(f => f.DirState));
            // With one of its two files selected, docs must come back in state 2.
            Assert.Equal(2, docs.DirState);
            Assert.True(task.TheSysShowList[0].IsChecked);
            Assert.Equal("D:\\docs\\b.txt", task.TheSendFileDataList[0].DestPath);
            Assert.Equal(7, task.FileResInfoList[0].HasSendLength);
        }

        [Fact]
        public void SelectionFollowsTheNewComputersDrivesUsersAndApps()
        {
            DirData docs = Tree();
            var users = UserManager.Instance.UserDataList;
            users.Clear();
            users.Add(new UserData { Name = "alice", Size = 100 });
            users.Add(new UserData { Name = "bob", Size = 5 });
            var apps = AppManager.Instance.TheAppShowList;
            apps.Clear();
            apps.Add(new AppShowInfo { AppName = "QQ", Size = 1 });
            apps.Add(new AppShowInfo { AppName = "火狐浏览器", Size = 2 });
            SendFileManager.UserPath = "C:\\Users\\new";

            // Drives are given as "name,number;", users as "name,path;" and apps as "name;". bob
            // is not listed, so he falls back to UserPath; Firefox is not listed, so it counts as
            // not installed.
            DataSelManager.CreateAllData("C,1000000000;D,50;", "alice,D:\\Users\\alice;", "QQ;", true);

            Assert.Equal(new[] { "C:\\", "D:\\" }, DataSelManager.RealTargetDrivers.Select(d => d.Real));
            Assert.Equal("D:\\Users\\alice", users[0].TargetPath);
            Assert.Equal("C:\\Users\\new", users[1].TargetPath);
            Assert.True(apps[0].HasInstalled);
            Assert.False(apps[1].HasInstalled);
            Assert.Equal("", DataSelManager.TheDataSelInfo.NeedTime);

            users[1].IsChecked = 1;
            docs.ChildrenFile[0].DirState = 1;
            DataSelManager.CountTheTotalSize(docs.ChildrenFile[0]);
            // 15 = a.txt 10 + bob 5.
            Assert.Equal(15, DataSelManager.TheDataSelInfo.TotalSize);
            Assert.False(DataSelManager.TheDataSelInfo.HasAppSend);
            Assert.Equal("", DataSelManager.CheckDisk());

            apps[1].IsChecked = true;
            users[0].IsChecked = 1;
            DataSelManager.CountTheTotalSize(null);
            // 117 = a.txt 10 + bob 5 + alice 100 + Firefox 2; QQ stays unchecked.
            Assert.Equal(117, DataSelManager.TheDataSelInfo.TotalSize);
            Assert.True(DataSelManager.TheDataSelInfo.HasAppSend);
            // D was reported with only 50, below the 117 total, so the check message names D.
            Assert.StartsWith("D盘", DataSelManager.CheckDisk());
        }

        [Fact]
        public void StoreInstallReportsOneFinalResultWithTheDataPath()
        {
            var results = new List<MsgSigAppInfo>();
            var done = new ManualResetEventSlim();
            int progress = 0;
            AppManager.Instance.StartInstallApp("火狐浏览器", (n, p, d, pe, s, t, state, e) => Interlocked.Increment(ref progress),
                info => { lock (results) results.Add(info); done.Set(); });
            Assert.True(done.Wait(30000));
            // Waits out any late second result before Assert.Single checks that exactly one
            // arrived.
            Thread.Sleep(1500);
            var result = Assert.Single(results);
            Assert.Equal(0, result.suc);

            // Adds Firefox to the store catalogue as "name|number|file", reusing the QQ package as
            // its installer.
            File.Copy(Path.Combine(store.Folder, "packages", "QQ.exe"), Path.Combine(store.Folder, "packages", "Firefox.exe"));
            File.AppendAllText(Path.Combine(store.Folder, "apps.txt"), "火狐浏览器|103|Firefox.exe\n");
            results.Clear();
            done.Reset();
            // Removed so that the assertion at the end sees only this install's entry.
            File.Delete(Path.Combine(Files.AppDir, "installed.txt"));
            AppManager.Instance.StartInstallApp("火狐浏览器", (n, p, d, pe, s, t, state, e) => { }, info => { lock (results) results.Add(info); done.Set(); });
            Assert.True(done.Wait(30000));
            Thread.Sleep(1500);
            result = Assert.Single(results);
            Assert.Equal(1, result.suc);
            Assert.EndsWith("Firefox", result.path);
            Assert.StartsWith("Firefox.exe /S", File.ReadAllText(Path.Combine(Files.AppDir, "installed.txt")));
        }

        [Fact]
        public void AProgramCountsForACatalogueAppOnlyByTheNameItsInstallerWrites()
        {
            const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
            var programs = new[] { "QQ音乐", "企业微信", "腾讯QQ 9.7" };
            foreach (string name in programs)
            {
                using (var key = Registry.CurrentUser.CreateSubKey(uninstall + name)) key.SetValue("DisplayName", name);
            }
            try
            {
                List<OutAppInfo> list = null;
                // Waits for any list build already in progress, so that the forced rebuild below
                // starts from a settled state.
                SpinWait.SpinUntil(() => AppManager.Instance.GetTheAppList(false) != null, 10000);
                // true forces a rebuild; calls with false return null until the rebuild is ready.
                AppManager.Instance.GetTheAppList(true);
                Assert.True(SpinWait.SpinUntil(() => (list = AppManager.Instance.GetTheAppList(false)) != null, 10000));
                Assert.Equal(new[] { "QQ", "QQ聊天记录" }, list.Select(a => a.AppName));
            }
            finally
            {
                foreach (string name in programs) Registry.CurrentUser.DeleteSubKeyTree(uninstall + name);
                // Rebuilds once the keys are gone, so later tests do not see these programs.
                AppManager.Instance.GetTheAppList(true);
            }
        }

        [Fact]
        public void PushedSettingsAreAppliedUpToTheListsCount()
        {
            var list = new List<SysShowInfo>
            {
                new SysShowInfo { SysName = "网络配置", IsChecked = true, DataPath = new List<string> { "C:\\Users\\old\\wifi.xml" } },
                new SysShowInfo { SysName = "网络配置", IsChecked = false },
            };
            // Saved under "sys" + LastMigId, so it is the config that SetTheSysInfo reads.
            Logcat.SaveConfig("sysT1", list.ObjectToJson());
            Properties.Settings.Default.LastMigId = "T1";
            var indexes = new List<int>();
            SysManager.Instance.SetTheSysInfo((state, index) => indexes.Add(index));
            // Three indexes for two saved entries, running up to the list's count.
            Assert.Equal(new[] { 0, 1, 2 }, indexes);
        }

        [Fact]
        public void FeedbackReachesTheStore()
        {
            Assert.Equal("ok", MagicNet.EncRAInsert("content", "mobile"));
            Assert.Contains("content", File.ReadAllText(Path.Combine(store.Folder, "feedback.txt")));
        }
    }
}
