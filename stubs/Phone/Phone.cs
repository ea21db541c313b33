// The phone stand-in: starts the records service stand-in on a free loopback port, points the
// app at it, builds GarraBex through MauiProgram.CreateMauiApp on one UI thread, keeps the app's
// MSAL token cache beside its preferences, and then prints the screen after each typed input
// (see README: the commands).
using Microsoft.AspNetCore.Builder;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using RecordsService;

namespace Phone;

public sealed class Phone : IDisposable
{
    private static UiThread? ui;
    private readonly TextWriter output;
    private readonly WebApplication records;
    private readonly Screen screen = new();
    private AlertArguments? alert;
    private TaskCompletionSource<string?>? question;
    private IReadOnlyList<ShellContent> menu = Array.Empty<ShellContent>();
    private (int Handlers, int Modals) before;

    /// <summary>Starts the app on this phone; its preferences are kept in the given file.</summary>
    public Phone(TextWriter output, string preferencesFile, Action<MauiAppBuilder>? addServices = null)
    {
        this.output = output;
        _ = HttpRequests.InFlight;
        ui ??= new UiThread(e => Print("App error: " + e.Message));
        DispatcherProvider.SetCurrent(ui);
        DependencyService.RegisterSingleton<IFontNamedSizeService>(new FontSizes());
        before = (ui.AsyncHandlers, 0);
        records = RecordsServiceApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
        records.StartAsync().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("GARRABEX_API_URL", records.Urls.First() + "/");
        Print("Records service stand-in on " + records.Urls.First());
        Launcher = new PrintingLauncher(Print);

        ui.Invoke(() =>
        {
            var mauiApp = GarraBex.MauiProgram.CreateMauiApp(builder =>
            {
                builder.Services.AddSingleton<IPreferences>(new FilePreferences(preferencesFile));
                builder.Services.AddSingleton<ILauncher>(Launcher);
                builder.Services.AddSingleton<IMediaPicker>(new AskingMediaPicker(Ask));
                builder.Services.AddSingleton<IMsalHttpClientFactory>(new SignIn.EntraStandIn());
                builder.Services.AddSingleton<ICustomWebUi>(new SignIn.SignInPage(Ask));
                builder.Services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert",
                    (_, _) => (_, arguments) => { alert = arguments; return arguments.Result.Task; });
                addServices?.Invoke(builder);
            });
            KeepTokenCache(Path.ChangeExtension(preferencesFile, ".tokens"));
            var app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
            app.PageAppearing += (_, page) => page.IsPlatformEnabled = true;
            var context = new MauiContext(mauiApp.Services);
            var window = (Window)((IApplication)app).CreateWindow(new ActivationState(context));
            window.Handler = WithContext(new HeadlessWindowHandler(), context);
            var shell = (Shell)window.Page!;
            shell.Handler = WithContext(new HeadlessViewHandler(), context);
            // Without a platform, Shell leaves the content of a root item to its renderer.
            shell.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName is nameof(Shell.CurrentItem) or nameof(Shell.CurrentState))
                    ui.Dispatch(CreateShownContent);
            };
            CreateShownContent();
            ((IWindow)window).Created();
            ((IWindow)window).Activated();
            return 0;
        });
        Settle();
        Show();
    }

    public PrintingLauncher Launcher { get; }

    /// <summary>The screen as printed after the last input.</summary>
    public string Shown { get; private set; } = "";

    /// <summary>Takes one typed line: the answer to an open question, or a command.</summary>
    public string Input(string line)
    {
        var asked = question;
        if (asked != null)
        {
            question = null;
            asked.TrySetResult(line);
            Settle();
            return Show();
        }
        var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
            return Show();
        before = ui!.Invoke(() => (ui.AsyncHandlers, Modals));
        string? said;
        try
        {
            said = ui.Invoke(() => Run(parts[0], parts.Skip(1).ToArray()));
        }
        catch (Exception e)
        {
            said = "Cannot do that: " + e.Message;
        }
        if (said != null)
        {
            Print(said);
            return said;
        }
        Settle();
        return Show();
    }

    /// <summary>Runs code on the UI thread, as the platform would (for tests that open a part themselves).</summary>
    public T OnUiThread<T>(Func<T> function) => ui!.Invoke(function);

    /// <summary>The number of the first element shown whose text holds the given text.</summary>
    public int Find(string text) => screen.Find(text);

    public void Dispose() => records.StopAsync().GetAwaiter().GetResult();

    private static int Modals => Shell.Current?.Navigation.ModalStack.Count ?? 0;

    private string? Run(string command, string[] args)
    {
        int Number() => int.Parse(args[0]);
        switch (command)
        {
            case "tap": screen.Tap(Number()); break;
            case "type": screen.Type(Number(), args.Length > 1 ? args[1] : ""); break;
            case "pick": screen.Pick(Number(), int.Parse(args[1])); break;
            case "toggle": screen.Toggle(Number()); break;
            case "date": screen.Date(Number(), DateTime.Parse(args[1])); break;
            case "ok":
            case "cancel":
                var answered = alert ?? throw new InvalidOperationException("no alert is open");
                alert = null;
                answered.SetResult(command == "ok");
                break;
            case "menu":
                if (Shell.Current.FlyoutBehavior == FlyoutBehavior.Disabled)
                    return "The menu is disabled.";
                menu = Shell.Current.Items.Where(i => i.FlyoutItemIsVisible)
                    .SelectMany(i => i.Items).SelectMany(s => s.Items).Where(c => c.FlyoutItemIsVisible && !string.IsNullOrEmpty(c.Title)).ToList();
                return "Menu:\n" + string.Join("\n", menu.Select((c, i) => $"  [{i + 1}] {c.Title}"));
            case "open":
                _ = Shell.Current.GoToAsync("//" + menu[Number() - 1].Route);
                break;
            case "go": _ = Shell.Current.GoToAsync(args[0]); break;
            case "back":
                if (Modals > 0) _ = Shell.Current.Navigation.PopModalAsync();
                else Shell.Current.SendBackButtonPressed();
                break;
            case "screen": break;
            default: return "Commands: tap N, type N text, pick N i, toggle N, date N yyyy-mm-dd, ok, cancel, menu, open N, go route, back, screen, quit";
        }
        return null;
    }

    /// <summary>Waits until the app has done what the input started: no queued UI work, no HTTP
    /// request under way, no handler of this input still running (unless it waits on an alert,
    /// a question or a popup), and the screen the same for a while.</summary>
    private void Settle()
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        string last = "";
        var quiet = 0;
        while (DateTime.UtcNow < deadline && quiet < 6)
        {
            Thread.Sleep(40);
            var (text, handlers, modals) = ui!.Invoke(() => (screen.Render(), ui.AsyncHandlers, Modals));
            var waiting = question != null || alert != null || modals != before.Modals;
            var calm = ui.IsIdle && HttpRequests.InFlight == 0 && ThreadPool.PendingWorkItemCount == 0
                && (handlers <= before.Handlers || waiting);
            quiet = calm && text == last ? quiet + 1 : 0;
            last = text;
            if (question != null)
                return;
        }
    }

    private string Show()
    {
        if (question != null)
            return "";
        var text = ui!.Invoke(screen.Render);
        var open = alert;
        if (open != null)
            text += $"\n*** Alert: {open.Title}\n    {open.Message}\n    " + (open.Accept != null ? $"ok: ({open.Accept})  cancel: ({open.Cancel})" : $"ok: ({open.Cancel})");
        Shown = text;
        Print(text);
        return text;
    }

    private void Print(string text)
    {
        lock (output)
        {
            output.WriteLine(text);
            output.Flush();
        }
    }

    /// <summary>Asks the person at the console; the next typed line is the answer.</summary>
    public Task<string?> Ask(string prompt)
    {
        var answer = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
        question = answer;
        Print(prompt);
        return answer.Task;
    }

    /// <summary>Keeps the app's MSAL token cache in a file, as a phone keeps it across restarts.</summary>
    private static void KeepTokenCache(string file)
    {
        var helper = GarraBex.MSALClient.PublicClientSingleton.Instance.MSALClientHelper;
        helper.InitializePublicClientAppAsync().GetAwaiter().GetResult();
        var cache = helper.PublicClientApplication!.UserTokenCache;
        cache.SetBeforeAccess(args => args.TokenCache.DeserializeMsalV3(File.Exists(file) ? File.ReadAllBytes(file) : null, shouldClearExistingCache: true));
        cache.SetAfterAccess(args =>
        {
            if (!args.HasStateChanged)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file))!);
            File.WriteAllBytes(file, args.TokenCache.SerializeMsalV3());
        });
    }

    private static void CreateShownContent()
    {
        if (Shell.Current?.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content && content.Page == null)
            content.GetOrCreateContent();
    }

    private static T WithContext<T>(T handler, IMauiContext context) where T : IElementHandler
    {
        handler.SetMauiContext(context);
        return handler;
    }

    /// <summary>The sizes that named font sizes ("Medium", "Large") stand for on this phone.</summary>
    private sealed class FontSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Medium => 17, NamedSize.Large => 22, _ => 14 };
    }

    private sealed class HeadlessWindowHandler : WindowHandler
    {
        protected override object CreatePlatformElement() => new object();
    }

    private sealed class HeadlessViewHandler : ViewHandler<IView, object>
    {
        public HeadlessViewHandler() : base(ViewHandler.ViewMapper) { }
        protected override object CreatePlatformView() => new object();
    }
}
