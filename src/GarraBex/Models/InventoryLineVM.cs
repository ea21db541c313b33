namespace GarraBex.Models;

/// <summary>The inventory line a ProjectViewModel holds; no member is read yet.</summary>
public class InventoryLineVM
{
}
