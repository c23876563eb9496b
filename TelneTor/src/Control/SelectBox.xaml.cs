/*
 * A WPF drop-down selector: a button toggles a popup list built from a string list, and picking an
 * entry updates the shown label, the ItemsSelect property and an optional callback. Dependency
 * properties pass their changes either into a SelectBoxData object that serves as the DataContext
 * or straight into named XAML elements. Setting ItemsSource rebuilds the entries and selects the
 * first one. ItemsSelect and the ListBox keep each other in step, and WPF skips callbacks for
 * unchanged values, which stops the loop between them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TelneTor.Control
{
    /// <summary>
    /// SelectBox.xaml 的交互逻辑
    /// </summary>
    public partial class SelectBox : UserControl
    {
        /// <summary>
        /// 绑定数据
        /// </summary>
        private SelectBoxData SelectData;
        /// <summary>
        /// Rebuilt on each ItemsSource change. Once items exist, the ListBox shows this list, so
        /// every index in ItemsSelect and SelectedIndex refers to it.
        /// </summary>
        private List<SelectBoxItem> SelectBoxItems = new List<SelectBoxItem>();

        /// <summary>
        /// 选择回调的委托
        /// </summary>
        /// <param name="index"></param>
        public delegate void SelectionChanged(int index);
        /// <summary>
        /// Only one callback is held: setting a new one replaces the old one, and a null leaves
        /// selections unreported.
        /// </summary>
        private SelectionChanged SelectionChangedCallback;

        /// <summary>
        /// 绑定的属性的回调
        /// </summary>
        public static readonly DependencyProperty IsEnableProperty =
            DependencyProperty.Register("IsEnable", typeof(Boolean), typeof(SelectBox),
            new PropertyMetadata(IsEnableChangedCallback));
        public bool IsEnable
        {
            set { SetValue(IsEnableProperty, value); }
            get { return (Boolean)GetValue(IsEnableProperty); }
        }

        /// <summary>
        /// 回调处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        public static void IsEnableChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            SelectBox selectBox = (SelectBox)sender;
            // This needs SelectData to exist, which is why the constructor creates it before
            // assigning IsEnable.
            selectBox.SelectData.IsEnable = (bool)arg.NewValue;
        }

        /// <summary>
        /// 绑定的属性的回调
        /// </summary>
        public static readonly DependencyProperty BtnHeightProperty =
        DependencyProperty.Register("BtnHeight", typeof(int), typeof(SelectBox),
        new PropertyMetadata(BtnHeightChangedCallback));
        public int BtnHeight
        {
            set { SetValue(BtnHeightProperty, value); }
            get { return (int)GetValue(BtnHeightProperty); }
        }

        /// <summary>
        /// 回调处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        public static void BtnHeightChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            SelectBox selectBox = (SelectBox)sender;
            // Unlike the popup sizes, the button height goes straight to the XAML element rather
            // than through SelectData.
            selectBox.SelectBtn.Height = (int)arg.NewValue;
        }

        /// <summary>
        /// 绑定的属性的回调
        /// </summary>
        public static readonly DependencyProperty PopWidthProperty =
            DependencyProperty.Register("PopWidth", typeof(int), typeof(SelectBox),
            new PropertyMetadata(PopWidthChangedCallback));

        public int PopWidth
        {
            set { SetValue(PopWidthProperty, value); }
            get { return (int)GetValue(PopWidthProperty); }
        }

        /// <summary>
        /// 回调处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        public static void PopWidthChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            SelectBox selectBox = (SelectBox)sender;
            selectBox.SelectData.PopWidth = (int)arg.NewValue;
        }

        /// <summary>
        /// 绑定的属性的回调
        /// </summary>
        public static readonly DependencyProperty PopHeightProperty =
            DependencyProperty.Register("PopHeight", typeof(int), typeof(SelectBox),
            new PropertyMetadata(PopHeightChangedCallback));

        public int PopHeight
        {
            set { SetValue(PopHeightProperty, value); }
            get { return (int)GetValue(PopHeightProperty); }
        }

        /// <summary>
        /// 回调处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        public static void PopHeightChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            SelectBox selectBox = (SelectBox)sender;
            selectBox.SelectData.PopHeight = (int)arg.NewValue;
        }

        /// <summary>
        /// 绑定的属性的回调
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(List<String>), typeof(SelectBox),
            new PropertyMetadata(ItemsChangedCallback));
        public List<String> ItemsSource
        {
            set { SetValue(ItemsSourceProperty, value); }
            get { return (List<String>)GetValue(ItemsSourceProperty); }
        }

        /// <summary>
        /// 回调处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        public static void ItemsChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            SelectBox selectBox = (SelectBox)sender;
            selectBox.SelectBoxItems.Clear();
            List<string> items = (List<string>)arg.NewValue;
            // The raw list is bound first so that a null or empty source still clears the ListBox.
            // Any selection change this causes leaves SelectedIndex at -1, which
            // ListBox_SelectionChanged ignores.
            selectBox.ListBox.ItemsSource = items;

            //item空的情况不用做
            if (items == null || items.Count == 0)
            {
                selectBox.SelectLabel.Text = "";
                return;
            }

            foreach (string item in items)
            {
                selectBox.SelectBoxItems.Add(new SelectBoxItem()
                {
                    ShowLabel = item
                });
            }

            // For example, ["A","B"] yields two wrapped items, index 0 is selected and the label
            // shows "A".
            selectBox.ListBox.ItemsSource = selectBox.SelectBoxItems;
            // Changing the selection runs ListBox_SelectionChanged, so a new item list also closes
            // the popup and reports index 0 to the callback.
            selectBox.ListBox.SelectedIndex = 0;
            // The label is set directly because ItemsSelectCallback does not run when ItemsSelect
            // already held 0.
            selectBox.SelectLabel.Text = selectBox.SelectBoxItems[0].ShowLabel;
        }

        /// <summary>
        /// 绑定的属性的回调
        /// </summary>
        public static readonly DependencyProperty ItemsSelectProperty =
            DependencyProperty.Register("ItemsSelect", typeof(int), typeof(SelectBox),
            new PropertyMetadata(ItemsSelectCallback));
        public int ItemsSelect
        {
            set { SetValue(ItemsSelectProperty, value); }
            get { return (int)GetValue(ItemsSelectProperty); }
        }

        /// <summary>
        /// 回调处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        public static void ItemsSelectCallback(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            SelectBox selectBox = (SelectBox)sender;
            // Setting SelectedIndex may run ListBox_SelectionChanged, which writes this same index
            // back to ItemsSelect. WPF skips the callback for the unchanged value, so the
            // recursion stops there.
            int index = (int)arg.NewValue;
            // The label follows only an index within the current items; one set before the items
            // are filled leaves it as it is.
            selectBox.ListBox.SelectedIndex = index;
            // With two items, index 1 shows the second label, while 2 or -1 leave the label
            // unchanged.
            if (index >= 0 && index < selectBox.SelectBoxItems.Count)
                selectBox.SelectLabel.Text = selectBox.SelectBoxItems[index].ShowLabel;
        }

        /// <summary>
        /// 设置绑定事件的回调函数
        /// </summary>
        /// <param name="callback">回调函数</param>
        public void SetSelectionChangedCallback(SelectionChanged callback)
        {
            SelectionChangedCallback = callback;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public SelectBox()
        {
            InitializeComponent();

            // Created before IsEnable is set, because IsEnableChangedCallback writes into it. The
            // popup starts closed.
            SelectData = new SelectBoxData()
            {
                PopupShow = false
            };
            // The registered default is false, so this set fires IsEnableChangedCallback and
            // copies true into SelectData.
            IsEnable = true;
            // Bindings in the control's XAML resolve against SelectData rather than against the
            // control itself.
            this.DataContext = SelectData;
        }

        /// <summary>
        /// 按下转换状态按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A disabled control ignores clicks. A click while the list is open closes it.
            if (SelectData.IsEnable)
            {
                SelectData.PopupShow = !SelectData.PopupShow;
            }
        }

        /// <summary>
        /// 通过下拉框选择可能有的状态
        /// 值改变会触发回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //adjust item source or select will trigger this function
            if (ListBox.SelectedIndex < 0)
            {
                return;
            }

            // The index goes through the property, so bound sources and ItemsSelectCallback see
            // the new value.
            ItemsSelect = ListBox.SelectedIndex;
            SelectData.PopupShow = false;
            // The callback fires both for user picks and for the automatic first selection after a
            // new ItemsSource.
            SelectionChangedCallback?.Invoke(ItemsSelect);
        }

        /// <summary>
        /// 隐藏列表显示
        /// </summary>
        public void HidePopList()
        {
            // Closes the list whether or not the control is enabled.
            SelectData.PopupShow = false;
        }

        /// <summary>
        /// 鼠标按下的时候标记事件已处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectBtn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press as handled stops it from routing to ancestor elements. The toggle
            // itself happens on button-up.
            e.Handled = true;
        }
    }
}
