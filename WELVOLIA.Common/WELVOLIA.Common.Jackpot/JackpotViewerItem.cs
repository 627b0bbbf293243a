/*
 * Loads and writes rows of JACKPOTS_VIEWERS_ITEMS; each row names one jackpot that a viewer shows
 * at the place given by Order. All commands run on the caller's SqlTransaction, and nothing is
 * committed here. DeleteByJackpotViewerId clears every row of one viewer in a single statement.
 * DB_Insert takes the new JVI_ID back into Id. Failures are logged and returned as false, not
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.Jackpot
{
  // JackpotViewerItem: a jackpot that a jackpot viewer shows, at its place Order (JACKPOTS_VIEWERS_ITEMS).
  // Its list deletes the viewer's rows before saving, so an item is always written as a new row.
  public class JackpotViewerItem : JackpotBase
  {
    /// <summary>
    /// The viewer this item belongs to; GetItemsByJackpotViewerId and DeleteByJackpotViewerId both
    /// select rows by this value.
    /// </summary>
    public Int32 JackpotViewerId { get; set; }
    public Int32 JackpotId { get; set; }
    /// <summary>
    /// The jackpot's place on the viewer. Rows are read back sorted by it, and rows with equal
    /// values come back in no defined order relative to each other.
    /// </summary>
    public Int32 Order { get; set; }

    public JackpotViewerItem()
    {
      // Id starts at DEFAULT_ID_VALUE and stays there until DB_Insert succeeds.
      this.Reset();
    } // JackpotViewerItem

    public override void Reset()
    {
      base.Reset();
      this.JackpotViewerId = DEFAULT_ID_VALUE;
      this.JackpotId = DEFAULT_ID_VALUE;
      this.Order = 0;
    } // Reset

    //------------------------------------------------------------------------------
    // PURPOSE: The items of the viewer, in their order.
    //
    public Boolean GetItemsByJackpotViewerId(Int32 JackpotViewerId, out List<JackpotViewerItem> Items, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      JackpotViewerItem _item;

      // Created first, so the out list is never null. After a failure it holds the rows read
      // before the exception.
      Items = new List<JackpotViewerItem>();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("   SELECT   JVI_ID                                 ");
        _sb.AppendLine("          , JVI_JACKPOT_VIEWER_ID                  ");
        _sb.AppendLine("          , JVI_JACKPOT_ID                         ");
        _sb.AppendLine("          , JVI_ORDER                              ");
        _sb.AppendLine("     FROM   JACKPOTS_VIEWERS_ITEMS                 ");
        _sb.AppendLine("    WHERE   JVI_JACKPOT_VIEWER_ID = @pViewerId     ");
        _sb.AppendLine(" ORDER BY   JVI_ORDER                              ");

        // Runs inside the caller's transaction, so deletes or inserts made earlier in it are
        // already visible to this read.
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pViewerId", SqlDbType.Int).Value = JackpotViewerId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _item = new JackpotViewerItem();
              // Columns are read by position in SELECT order. LastUpdate is not read and stays at
              // WGDB.MinDate.
              _item.Id = _reader.GetInt32(0);
              _item.JackpotViewerId = _reader.GetInt32(1);
              _item.JackpotId = _reader.GetInt32(2);
              _item.Order = _reader.GetInt32(3);

              Items.Add(_item);
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("JackpotViewerItem.GetItemsByJackpotViewerId -> JackpotViewerId: {0}", JackpotViewerId));
        Log.Exception(_ex);
      }

      return false;
    } // GetItemsByJackpotViewerId

    public Boolean DeleteByJackpotViewerId(Int32 JackpotViewerId, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand("DELETE FROM JACKPOTS_VIEWERS_ITEMS WHERE JVI_JACKPOT_VIEWER_ID = @pViewerId", SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pViewerId", SqlDbType.Int).Value = JackpotViewerId;
          // The number of rows deleted is not checked, so a viewer with no items still returns
          // true.
          _cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("JackpotViewerItem.DeleteByJackpotViewerId -> JackpotViewerId: {0}", JackpotViewerId));
        Log.Exception(_ex);
      }

      return false;
    } // DeleteByJackpotViewerId

    internal override Boolean DB_Save(SqlTransaction SqlTrx)
    {
      // Skips JackpotBase's IsNew and IsModified checks. Saving an item that already has an Id
      // therefore inserts a second row rather than updating the first.
      return DB_Insert(SqlTrx);
    } // DB_Save

    internal override Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      SqlParameter _param_id;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   JACKPOTS_VIEWERS_ITEMS   ");
        _sb.AppendLine("             ( JVI_JACKPOT_VIEWER_ID    ");
        _sb.AppendLine("             , JVI_JACKPOT_ID           ");
        _sb.AppendLine("             , JVI_ORDER )              ");
        _sb.AppendLine("      VALUES ( @pViewerId               ");
        _sb.AppendLine("             , @pJackpotId              ");
        _sb.AppendLine("             , @pOrder )                ");
        // SCOPE_IDENTITY gives the JVI_ID created by this insert and passes it out through @pId.
        _sb.AppendLine(" SET     @pId = SCOPE_IDENTITY()        ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pViewerId", SqlDbType.Int).Value = this.JackpotViewerId;
          _cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = this.JackpotId;
          _cmd.Parameters.Add("@pOrder", SqlDbType.Int).Value = this.Order;
          _param_id = _cmd.Parameters.Add("@pId", SqlDbType.Int);
          _param_id.Direction = ParameterDirection.Output;

          // Anything other than one affected row is a failure, and Id is left unchanged.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("JackpotViewerItem.DB_Insert -> JackpotViewerId: {0}, JackpotId: {1}", this.JackpotViewerId, this.JackpotId));

            return false;
          }

          // The output parameter is typed Int, so Value is an Int32 here.
          this.Id = (Int32)_param_id.Value;

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("JackpotViewerItem.DB_Insert -> JackpotViewerId: {0}, JackpotId: {1}", this.JackpotViewerId, this.JackpotId));
        Log.Exception(_ex);
      }

      return false;
    } // DB_Insert

    internal JackpotViewerItem Clone()
    {
      // Copies the fields one by one into a new item. IsDeleted is not copied and stays false from
      // the constructor's Reset.
      return new JackpotViewerItem()
      {
        Id = this.Id,
        JackpotViewerId = this.JackpotViewerId,
        JackpotId = this.JackpotId,
        Order = this.Order,
        LastUpdate = this.LastUpdate,
        LastModification = this.LastModification
      };
    } // Clone
  } // JackpotViewerItem
}
