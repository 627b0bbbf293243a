// IGamingTableAlarmsBusinessLogic: the work on the alarms of gaming tables.
namespace Bralavia.Alarms.Application.BusinessLayer.GamingTableAlarms.Interfaces
{
  public interface IGamingTableAlarmsBusinessLogic
  {
  } // IGamingTableAlarmsBusinessLogic
}
