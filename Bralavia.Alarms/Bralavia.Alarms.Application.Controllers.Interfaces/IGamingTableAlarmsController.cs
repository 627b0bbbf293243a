// IGamingTableAlarmsController: gives the business logic of the alarms of gaming tables.
using Bralavia.Alarms.Application.BusinessLayer.GamingTableAlarms.Interfaces;

namespace Bralavia.Alarms.Application.Controllers.Interfaces
{
  public interface IGamingTableAlarmsController
  {
    IGamingTableAlarmsBusinessLogic GamingTableAlarmsBusinessLogic { get; }
  } // IGamingTableAlarmsController
}
