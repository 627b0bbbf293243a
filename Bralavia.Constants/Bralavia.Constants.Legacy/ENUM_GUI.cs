// ENUM_GUI: the GUI application a session, an audit row or a database connection belongs to.
namespace Bralavia.Constants.Legacy
{
  public enum ENUM_GUI
  {
    NONE = 0,
    INVALID = 1,
    BRALAVIA_DRAW_GUI = 2,
    BRALAVIA_GUI = 3,
    BRALAVIA_MULTISITE_GUI = 4,
    CASHDESK_DRAWS_GUI = 5,
    CASHIER = 6,
    CASHIER_SESSION = 7,
    EXTERNAL_APP = 8,
    EXTERNAL_CASHIER = 9,
    GUI_SETUP = 10,
    MOBIBANK = 11,
    MULTISITE_GUI = 12,
    PLAYER_TRACKING = 13,
    USER_CONFIGURATION = 14
  } // ENUM_GUI
}
