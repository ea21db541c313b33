/*
 * Holds one asset record: id, name, created and modified times, and a primary flag.
 */
using System;
using System.Net.Http.Json;

public class AssetPrimary
{
    public int AssetId { get; set; }
    public string Name { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime ModifiedDate { get; set; }
    public bool IsPrimary { get; set; }
}
