/*
 * Plain data carriers for electronic draws: request objects, result objects and the entities that
 * the factories fill from database rows. Response<T> wraps any result with a success flag and a
 * message. A DrawExecutionEntry combines one Patron, one Entry and one PlaySession, all taken from
 * a single query row. Winner is internal and only built by WinnerFactory.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  /// <summary>
  /// ResponseFactory sets Success true with an empty Message, or Success false with the error text
  /// and DataOut at its default.
  /// </summary>
  public class Response<T>
  {
    public Boolean Success { get; set; }

    public String Message { get; set; }

    public T DataOut { get; set; }
  }

  public class GetDataDrawRequest
  {
    public DrawExecution DrawExecution { get; set; }

    public OrigenExecutionType OrigenType { get; set; }
  }

  public class GetDataDrawResult
  {
    public IList<DrawExecutionEntry> Entries { get; set; }

    public IList<Patron> PreviousWinners { get; set; }
  }

  public class DrawRequest
  {
    public Int64 DrawID { get; set; }

    public Int32 NumberWinners { get; set; }

    public Boolean IncludePreviousWinners { get; set; }

    public Int32 UserID { get; set; }

    public String Comment { get; set; }

    public IList<Int64> ExcludeWinners { get; set; }

    public IList<Int64> IncludeDiscarded { get; set; }
  }

  public class DrawResult
  {
    /// <summary>
    /// DrawResultFactory never sets this, so it stays 0 unless the caller assigns it.
    /// </summary>
    public Int64 DrawExecutionID { get; set; }

    public IList<DrawExecutionEntry> Entries { get; set; }

    public DrawResultCode Code { get; set; }
  }

  public class StatusRequest
  {
    public Int64 DrawExecutionID { get; set; }

    public Int32 UserID { get; set; }

    public Int32 TotalEntries { get; set; }
  }

  public class GetTotalEntriesRequest
  {
    public Int64 DrawID { get; set; }

    public Int64 ExecuteID { get; set; }

    public OrigenExecutionType OrigenType { get; set; }

    public Boolean IncludeWinners { get; set; }
  }

  public class Entry
  {
    public Int64 ID { get; set; }

    public Int64 FirstNumber { get; set; }

    public Int64 LastNumber { get; set; }
  }

  public class Patron
  {
    public Int64 ID { get; set; }

    public String FullName { get; set; }

    public DateTime WinnerDate { get; set; }
  }

  /// <summary>
  /// All three values are nullable, because an entry with no play session keeps them null.
  /// </summary>
  public class PlaySession
  {
    public Int64? ID { get; set; }

    public Int32? TerminalID { get; set; }

    public String FloorID { get; set; }
  }

  /// <summary>
  /// A Status of NotExist marks the placeholder that DrawExecutionFactory.Create() returns when no
  /// row is read.
  /// </summary>
  public class DrawExecution
  {
    public Int64 ID { get; set; }

    public Int64 DrawID { get; set; }

    public Int32 UserID { get; set; }

    public ExecutionDrawStatus Status { get; set; }

    public DateTime StatusDate { get; set; }

    public string Comment { get; set; }
  }

  public class DrawExecutionEntry
  {
    public Int64 ID { get; set; }

    public Int64 DrawExecutionID { get; set; }

    public Boolean IsWinner { get; set; }

    public DateTime DateTime { get; set; }

    public Patron Patron { get; set; }

    public Entry Entry { get; set; }

    public PlaySession Session { get; set; }
  }

  /// <summary>
  /// PlaySessionID is null when the source row has no session.
  /// </summary>
  internal class Winner
  {
    public Int64 EntryID { get; set; }

    public Int64 AccountID { get; set; }

    public Int64? PlaySessionID { get; set; }

    public Boolean IsBeforeSave { get; set; }

    public Boolean IsToDelete { get; set; }
  }
}
