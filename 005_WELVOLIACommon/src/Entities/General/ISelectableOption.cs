/*
 * Contract for a selectable option carrying an Id and a Name.
 */
namespace WELVOLIA.Common.Entities.General
{
  public interface ISelectableOption
  {
    int Id { get; set; }
    string Name { get; set; }
  }
}
