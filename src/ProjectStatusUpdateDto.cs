/*
 * Carries a project's new status, who modified it, and linked account and contact data.
 */
using GarraBex.Models;

public class ProjectStatusUpdateDto
{
    public int ProjectId { get; set; }
    public string Status { get; set; }
    public string ModifiedByName { get; set; }
    public string Name { get; set; }
    public Account Account { get; set; }
    public AllContacts Contact { get; set; }
}
