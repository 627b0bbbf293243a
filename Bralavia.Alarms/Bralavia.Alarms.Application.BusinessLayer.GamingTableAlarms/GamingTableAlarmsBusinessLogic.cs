// GamingTableAlarmsBusinessLogic: the work on the alarms of gaming tables, through WGDB and DB_TRX.
using System;
using Bralavia.Logger;
using Bralavia.Alarms.Application.BusinessLayer.GamingTableAlarms.Interfaces;

namespace Bralavia.Alarms.Application.BusinessLayer.GamingTableAlarms
{
  public class GamingTableAlarmsBusinessLogic : IGamingTableAlarmsBusinessLogic
  {
    private readonly ILogger m_logger;

    public GamingTableAlarmsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // GamingTableAlarmsBusinessLogic
  } // GamingTableAlarmsBusinessLogic
}
