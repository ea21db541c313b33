using GarraBex;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

public class LocalStorageTests
{
    [Fact]
    public void LocalStorage_SavesReadsRemovesAndClears_AndKeepsValuesAcrossARestart()
    {
        using var phone = new TestPhone();
        var storage = App.Services.GetRequiredService<ILocalStorageService>();
        storage.SaveData("lastRoom", "Room 1");
        storage.SaveData("lastProject", "102");

        // Resolving the service again after Restart shows the saved values outlive the instance
        // that wrote them.
        phone.Restart();
        storage = App.Services.GetRequiredService<ILocalStorageService>();
        Assert.Equal("Room 1", storage.GetData("lastRoom"));
        Assert.Equal("none", storage.GetData("unknown", "none"));
        storage.RemoveData("lastRoom");
        // With no default given, a removed or cleared key reads back as empty.
        Assert.Equal("", storage.GetData("lastRoom"));
        storage.ClearAllData();
        Assert.Equal("", storage.GetData("lastProject"));
    }
}
