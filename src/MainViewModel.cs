/*
 * Exposes a bindable inventory collection, filled at construction with three fixed sample entries.
 */
using GarraBex.Models;
    using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

public class MainViewModel
{
    /// <summary>
    /// ObservableCollection raises change notifications, so bound views update when items are added
    /// or removed.
    /// </summary>
    public ObservableCollection<Inventory> InventoryData { get; set; }

    public MainViewModel()
    {
        InventoryData = new ObservableCollection<Inventory>
        {
            new Inventory { ProjectName = "Test Proj 1", CustomerName="Test Customer 1", AppraisalLineId = "1774" },
            new Inventory { ProjectName = "Test Proj 2", CustomerName="Test Customer 2", AppraisalLineId = "1775" },
            new Inventory { ProjectName = "Test Proj 3", CustomerName="Test Customer 3", AppraisalLineId = "1776" }
        };
    }
}
