using System.Threading;
using Windows.Networking.Connectivity;
using Windows.Networking.NetworkOperators;
using WlanManager;
using Xunit;

namespace TelneTor.Tests
{
    public class WlanManagerTests
    {
        [Fact]
        public void HotspotIsFoundJoinedWithItsPassphraseAndStoppedBackToTheUsersSettings()
        {
            var manager = WlanCreator.NetworkOperatorTetheringManager;
            manager.ConfigureAccessPointAsync(new NetworkOperatorTetheringAccessPointConfiguration { Ssid = "MyHotspot", Passphrase = "mine1234" }).GetAwaiter().GetResult();
            var other = NetworkOperatorTetheringManager.CreateFromConnectionProfile(new ConnectionProfile());
            // A second hotspot with another name is running, so the single result below shows the
            // scan leaves out foreign access points.
            other.ConfigureAccessPointAsync(new NetworkOperatorTetheringAccessPointConfiguration { Ssid = "LivingRoom", Passphrase = "x" }).GetAwaiter().GetResult();
            other.StartTetheringAsync().GetAwaiter().GetResult();
            try
            {
                string name = WlanCreator.StartWifi(7);
                Assert.False(name.StartsWith("ERR"));

                var point = Assert.Single(WlanLinker.GetWifiPoint(0, true));
                Assert.Equal(name, point.name);
                Assert.Equal(WlanCreator.GetTheMatchCode(), point.code);
                Assert.EndsWith("7", point.code);

                var states = new System.Collections.Generic.List<int>();
                WlanLinker.SetWiFiConnectListener(s => { lock (states) states.Add(s); });
                // The wrong passphrase must fail without raising a state event, because the
                // recorded states must be exactly 1 then 2.
                Assert.False(WlanLinker.ConnectToSSID((WlanLinker.WIFISSID)point.point, "b!wrong!"));
                Assert.True(WlanLinker.ConnectToSSID((WlanLinker.WIFISSID)point.point, point.word));
                Assert.Equal(1, manager.ClientCount);

                WlanCreator.StopWiFi(true).Wait();
                // The disconnect event arrives asynchronously, so wait up to 5 seconds.
                Assert.True(SpinWait.SpinUntil(() => { lock (states) return states.Contains(2); }, 5000));
                Assert.Equal(new[] { 1, 2 }, states);
                // Stopping must restore the hotspot settings configured before the test.
                Assert.Equal("MyHotspot", manager.GetCurrentAccessPointConfiguration().Ssid);
                Assert.Empty(WlanLinker.GetWifiPoint(1, false));
            }
            finally
            {
                other.StopTetheringAsync().GetAwaiter().GetResult();
                WlanCreator.StopWiFi(true).Wait();
            }
        }
    }
}
