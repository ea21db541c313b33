/// <summary>
/// A string key-value store; GetData's fallback is empty unless given.
/// </summary>
public interface ILocalStorageService
{
    void SaveData(string key, string value);
    string GetData(string key, string defaultValue = "");
    void RemoveData(string key);
    void ClearAllData();
}
