namespace TelneTor.Control
{
    public class Main
    {
        /// <summary>A row's choice, as DirData.DirState: none, all, or part.</summary>
        public enum DirStatus
        {
            Exclude = 0,
            Include = 1,
            Part = 2,
        }
    }
}
