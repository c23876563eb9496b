/*
 * Holds the preformatted strings the end page binds to: success and failure counts for files,
 * settings and apps, plus the total time and size.
 */
namespace TelneTor.Pages.OldCom
{
    public class TaskResultShow
    {
        public string FileSucCount { get; set; }
        public string FileErrorCount { get; set; }
        public string SettingSucCount { get; set; }
        public string SettingErrorCount { get; set; }
        public string AppSucCount { get; set; }
        public string AppErrorCount { get; set; }
        public string TotalTime { get; set; }
        public string TotalSize { get; set; }
    }

}
