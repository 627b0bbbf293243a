/*
 * Supplies the insert query for sounds as a plain string.
 */
namespace WELVOLIA.Common.Sounds.SoundRepository.Queries.Interfaces
{
  public interface ISoundInsertQueryString
  {
    string InsertSoundQuery();
  }
}
