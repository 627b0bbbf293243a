/*
 * Creates an ImportEventArgs with zero counters, empty error and warning lists, a zero elapsed
 * time and an empty message, ready for the import service to build up.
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
      return new ImportEventArgs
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
        Message = String.Empty,
      };
    }
  }
}
