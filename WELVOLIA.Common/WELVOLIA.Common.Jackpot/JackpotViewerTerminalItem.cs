/*
 * Loads and writes rows of JACKPOTS_VIEWERS_TERMINALS; each row ties one terminal to a jackpot
 * viewer. Reading returns a viewer's rows sorted by terminal id, and removal clears all of them in
 * one DELETE. Saving inserts a single row and keeps the new JVT_ID. Commands share the caller's
 * SqlTransaction, so the caller decides whether to commit or roll back. Errors are logged and
 * reported as false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.Jackpot
{
  // JackpotViewerTerminalItem: a terminal that a jackpot viewer is attached to (JACKPOTS_VIEWERS_TERMINALS).
  // Its list deletes the viewer's rows before saving, so an item is always written as a new row.
  public class JackpotViewerTerminalItem : JackpotBase
  {
    /// <summary>
    /// The viewer this terminal belongs to; both the read and the delete filter on this value.
    /// </summary>
    public Int32 JackpotViewerId { get; set; }
    /// <summary>
    /// Reset sets this to 0, not to DEFAULT_ID_VALUE.
    /// </summary>
    public Int32 TerminalId { get; set; }

    public JackpotViewerTerminalItem()
    {
      // With Id at DEFAULT_ID_VALUE, the item counts as IsNew until an insert succeeds.
      this.Reset();
    } // JackpotViewerTerminalItem

    public override void Reset()
    {
      base.Reset();
      this.JackpotViewerId = DEFAULT_ID_VALUE;
      this.TerminalId = 0;
    } // Reset

    //------------------------------------------------------------------------------
    // PURPOSE: The terminals of the viewer.
    //
    public Boolean GetTerminalsByJackpotViewerId(Int32 JackpotViewerId, out List<JackpotViewerTerminalItem> Items, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      JackpotViewerTerminalItem _item;

      // Created first, so the out list is never null. On failure it keeps the rows read before the
      // exception.
      Items = new List<JackpotViewerTerminalItem>();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("   SELECT   JVT_ID                                 ");
        _sb.AppendLine("          , JVT_JACKPOT_VIEWER_ID                  ");
        _sb.AppendLine("          , JVT_TERMINAL_ID                        ");
        _sb.AppendLine("     FROM   JACKPOTS_VIEWERS_TERMINALS             ");
        _sb.AppendLine("    WHERE   JVT_JACKPOT_VIEWER_ID = @pViewerId     ");
        // Rows are sorted by terminal id. Nothing here stops the same terminal from appearing
        // twice for one viewer.
        _sb.AppendLine(" ORDER BY   JVT_TERMINAL_ID                        ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pViewerId", SqlDbType.Int).Value = JackpotViewerId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _item = new JackpotViewerTerminalItem();
              // Columns are read by position to match the SELECT. Timestamps are not read and stay
              // at WGDB.MinDate.
              _item.Id = _reader.GetInt32(0);
              _item.JackpotViewerId = _reader.GetInt32(1);
              _item.TerminalId = _reader.GetInt32(2);

              Items.Add(_item);
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("JackpotViewerTerminalItem.GetTerminalsByJackpotViewerId -> JackpotViewerId: {0}", JackpotViewerId));
        Log.Exception(_ex);
      }

      return false;
    } // GetTerminalsByJackpotViewerId

    public Boolean DeleteByJackpotViewerId(Int32 JackpotViewerId, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand("DELETE FROM JACKPOTS_VIEWERS_TERMINALS WHERE JVT_JACKPOT_VIEWER_ID = @pViewerId", SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pViewerId", SqlDbType.Int).Value = JackpotViewerId;
          // Returns true whether or not any row existed for the viewer.
          _cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("JackpotViewerTerminalItem.DeleteByJackpotViewerId -> JackpotViewerId: {0}", JackpotViewerId));
        Log.Exception(_ex);
      }

      return false;
    } // DeleteByJackpotViewerId

    internal override Boolean DB_Save(SqlTransaction SqlTrx)
    {
      // Always inserts and bypasses JackpotBase's IsNew and IsModified checks, so an item saved
      // twice becomes two rows.
      return DB_Insert(SqlTrx);
    } // DB_Save

    internal override Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      SqlParameter _param_id;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   JACKPOTS_VIEWERS_TERMINALS ");
        _sb.AppendLine("             ( JVT_JACKPOT_VIEWER_ID      ");
        _sb.AppendLine("             , JVT_TERMINAL_ID )          ");
        _sb.AppendLine("      VALUES ( @pViewerId                 ");
        _sb.AppendLine("             , @pTerminalId )             ");
        // SCOPE_IDENTITY yields the JVT_ID of this insert, which is returned through @pId.
        _sb.AppendLine(" SET     @pId = SCOPE_IDENTITY()          ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pViewerId", SqlDbType.Int).Value = this.JackpotViewerId;
          _cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = this.TerminalId;
          _param_id = _cmd.Parameters.Add("@pId", SqlDbType.Int);
          _param_id.Direction = ParameterDirection.Output;

          // Any count other than one is a failure, and Id stays at DEFAULT_ID_VALUE.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("JackpotViewerTerminalItem.DB_Insert -> JackpotViewerId: {0}, TerminalId: {1}", this.JackpotViewerId, this.TerminalId));

            return false;
          }

          // The output parameter is typed Int, so the cast to Int32 holds.
          this.Id = (Int32)_param_id.Value;

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("JackpotViewerTerminalItem.DB_Insert -> JackpotViewerId: {0}, TerminalId: {1}", this.JackpotViewerId, this.TerminalId));
        Log.Exception(_ex);
      }

      return false;
    } // DB_Insert

    internal JackpotViewerTerminalItem Clone()
    {
      // Makes a fresh copy of the stored fields. IsDeleted is not copied and stays false.
      return new JackpotViewerTerminalItem()
      {
        Id = this.Id,
        JackpotViewerId = this.JackpotViewerId,
        TerminalId = this.TerminalId,
        LastUpdate = this.LastUpdate,
        LastModification = this.LastModification
      };
    } // Clone
  } // JackpotViewerTerminalItem
}
