namespace GarraBex
{
    /// <summary>
    /// Which data-entry fields are locked, and the values they keep for the next line.
    /// </summary>
    public class DataEntryLockState
    {
        public bool RoomLocked { get; set; }
        public bool DescriptionLocked { get; set; }
        public bool ManufacturerLocked { get; set; }
        public bool ModelLocked { get; set; }
        public string? Room { get; set; }
        public string? Description { get; set; }
        public string? Manufacturer { get; set; }
        public string? Model { get; set; }
    }
}
