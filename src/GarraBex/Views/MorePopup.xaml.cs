/*
 * A menu view that tints its icons to match the app's light or dark theme and whose buttons move
 * the app through Shell navigation, sign the user out, or open a web page. The view is its own
 * binding context, so XAML can reach NavigateCommand, which hands a route string to Shell. Theme
 * changes arrive through the application's RequestedThemeChanged event and re-tint five named
 * images.
 */
using CommunityToolkit.Maui.Behaviors;
using System.Windows.Input;

namespace GarraBex.Views;

public partial class MorePopup : ContentView
{
    public ICommand NavigateCommand { get; }
    public ICommand SignOutCommand { get; }

    public MorePopup()
    {
        InitializeComponent();

        NavigateCommand = new Command<string>(OnNavigate);

        // Set after NavigateCommand is assigned, because these get-only properties raise no change
        // notice, so bindings read them only once.
        BindingContext = this;

        Application.Current.RequestedThemeChanged += OnRequestedThemeChanged;

        // The event fires only on a change, so this call matches the icons to the theme already in
        // effect when the view is built.
        UpdateImageTintColors();

    }
    private void OnRequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
    {
        UpdateImageTintColors();
    }
    private void UpdateImageTintColors()
    {
        // Only Light gives black; Dark, Unspecified or any other value gives white.
        var tintColor = Application.Current.RequestedTheme == AppTheme.Light ? Colors.Black : Colors.White;

        // Only the first IconTintColorBehavior on each image is updated, and an image without one
        // is skipped by the null check.
        HomeImage.Behaviors.OfType<IconTintColorBehavior>()
            .FirstOrDefault()?.SetValue(IconTintColorBehavior.TintColorProperty, tintColor);
        InventoryImage.Behaviors.OfType<IconTintColorBehavior>()
            .FirstOrDefault()?.SetValue(IconTintColorBehavior.TintColorProperty, tintColor);
        ProjectsImage.Behaviors.OfType<IconTintColorBehavior>()
            .FirstOrDefault()?.SetValue(IconTintColorBehavior.TintColorProperty, tintColor);
        SettingsImage.Behaviors.OfType<IconTintColorBehavior>()
            .FirstOrDefault()?.SetValue(IconTintColorBehavior.TintColorProperty, tintColor);
        ContactImage.Behaviors.OfType<IconTintColorBehavior>()
            .FirstOrDefault()?.SetValue(IconTintColorBehavior.TintColorProperty, tintColor);

    }
    /// <summary>
    /// The route is whatever command parameter the XAML supplies, and a failed navigation leaves
    /// the current page in place.
    /// </summary>
    private async void OnNavigate(string route)
    {
        try
        {
            await Shell.Current.GoToAsync(route);
        }
        catch (Exception ex)
        {
        }
    }

    private async void SignOutButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            // The continuation runs whether sign-out succeeds or faults and returns a completed
            // task, so a sign-out error does not stop the navigation below.
            await MSALClient.PublicClientSingleton.Instance.SignOutAsync()
                .ContinueWith((t) =>
                {
                    return Task.CompletedTask;
                });

            await Shell.Current.Navigation.PopToRootAsync();

            // Signed out: the menu is off again, as it is on a start with nobody signed in.
            Shell.Current.FlyoutBehavior = FlyoutBehavior.Disabled;
            await Shell.Current.GoToAsync("//MainView");

        }
        catch (Exception ex)
        {
        }
    }
    public async void OnHomeClicked(object sender, EventArgs e)
    {
        try
        {
            // A "//" route replaces the navigation stack, and true animates it; routes without
            // "//", as below, push onto the current location.
            await Shell.Current.GoToAsync("//Home", true);
        }
        catch (Exception ex)
        {
        }
    }
	public async void OnInventoryClicked(object sender, EventArgs e)
	{
        try
        {
            await Shell.Current.GoToAsync("//Inventory");
        }
        catch (Exception ex)
        {
        }
    }
	private async void OnProjectClicked(object sender, EventArgs e)
	{
        try
        {
            await Shell.Current.GoToAsync("AddProject");
        }
        catch (Exception ex)
        {
        }
    }
	public async void OnSettingsClicked(object sender, EventArgs e)
	{
        try
        {
            await Shell.Current.GoToAsync("Settings");
        }
        catch (Exception ex)
        {
        }
    }
	public async void OnClaimsClicked(object sender, EventArgs e)
	{
        try
        {
            await Shell.Current.GoToAsync("ClaimsView");
        }
        catch (Exception ex)
        {
        }
    }
	private async void OnDataEntryClicked(object sender, EventArgs e)
	{
        try
        {
            await Shell.Current.GoToAsync("DataEntry");
        }
        catch (Exception ex)
        {
        }
    }
    void ContactUsClicked(object sender, EventArgs e)
    {
        var uri = "https://www.contoso-holdings.example/contact.php";
        // The launch is not awaited, so this handler returns before the system has opened the
        // page.
        Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(uri);
    }
}
