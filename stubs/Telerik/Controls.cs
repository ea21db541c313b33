// Stand-in for Telerik UI for .NET MAUI (not served here): the controls GarraBex uses, with the
// members its XAML sets and its code calls, built on MAUI's own controls. No renderer exists
// here; the phone stand-in (stubs/Phone) reads their state.
using System.Collections;
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2022/xaml/maui", "Telerik.Maui.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2022/xaml/maui", "Telerik.Maui.Controls.DataGrid")]

namespace Telerik.Maui
{
    public class RadTappedEventArgs<T> : EventArgs
    {
        public RadTappedEventArgs(T data) => Data = data;
        public T Data { get; }
    }
}

namespace Telerik.Maui.Controls
{
    /// <summary>Editable combo box: typed text filters the items by SearchTextPath.</summary>
    public class RadComboBox : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadComboBox));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RadComboBox), null, BindingMode.TwoWay,
            propertyChanged: (b, _, n) => { if (n != null) ((RadComboBox)b).Text = ((RadComboBox)b).DisplayText(n); });
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(RadComboBox), null, BindingMode.TwoWay);
        public static readonly BindableProperty IsDropDownOpenProperty = BindableProperty.Create(nameof(IsDropDownOpen), typeof(bool), typeof(RadComboBox), false,
            propertyChanged: (b, _, n) => { if ((bool)n) ((RadComboBox)b).DropDownOpened?.Invoke(b, EventArgs.Empty); });
        /// <summary>
        /// These colors are only stored here; nothing draws them, as Telerik's renderer would.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(RadComboBox));
        public static readonly BindableProperty PlaceholderColorProperty = BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(RadComboBox));
        public static readonly BindableProperty DropDownBackgroundColorProperty = BindableProperty.Create(nameof(DropDownBackgroundColor), typeof(Color), typeof(RadComboBox));

        public event EventHandler? DropDownOpened;

        public IEnumerable? ItemsSource { get => (IEnumerable?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object? SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public bool IsDropDownOpen { get => (bool)GetValue(IsDropDownOpenProperty); set => SetValue(IsDropDownOpenProperty, value); }
        public Color? TextColor { get => (Color?)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color? PlaceholderColor { get => (Color?)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Color? DropDownBackgroundColor { get => (Color?)GetValue(DropDownBackgroundColorProperty); set => SetValue(DropDownBackgroundColorProperty, value); }
        public string? DisplayMemberPath { get; set; }
        public string? SearchTextPath { get; set; }
        public string SearchMode { get; set; } = "StartsWith";
        /// <summary>
        /// Only stored: Text can be set even when this is false, unlike Telerik, where a box that
        /// is not editable takes no typed text.
        /// </summary>
        public bool IsEditable { get; set; }
        public bool IsFilteringEnabled { get; set; }
        public string? Placeholder { get; set; }
        public string? NoResultsMessage { get; set; }

        /// <summary>The items the drop-down lists: with filtering on, those whose search text
        /// holds the typed text (or starts with it), ignoring case.</summary>
        public IList<object> FilteredItems
        {
            get
            {
                var items = ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>();
                if (!IsFilteringEnabled || string.IsNullOrEmpty(Text))
                    return items.ToList();
                return items.Where(i =>
                {
                    var value = ValueAt(i, SearchTextPath ?? DisplayMemberPath) ?? "";
                    return SearchMode == "Contains"
                        ? value.Contains(Text, StringComparison.OrdinalIgnoreCase)
                        : value.StartsWith(Text, StringComparison.OrdinalIgnoreCase);
                }).ToList();
            }
        }

        public string DisplayText(object item) => ValueAt(item, DisplayMemberPath) ?? "";

        private static string? ValueAt(object item, string? path) =>
            string.IsNullOrEmpty(path) ? item?.ToString() : item?.GetType().GetProperty(path)?.GetValue(item)?.ToString();
    }

    public class RadBusyIndicator : ContentView
    {
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(RadBusyIndicator), false);
        public static readonly BindableProperty AnimationContentColorProperty = BindableProperty.Create(nameof(AnimationContentColor), typeof(Color), typeof(RadBusyIndicator));

        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public Color? AnimationContentColor { get => (Color?)GetValue(AnimationContentColorProperty); set => SetValue(AnimationContentColorProperty, value); }
        public string? AnimationType { get; set; }
        public double AnimationContentHeightRequest { get; set; }
        public double AnimationContentWidthRequest { get; set; }
    }

    public class RadEntry : Entry
    {
    }

    public class RadBorder : ContentView
    {
        public Color? BorderColor { get; set; }
        public CornerRadius CornerRadius { get; set; }
    }

    public class RadCollectionView : CollectionView
    {
        public event EventHandler<RadTappedEventArgs<object>>? ItemTapped;
        /// <summary>
        /// Only stored here; no further items are ever requested, unlike Telerik's load on demand.
        /// </summary>
        public bool IsLoadOnDemandEnabled { get; set; }
        public int LoadOnDemandBufferItemsCount { get; set; }

        /// <summary>What a tap on a realized item does on a device.</summary>
        public void SendItemTapped(object item) => ItemTapped?.Invoke(this, new RadTappedEventArgs<object>(item));
    }

    [ContentProperty(nameof(Columns))]
    public class RadDataGrid : View
    {
        public IEnumerable? ItemsSource { get; set; }
        public IList<DataGrid.DataGridTextColumn> Columns { get; } = new List<DataGrid.DataGridTextColumn>();
    }

    /// <summary>Tabs: only the selected item is visible.</summary>
    public class RadTabView : Grid
    {
        private TabViewItem? selectedItem;

        public IList<TabViewItem> Items => Children.OfType<TabViewItem>().ToList();

        public TabViewItem? SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                foreach (var item in Items)
                    item.IsVisible = item == value;
                OnPropertyChanged();
            }
        }

        public int SelectedIndex
        {
            get => selectedItem == null ? -1 : Items.IndexOf(selectedItem);
            set => SelectedItem = Items[value];
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is TabViewItem item)
            {
                if (selectedItem == null) SelectedItem = item;
                else item.IsVisible = false;
            }
        }
    }

    public class TabViewItem : ContentView
    {
        public string? HeaderText { get; set; }
    }
}

namespace Telerik.Maui.Controls.DataGrid
{
    public class DataGridTextColumn
    {
        public string? PropertyName { get; set; }
        public string? HeaderText { get; set; }
    }
}
