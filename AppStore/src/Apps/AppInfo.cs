namespace AppStore.Apps
{
    /// <summary>One app of the install queue.</summary>
    public class AppInfo
    {
        public string appName;
        public int State;
        public int errorCode;
        public long size;
        public string downloadUrl;
        /// <summary>
        /// When empty, the package is saved as appName + ".exe".
        /// </summary>
        public string fileName;
        public int upPercent;
    }

    public class AppInfoForPipe
    {
        public string appName;
        public int State;
        public int upPercent;
        public int errorCode;
        public long Size;
        public int appDownPro;
        public long Piece;
    }
}
