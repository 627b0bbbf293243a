/*
 * Gives hot-seat records a shared save path. Save opens a DB_TRX, runs the transactional Save and
 * commits only when that succeeds. DB_Save chooses insert or update from the Id and LastUpdate
 * state. The base DB_Insert and DB_Update both return false, so a save succeeds here only for an
 * existing, unmodified record unless a subclass overrides them.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common.Jackpot;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Constants;

namespace WELVOLIA.Common.HotSeats
{
    public partial class HotSeatBase
    {
        /// <summary>
        /// Id value that marks a record not yet stored; IsNew compares Id against it.
        /// </summary>
        public const Int32 DEFAULT_ID_VALUE = -1;
        public const Int32 DEFAULT_INT_VALUE = 0;
        public const decimal DEFAULT_DECIMAL_VALUE = 0;

        public enum HOTSEAT_FILTER_TYPE
        {
            BY_ID = 0
        }
        public enum HOT_SEAT_BIRTHDAY_FILTER
        {
            HOT_SEAT_BIRTHDAY_FILTER_NOT_SET = 0,
            HOT_SEAT_BIRTHDAY_FILTER_DAY_ONLY = 1,
            HOT_SEAT_BIRTHDAY_FILTER_WHOLE_MONTH = 2,
            HOT_SEAT_BIRTHDAY_FILTER_AGE_INCLUDED = 3,
            HOT_SEAT_BIRTHDAY_FILTER_AGE_EXCLUDED = 4
        }

        public Int64 Id { get; set; }
        public DateTime LastUpdate { get; set; }

        public Boolean IsNew { get { return (this.Id == DEFAULT_ID_VALUE); } }
        public virtual Boolean IsModified { get { return (LastUpdate > WGDB.MinDate); } }

        #region Public Methods
        public virtual Boolean Save()
        {
            using (DB_TRX _db_trx = new DB_TRX())
            {
                // When the inner save fails, the DB_TRX is disposed without Commit and false is
                // returned.
                if (this.Save(_db_trx.SqlTransaction))
                {
                    Boolean _committed;
                    _committed = _db_trx.Commit();

                    return _committed;
                }
            }

            return false;
        }

        public virtual Boolean Save(SqlTransaction SqlTrx)
        {
            return DB_Save(SqlTrx);
        }

        #endregion

        #region Internal Methods

        internal virtual Boolean DB_Save(SqlTransaction SqlTrx)
        {
            if (this.IsNew)
            {
                return DB_Insert(SqlTrx);
            }
            else
            {
                // An existing record whose LastUpdate was never moved past WGDB.MinDate counts as
                // already saved, so no update runs and true is returned.
                if (!this.IsModified)
                {
                    return true;
                }

                return DB_Update(SqlTrx);
            }
        }

        internal virtual Boolean DB_Insert(SqlTransaction SqlTrx)
        {
            return false;
        }

        internal virtual Boolean DB_Update(SqlTransaction SqlTrx)
        {
            return false;
        }
        #endregion

    }
}
