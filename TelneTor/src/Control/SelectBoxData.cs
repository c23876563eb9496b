/*
 * Holds popup visibility, popup size and enabled state as bindable values; each setter stores the
 * new value and then notifies listeners with the property's name.
 */
using System.ComponentModel;

#nullable disable
namespace TelneTor.Control
{
  public class SelectBoxData : INotifyPropertyChanged
  {
    private bool popupShow;
    private int popWidth;
    private int popHeight;
    private bool isEnable;

    /// <summary>
    /// Raised by every setter, even when the new value equals the old one; with no subscribers the
    /// setters just store the value.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    public bool PopupShow
    {
      get => this.popupShow;
      set
      {
        this.popupShow = value;
        if (this.PropertyChanged == null)
          return;
        this.PropertyChanged(this, new PropertyChangedEventArgs("PopupShow"));
      }
    }

    public int PopWidth
    {
      get => this.popWidth;
      set
      {
        this.popWidth = value;
        if (this.PropertyChanged == null)
          return;
        this.PropertyChanged(this, new PropertyChangedEventArgs("PopWidth"));
      }
    }

    public int PopHeight
    {
      get => this.popHeight;
      set
      {
        this.popHeight = value;
        if (this.PropertyChanged == null)
          return;
        this.PropertyChanged(this, new PropertyChangedEventArgs("PopHeight"));
      }
    }

    /// <summary>
    /// Notification passes the literal name string, so renaming a property also requires changing
    /// its string to keep bindings refreshing.
    /// </summary>
    public bool IsEnable
    {
      get => this.isEnable;
      set
      {
        this.isEnable = value;
        if (this.PropertyChanged == null)
          return;
        this.PropertyChanged(this, new PropertyChangedEventArgs("IsEnable"));
      }
    }
  }
}
