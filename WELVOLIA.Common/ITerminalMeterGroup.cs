/*
 * Contract for a group of terminal meters. It reads the meters for a set of terminals and a
 * workday into current and history data tables. It then updates them, returning a result code, and
 * can recalculate them, all scoped by a site id.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace WELVOLIA.Common
{
  public interface ITerminalMeterGroup
  {
    #region Properties
    DataTable MetersData { get; set; }
    DataTable HistoryMetersData { get; set; }
    List<Meter> Meters { get; }
    #endregion

    #region Pubic Methods

    Boolean ReadMeters(Int64[] Terminals, DateTime Workday);

    TerminalMeterGroup.ResultCode UpdateMeters();

    MeterRelationsBD MeterRelationDB { get; }

    Boolean Recalculation();

    String SiteId { get; set; } 

    #endregion
  }
}
