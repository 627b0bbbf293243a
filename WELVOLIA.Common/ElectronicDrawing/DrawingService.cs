/*
 * Exposes the electronic-draw operations as Response<T> results over an IDataBaseRepository. Each
 * public method makes one or two repository calls and wraps the outcome with
 * ResponseFactory.Create. On any exception it logs the error and returns ResponseFactory.Error
 * with the exception message, so callers check Success instead of catching. The repository is the
 * only shared state and is created once in the constructor. Validation runs in a fixed order: the
 * status change must succeed before winners are read.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common.ElectronicDrawing.DB;
using WELVOLIA.Common.ElectronicDrawing.Factories;
using WELVOLIA.Common.ElectronicDrawing.Models;
using Bralavia.Logger;

using static Bralavia.Constants.Legacy.ElectronicDrawing;

namespace WELVOLIA.Common.ElectronicDrawing
{
  public class DrawingService : IDrawingService
  {
    /// <summary>
    /// Concrete DataBaseRepository built in the constructor; every operation goes through this one
    /// instance.
    /// </summary>
    IDataBaseRepository m_repository;

    public DrawingService()
    {
      m_repository = new DataBaseRepository();
    }

    public Response<Int32> GetTotalEntries(GetTotalEntriesRequest request)
    {
      Response<Int32> _result;

      try
      {
        _result = ResponseFactory<Int32>.Create(m_repository.GetTotalEntriesDB(request));
      }
      catch (Exception ex)
      {
        _result = ResponseFactory<Int32>.Error(ex.Message);
        Log.Exception(ex);
      }

      return _result;
    }

    public Response<DrawExecution> GetDrawExecution(Int64 drawExecutionID)
    {
      Response<DrawExecution> _result;

      try
      {
        _result = ResponseFactory<DrawExecution>.Create(m_repository.GetDrawExecutionDB(drawExecutionID));
      }
      catch (Exception ex)
      {
        _result = ResponseFactory<DrawExecution>.Error(ex.Message);
        Log.Exception(ex);
      }

      return _result;
    }

    public Response<DrawExecution> GetLastDrawExecution(Int64 drawID)
    {
      Response<DrawExecution> _result;

      try
      {
        var _drawExecution = m_repository.GetLastDrawExecutionDB(drawID);
        // If executions is Null, the DrawId doesn't exist yet, we must to return drawID.
        if (_drawExecution.Status == ExecutionDrawStatus.Created)
        {
          // DrawExecutionFactory.Create() builds an execution like this, in Created status with
          // DrawID left at 0, so the requested drawID is stamped on for the caller to see which
          // draw it asked about.
          _drawExecution.DrawID = drawID;
        }

        _result = ResponseFactory<DrawExecution>.Create(_drawExecution);
      }
      catch (Exception ex)
      {
        _result = ResponseFactory<DrawExecution>.Error(ex.Message);
        Log.Exception(ex);
      }

      return _result;
    }

    public Response<GetDataDrawResult> GetDataDraw(GetDataDrawRequest request)
    {
      Response<GetDataDrawResult> _result;

      try
      {
        _result = ResponseFactory<GetDataDrawResult>.Create(m_repository.GetDataDrawDB(request));
      }
      catch (Exception ex)
      {
        _result = ResponseFactory<GetDataDrawResult>.Error(ex.Message);
        Log.Exception(ex);
      }

      return _result;
    }

    public Response<DrawResult> ExecuteDraw(DrawRequest request)
    {
      Response<DrawResult> _result;

      try
      {
        _result = ResponseFactory<DrawResult>.Create(m_repository.ExecuteDrawDB(request));
      }
      catch (Exception ex)
      {
        _result = ResponseFactory<DrawResult>.Error(ex.Message);
        Log.Exception(ex);
      }

      return _result;
    }

    public Response<IList<Int64>> ValidateDrawExecution(StatusRequest request)
    {
      Response<IList<Int64>> _result;

      try
      {
        // The status change runs first. A false result becomes an exception, so the shared catch
        // returns an error response with that message, and winners are never fetched for an
        // execution that did not reach Validated.
        if (!m_repository.ChangeDrawExecutionStatus(request, ExecutionDrawStatus.Validated))
        {
          throw new InvalidOperationException("cannot change to validated status");
        }

        _result = ResponseFactory<IList<Int64>>.Create(m_repository.GetWinners(request.DrawExecutionID));
      }
      catch (Exception ex)
      {
        _result = ResponseFactory<IList<Int64>>.Error(ex.Message);
        Log.Exception(ex);
      }

      return _result;
    }

    public Response<Boolean> CancelDrawExecution(StatusRequest request)
    {
      // Unlike validation, a refused status change is not an error here: the repository's false
      // comes back as a successful Response whose DataOut is false.
      return ChangeStatusDrawExecution(request, ExecutionDrawStatus.Canceled);
    }

    private Response<Boolean> ChangeStatusDrawExecution(StatusRequest request, ExecutionDrawStatus status)
    {
      Response<Boolean> _result;

      try
      {
        _result = ResponseFactory<Boolean>.Create(m_repository.ChangeDrawExecutionStatus(request, status));
      }
      catch (Exception ex)
      {
        _result = ResponseFactory<Boolean>.Error(ex.Message);
        Log.Exception(ex);
      }

      return _result;
    }
  }
}
