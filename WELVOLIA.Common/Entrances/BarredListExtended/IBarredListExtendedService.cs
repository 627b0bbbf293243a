/*
 * Contract for a disposable service that checks a barred list file's layout, either from a file
 * path or from XML, then reads its rows with GetData and applies them with Process, reporting
 * progress through the OnRowUpdated event and a text log.
 */
using System;
using System.Collections.Generic;
using Bralavia.Constants.Legacy;


namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  public delegate void RowUpdatedExtendedEvent(object sender, ImportEventArgs eventArgs);
  public interface IBarredListExtendedService : IDisposable
  {
    event RowUpdatedExtendedEvent OnRowUpdated;
    void NotifyRowUpdated(ImportEventArgs eventArgs);
    void WriteLog(string logLine);
    BarredListResult<ValidLayoutResult> IsValidLayout(string path, int barredType, string fileOut);
    BarredListResult<ValidLayoutResult> IsValidLayoutFromXml(string path, int barredType, string fileOut);
    IList<BarredList> GetData();
    bool Process(IList<BarredList> barredList);
  }
}
