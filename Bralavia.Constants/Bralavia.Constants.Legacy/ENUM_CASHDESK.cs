// ENUM_CASHDESK: a cash desk draw configuration by its number (the suffix of its general params groups,
// "CashDesk.DrawConfiguration.02"); DRAW_02 is 2 as in 005's ENUM_DRAW_CONFIGURATION.
namespace Bralavia.Constants.Legacy
{
  public enum ENUM_CASHDESK
  {
    DRAW_02 = 2
  } // ENUM_CASHDESK
}
