// IGamingTableAlarmsBusinessLogic: the thresholds of the gaming table alarms.
using System;

namespace Bralavia.Alarms.Application.BusinessLayer.GamingTableAlarms.Interfaces
{
  public interface IGamingTableAlarmsBusinessLogic
  {
    T GetGeneralParamAlarmsGamingTables<T>(String SubjectKey);
  } // IGamingTableAlarmsBusinessLogic
}
