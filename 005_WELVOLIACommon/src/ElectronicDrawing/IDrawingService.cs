/*
 * Service contract for electronic draws, returning every result inside Response<T>. Validate and
 * cancel both take a StatusRequest; validation yields a list of long ids, the same shape as the
 * repository's GetWinners.
 */
using System.Collections.Generic;
using WELVOLIA.Common.ElectronicDrawing.Models;

namespace WELVOLIA.Common.ElectronicDrawing
{
  public interface IDrawingService
  {

    Response<int> GetTotalEntries(GetTotalEntriesRequest request);

    Response<DrawExecution> GetDrawExecution(long drawExecutionID);

    Response<DrawExecution> GetLastDrawExecution(long drawID);

    Response<GetDataDrawResult> GetDataDraw(GetDataDrawRequest request);

    Response<DrawResult> ExecuteDraw(DrawRequest request);

    Response<IList<long>> ValidateDrawExecution(StatusRequest request);

    Response<bool> CancelDrawExecution(StatusRequest request);

  }
}
