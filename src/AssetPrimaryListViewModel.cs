using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using System.Net.Http;
using System.Net.Http.Json;
using System.Collections.ObjectModel;

public class AssetPrimaryListViewModel
{
    public async Task LoadAssetsAsync(HttpClient http = null)
    {
        // Use a dedicated client for dev if not provided
        http ??= new HttpClient();

        var uri = GarraBex.AppData.AssetServiceEndpoint;

        try
        {
            // Throws on a failed request or bad JSON and yields null for a JSON "null" body; the
            // empty catch drops failures and leaves the list as it was.
            List<AssetPrimary>? assets = await http.GetFromJsonAsync<List<AssetPrimary>>(uri).ConfigureAwait(false);

            // Filter out any "NA" names before updating UI
            if (assets is not null)
            {
                // Names are trimmed and compared ignoring case, so " na " is dropped; entries that
                // are null themselves are dropped as well.
                assets = assets
                    .Where(a => !string.Equals(a?.Name?.Trim(), "NA", StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }

            // Update UI on main thread
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                // The collection is cleared and refilled on the main thread, because views bound
                // to it must only see changes there.
                Assets.Clear();

                // Insert a placeholder at the top
                Assets.Add(new AssetPrimary { AssetId = 0, Name = string.Empty });

                if (assets is not null)
                {
                    foreach (var asset in assets)
                        Assets.Add(asset);
                }
            });
        }
        catch (Exception)
        {
        }
    }

    public ObservableCollection<AssetPrimary> Assets { get; set; } = new();
}
