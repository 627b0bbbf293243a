// TYPE_GENERIC_REQUEST: the kind of a generic command queued for a terminal. The newer code calls the
// older names UNKNOWN and EDRAWING_NOTIFICATION_WINNER by NONE and NOTIFY_WINNER; both names are kept.
namespace WELVOLIA.Common
{
  public enum TYPE_GENERIC_REQUEST
  {
    NONE = 0,
    UNKNOWN = 0,
    NOTIFY_WINNER = 1,
    EDRAWING_NOTIFICATION_WINNER = 1,
  } // TYPE_GENERIC_REQUEST
}
