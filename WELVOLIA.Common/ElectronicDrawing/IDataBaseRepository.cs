using System;
using System.Collections.Generic;
using WELVOLIA.Common.ElectronicDrawing.Models;
using Bralavia.Constants.Legacy;


namespace WELVOLIA.Common.ElectronicDrawing
{
    /// <summary>
    /// Data access for electronic draws; the service layer wraps these results into Response
    /// objects.
    /// </summary>
    public interface IDataBaseRepository
    {
        /// <summary>
        /// Get draw execution from DataBase
        /// </summary>
        /// <param name="drawExecutionID">The identifier of the draw execution</param>
        /// <returns>Data of the draw</returns>
        DrawExecution GetDrawExecutionDB(long drawExecutionID);

        /// <summary>
        /// Get last draw execution from DataBase
        /// </summary>
        /// <param name="drawID">The identifier of the draw</param>
        /// <returns>Data of the draw</returns>
        DrawExecution GetLastDrawExecutionDB(long drawID);

        /// <summary>
        /// Get the data of a draw by giving the number of winners
        /// </summary>
        GetDataDrawResult GetDataDrawDB(GetDataDrawRequest request);

        /// <summary>
        /// Perform the lottery draw according to the parameters
        /// </summary>
        DrawResult ExecuteDrawDB(DrawRequest request);

        /// <summary>
        /// Set Status for Draw
        /// </summary>
        Boolean ChangeDrawExecutionStatus(StatusRequest request, Bralavia.Constants.Legacy.ElectronicDrawing.ExecutionDrawStatus status);

        /// <summary>
        /// Get total entries for DrawNumber and Draw
        /// </summary>
        int GetTotalEntriesDB(GetTotalEntriesRequest request);

        /// <summary>
        /// Gets the winners of draw.
        /// </summary>
        IList<long> GetWinners(long drawExecutionID);

        /// <summary>
        /// Indicates whether there had been performed some Electronic Draw.
        /// </summary>
        Boolean ExistElectronicDrawing();
    }
}
