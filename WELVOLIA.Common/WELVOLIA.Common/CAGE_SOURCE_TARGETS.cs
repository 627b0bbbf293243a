// CAGE_SOURCE_TARGETS: the cage source/target ids (CM_SOURCE_TARGET_ID) the cage session report groups its
// transactions by; ALL stands for every other (custom) source/target. Numbers from the older CageSessionReport
// (CASHIERS = 10, GAMING_TABLES = 11, TERMINALS = 12, CUSTOM = -1).
namespace WELVOLIA.Common
{
  public enum CAGE_SOURCE_TARGETS
  {
    ALL = -1,
    CASHIER = 10,
    GAMING_TABLES = 11,
    STACKERS = 12,
  }
}
