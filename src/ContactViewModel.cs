/*
 * Fetches every contact from one HTTP endpoint and exposes them, sorted by Name, through the
 * observable _Contacts collection for UI binding. LoadDataOnline does the GET, decodes the JSON
 * into AllContacts objects, then clears and refills the collection on the main thread. Any
 * failure, including a non-success status or a null body, is swallowed and leaves the current
 * contents unchanged.
 */
using GarraBex.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using static Microsoft.Maui.ApplicationModel.Permissions;

public class ContactViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    private System.Collections.ObjectModel.ObservableCollection<AllContacts> _contacts;
    private readonly HttpClient _http;
    public System.Collections.ObjectModel.ObservableCollection<AllContacts> _Contacts
    {
        get => _contacts;
        set
        {
            _contacts = value;
            OnPropertyChanged(nameof(_Contacts));
        }
    }
    private readonly string _contactServiceEndpoint;

    public ContactViewModel(HttpClient http, string contactServiceEndpoint)
    {
        // Neither argument is checked; a null client shows up only as an exception that
        // LoadDataOnline's catch discards.
        _http = http;
        _contactServiceEndpoint = contactServiceEndpoint;
        // The collection object is created once and later reloads fill it in place, so bindings to
        // it stay valid.
        _Contacts = new System.Collections.ObjectModel.ObservableCollection<AllContacts>();
    }

    public async Task LoadDataOnline()
    {
        try
        {
            var response = await _http.GetAsync(_contactServiceEndpoint);
            if (response.IsSuccessStatusCode)
            {
                var contacts = await response.Content.ReadFromJsonAsync<List<AllContacts>>();

                if (contacts != null)
                {
                    var filteredAndSortedContacts = contacts.OrderBy(a => a.Name).ToList();
                    // The refill is queued to the main thread without awaiting it, so callers may
                    // resume before _Contacts changes.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        _Contacts.Clear();
                        foreach (var contact in filteredAndSortedContacts)
                        {
                            _Contacts.Add(contact);
                        }
                    });
                }
            }
        }
        catch (Exception)
        {
        }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
