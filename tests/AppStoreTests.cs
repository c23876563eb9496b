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
    }
}
