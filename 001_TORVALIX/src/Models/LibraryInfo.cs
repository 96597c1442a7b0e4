/*
 * Holds a library's settings: identifier, name, logo and authentication text as strings, plus two
 * boolean flags.
 */
namespace TORVALIX.Models
{
  public class LibraryInfo
  {
    public string Id { get; set; }
    public string Name { get; set; }
    public string Logo { get; set; }
    public string Authentication { get; set; }
    public bool PinRequired { get; set; }
    public bool Acoustik { get; set; }

    public LibraryInfo()
    {
    }
  }
}
