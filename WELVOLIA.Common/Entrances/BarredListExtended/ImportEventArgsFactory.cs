/*
 * Builds a fresh import status object with every counter at zero, empty error, detail and warning
 * lists, and the process type set to importing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  public class ImportEventArgsFactory
  {
    internal static ImportEventArgs Create()
    {
      // ExcelBarredListRules.GetData switches ProcessType to READING and sets the row counts on
      // the instance it gets from here.
      return new ImportEventArgs()
      {
        RowCount = 0,
        PendingRows = 0,
        ProcessedOk = 0,
        ProcessedErrors = 0,
        Downloading = false,
        ErrorsList = new List<SqlException>(),
        ErrorsDetails = new List<ErrorDetail>(),
        WarningList = new List<Warning>(),
        Elapsed = new TimeSpan(),
        Message = string.Empty,
        ProcessType = ImportEventArgs.EnumImportProcesType.IMPORTING
      };
    }
  }
}
