/*
 * Holds the terminals assigned to one jackpot viewer and persists them as a replaceable set. Read
 * loads the items through JackpotViewerTerminalItem.GetTerminalsByJackpotViewerId. Save, when
 * IsModified is set, deletes the viewer's stored rows unless IsNew, then saves each item stamped
 * with this viewer id. A JackpotViewerId of -1 marks a list with no viewer loaded; the constructor
 * and Reset both set it.
 */
namespace WELVOLIA.Common.Jackpot
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;

    public class JackpotViewerTerminalList : JackpotBase
    {
        #region Properties

        /// <summary>
        /// Jackpot viewer ids
        /// </summary>
        public Int32 JackpotViewerId { get; set; }

        /// <summary>
        /// Items
        /// </summary>
        public List<JackpotViewerTerminalItem> Items { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public JackpotViewerTerminalList()
        {
            this.JackpotViewerId = -1;
            this.Items = new List<JackpotViewerTerminalItem>();
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Read from db
        /// </summary>
        public Boolean Read(Int32 JackpotId)
        {
            using (DB_TRX _db_trx = new DB_TRX())
            {
                // Opens its own DB_TRX and passes the id on as the viewer id.
                return this.Read(JackpotId, _db_trx.SqlTransaction);
            }
        }

        /// <summary>
        /// Read from db
        /// </summary>
        public Boolean Read(Int32 JackpotViewerId, SqlTransaction SqlTrx)
        {
            JackpotViewerTerminalItem _itemViewer;
            List<JackpotViewerTerminalItem> _items;

            _itemViewer = new JackpotViewerTerminalItem();

            // On failure this instance keeps its previous id and items.
            if (!_itemViewer.GetTerminalsByJackpotViewerId(JackpotViewerId, out _items, SqlTrx))
            {
                return false;
            }

            this.JackpotViewerId = JackpotViewerId;
            this.Items           = _items;

            return true;
        }

        /// <summary>
        /// Save
        /// </summary>
        public override bool Save(SqlTransaction SqlTrx)
        {
            if (!IsModified) { return true; }

            // Delete then reinsert: stored rows are removed first so items dropped from the list
            // do not remain, and both steps use SqlTrx so the caller's commit or rollback covers
            // them together.
            if (!DB_InitializeJackpotViewerItems(SqlTrx))
            {
                return false;
            }

            if (!this.DB_Save(SqlTrx))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reset values
        /// </summary>
        public override void Reset()
        {
            this.JackpotViewerId = -1;
            if (this.Items != null)
            {
                foreach (JackpotViewerTerminalItem _item in this.Items)
                {
                    // Items stay in the list; only each item's own state is reset.
                    _item.Reset();
                }
            }
        }

        /// <summary>
        /// Clone instance
        /// </summary>
        public JackpotViewerTerminalList Clone()
        {
            JackpotViewerTerminalList _clone;

            _clone = new JackpotViewerTerminalList()
            {
                JackpotViewerId = this.JackpotViewerId,
                Items = this.Items.Clone()
            };

            return _clone;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Update list: delete old values and reallocate new items
        /// </summary>
        private bool DB_InitializeJackpotViewerItems(SqlTransaction SqlTrx)
        {
            JackpotViewerTerminalItem _item;

            if (IsNew)
            {
                return true;
            }

            _item = new JackpotViewerTerminalItem();

            if (!_item.DeleteByJackpotViewerId(JackpotViewerId, SqlTrx))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Save Jackpot list items
        /// </summary>
        internal override Boolean DB_Save(SqlTransaction SqlTrx)
        {
            try
            {
                foreach (JackpotViewerTerminalItem _item in this.Items)
                {
                    // Each item is stamped with this viewer id before saving, tying every item to
                    // this viewer; the first item that fails to save stops the loop and returns
                    // false.
                    _item.JackpotViewerId = this.JackpotViewerId;
                    if (!_item.Save(SqlTrx))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception _ex)
            {
                Log.Error(String.Format("JackpotViewerTerminalList.DB_Save -> JackpotId: {0}", this.JackpotViewerId));
                Log.Exception(_ex);
            }

            return false;
        }

        #endregion
    }
}
