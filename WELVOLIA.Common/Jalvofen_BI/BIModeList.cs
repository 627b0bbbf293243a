/*
 * Keeps the BI export modes as a list. Read rebuilds the list with one BIMode per configured mode
 * name, each of which loads its own settings as it is constructed. Save and DB_Save persist every
 * mode. Clone returns a copy holding new BIMode objects made by the Clone list extension. Save
 * attempts every mode and reports whether all succeeded, while DB_Save stops at the first failure
 * inside the given transaction.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common.Jalvofen_BI;

namespace WELVOLIA.Common.Jalvofen_BI
{
    using Log = Bralavia.Logger.Log;

    public class BIModeList
    {
        #region Class Attributes

        public List<BIMode> Items { get; set; }

        #endregion Class

        #region Class constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public BIModeList()
        {
            this.Items = new List<BIMode>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Reads from Database
        /// </summary>
        /// <returns></returns>
        public Boolean Read()
        {
            // Clear each time so we don't have twice the mode
            this.Items.Clear();

            foreach (String _mode in BIMode.GetAvailableModes)
            {
                // Each BIMode constructor reads its own settings, so this loop loads every mode's
                // Enabled and OutputFolder while building the list.
                this.Items.Add(new BIMode(_mode));
            }

            return true;
        }

        /// <summary>
        /// Save all the modes
        /// </summary>
        /// <returns></returns>
        public Boolean Save()
        {
            Boolean _retval = true;

            foreach(BIMode _item in this.Items)
            {
                // The &= operator still calls Save after an earlier failure, so every mode is
                // attempted. The result is true only if all of them succeeded.
                _retval &= _item.Save();
            }

            return _retval;
        }

        /// <summary>
        /// Clear Items
        /// </summary>
        public void Reset()
        {
            Items.Clear();
        }
          
        /// <summary>
        /// Add new Mode
        /// </summary>
        /// <param name="mode"></param>
        public void Add(BIMode mode)
        {
            Items.Add(mode);
        }

        public BIModeList Clone()
        {
            // Items are cloned one by one, so editing the copy's modes leaves this list's modes
            // unchanged.
            return new BIModeList
            {
                Items = this.Items.Clone()
            };
        }

        #endregion

        #region Database Methods

        /// <summary>
        /// BIModeList Database Layer: DB_Save
        /// </summary>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        internal Boolean DB_Save(SqlTransaction SqlTrx)
        {
            try
            {
                Boolean _result = true;

                foreach (BIMode _item in this.Items)
                {
                    if (!_item.Save(SqlTrx))
                    {
                        _result = false;
                        // Stops at the first mode that fails, so later modes are not saved in this
                        // transaction.
                        break;
                    }
                }

                return _result;
            }
            catch (Exception _ex)
            {
                Log.Error(String.Format("BIModeList.DB_Save"));
                Log.Exception(_ex);
            }

            return false;
        }

        #endregion

    } // BIModeList

    /// <summary>
    /// Extension methods
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Clone
        /// </summary>
        /// <param name="BIModeList"></param>
        /// <returns></returns>
        public static List<BIMode> Clone(this List<BIMode> BIModeList)
        {
            var list = new List<BIMode>();

            foreach (var item in BIModeList)
            {
                // Each item is copied through BIMode.Clone, which carries only Mode, Enabled and
                // OutputFolder.
                list.Add(item.Clone());
            }

            return list;
        }

    } // ExtensionMethods

} // WELVOLIA.Common
