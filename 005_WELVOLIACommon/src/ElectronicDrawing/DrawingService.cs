using System;
using WELVOLIA.Common.ElectronicDrawing.DB;
using WELVOLIA.Common.ElectronicDrawing.Factories;
using WELVOLIA.Common.ElectronicDrawing.Models;
using System.Collections.Generic;

namespace WELVOLIA.Common.ElectronicDrawing
{
  /// <summary>
  /// Represents the Welcome drawing service.
  /// </summary>
  public class DrawingService : IDrawingService
  {
    /// <summary>
    /// Fixed to DataBaseRepository by the constructor. No other repository can be supplied.
    /// </summary>
    private IDataBaseRepository m_repository;

    /// <summary>
    /// Initializes a new instance of the <see cref="DrawingService"/> class.
    /// </summary>
    public DrawingService()
    {
      m_repository = new DataBaseRepository();
    }

    /// <summary>
    /// Gets the total entries.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <returns></returns>
    public Response<int> GetTotalEntries(GetTotalEntriesRequest request)
    {
      // Every public method follows the same pattern. A repository exception is logged and
      // returned as an error response carrying only its message, and it is never rethrown.
      Response<int> response;

      try
      {
        response = ResponseFactory<int>.Create(m_repository.GetTotalEntriesDB(request));
      }
      catch (Exception exception)
      {
        response = ResponseFactory<int>.Error(exception.Message);
        Log.Exception(exception);
      }

      return response;
    }

    /// <summary>
    /// Gets the draw execution.
    /// </summary>
    /// <param name="drawExecutionID">The draw execution id.</param>
    /// <returns></returns>
    public Response<DrawExecution> GetDrawExecution(long drawExecutionID)
    {
      Response<DrawExecution> response;

      try
      {
        response = ResponseFactory<DrawExecution>.Create(m_repository.GetDrawExecutionDB(drawExecutionID));
      }
      catch (Exception exception)
      {
        response = ResponseFactory<DrawExecution>.Error(exception.Message);
        Log.Exception(exception);
      }

      return response;
    }

    /// <summary>
    /// Gets the last draw execution by draw id.
    /// </summary>
    /// <param name="drawID">The draw id.</param>
    /// <returns></returns>
    public Response<DrawExecution> GetLastDrawExecution(long drawID)
    {
      Response<DrawExecution> response;

      try
      {
        // Utilizing DrawId to continue executing a paused draw
        var execution = m_repository.GetLastDrawExecutionDB(drawID);
        // Accessing Status assumes the repository returns an object even when no execution exists.
        // When the status is None, the requested draw id is stamped on the execution so the caller
        // can carry on with that draw.
        if (execution.Status == ExecutionDrawStatus.None)
        {
          execution.DrawID = drawID;
        }

        response = ResponseFactory<DrawExecution>.Create(execution);
      }
      catch (Exception exception)
      {
        response = ResponseFactory<DrawExecution>.Error(exception.Message);
        Log.Exception(exception);
      }

      return response;
    }

    /// <summary>
    /// Gets the data draw.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <returns></returns>
    public Response<GetDataDrawResult> GetDataDraw(GetDataDrawRequest request)
    {
      Response<GetDataDrawResult> response;

      try
      {
        response = ResponseFactory<GetDataDrawResult>.Create(m_repository.GetDataDrawDB(request));
      }
      catch (Exception exception)
      {
        response = ResponseFactory<GetDataDrawResult>.Error(exception.Message);
        Log.Exception(exception);
      }

      return response;
    }

    /// <summary>
    /// Executes the draw.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <returns></returns>
    public Response<DrawResult> ExecuteDraw(DrawRequest request)
    {
      Response<DrawResult> response;

      try
      {
        response = ResponseFactory<DrawResult>.Create(m_repository.ExecuteDrawDB(request));
      }
      catch (Exception exception)
      {
        response = ResponseFactory<DrawResult>.Error(exception.Message);
        Log.Exception(exception);
      }

      return response;
    }

    /// <summary>
    /// Validates the draw execution.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <returns></returns>
    public Response<IList<long>> ValidateDrawExecution(StatusRequest request)
    {
      Response<IList<long>> response;

      try
      {
        // The status change must succeed before the winners are read. If it fails, the exception
        // below turns into an error response and no winners are returned.
        var success = m_repository.ChangeDrawExecutionStatus(request, ExecutionDrawStatus.Validated);
        if (!success)
        {
          throw new InvalidOperationException("cannot change to validated status");
        }

        response = ResponseFactory<IList<long>>.Create(m_repository.GetWinners(request.DrawExecutionID));
      }
      catch (Exception exception)
      {
        response = ResponseFactory<IList<long>>.Error(exception.Message);
        Log.Exception(exception);
      }

      return response;
    }

    /// <summary>
    /// Cancel the execution.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <returns></returns>
    public Response<bool> CancelDrawExecution(StatusRequest request)
    {
      // Unlike validation, a failed status change here comes back as a successful response whose
      // value is false, not as an error.
      return ChangeStatusDrawExecution(request, ExecutionDrawStatus.Canceled);
    }

    /// <summary>
    /// Changes the status draw execution.
    /// </summary>
    /// <param name="request">The request.</param>
    /// <param name="status">The status.</param>
    /// <returns></returns>
    private Response<bool> ChangeStatusDrawExecution(StatusRequest request, ExecutionDrawStatus status)
    {
      Response<bool> response;

      try
      {
        response = ResponseFactory<bool>.Create(m_repository.ChangeDrawExecutionStatus(request, status));
      }
      catch (Exception exception)
      {
        response = ResponseFactory<bool>.Error(exception.Message);
        Log.Exception(exception);
      }

      return response;
    }

  }
}
