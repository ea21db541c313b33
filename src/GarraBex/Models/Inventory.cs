/*
 * Inventory row tying project and customer names to an appraisal line id held as text.
 */
namespace GarraBex.Models;

public class Inventory
{
    public string ProjectName { get; set; }
    public string CustomerName { get; set; }
    public string AppraisalLineId { get; set; }
}
