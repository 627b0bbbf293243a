// Source of a blacklist entry; Internal is the casino's own block list (blacklist_internal_block_list).
namespace WELVOLIA.Entrances.BlackList.Model.DTO
{
  public enum BlackListSourceTypes
  {
    Internal = 0
  } // BlackListSourceTypes
}
