using System;
using System.Threading;
using System.Windows;
using TelneTor.Utils;
using ToolManager;

namespace TelneTor
{
    /// <summary>
    /// Starts one MainWindow (a second start brings the running one forward) and the shutdown
    /// watch that saves a running task.
    /// </summary>
    public partial class App : Application
    {
        private static Mutex singleInstance;
        private ShutdownDetector shutdownDetector;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            singleInstance = new Mutex(true, "MPCmover.SingleInstance", out bool first);
            if (!first)
            {
                ProMsg.ShowRunning();
                Shutdown();
                return;
            }
            var main = new MainWindow();
            MainWindow = main;
            try
            {
                shutdownDetector = new ShutdownDetector(main.DoSomeThingBeforeShut);
            }
            catch (Exception ex)
            {
                Logcat.Log(ex);
            }
            main.Show();
        }
    }
}
