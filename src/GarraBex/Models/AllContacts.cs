/*
 * Contact person of an account; FullName joins first and last name and trims, so a missing part
 * leaves no stray space.
 */
namespace GarraBex.Models;

public class AllContacts
{
    public int ContactId { get; set; }
    public int AccountId { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Name { get; set; }
    public string FullName => $"{FirstName} {LastName}".Trim();
}
