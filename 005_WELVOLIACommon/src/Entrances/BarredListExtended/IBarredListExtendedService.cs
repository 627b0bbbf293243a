/*
 * Service for importing extended barred lists: checks a file layout, reads rows, processes them,
 * raises OnRowUpdated through NotifyRowUpdated, writes log lines, and is disposable.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  public interface IBarredListExtendedService : IDisposable
  {
    event RowUpdatedExtendedEvent OnRowUpdated;
    void NotifyRowUpdated(ImportEventArgs eventArgs);
    void WriteLog(string logLine);
    BarredListResult<ValidLayoutResult> IsValidLayout(string path, int barredType, string fileOut);
    IList<BarredList> GetData();
    void Process(IList<BarredList> barredList);
  }
}
