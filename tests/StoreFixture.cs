using System;
using System.IO;
using AppStoreServer;

namespace TelneTor.Tests
{
    /// <summary>
    /// The app-store stand-in on the port tests/App.config names, serving the stand-in installer
    /// as the packages of QQ and 微信, and 2.0.0.0 as the newest version of the program.
    /// </summary>
    public class StoreFixture : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "store-" + Guid.NewGuid().ToString("N"));
        private readonly StoreServer server;

        public StoreFixture()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "packages"));
            string installer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StandInInstaller.exe");
            File.Copy(installer, Path.Combine(Folder, "packages", "QQ.exe"));
            File.Copy(installer, Path.Combine(Folder, "packages", "WeChat.exe"));
            File.WriteAllLines(Path.Combine(Folder, "apps.txt"), new[] { "QQ|101|QQ.exe", "微信|102|WeChat.exe" });
            server = new StoreServer(18380, Folder, "2.0.0.0");
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }
    }
}
