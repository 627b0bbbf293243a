// GamingTableAlarmsController: gives the business logic of the alarms of gaming tables.
using Bralavia.Logger;
using Bralavia.Alarms.Application.BusinessLayer.GamingTableAlarms;
using Bralavia.Alarms.Application.BusinessLayer.GamingTableAlarms.Interfaces;
using Bralavia.Alarms.Application.Controllers.Interfaces;

namespace Bralavia.Alarms.Application.Controllers
{
  /// <summary>
  /// Wraps one GamingTableAlarmsBusinessLogic, created once and exposed read-only.
  /// </summary>
  public class GamingTableAlarmsController : IGamingTableAlarmsController
  {
    private readonly IGamingTableAlarmsBusinessLogic m_business_logic;

    public GamingTableAlarmsController(ILogger Logger)
    {
      // That logic reads thresholds from the Alarms.GamingTables general parameters. It gives a
      // Currency through GetCurrency and any other type by converting the stored string with the
      // invariant culture.
      m_business_logic = new GamingTableAlarmsBusinessLogic(Logger);
    } // GamingTableAlarmsController

    public IGamingTableAlarmsBusinessLogic GamingTableAlarmsBusinessLogic
    {
      // Returns the same instance on every read.
      get { return m_business_logic; }
    } // GamingTableAlarmsBusinessLogic
  } // GamingTableAlarmsController
}
