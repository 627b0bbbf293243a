/*
 * Supplies the select queries by id, by hash and for all rows.
 */
namespace WELVOLIA.Common.Sounds.SoundRepository.Queries.Interfaces
{
  public interface ISoundSelectQueryString
  {
    string SelectQueryById();
    string SelectQueryByHashId();
    string SelectQueryAllItems();
  }
}
