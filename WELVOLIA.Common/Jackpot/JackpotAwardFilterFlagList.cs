/*
 * Holds the award filter flags of one jackpot and saves only the flags that have a count or are
 * marked deleted. FlagsToSave and RelatedFlags build a fresh filtered list from Items on each
 * call. DB_Save walks that list, stamps each flag with this JackpotId and saves it in the caller's
 * transaction, then drops deleted flags from Items once they are stored. MarkAllToDeleted sends
 * every flag down that removal path.
 */
namespace WELVOLIA.Common.Jackpot
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Bralavia.Database;
    using Bralavia.Logger;

    public class JackpotAwardFilterFlagList : JackpotBase
    {
        #region PROPERTIES

        // Related Jackpot Information
        public int JackpotId { get; set; }

        // Related Items
        public List<JackpotAwardFilterFlag> Items { get; set; }

        /// <summary>
        /// Computed on every access, so it reflects Items at that moment rather than a cached list.
        /// </summary>
        public List<JackpotAwardFilterFlag> RelatedFlags { get { return this.FlagsToSave(); } }
        
        #endregion

        #region PUBLIC METHODS

        public JackpotAwardFilterFlagList()
        {
            this.Items = new List<JackpotAwardFilterFlag>();
        }

        public Boolean Read(Int32 JackpotId)
        {
            using (DB_TRX _db_trx = new DB_TRX())
            {
                return this.Read(JackpotId, _db_trx.SqlTransaction);
            }
        }

        /// <summary>
        /// If GetAllFlags fails, JackpotId and Items keep their previous values; they are replaced
        /// only after it succeeds.
        /// </summary>
        public Boolean Read(Int32 JackpotId, SqlTransaction SqlTrx)
        {
            JackpotAwardFilterFlag _jackpotFlag = new JackpotAwardFilterFlag();
            List<JackpotAwardFilterFlag> _items;

            if (!_jackpotFlag.GetAllFlags(JackpotId, out _items, SqlTrx))
            {
                return false;
            }

            this.JackpotId = JackpotId;
            this.Items = _items;

            return true;
        }

        public List<JackpotAwardFilterFlag> FlagsToSave()
        {
            return this.FlagsToSaveInternal();
        }

        public override void Reset()
        {
            base.Reset();

            JackpotId = -1;

            if (this.Items != null)
            {
                foreach (JackpotAwardFilterFlag _filterFlagItem in Items)
                {
                    _filterFlagItem.Reset();
                }
            }
        }

        public void MarkAllToDeleted()
        {
            if (this.Items != null)
            {
                foreach (JackpotAwardFilterFlag _filterFlagItem in Items)
                {
                    // Zeroing the count and setting IsDeleted makes each flag pass the
                    // FlagsToSaveInternal filter through IsDeleted, so the next DB_Save stores it
                    // and then removes it from Items.
                    _filterFlagItem.FlagCount = 0;
                    _filterFlagItem.IsDeleted = true;
                    _filterFlagItem.LastModification = WGDB.Now;
                }
            }
        }

        #endregion

        #region PRIVATE FUNTIONS

        internal override Boolean DB_Save(SqlTransaction SqlTrx)
        {
            try
            {
                // Iterates a separate filtered list, which is why removing from Items inside the
                // loop does not disturb the enumeration. The first failed save stops the loop and
                // returns false; flags saved and removed before it stay that way.
                foreach (JackpotAwardFilterFlag _filterFlagItem in RelatedFlags)
                {
                    _filterFlagItem.JackpotId = this.JackpotId;

                    if (!_filterFlagItem.Save(SqlTrx))
                    {
                        return false;
                    }

                    if (_filterFlagItem.IsDeleted)
                    {
                        Items.Remove(_filterFlagItem);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("JackpotAwardFilterFlagsList.DB_Save -> JackpotId: {0}", this.JackpotId));
                Log.Exception(ex);
            }
            return false;
        }

        internal JackpotAwardFilterFlagList Clone()
        {
            return new JackpotAwardFilterFlagList
            {
                JackpotId = this.JackpotId,
                Items = this.Items.Clone()
            };
        }

        internal List<JackpotAwardFilterFlag> FlagsToSaveInternal()
        {
            List<JackpotAwardFilterFlag> _flagsList = new List<JackpotAwardFilterFlag>();

            foreach (JackpotAwardFilterFlag _item in Items)
            {
                // Example: counts 2, 0 and 0, with the last one marked deleted, yield the first
                // and third flags; a zero-count flag that is not deleted is left out.
                if ((_item.FlagCount > 0) || (_item.IsDeleted))
                {
                    _flagsList.Add(_item);
                }
            }

            return _flagsList;
        }

        #endregion
    }
}
