/*
 * Base record type for hot-seat entities that decides how a save is carried out. Save either opens
 * and commits its own transaction or joins a caller's SqlTransaction. Both paths go through
 * DB_Save, which chooses an insert for a record whose Id is still -1, an update for a record with
 * a LastUpdate set, or nothing.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common.HotSeats
{
  public class HotSeatBase
  {
    public const int DEFAULT_ID_VALUE                                     = -1;
    public const int DEFAULT_INT_VALUE                                    = 0;
    public static readonly Decimal DEFAULT_DECIMAL_VALUE                  = 0;
    public long Id { get; set; }
    public DateTime LastUpdate { get; set; }
    /// <summary>
    /// A record counts as new only while Id equals -1 (DEFAULT_ID_VALUE).
    /// </summary>
    public Boolean IsNew { get { return (this.Id == DEFAULT_ID_VALUE); } }

    #region Filters

    public enum HOTSEAT_FILTER_TYPE
    {
      BY_ID                     = 0
    }

    public enum HOT_SEAT_BIRTHDAY_FILTER
    {
      HOT_SEAT_BIRTHDAY_FILTER_NOT_SET      = 0,
      HOT_SEAT_BIRTHDAY_FILTER_DAY_ONLY     = 1,
      HOT_SEAT_BIRTHDAY_FILTER_WHOLE_MONTH  = 2,
      HOT_SEAT_BIRTHDAY_FILTER_AGE_INCLUDED = 3,
      HOT_SEAT_BIRTHDAY_FILTER_AGE_EXCLUDED = 4,
    }

    #endregion

    public virtual Boolean IsModified
    {
      get
      {
        // Any LastUpdate later than WGDB.MinDate marks the record as changed.
        if (this.LastUpdate > WGDB.MinDate) { return true; }
        return false;
      }
    }

    public virtual Boolean Save()
    {
      // The commit runs only after the save succeeds, so a failed save returns false without
      // committing.
      using (DB_TRX _trx = new DB_TRX())
      {
        if (this.Save(_trx.SqlTransaction))
        {
          return _trx.Commit();
        }
      }
      return false;
    } // Save

    public virtual Boolean Save(SqlTransaction SqlTrx)
    {
      return DB_Save(SqlTrx);
    }

    /// <summary>
    /// The new-record check comes first, so a new record is inserted even when it is also marked
    /// modified. A record that is neither new nor modified returns true without touching the
    /// database.
    /// </summary>
    internal virtual Boolean DB_Save(SqlTransaction SqlTrx)
    {
      if (IsNew)
      {
        return DB_Insert(SqlTrx);
      }
      if (IsModified)
      {
        return DB_Update(SqlTrx);
      }
      return true;
    } // DB_Save

    /// <summary>
    /// These base versions return false, so saving a new or modified record of a type that does not
    /// override them reports failure.
    /// </summary>
    internal virtual Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      return false;
    }

    internal virtual Boolean DB_Update(SqlTransaction SqlTrx)
    {
      return false;
    }
  }
}
