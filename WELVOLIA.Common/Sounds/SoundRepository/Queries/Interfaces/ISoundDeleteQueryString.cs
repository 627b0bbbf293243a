/*
 * Supplies the delete query for sounds as a plain string.
 */
namespace WELVOLIA.Common.Sounds.SoundRepository.Queries.Interfaces
{
  public interface ISoundDeleteQueryString
  {
    string DeleteQuery();
  }
}
