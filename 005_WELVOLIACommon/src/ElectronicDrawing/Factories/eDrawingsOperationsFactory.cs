/*
 * Turns ADO.NET rows, tables and data sets from draw queries into the draw model objects, and
 * wraps any result in a success or error Response. Each row mapper reads fixed column names and
 * unboxes each value with a direct cast, so a column of another type, or a DBNull where no check
 * is made, throws InvalidCastException. The table-level Create methods loop over the rows and hand
 * each one to the matching per-row Create. A DrawExecutionEntry row is passed unchanged to
 * PatronFactory, EntryFactory and PlaySessionFactory, so one result set must carry the columns for
 * all four objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WELVOLIA.Common.ElectronicDrawing.Models;

namespace WELVOLIA.Common.ElectronicDrawing.Factories
{
  public class ResponseFactory<T>
  {
    internal static Response<T> Create(T result)
    {
      return new Response<T>
      {
        DataOut = result,
        Message = String.Empty,
        Success = true,
      };
    }

    /// <summary>
    /// DataOut is default(T): null for reference types, zero or false for value types.
    /// </summary>
    internal static Response<T> Error(String message)
    {
      return new Response<T>
      {
        DataOut = default(T),
        Message = message,
        Success = false
      };
    }
  }

  public class DrawExecutionFactory
  {
    /// <summary>
    /// Builds a placeholder marked NotExist, with ID, DrawID and the other fields left at their
    /// defaults.
    /// </summary>
    internal static DrawExecution Create()
    {
      return new DrawExecution { Status = ExecutionDrawStatus.NotExist };
    }

    /// <summary>
    /// DE_STATUS is unboxed straight to the enum, so the column must hold the enum's underlying
    /// type; a null DE_COMMENT throws, because DBNull does not cast to String.
    /// </summary>
    internal static DrawExecution Create(DataRow row)
    {
      return new DrawExecution
      {
        ID = (Int64)row["DE_ID"],
        DrawID = (Int64)row["DE_DRAW_ID"],
        UserID = (Int32)row["DE_USER_ID"],
        Status = (ExecutionDrawStatus)row["DE_STATUS"],
        StatusDate = (DateTime)row["DE_DATETIME"],
        Comment = (String)row["DE_COMMENT"],
      };
    }
  }

  public class DrawExecutionEntryFactory
  {
    /// <summary>
    /// An empty table yields an empty list, never null.
    /// </summary>
    internal static IList<DrawExecutionEntry> Create(DataTable dataTable)
    {
      IList<DrawExecutionEntry> _lstResult = new List<DrawExecutionEntry>();

      foreach (DataRow dr in dataTable.Rows)
      {
        _lstResult.Add(Create(dr));
      }

      return _lstResult;
    }

    /// <summary>
    /// ExecutionDateTime feeds both this entry's DateTime and, through PatronFactory, the patron's
    /// WinnerDate.
    /// </summary>
    private static DrawExecutionEntry Create(DataRow row)
    {
      return new DrawExecutionEntry
      {
        ID = (Int64)row["ExecutionEntryID"],
        DrawExecutionID = (Int64)row["ExecutionID"],
        IsWinner = (Boolean)row["IsWinner"],
        DateTime = (DateTime)row["ExecutionDateTime"],
        Patron = PatronFactory.Create(row),
        Entry = EntryFactory.Create(row),
        Session = PlaySessionFactory.Create(row),
      };
    }
  }

  public class PlaySessionFactory
  {
    internal static PlaySession Create(DataRow row)
    {
      PlaySession _session = new PlaySession();

      // Only PlaySessionID is tested for DBNull; when it is null the session keeps null ID,
      // TerminalID and FloorID, and when it is set, TerminalID and FloorID must be non-null too.
      if (row["PlaySessionID"] != DBNull.Value)
      {
        _session.ID = (Int64)row["PlaySessionID"];
        _session.TerminalID = (Int32)row["TerminalID"];
        _session.FloorID = (String)row["FloorID"];
      }

      return _session;
    }
  }

  public class EntryFactory
  {
    internal static Entry Create(DataRow row)
    {
      return new Entry
      {
        ID = (Int64)row["EntryID"],
        FirstNumber = (Int64)row["FirstNumber"],
        LastNumber = (Int64)row["LastNumber"],
      };
    }
  }

  public class PatronFactory
  {
    internal static IList<Patron> Create(DataTable dataTable)
    {
      IList<Patron> _lstResult = new List<Patron>();

      foreach (DataRow dr in dataTable.Rows)
      {
        _lstResult.Add(Create(dr));
      }

      return _lstResult;
    }

    internal static Patron Create(DataRow row)
    {
      return new Patron
      {
        ID = (Int64)row["AccountID"],
        FullName = (String)row["FullName"],
        WinnerDate = (DateTime)row["ExecutionDateTime"],
      };
    }
  }

  public class GetDataDrawResultFactory
  {
    /// <summary>
    /// Tables[0] must hold the entries and Tables[1] the previous winners; a set with fewer than
    /// two tables throws IndexOutOfRangeException.
    /// </summary>
    internal static GetDataDrawResult Create(DataSet dt)
    {
      return new GetDataDrawResult
      {
        Entries = DrawExecutionEntryFactory.Create(dt.Tables[0]),
        PreviousWinners = PatronFactory.Create(dt.Tables[1]),
      };
    }
  }

  public class DrawResultFactory
  {
    /// <summary>
    /// Code is OK however many rows the table has, including none; DrawExecutionID stays 0 here and
    /// in the overload below.
    /// </summary>
    internal static DrawResult Create(DataTable dt)
    {
      return new DrawResult
      {
        Entries = DrawExecutionEntryFactory.Create(dt),
        Code = DrawResultCode.OK,
      };
    }

    /// <summary>
    /// Entries is an empty list, not null, so a result built from an error code can still be
    /// enumerated.
    /// </summary>
    internal static DrawResult Create(DrawResultCode drawResultCode)
    {
      return new DrawResult
      {
        Code = drawResultCode,
        Entries = new List<DrawExecutionEntry>()
      };
    }
  }

  public class WinnerFactory
  {
    internal static IList<Winner> Create(DataTable dt)
    {
      IList<Winner> _lstResult = new List<Winner>();

      foreach (DataRow dr in dt.Rows)
      {
        _lstResult.Add(Create(dr));
      }

      return _lstResult;
    }

    /// <summary>
    /// PlaySessionID stays null when the row has no session; IsBeforeSave and IsToDelete must be
    /// non-null.
    /// </summary>
    private static Winner Create(DataRow row)
    {
      var _winner = new Winner();
      _winner.EntryID = (Int64)row["EntryID"];
      _winner.AccountID = (Int64)row["AccountID"];
      
      if (row["PlaySessionID"] != DBNull.Value)
      {
        _winner.PlaySessionID = (Int64)row["PlaySessionID"];
      }

      _winner.IsBeforeSave = (Boolean)row["IsBeforeSave"];
      _winner.IsToDelete = (Boolean)row["IsToDelete"];

      return _winner;
    }
  }
}
