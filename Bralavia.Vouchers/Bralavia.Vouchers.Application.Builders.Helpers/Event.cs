// Event a CountR kiosk reports (see CountRBusinessLogic.SendEvent), beside its SubEvent.
namespace Bralavia.Vouchers.Application.Builders.Helpers
{
  public enum Event
  {
    CONNECTED = 0,
    DISCONNECTED = 1,
    DOOR_OPEN = 2,
    INSERTED = 3
  } // Event
}
