// Part of the phone stand-in: prints the page on top of the app, numbering what a finger can
// act on, and acts on a number as a finger would. Lists have no renderer here, so their items are
// made from the list's template for each print.
using System.Reflection;
using System.Text;
using Telerik.Maui.Controls;

namespace Phone;

public sealed class Screen
{
    private static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private readonly List<(Element Element, string Text)> targets = new();
    private readonly Dictionary<Element, List<(object Item, View View)>> listItems = new();
    private StringBuilder text = new();

    public static Page? TopPage => Shell.Current?.Navigation.ModalStack.LastOrDefault() ?? Shell.Current?.CurrentPage;

    public string Render()
    {
        targets.Clear();
        listItems.Clear();
        text = new StringBuilder();
        var page = TopPage;
        text.AppendLine($"=== {page?.Title ?? page?.GetType().Name} ({Shell.Current?.CurrentState?.Location}) ===");
        if (page != null)
            Walk(page);
        return text.ToString().TrimEnd();
    }

    public int Find(string shown) => targets.FindIndex(t => t.Text.Contains(shown, StringComparison.OrdinalIgnoreCase)) + 1;

    public void Tap(int number)
    {
        switch (Target(number))
        {
            // A disabled button throws here, so the command reports an error, whereas a finger on
            // a real screen gets no reaction.
            case Button { IsEnabled: false }: throw new InvalidOperationException("the button is disabled");
            case Button button: ((IButtonController)button).SendClicked(); break;
            // Only the first tap recognizer of the view fires, once, whatever its
            // NumberOfTapsRequired, whereas a device waits for that many taps.
            case View view when Tapper(view) is TapGestureRecognizer tap: SendTapped.Invoke(tap, new object?[] { view, null }); break;
            case RadComboBox combo: combo.IsDropDownOpen = !combo.IsDropDownOpen; break;
            case CheckBox or Switch: Toggle(number); break;
            default: throw new InvalidOperationException("nothing to tap there");
        }
    }

    public void Type(int number, string value)
    {
        switch (Target(number))
        {
            case Entry entry:
                // The whole text is set at once and Completed follows at once, whereas on a device
                // the text changes per keystroke and Completed waits for the return key.
                entry.Text = value;
                ((IEntryController)entry).SendCompleted();
                break;
            case RadComboBox combo: combo.Text = value; break;
            default: throw new InvalidOperationException("nothing to type into there");
        }
    }

    public void Pick(int number, int index)
    {
        switch (Target(number))
        {
            case Picker picker: picker.SelectedIndex = index; break;
            case RadComboBox combo:
                combo.SelectedItem = combo.FilteredItems[index];
                combo.IsDropDownOpen = false;
                break;
            case RadTabView tabs: tabs.SelectedIndex = index; break;
            case RadCollectionView list: list.SendItemTapped(listItems[list][index].Item); break;
            case CollectionView list when Tapper(listItems[list][index].View) is TapGestureRecognizer tap:
                SendTapped.Invoke(tap, new object?[] { listItems[list][index].View, null });
                break;
            case CollectionView list: list.SelectedItem = listItems[list][index].Item; break;
            default: throw new InvalidOperationException("nothing to pick from there");
        }
    }

    public void Toggle(int number)
    {
        switch (Target(number))
        {
            case Switch toggle: toggle.IsToggled = !toggle.IsToggled; break;
            case CheckBox box: box.IsChecked = !box.IsChecked; break;
            default: throw new InvalidOperationException("nothing to toggle there");
        }
    }

    public void Date(int number, DateTime date)
    {
        if (Target(number) is not DatePicker picker)
            throw new InvalidOperationException("no date picker there");
        picker.Date = date;
    }

    private Element Target(int number) =>
        number >= 1 && number <= targets.Count ? targets[number - 1].Element : throw new InvalidOperationException($"no element [{number}] on the screen");

    private static TapGestureRecognizer? Tapper(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();

    private void Line(string line, Element? target = null)
    {
        if (target != null && Reachable(target))
        {
            targets.Add((target, line));
            line = $"[{targets.Count}] {line}";
        }
        text.AppendLine(line);
    }

    /// <summary>A finger reaches no input-transparent element, nor one inside a transparent layout
    /// whose transparency cascades to what it holds.</summary>
    private static bool Reachable(Element element) =>
        element is not VisualElement { InputTransparent: true } && (element.Parent == null || !HoldsOutOfReach(element.Parent));

    private static bool HoldsOutOfReach(Element element) =>
        element is VisualElement { InputTransparent: true }
            && element is not (Layout { CascadeInputTransparent: false } or Microsoft.Maui.Controls.Compatibility.Layout { CascadeInputTransparent: false })
        || element.Parent != null && HoldsOutOfReach(element.Parent);

    private void Walk(Element element)
    {
        if (element is VisualElement { IsVisible: false })
            return;
        switch (element)
        {
            case Label label:
                var shown = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                if (!string.IsNullOrWhiteSpace(shown)) Line(shown);
                return;
            case Button button:
                Line($"({button.Text})" + (button.IsEnabled ? "" : " disabled"), button);
                return;
            case Entry entry:
                Line($"entry \"{entry.Placeholder}\": {entry.Text}", entry);
                return;
            case Picker picker:
                var items = picker.ItemsSource?.Cast<object>().Select(i => picker.ItemDisplayBinding == null ? i?.ToString() : Display(i, picker.ItemDisplayBinding)) ?? picker.Items;
                Line($"picker: {picker.SelectedItem switch { null => "(none)", var i => picker.ItemDisplayBinding == null ? i.ToString() : Display(i, picker.ItemDisplayBinding) }}  items: {Numbered(items)}", picker);
                return;
            case Switch toggle:
                Line($"switch {(toggle.IsToggled ? "on" : "off")}", toggle);
                return;
            case DatePicker date:
                Line($"date {date.Date:yyyy-MM-dd}", date);
                return;
            case CheckBox box:
                Line(box.IsChecked ? "[x]" : "[ ]", box);
                return;
            case ActivityIndicator { IsRunning: true }:
            case RadBusyIndicator { IsBusy: true }:
                Line("(busy...)");
                break;
            case RadComboBox combo:
                // Only the first 25 filtered items are printed and numbered, though a real
                // drop-down scrolls to all of them.
                Line($"combo \"{combo.Placeholder}\": {combo.Text}  ({(combo.IsDropDownOpen ? "open" : "shut")}) items: {Numbered(combo.FilteredItems.Take(25).Select(combo.DisplayText))}", combo);
                return;
            case RadDataGrid grid:
                Line("grid: " + string.Join(" | ", grid.Columns.Select(c => c.HeaderText)));
                foreach (var row in grid.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                    Line("  " + string.Join(" | ", grid.Columns.Select(c => row.GetType().GetProperty(c.PropertyName!)?.GetValue(row))));
                return;
            case RadTabView tabs:
                Line("tabs: " + string.Join("  ", tabs.Items.Select((t, i) => t == tabs.SelectedItem ? $"{i} *{t.HeaderText}*" : $"{i} {t.HeaderText}")), tabs);
                break;
            case CollectionView list:
                Line("list:", list);
                var made = listItems[list] = new();
                var index = 0;
                foreach (var item in list.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
                {
                    Line($"  - item {index++}:");
                    // Item views are built afresh from the template at each print and not kept,
                    // unlike a rendered CollectionView, so anything set on them between prints is
                    // lost.
                    if (list.ItemTemplate?.CreateContent() is View view)
                    {
                        view.BindingContext = item;
                        view.Parent = list;
                        made.Add((item, view));
                        Walk(view);
                    }
                    else
                    {
                        made.Add((item, new ContentView()));
                        Line("    " + item);
                    }
                }
                return;
            case View view when Tapper(view) != null:
                Line($"(tap area {view.StyleId ?? view.GetType().Name})", view);
                break;
        }
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            Walk(child);
    }

    private static string Numbered(IEnumerable<string?> items) => string.Join(", ", items.Select((i, n) => $"{n}:{i}"));

    private static string? Display(object? item, BindingBase binding) =>
        binding is Binding { Path: var path } ? item?.GetType().GetProperty(path)?.GetValue(item)?.ToString() : item?.ToString();
}
