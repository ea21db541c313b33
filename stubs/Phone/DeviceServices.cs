// Part of the phone stand-in: what the phone gives the app's Essentials calls. Preferences live
// in a JSON file, the launcher prints what it opens, and the camera and gallery ask the person
// at the console for image files.
using System.Globalization;
using System.Text.Json;

namespace Phone;

/// <summary>
/// Every sharedName is ignored, so all keys share one store, unlike MAUI Preferences, which keeps
/// one store per shared name.
/// </summary>
public sealed class FilePreferences(string path) : IPreferences
{
    private readonly Dictionary<string, string> values = File.Exists(path)
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new()
        : new();

    public bool ContainsKey(string key, string? sharedName = null) => values.ContainsKey(key);
    public void Remove(string key, string? sharedName = null) { values.Remove(key); Save(); }
    public void Clear(string? sharedName = null) { values.Clear(); Save(); }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        values[key] = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        Save();
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
        values.TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

    private void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(values));
    }
}

public sealed class PrintingLauncher(Action<string> print) : ILauncher
{
    public List<Uri> Opened { get; } = new();
    /// <summary>
    /// Always true, whereas the MAUI launcher asks the platform whether an app can open the URI.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    public Task<bool> OpenAsync(OpenFileRequest request) => throw new NotSupportedException();

    public Task<bool> OpenAsync(Uri uri)
    {
        Opened.Add(uri);
        print("Launcher opens " + uri);
        return Task.FromResult(true);
    }
}

public sealed class AskingMediaPicker(Func<string, Task<string?>> ask) : IMediaPicker
{
    public bool IsCaptureSupported => true;

    public async Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? options = null)
    {
        var path = (await ask("Camera: path of the photo to take (empty to cancel):"))?.Trim();
        return string.IsNullOrEmpty(path) ? null : new FileResult(Path.GetFullPath(path), "image/jpeg");
    }

    public async Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions? options = null)
    {
        var paths = await ask("Gallery: paths of the photos to pick, separated by ';' (empty to cancel):") ?? "";
        return paths.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(p => new FileResult(Path.GetFullPath(p), "image/jpeg")).ToList();
    }

    /// <summary>
    /// Picking a single photo throws here, whereas MAUI opens the gallery.
    /// </summary>
    public Task<FileResult?> PickPhotoAsync(MediaPickerOptions? options = null) => throw new NotSupportedException();
    public Task<FileResult?> PickVideoAsync(MediaPickerOptions? options = null) => throw new NotSupportedException();
    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions? options = null) => throw new NotSupportedException();
    public Task<FileResult?> CaptureVideoAsync(MediaPickerOptions? options = null) => throw new NotSupportedException();
}
