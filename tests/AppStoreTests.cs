using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AppStore.Apps;
using AppStore.NetWork;
using AppStore.Utils;
using Xunit;

namespace TelneTor.Tests
{
    [Collection("store")]
    public class AppStoreTests : IClassFixture<StoreFixture>
    {
        [Fact]
        public void QueueDownloadsAndInstallsFoundAppsAndFailsUnknownOnes()
        {
            var events = new List<string>();
            var done = new ManualResetEventSlim();
            var plug = PlugManager.GetInstance();
            plug.SetCallBack((name, process, downPro, peace, size, total, state, errorCode) =>
            {
                lock (events) events.Add(name + ":" + state + ":" + errorCode);
                if (name == "" && process == 100) done.Set();
            });
            File.Delete(Path.Combine(Files.AppDir, "installed.txt"));
            plug.StartAppDownload(new[] { "QQ", "NoSuchApp" }, null);
            Assert.True(done.Wait(30000));
            Assert.Contains("QQ:1:0", events);
            Assert.Contains("QQ:3:0", events);
            Assert.Contains("QQ:4:0", events);
            Assert.Contains("NoSuchApp:6:2", events);
            Assert.StartsWith("QQ.exe /S", File.ReadAllText(Path.Combine(Files.AppDir, "installed.txt")));
        }

        [Fact]
        public void UpgradeIsOfferedOnlyToAnOlderVersion()
        {
            var update = AppUtils.CheckUpgrade("1.0.0.0", "your-app-id", "common");
            Assert.Equal("2.0.0.0", update.versionName);
            Assert.Null(AppUtils.CheckUpgrade("2.0.0.0", "your-app-id", "common"));
        }
    }
}
