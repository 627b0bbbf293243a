// GT_MODE: the gaming tables mode (general param GamingTables.Mode); NONE when gaming tables are off.
namespace Bralavia.Enums
{
  public enum GT_MODE
  {
    NONE = 0
  } // GT_MODE
}
