/*
 * Holds the ordered items of one jackpot viewer together with a list of awards, and saves the
 * items by replacing them. Save does nothing unless the object is modified. Otherwise, for a
 * viewer already stored, it first deletes all item rows for JackpotViewerId. DB_Save then numbers
 * the items 1 to n, stamps the viewer id on each and saves them one by one in the caller's
 * transaction.
 */
namespace WELVOLIA.Common.Jackpot
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using Bralavia.Database;
    using Bralavia.Logger;

    public class JackpotViewerItemList : JackpotBase
    {
        #region PROPERTIES

        public Int32 JackpotViewerId { get; set; }

        public String Code { get; set; }

        public List<JackpotViewerItem> Items { get; set; }

        public JackpotAwardItemList JackpotsAwards { get; set; }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Starts as an unsaved viewer: id -1, empty code and lists, and the minimum date as its
        /// last modification.
        /// </summary>
        public JackpotViewerItemList()
        {
            this.JackpotViewerId = -1;
            this.Code = string.Empty;
            this.Items = new List<JackpotViewerItem>();
            this.JackpotsAwards = new JackpotAwardItemList();
            this.LastModification = WGDB.MinDate;
        }

        public Boolean Read(Int32 JackpotViewerId)
        {
            using (DB_TRX _db_trx = new DB_TRX())
            {
                return this.Read(JackpotViewerId, _db_trx.SqlTransaction);
            }
        }

        /// <summary>
        /// Existing state is kept if loading fails; on success only Items and JackpotViewerId are
        /// replaced, leaving Code and JackpotsAwards as they were.
        /// </summary>
        public Boolean Read(Int32 JackpotViewerId, SqlTransaction SqlTrx)
        {
            JackpotViewerItem _jackpotViewerItems = new JackpotViewerItem();
            List<JackpotViewerItem> _items;

            if (!_jackpotViewerItems.GetItemsByJackpotViewerId(JackpotViewerId, out _items, SqlTrx))
            {
                return false;
            }

            this.JackpotViewerId = JackpotViewerId;
            this.Items = _items;

            return true;
        }

        /// <summary>
        /// Resets the viewer id and every item and award in place; a null Items or Awards list
        /// would throw here.
        /// </summary>
        public override void Reset()
        {
            JackpotViewerId = -1;

            foreach (JackpotViewerItem viewerItem in this.Items)
            {
                viewerItem.Reset();
            }
            foreach (JackpotAwardItem awardItem in this.JackpotsAwards.Awards)
            {
                awardItem.Reset();
            }
        }

        /// <summary>
        /// Fix Order of the items of Viewer items
        /// </summary>
        public void ReorderItems()
        {
            // Example: three items get orders 1, 2 and 3 in list order, whatever values they held
            // before.
            for (int _idx = 0; _idx < this.Items.Count; _idx++)
            {
                this.Items[_idx].Order = _idx + 1;
            }
        }

        public override Boolean Save(SqlTransaction SqlTrx)
        {
            if (!IsModified)
            {
                return true;
            }

            // Deleting the stored rows first means the saves that follow write the list as it is
            // now, so rows for items dropped from Items do not remain.
            if (!DB_InitializeJackpotViewerItems(SqlTrx))
            {
                return false;
            }

            return DB_Save(SqlTrx);
        }

        public JackpotViewerItemList Clone()
        {
            return new JackpotViewerItemList
            {
                JackpotViewerId = this.JackpotViewerId,
                Code = this.Code,
                Items = this.Items.Clone(),
                JackpotsAwards = this.JackpotsAwards.Clone()
            };
        }

        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Delete related Items and clear the list to recreate the items after that.
        /// </summary>
        private Boolean DB_InitializeJackpotViewerItems(SqlTransaction SqlTrx)
        {
            // A new viewer has no stored items yet, so there is nothing to delete.
            if (IsNew)
            {
                return true;
            }

            if (!new JackpotViewerItem().DeleteByJackpotViewerId(JackpotViewerId, SqlTrx))
            {
                return false;
            }
            
            return true;
        }

        internal override bool DB_Save(SqlTransaction SqlTrx)
        {
            try
            {
                //Standarizing the items order
                int _count = 0;
                // Orders are rewritten from list position on every save, the same numbering
                // ReorderItems applies.
                foreach (JackpotViewerItem item in Items)
                {
                    item.Order = ++_count;
                    item.JackpotViewerId = JackpotViewerId;

                    // The first failed item save stops the loop; the items before it were already
                    // written in SqlTrx.
                    if (!item.Save(SqlTrx))
                    {
                        return false;
                    }
                }

                return true;

            }
            catch (Exception ex)
            {
                Log.Error(string.Format("JackpotViewerItemsList.DB_Save -> JackpotId: {0}", JackpotViewerId));
                Log.Exception(ex);
            }
            return false;
        }

        #endregion
    }
}
