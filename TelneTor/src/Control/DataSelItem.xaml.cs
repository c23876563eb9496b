/*
 * Code-behind for a user control that only loads its XAML markup.
 */
using System.Windows;

#nullable disable
namespace TelneTor.Control
{
  public partial class DataSelItem : System.Windows.Controls.UserControl
  {
    public DataSelItem() => this.InitializeComponent();
  }
}
