/*
 * A project of one account: its type, primary contact, status and dates, with its appraisal lines
 * in a list that starts empty. Account and contact appear both as objects and as flattened name
 * and email fields; only ProjectDate may be null. Project 42 named Smith shows as "42 - Smith".
 */
namespace GarraBex.Models;

public class Project
{
    public int ProjectId { get; set; }
    public string Name { get; set; }
    public ProjectType Type { get; set; }
    public int AccountId { get; set; }
    public int PrimaryContactId { get; set; }
    public Account Account { get; set; }
    public string AccountName { get; set; }
    public AllContacts Contact { get; set; }
    public string PrimaryContactName { get; set; }
    public string PrimaryContactEmail { get; set; }
    public string Status { get; set; }
    public DateTime? ProjectDate { get; set; }
    public DateTime CreatedDate { get; set; }
    public DateTime ModifiedDate { get; set; }
    public List<AppraisalLine> AppraisalLines { get; set; } = new();

    /// <summary>Shown and searched in the project combo, so a project is found by number or name.</summary>
    public string DisplayName => $"{ProjectId} - {Name}";
}
