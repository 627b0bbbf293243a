/*
 * Minimal contract for an option that has a numeric id and a name.
 */
namespace WELVOLIA.Common.Entities.General
{
  public interface ISelectableOption
  {
    int Id { get; set; }
    string Name { get; set; }
  }
}
