/*
 * Holds the text shown for one entry in the selector's list.
 */
namespace TelneTor.Control
{
    /// <summary>
    /// 选择列表元素
    /// </summary>
    public class SelectBoxItem
    {
        public string ShowLabel { get; set; }
    }
}
