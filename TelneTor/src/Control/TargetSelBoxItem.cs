/*
 * Pairs a display label with an arbitrary payload object for one selection-list entry.
 */
using System.ComponentModel;
using System.Windows.Controls;

#nullable disable
namespace TelneTor.Control
{
  public class TargetSelBoxItem
  {
    public event PropertyChangedEventHandler PropertyChanged;

    public string ShowLabel { get; set; }

    public object Data { get; set; }
  }
}
