using System;
using System.Data.SqlClient;
using Bralavia.Database;

namespace WELVOLIA.Common.Jackpot
{
  // JackpotBase: base of the saved jackpot records and lists (as HotSeatBase is for hot seats).
  // Subclasses supply DB_Insert and DB_Update, or their own DB_Save.
  public abstract class JackpotBase
  {
    public const Int32 DEFAULT_ID_VALUE = -1;
    // Minutes from midnight that close a whole day (an award window open all day runs from 0 to this)
    public const Int32 DEFAULT_TIME_TO_VALUE = 1440;

    // How a jackpot's prize reaches the winner
    public enum PayoutModeType
    {
      Manual = 0,
      Automatic = 1,
      EGM = 2,
      EGMBonusing = 3
    } // PayoutModeType

    public Int32 Id { get; set; }
    public DateTime LastUpdate { get; set; }
    public DateTime LastModification { get; set; }
    public Boolean IsDeleted { get; set; }

    // A record is new while Id still holds DEFAULT_ID_VALUE (-1)
    public Boolean IsNew
    {
      get { return (this.Id == DEFAULT_ID_VALUE); }
    }

    // A record read with a timestamp, or changed since (LastModification set), is saved
    public virtual Boolean IsModified
    {
      get { return (this.LastUpdate > WGDB.MinDate || this.LastModification > WGDB.MinDate); }
    }

    #region Public Methods

    public virtual void Reset()
    {
      this.Id = DEFAULT_ID_VALUE;
      this.LastUpdate = WGDB.MinDate;
      this.LastModification = WGDB.MinDate;
      this.IsDeleted = false;
    } // Reset

    public virtual Boolean Save()
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        if (this.Save(_db_trx.SqlTransaction))
        {
          return _db_trx.Commit();
        }
      }

      return false;
    } // Save

    public virtual Boolean Save(SqlTransaction SqlTrx)
    {
      return DB_Save(SqlTrx);
    } // Save

    #endregion

    #region Internal Methods

    internal virtual Boolean DB_Save(SqlTransaction SqlTrx)
    {
      if (this.IsNew)
      {
        return DB_Insert(SqlTrx);
      }

      if (!this.IsModified)
      {
        return true;
      }

      return DB_Update(SqlTrx);
    } // DB_Save

    internal virtual Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      // A type without its own insert fails on Save
      return false;
    } // DB_Insert

    internal virtual Boolean DB_Update(SqlTransaction SqlTrx)
    {
      return false;
    } // DB_Update

    #endregion
  } // JackpotBase
}
