/*
 * One appraised item of a project, by room, description, manufacturer and model, with its attached
 * files in a list that starts empty.
 */
namespace GarraBex.Models;

public class AppraisalLine
{
    public int AppraisalLineId { get; set; }
    public int ProjectId { get; set; }
    /// <summary>The room the item stands in.</summary>
    public string Location { get; set; }
    public string Description { get; set; }
    public string Manufacturer { get; set; }
    public string Model { get; set; }
    public List<AppraisalAttachment> AppraisalAttachments { get; set; } = new();
}
