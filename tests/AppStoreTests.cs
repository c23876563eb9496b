using System.Collections.Generic;
using System.Threading;
using AppStore.Apps;
using AppStore.NetWork;
using Xunit;

namespace TelneTor.Tests
{
    [Collection("store")]
    public class AppStoreTests : IClassFixture<StoreFixture>
    {
        [Fact]
        public void UpgradeIsOfferedOnlyToAnOlderVersion()
        {
            var update = AppUtils.CheckUpgrade("1.0.0.0", "your-app-id", "common");
            Assert.Equal("2.0.0.0", update.versionName);
            Assert.Null(AppUtils.CheckUpgrade("2.0.0.0", "your-app-id", "common"));
        }

        [Fact]
        public void ANetworkErrorBeforeAnyListOrAfterTheRunIsReportedWithNoName()
        {
            // Drops the shared instance so this run starts with fresh callbacks and leaves none
            // behind for other tests.
            PlugManager.DelInstance();
            var plug = PlugManager.GetInstance();
            var errors = new List<string>();
            var end = new ManualResetEventSlim();
            plug.SetCallBack((name, process, downPro, piece, size, total, state, errorCode) =>
            {
                if (errorCode == 1) errors.Add(name);
                // An empty name with progress 100 marks the end of the run.
                if (name == "" && process == 100) end.Set();
            });
            try
            {
                plug.SetNetError(true, true);
                plug.StartAppDownload(new string[0], new[] { "QQ" });
                Assert.True(end.Wait(10000));
                // Raised after the run has ended, so errors must hold exactly two empty names, one
                // from each SetNetError call.
                plug.SetNetError(true, true);
                Assert.Equal(new[] { "", "" }, errors);
            }
            finally
            {
                PlugManager.DelInstance();
            }
        }
    }
}
