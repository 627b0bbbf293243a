/*
 * Reads, inserts, updates and deletes rows of JACKPOTS_SETTINGS_AWARDING_FLAGS for one jackpot,
 * with one object per row. Every query runs on the caller's SqlTransaction, so nothing is
 * committed here; JackpotBase.Save opens and commits a transaction when called without one. Saving
 * goes through DB_Save, which chooses delete, insert or update from IsDeleted, IsNew and
 * IsModified. Each method catches its own exceptions, logs them and returns false instead of
 * throwing, so a caller must check every Boolean result before committing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.Jackpot
{
  // JackpotAwardFilterFlag: one account flag that a jackpot's award requires FlagCount times
  // (JACKPOTS_SETTINGS_AWARDING_FLAGS, as HOT_SEATS_FLAGS keeps HSF_FLAG_ID and HSF_FLAG_COUNT of a hot seat).
  // A flag marked deleted is removed from the table when saved.
  public class JackpotAwardFilterFlag : JackpotBase
  {
    /// <summary>
    /// The jackpot this flag belongs to. It is written on update as well as on insert, so changing
    /// it moves the stored row to another jackpot.
    /// </summary>
    public Int32 JackpotId { get; set; }
    public Int64 FlagId { get; set; }
    /// <summary>
    /// How many times the flag is required. It is stored as given; zero or negative counts are not
    /// checked.
    /// </summary>
    public Int32 FlagCount { get; set; }

    public JackpotAwardFilterFlag()
    {
      // Reset leaves Id at DEFAULT_ID_VALUE, so a new object counts as IsNew and its first save
      // inserts a row.
      this.Reset();
    } // JackpotAwardFilterFlag

    public override void Reset()
    {
      base.Reset();
      this.JackpotId = DEFAULT_ID_VALUE;
      this.FlagId = 0;
      this.FlagCount = 0;
    } // Reset

    //------------------------------------------------------------------------------
    // PURPOSE: The flags stored for the jackpot, in flag order.
    //
    public Boolean GetAllFlags(Int32 JackpotId, out List<JackpotAwardFilterFlag> Flags, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      JackpotAwardFilterFlag _flag;

      // The list is created before the query, so the out parameter is never null. After a failure
      // it holds any rows read before the exception.
      Flags = new List<JackpotAwardFilterFlag>();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("   SELECT   JSAF_ID                               ");
        _sb.AppendLine("          , JSAF_JACKPOT_ID                       ");
        _sb.AppendLine("          , JSAF_FLAG_ID                          ");
        _sb.AppendLine("          , JSAF_FLAG_COUNT                       ");
        _sb.AppendLine("          , JSAF_LAST_UPDATE                      ");
        _sb.AppendLine("     FROM   JACKPOTS_SETTINGS_AWARDING_FLAGS      ");
        _sb.AppendLine("    WHERE   JSAF_JACKPOT_ID = @pJackpotId         ");
        _sb.AppendLine(" ORDER BY   JSAF_FLAG_ID                          ");

        // Bound to the caller's transaction and its connection, so the read also sees rows written
        // earlier in that same transaction.
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = JackpotId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _flag = new JackpotAwardFilterFlag();
              // Columns are read by position, so these indexes must follow the order of the SELECT
              // list above.
              _flag.Id = _reader.GetInt32(0);
              _flag.JackpotId = _reader.GetInt32(1);
              _flag.FlagId = _reader.GetInt64(2);
              _flag.FlagCount = _reader.GetInt32(3);
              // A null timestamp becomes WGDB.MinDate. Such a flag is not IsModified unless
              // LastModification is set later, so a plain Save skips its update. A flag read with
              // a date is always updated on Save.
              _flag.LastUpdate = _reader.IsDBNull(4) ? WGDB.MinDate : _reader.GetDateTime(4);

              Flags.Add(_flag);
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // The jackpot id is logged so the failing read can be traced; the caller gets false, not
        // an exception.
        Log.Error(String.Format("JackpotAwardFilterFlag.GetAllFlags -> JackpotId: {0}", JackpotId));
        Log.Exception(_ex);
      }

      return false;
    } // GetAllFlags

    internal override Boolean DB_Save(SqlTransaction SqlTrx)
    {
      // There are three cases. A deleted flag with Id -1 returns true with no SQL. A deleted flag
      // that was stored runs DB_Delete. Any other flag goes to JackpotBase.DB_Save, which inserts
      // it if new, skips it if unmodified, or else updates it.
      if (this.IsDeleted)
      {
        // A deleted flag that was never stored has nothing to remove
        return this.IsNew || DB_Delete(SqlTrx);
      }

      return base.DB_Save(SqlTrx);
    } // DB_Save

    internal override Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      SqlParameter _param_id;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   JACKPOTS_SETTINGS_AWARDING_FLAGS ");
        _sb.AppendLine("             ( JSAF_JACKPOT_ID                  ");
        _sb.AppendLine("             , JSAF_FLAG_ID                     ");
        _sb.AppendLine("             , JSAF_FLAG_COUNT                  ");
        _sb.AppendLine("             , JSAF_LAST_UPDATE )               ");
        _sb.AppendLine("      VALUES ( @pJackpotId                      ");
        _sb.AppendLine("             , @pFlagId                         ");
        _sb.AppendLine("             , @pFlagCount                      ");
        _sb.AppendLine("             , GETDATE() )                      ");
        // SCOPE_IDENTITY returns the JSAF_ID generated by this INSERT in this scope, which is
        // passed back through @pId.
        _sb.AppendLine(" SET     @pId = SCOPE_IDENTITY()                ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = this.JackpotId;
          _cmd.Parameters.Add("@pFlagId", SqlDbType.BigInt).Value = this.FlagId;
          _cmd.Parameters.Add("@pFlagCount", SqlDbType.Int).Value = this.FlagCount;
          _param_id = _cmd.Parameters.Add("@pId", SqlDbType.Int);
          _param_id.Direction = ParameterDirection.Output;

          // Any count other than one affected row is treated as failure. Id then stays at -1, so
          // the flag is still IsNew.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("JackpotAwardFilterFlag.DB_Insert -> JackpotId: {0}, FlagId: {1}", this.JackpotId, this.FlagId));

            return false;
          }

          // The output parameter is declared Int, so its Value arrives as Int32. From here the
          // flag is no longer IsNew, and later saves update this row.
          this.Id = (Int32)_param_id.Value;

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("JackpotAwardFilterFlag.DB_Insert -> JackpotId: {0}, FlagId: {1}", this.JackpotId, this.FlagId));
        Log.Exception(_ex);
      }

      return false;
    } // DB_Insert

    internal override Boolean DB_Update(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   JACKPOTS_SETTINGS_AWARDING_FLAGS      ");
        _sb.AppendLine("    SET   JSAF_JACKPOT_ID  = @pJackpotId        ");
        _sb.AppendLine("        , JSAF_FLAG_ID     = @pFlagId           ");
        _sb.AppendLine("        , JSAF_FLAG_COUNT  = @pFlagCount        ");
        _sb.AppendLine("        , JSAF_LAST_UPDATE = GETDATE()          ");
        // The row is matched on JSAF_ID only. If that row is gone, zero rows are affected and the
        // method returns false.
        _sb.AppendLine("  WHERE   JSAF_ID          = @pId               ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = this.Id;
          _cmd.Parameters.Add("@pJackpotId", SqlDbType.Int).Value = this.JackpotId;
          _cmd.Parameters.Add("@pFlagId", SqlDbType.BigInt).Value = this.FlagId;
          _cmd.Parameters.Add("@pFlagCount", SqlDbType.Int).Value = this.FlagCount;

          if (_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        // Reached only when the update did not touch exactly one row.
        Log.Error(String.Format("JackpotAwardFilterFlag.DB_Update -> Id: {0}", this.Id));
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("JackpotAwardFilterFlag.DB_Update -> Id: {0}", this.Id));
        Log.Exception(_ex);
      }

      return false;
    } // DB_Update

    private Boolean DB_Delete(SqlTransaction SqlTrx)
    {
      try
      {
        // The row is deleted by JSAF_ID alone. Zero rows affected, as when the row was already
        // removed, counts as failure.
        using (SqlCommand _cmd = new SqlCommand("DELETE FROM JACKPOTS_SETTINGS_AWARDING_FLAGS WHERE JSAF_ID = @pId", SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = this.Id;

          if (_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }

        Log.Error(String.Format("JackpotAwardFilterFlag.DB_Delete -> Id: {0}", this.Id));
      }
      catch (Exception _ex)
      {
        Log.Error(String.Format("JackpotAwardFilterFlag.DB_Delete -> Id: {0}", this.Id));
        Log.Exception(_ex);
      }

      return false;
    } // DB_Delete

    internal JackpotAwardFilterFlag Clone()
    {
      // Copies each field, IsDeleted included, into a new object, so edits to the copy leave this
      // flag unchanged. JackpotListExtensions.Clone calls this to copy a whole list.
      return new JackpotAwardFilterFlag()
      {
        Id = this.Id,
        JackpotId = this.JackpotId,
        FlagId = this.FlagId,
        FlagCount = this.FlagCount,
        IsDeleted = this.IsDeleted,
        LastUpdate = this.LastUpdate,
        LastModification = this.LastModification
      };
    } // Clone
  } // JackpotAwardFilterFlag
}
