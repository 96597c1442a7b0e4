/*
 * A code and display text pair for one entry in a list.
 */
namespace TORVALIX.Models
{
  public class Item
  {
    public string Code { get; set; }
    public string Display { get; set; }

    public Item()
    {
    }
  }
}
