namespace TelneTor.Pages.SubPage
{
    /// <summary>A setting that was not applied, and how to set it by hand.</summary>
    public class FailSysData
    {
        public string SysName { get; set; }
        public string ErroTip { get; set; }
    }

    /// <summary>A file or folder that was not moved.</summary>
    public class FailFileData
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string FailReason { get; set; }
    }
}
