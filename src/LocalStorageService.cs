/*
 * Wraps the MAUI Preferences store for string key-value data that persists between app runs.
 */
using Microsoft.Maui.Storage;

public class LocalStorageService : ILocalStorageService
{
    public void SaveData(string key, string value)
    {
        Preferences.Set(key, value);
    }

    public string GetData(string key, string defaultValue = "")
    {
        // Yields defaultValue when no value is stored under key.
        return Preferences.Get(key, defaultValue);
    }

    public void RemoveData(string key)
    {
        Preferences.Remove(key);
    }

    public void ClearAllData()
    {
        Preferences.Clear();
    }
}
