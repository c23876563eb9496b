/*
 * Implements a drop-down selector: a button showing the current label toggles a popup list.
 * Assigning TargetItems wraps each driver in a TargetSelBoxItem and sets ItemsSource. The
 * ItemsSource callback copies those items into a BindingList that the ListBox is bound to on
 * Loaded, and picks the label from TargetDriver. Changing TargetDriver updates the label and
 * raises TargetSelChange; opening the popup first raises TargetSelBoxBroad. Visibility flows one
 * way, from PopupShow to the popup's IsOpen.
 */
using TelneTor;
using TelneTor.MsgManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#nullable disable
namespace TelneTor.Control
{
  /// <summary>
  /// TargetSelBox.xaml 的交互逻辑
  /// </summary>
  public partial class TargetSelBox : UserControl, INotifyPropertyChanged
  {
    public static readonly DependencyProperty TargetsSourceProperty = DependencyProperty.Register("TargetItems", typeof (List<DriverInfo>), typeof (TargetSelBox), new PropertyMetadata(new PropertyChangedCallback(TargetSelBox.TargetsChangedCallback)));

    public List<DriverInfo> TargetItems
    {
      get => (List<DriverInfo>) this.GetValue(TargetSelBox.TargetsSourceProperty);
      set => this.SetValue(TargetSelBox.TargetsSourceProperty, value);
    }

    public static void TargetsChangedCallback(
      DependencyObject sender,
      DependencyPropertyChangedEventArgs arg)
    {
      // Converts the driver list into display items; setting ItemsSource then runs
      // ItemsChangedCallback, which refills the list and sets the label.
      TargetSelBox targetSelBox = (TargetSelBox) sender;
      List<DriverInfo> newValue = (List<DriverInfo>) arg.NewValue;
      targetSelBox.ItemsSource = TargetSelBox.CreateItems(newValue);
    }

    /// <summary>
    /// Builds one item per driver in the same order, with the driver's Name as the label and the
    /// driver itself in Data. The list must be non-null because it is enumerated directly.
    /// </summary>
    private static List<TargetSelBoxItem> CreateItems(List<DriverInfo> drivers)
    {
      List<TargetSelBoxItem> targetSelBoxItemList = new List<TargetSelBoxItem>();
      foreach (DriverInfo driver in drivers)
        targetSelBoxItemList.Add(
        new TargetSelBoxItem()
        {
          ShowLabel = driver.Name,
          Data = driver
        });
      return targetSelBoxItemList;
    }

    /// <summary>
    /// Bubbling event raised just before the popup opens, so ancestors can react to this box
    /// opening.
    /// </summary>
    public static readonly RoutedEvent TargetSelBoxBroadEvent = EventManager.RegisterRoutedEvent(nameof (TargetSelBoxBroad), RoutingStrategy.Bubble, typeof (RoutedPropertyChangedEventHandler<object>), typeof (TargetSelBox));

    public event RoutedPropertyChangedEventHandler<object> TargetSelBoxBroad
    {
      add => this.AddHandler(TargetSelBox.TargetSelBoxBroadEvent, value);
      remove => this.RemoveHandler(TargetSelBox.TargetSelBoxBroadEvent, value);
    }

    /// <summary>
    /// Bubbling event raised when TargetDriver changes to an index that exists in the current item
    /// list.
    /// </summary>
    public static readonly RoutedEvent TargetSelChangeEvent = EventManager.RegisterRoutedEvent(nameof (TargetSelChange), RoutingStrategy.Bubble, typeof (RoutedPropertyChangedEventHandler<object>), typeof (TargetSelBox));

    public event RoutedPropertyChangedEventHandler<object> TargetSelChange
    {
      add => this.AddHandler(TargetSelBox.TargetSelChangeEvent, value);
      remove => this.RemoveHandler(TargetSelBox.TargetSelChangeEvent, value);
    }

    public static readonly DependencyProperty StateFlagProperty = DependencyProperty.Register("StateFlag", typeof (int), typeof (TargetSelBox), new PropertyMetadata(new PropertyChangedCallback(TargetSelBox.StateFlagChangedCallback)));

    public int StateFlag
    {
      get => (int) this.GetValue(TargetSelBox.StateFlagProperty);
      set => this.SetValue(TargetSelBox.StateFlagProperty, value);
    }

    public static void StateFlagChangedCallback(
      DependencyObject sender,
      DependencyPropertyChangedEventArgs arg)
    {
    }

    public static readonly DependencyProperty PopupShowProperty = DependencyProperty.Register("PopupShow", typeof (bool), typeof (TargetSelBox), new PropertyMetadata(new PropertyChangedCallback(TargetSelBox.PopupShowChangedCallback)));

    public bool PopupShow
    {
      get => (bool) this.GetValue(TargetSelBox.PopupShowProperty);
      set => this.SetValue(TargetSelBox.PopupShowProperty, value);
    }

    public static void PopupShowChangedCallback(
      DependencyObject sender,
      DependencyPropertyChangedEventArgs arg)
    {
      TargetSelBox targetSelBox = (TargetSelBox) sender;
      // Pushes the new flag to the popup, so setting PopupShow is the path that opens or closes
      // the list.
      targetSelBox.ListPop.IsOpen = (bool) arg.NewValue;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public static readonly DependencyProperty BtnHeightProperty = DependencyProperty.Register("BtnHeight", typeof (int), typeof (TargetSelBox), new PropertyMetadata(new PropertyChangedCallback(TargetSelBox.BtnHeightChangedCallback)));

    public int BtnHeight
    {
      get => (int) this.GetValue(TargetSelBox.BtnHeightProperty);
      set => this.SetValue(TargetSelBox.BtnHeightProperty, value);
    }

    public static void BtnHeightChangedCallback(
      DependencyObject sender,
      DependencyPropertyChangedEventArgs arg)
    {
      TargetSelBox targetSelBox = (TargetSelBox) sender;
      // Copies the height onto the button, converting the int to the double that Height takes.
      targetSelBox.SelectBtn.Height = (int) arg.NewValue;
    }

    /// <summary>
    /// Registered without metadata, so there is no change callback and the value defaults to 0.
    /// </summary>
    public static readonly DependencyProperty PopWidthProperty = DependencyProperty.Register("PopWidth", typeof (int), typeof (TargetSelBox), null);

    public int PopWidth
    {
      get => (int) this.GetValue(TargetSelBox.PopWidthProperty);
      set => this.SetValue(TargetSelBox.PopWidthProperty, value);
    }

    public static readonly DependencyProperty PopHeightProperty = DependencyProperty.Register("PopHeight", typeof (int), typeof (TargetSelBox), null);

    public int PopHeight
    {
      get => (int) this.GetValue(TargetSelBox.PopHeightProperty);
      set => this.SetValue(TargetSelBox.PopHeightProperty, value);
    }

    public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof (List<TargetSelBoxItem>), typeof (TargetSelBox), new PropertyMetadata(new PropertyChangedCallback(TargetSelBox.ItemsChangedCallback)));
    /// <summary>
    /// The collection the ListBox shows; it is refilled in place rather than replaced, so the
    /// binding made at Loaded keeps seeing the current items.
    /// </summary>
    private BindingList<TargetSelBoxItem> TargetSelBoxItems = new BindingList<TargetSelBoxItem>();

    public List<TargetSelBoxItem> ItemsSource
    {
      get => (List<TargetSelBoxItem>) this.GetValue(TargetSelBox.ItemsSourceProperty);
      set => this.SetValue(TargetSelBox.ItemsSourceProperty, value);
    }

    public static void ItemsChangedCallback(
      DependencyObject sender,
      DependencyPropertyChangedEventArgs arg)
    {
      TargetSelBox targetSelBox = (TargetSelBox) sender;
      // Clearing first means a null or empty list leaves the popup empty and the label blank.
      targetSelBox.TargetSelBoxItems.Clear();
      List<TargetSelBoxItem> newValue = (List<TargetSelBoxItem>) arg.NewValue;
      if (newValue == null || newValue.Count == 0)
      {
        targetSelBox.SelectLabel.Text = "";
      }
      else
      {
        foreach (TargetSelBoxItem targetSelBoxItem in newValue)
          targetSelBox.TargetSelBoxItems.Add(targetSelBoxItem);
        // Falls back to the first item when TargetDriver is out of range. Example: with 3 items,
        // TargetDriver 5 or -1 shows item 0's label, while 2 shows item 2's.
        int index = targetSelBox.TargetDriver < 0 || targetSelBox.TargetDriver >= targetSelBox.TargetSelBoxItems.Count ? 0 : targetSelBox.TargetDriver;
        targetSelBox.SelectLabel.Text = targetSelBox.TargetSelBoxItems[index].ShowLabel;
      }
    }

    public static void DragDrop()
    {
    }

    public static readonly DependencyProperty ItemsSelectProperty = DependencyProperty.Register("TargetDriver", typeof (int), typeof (TargetSelBox), new PropertyMetadata(new PropertyChangedCallback(TargetSelBox.ItemsSelectCallback)));

    public int TargetDriver
    {
      get
      {
        return (int) this.GetValue(TargetSelBox.ItemsSelectProperty);
      }
      set
      {
        // Reads the getter before SetValue, so the log shows the value being replaced, not the new
        // one.
        ToolManager.Logcat.WriteLine("TargetDriver " + this.TargetDriver.ToString());
        this.SetValue(TargetSelBox.ItemsSelectProperty, value);
      }
    }

    public static void ItemsSelectCallback(
      DependencyObject sender,
      DependencyPropertyChangedEventArgs arg)
    {
      TargetSelBox targetSelBox = (TargetSelBox) sender;
      int newValue = (int) arg.NewValue;
      // An out-of-range index leaves the label unchanged and raises no event; WPF also skips this
      // callback when the value does not change.
      if (newValue < 0 || newValue >= targetSelBox.TargetSelBoxItems.Count)
        return;
      targetSelBox.SelectLabel.Text = targetSelBox.TargetSelBoxItems[newValue].ShowLabel;
      // The old and new values are fixed at 0 and 1 whatever the selection, so handlers must read
      // TargetDriver on the control to get the actual index.
      RoutedPropertyChangedEventArgs<object> args = new RoutedPropertyChangedEventArgs<object>(0, 1, TargetSelBox.TargetSelChangeEvent);
      targetSelBox.RaiseEvent(args);
    }

    public TargetSelBox()
    {
      this.InitializeComponent();
    }

    #nullable enable
    public delegate void SelectionChanged(int index);

    /// <summary>
    /// Stores a single callback; a later call replaces the earlier one rather than adding to it.
    /// </summary>
    public void SetSelectionChangedCallback(TargetSelBox.SelectionChanged callback)
    {
      this.SelectionChangedCallback = callback;
    }

    private TargetSelBox.SelectionChanged? SelectionChangedCallback;

    private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // An index of -1 means no selection, for example after the list is cleared, so the callback
      // and popup are left alone.
      if (this.ListBox.SelectedIndex < 0)
        return;
      // Reports TargetDriver, then closes the popup; with no callback set, only the popup closes.
      this.SelectionChangedCallback?.Invoke(this.TargetDriver);
      this.PopupShow = false;
    }

    public void HidePopList()
    {
      this.PopupShow = false;
    }

    private void SelectBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // Marking the mouse event handled stops it reaching ancestor handlers that ignore handled
      // events.
      e.Handled = true;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Binds the list once the control loads; because the collection is filled in place, items
      // set before Loaded still appear.
      this.ListBox.ItemsSource = this.TargetSelBoxItems;
    }

    private void SelectBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      e.Handled = true;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      // StateFlag 1 locks the control: clicks neither open nor close the list.
      if (this.StateFlag == 1)
        return;
      // Toggles the popup; when opening, the broadcast is raised before PopupShow is set, so
      // ancestors see it while the list is still closed.
      if (this.PopupShow)
      {
        this.PopupShow = false;
      }
      else
      {
        this.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(0, 1, TargetSelBox.TargetSelBoxBroadEvent));
        this.PopupShow = true;
      }
    }
  }
}
