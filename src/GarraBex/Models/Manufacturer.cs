/*
 * Maker of appraised items, known by id and name.
 */
namespace GarraBex.Models;

public class Manufacturer
{
    public int ManufacturerId { get; set; }
    public string Name { get; set; }
}
