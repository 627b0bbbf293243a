/*
 * Reads the optional play-session part of an entry row.
 */
using System.Data;

namespace WELVOLIA.Common.ElectronicDrawing.Factories
{
  using Models;

  public class PlaySessionFactory
  {
    internal static PlaySession Create(DataRow row)
    {
      var playSession = new PlaySession();

      // A DBNull PlaySessionID yields a session with ID, TerminalID and FloorID null and Source 0.
      if (row["PlaySessionID"] != System.DBNull.Value)
      {
        playSession.ID = (long)row["PlaySessionID"];
        // A missing terminal becomes 0 here, not null.
        playSession.TerminalID = row["TerminalID"] == System.DBNull.Value ? 0 : (int)row["TerminalID"];
        playSession.FloorID = (string)row["FloorID"];
        playSession.Source = (int)row["Source"];
      }

      return playSession;
    }
  }
}
