using System.Net.Http.Json;
using GarraBex;
using GarraBex.MSALClient;
using GarraBex.Models;
using Xunit;

// The app's statics (Application.Current, the MSAL client) are one per process: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A phone of its own for one test, with new preferences and token cache; nobody stays signed in after it.</summary>
public sealed class TestPhone : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory("garrabex-test-").FullName;
    private readonly List<Phone.Phone> started = new();

    public TestPhone() => Restart();

    public Phone.Phone Phone => started[^1];
    public StringWriter Printed { get; } = new() { NewLine = "\n" };
    public string Shown => Phone.Shown;

    /// <summary>Starts the app again on the same phone.</summary>
    public string Restart()
    {
        started.Add(new Phone.Phone(Printed, Path.Combine(folder, "preferences.json")));
        return Shown;
    }

    public string Do(string command) => Phone.Input(command);

    /// <summary>The project as the records service holds it now, with its lines.</summary>
    public static Project Stored(int id) =>
        new HttpClient().GetFromJsonAsync<Project>($"{AppData.ProjectServiceEndpoint}/{id}").GetAwaiter().GetResult()!;

    /// <summary>Acts on the element shown with the given text, e.g. Tap("Sign In").</summary>
    public string Tap(string shown) => Do($"tap {Number(shown)}");
    public string Type(string shown, string text) => Do($"type {Number(shown)} {text}");
    public string Pick(string shown, int index) => Do($"pick {Number(shown)} {index}");

    public int Number(string shown)
    {
        var number = Phone.Find(shown);
        Assert.True(number > 0, $"'{shown}' is not on the screen:\n{Shown}");
        return number;
    }

    public void Dispose()
    {
        PublicClientSingleton.Instance.SignOutAsync().GetAwaiter().GetResult();
        foreach (var phone in started)
            phone.Dispose();
        Directory.Delete(folder, true);
    }
}
