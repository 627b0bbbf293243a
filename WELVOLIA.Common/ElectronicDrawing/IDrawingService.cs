using System;
using System.Collections.Generic;
using WELVOLIA.Common.ElectronicDrawing.Models;

namespace WELVOLIA.Common.ElectronicDrawing
{
    /// <summary>
    /// Service contract for draws; every call returns a Response wrapper rather than throwing to
    /// the caller.
    /// </summary>
    public interface IDrawingService
    {
        /// <summary>
        /// Gets the total entries.
        /// </summary>
        Response<int> GetTotalEntries(GetTotalEntriesRequest request);

        /// <summary>
        /// Gets a data draw.
        /// </summary>
        Response<DrawExecution> GetDrawExecution(long drawExecutionID);

        /// <summary>
        /// Gets last draw executed.
        /// </summary>
        Response<DrawExecution> GetLastDrawExecution(long drawID);

        /// <summary>
        /// Gets a data draws.
        /// </summary>
        Response<GetDataDrawResult> GetDataDraw(GetDataDrawRequest request);

        /// <summary>
        /// Perform the lottery draw.
        /// </summary>
        Response<DrawResult> ExecuteDraw(DrawRequest request);

        /// <summary>
        /// Validate Draw Execution
        /// </summary>
        Response<IList<long>> ValidateDrawExecution(StatusRequest request);

        /// <summary>
        /// Cancel Draw Execution
        /// </summary>
        Response<Boolean> CancelDrawExecution(StatusRequest request);
    }
}
