using System.Windows;

namespace TelneTor.Windows
{
    /// <summary>The privacy-consent window; nothing shows it, DialogUtils only spares it when closing dialogs.</summary>
    public class AuthorityWindow : Window
    {
    }
}
