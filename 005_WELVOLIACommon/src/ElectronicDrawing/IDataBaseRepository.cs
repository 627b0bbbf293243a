/*
 * Database contract for electronic draws: reads executions by id or the latest per draw, fetches
 * draw data, runs a draw, changes execution status, counts entries, lists winners, and checks
 * whether any electronic drawing exists.
 */
using WELVOLIA.Common.ElectronicDrawing.Models;
using System.Collections.Generic;

namespace WELVOLIA.Common.ElectronicDrawing
{
  public interface IDataBaseRepository
  {
    DrawExecution GetDrawExecutionDB(long drawExecutionID);

    DrawExecution GetLastDrawExecutionDB(long drawID);

    GetDataDrawResult GetDataDrawDB(GetDataDrawRequest request);

    DrawResult ExecuteDrawDB(DrawRequest request);

    bool ChangeDrawExecutionStatus(StatusRequest request, ExecutionDrawStatus status);

    int GetTotalEntriesDB(GetTotalEntriesRequest request);

    IList<long> GetWinners(long drawExecutionID);

    bool ExistElectronicDrawing();
  }
}
