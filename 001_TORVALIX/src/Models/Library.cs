/*
 * Holds one library's identifier, name, city, state and country, all stored as strings.
 */
namespace TORVALIX.Models
{
  public class Library
  {
    public string Id { get; set; }
    public string Name { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string Country { get; set; }

    public Library()
    {
    }
  }
}
