/*
 * Fetches a manufacturer list as JSON over HTTP and refills a bindable collection on the main
 * thread, with a blank placeholder first. Any exception is swallowed, so a failed request leaves
 * the collection as it was.
 */
using GarraBex.Models;
using Microsoft.Maui.ApplicationModel;
using System.Net.Http;
using System.Net.Http.Json;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;

public class ManufacturerListViewModel
{
    public async Task LoadManufacturersAsync(HttpClient http = null)
    {
        // Use a dedicated client for dev if not provided
        http ??= new HttpClient();

        var uri = GarraBex.AppData.ManufacturerServiceEndpoint;

        try
        {
            // ConfigureAwait(false) lets the rest run off the UI thread, hence the marshalled
            // update below.
            List<Manufacturer>? manufacturers = await http.GetFromJsonAsync<List<Manufacturer>>(uri).ConfigureAwait(false);

            // Update UI on main thread
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                Manufacturers.Clear();

                // Insert a placeholder at the top
                Manufacturers.Add(new Manufacturer { ManufacturerId = 0, Name = string.Empty });

                // A JSON null body yields null, leaving only the placeholder.
                if (manufacturers is not null)
                {
                    foreach (var m in manufacturers)
                        Manufacturers.Add(m);
                }
            });
        }
        catch (Exception)
        {
        }
    }

    public ObservableCollection<Manufacturer> Manufacturers { get; set; } = new();
}
