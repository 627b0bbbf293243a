// GamingTableAlarmsBusinessLogic: the thresholds of the gaming table alarms, read from the general
// parameters of group Alarms.GamingTables (as the 005 GamingTableAlarms reads
// InvestmentsWithCreditDebitCard.EqualOrOver), in the type the caller asks.
using System;
using System.Globalization;
using Bralavia.Alarms.Application.BusinessLayer.GamingTableAlarms.Interfaces;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace Bralavia.Alarms.Application.BusinessLayer.GamingTableAlarms
{
  public class GamingTableAlarmsBusinessLogic : IGamingTableAlarmsBusinessLogic
  {
    public const String GROUP_KEY = "Alarms.GamingTables";

    private readonly ILogger m_logger;

    public GamingTableAlarmsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // GamingTableAlarmsBusinessLogic

    public T GetGeneralParamAlarmsGamingTables<T>(String SubjectKey)
    {
      if (typeof(T) == typeof(Currency))
      {
        return (T)(Object)GeneralParam.GetCurrency(GROUP_KEY, SubjectKey);
      }

      return (T)Convert.ChangeType(GeneralParam.GetString(GROUP_KEY, SubjectKey), typeof(T), CultureInfo.InvariantCulture);
    } // GetGeneralParamAlarmsGamingTables
  } // GamingTableAlarmsBusinessLogic
}
