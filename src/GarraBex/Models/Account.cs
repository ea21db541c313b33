/*
 * Customer account a project belongs to, with its name and status.
 */
namespace GarraBex.Models;

public class Account
{
    public int AccountId { get; set; }
    public string Name { get; set; }
    public string Status { get; set; }
}
