/*
 * Voucher kinds for tournament operations; zero means no voucher.
 */
namespace WELVOLIA.Common.GamingTablesTournament.Enums
{
  public enum GAMING_TABLES_TOURNAMENT_VOUCHER_TYPE
  {
    NONE        = 0,
    ENROLL      = 1,
    REBUY       = 2,
    PRIZEPAYMENT= 3,
    UNENROLL    = 4,
  }
}
