/*
 * Fetches the account list from one HTTP endpoint and exposes it, sorted by name, as an observable
 * collection for UI binding. LoadDataOnline performs the GET, decodes the JSON body into Account
 * objects and refills Accounts in place on the main thread. A failed request, a non-success status
 * or a null body leaves the current contents untouched, since every exception is caught and
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using GarraBex.Models;
using static Microsoft.Maui.ApplicationModel.Permissions;

public class AccountViewModel : INotifyPropertyChanged
{
    private System.Collections.ObjectModel.ObservableCollection<Account> _accounts;
    private readonly string _accountServiceEndpoint;

    public event PropertyChangedEventHandler PropertyChanged;

    private HttpClient httpClient { get; set; }
    public System.Collections.ObjectModel.ObservableCollection<Account> Accounts
    {
        get => _accounts;
        set
        {
            _accounts = value;
            OnPropertyChanged(nameof(Accounts));
        }
    }

    public AccountViewModel(HttpClient http, string accountServiceEndpoint)
    {
        // Both arguments are required; a null for either throws here, so LoadDataOnline never
        // checks them.
        httpClient = http ?? throw new ArgumentNullException(nameof(http));
        _accountServiceEndpoint = accountServiceEndpoint ?? throw new ArgumentNullException(nameof(accountServiceEndpoint));
        Accounts = new System.Collections.ObjectModel.ObservableCollection<Account>();
    }

    public async Task LoadDataOnline()
    {
        try
        {
            var response = await httpClient.GetAsync(_accountServiceEndpoint);
            if (response.IsSuccessStatusCode)
            {
                var accounts = await response.Content.ReadFromJsonAsync<List<Account>>();
                if (accounts != null)
                {
                    // Only ordering by Name happens here; no entries are removed.
                    var filteredAndSortedAccounts = accounts.OrderBy(a => a.Name).ToList();
                    // BeginInvokeOnMainThread queues the refill without waiting for it, so the
                    // list may change after the returned task has completed.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        Accounts.Clear();
                        foreach (var account in filteredAndSortedAccounts)
                        {
                            Accounts.Add(account);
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
