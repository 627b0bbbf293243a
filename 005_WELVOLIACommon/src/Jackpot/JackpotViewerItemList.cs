using System;
using System.Collections.Generic;

namespace WELVOLIA.Common.Jackpot
{
  /// <summary>
  /// This Class is used to load the items from Jackpot Viewer Items
  /// These Items are the Jackpots associated with the JackpotViewer
  /// </summary>
  public class JackpotViewerItemList : JackpotBase
  {
    /// <summary>
    /// Jackpot Viewer Id related to the JackpotItems.
    /// </summary>
    public int JackpotViewerId { get; set; }

    /// <summary>
    /// Jackpot Viewer code for identification.
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    /// List of JackpotViewer Items.
    /// </summary>
    public List<JackpotViewerItem> Items { get; set; }

    /// <summary>
    /// Jackpot configured to award from the Jackpot viewer.
    /// </summary>
    public JackpotAwardItemList JackpotsAwards { get; set; }

    /// <summary>
    /// CONSTRUCTOR.
    /// </summary>
    public JackpotViewerItemList()
    {
      // An id of -1 marks a list not yet bound to a jackpot viewer.
      JackpotViewerId = -1;
      Code = String.Empty;
      Items = new List<JackpotViewerItem>();
      JackpotsAwards = new JackpotAwardItemList();
      LastModification = WGDB.MinDate;
    } //JackpotViewerItemList

    /// <summary>
    /// READ to DB.
    /// </summary>
    /// <param name="JackpotViewerId">Jackpot Viewer Id</param>
    /// <returns></returns>
    public bool Read(Int32 JackpotViewerId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return Read(JackpotViewerId, _db_trx.SqlTransaction);
      }
    } // Read

    /// <summary>
    /// READ to DB.
    /// </summary>
    /// <param name="JackpotViewerId">Jackpot Viewer Id</param>
    /// <param name="SqlTrx">Sql Transaction</param>
    public bool Read(Int32 JackpotViewerId, System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      List<JackpotViewerItem> _jackpot_viewer_item_list;
      // On failure the current id and items are left unchanged.
      if (!new JackpotViewerItem().GetItemsByJackpotViewerId(JackpotViewerId, out _jackpot_viewer_item_list, SqlTrx))
      {
        return false;
      }

      this.JackpotViewerId = JackpotViewerId;
      this.Items = _jackpot_viewer_item_list;

      return true;
    } // Read

    /// <summary>
    /// RESET the var.
    /// </summary>
    public override void Reset()
    {
      // Code is kept; only the id and each item's and award's state are reset.
      JackpotViewerId = -1;

      foreach (var _it in Items)
      {
        _it.Reset();
      }
      foreach (var _award in JackpotsAwards.Awards)
      {
        _award.Reset();
      }

    }

    /// <summary>
    /// Renumbers orders from 1 in list position, so the first item gets 1 and the third 3.
    /// </summary>
    public void ReorderItems()
    {
      for (int idx = 0; idx < Items.Count; idx++)
      {
        Items[idx].Order = idx + 1;
      }
    }

    /// <summary>
    /// Saves the jackpot viewer items in DB.
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public override bool Save(System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      // An unmodified list is treated as saved without touching the database.
      if (!IsModified)
      {
        return true;
      }

      // Existing rows are deleted first and every item rewritten, so items removed from the list
      // disappear from the database.
      if (!DB_InitializeJackpotViewerItems(SqlTrx))
      {
        return false;
      }

      return DB_Save(SqlTrx);
    }

    /// <summary>
    /// Clone
    /// </summary>
    /// <returns></returns>
    public JackpotViewerItemList Clone()
    {
      JackpotViewerItemList _clone = new JackpotViewerItemList();
      _clone.JackpotViewerId = this.JackpotViewerId;
      _clone.Code = this.Code;
      _clone.Items = this.Items.Clone();
      _clone.JackpotsAwards = this.JackpotsAwards.Clone();

      return _clone;
    }

    #region PRIVATE FUNCTIONS
    /// <summary>
    /// Deletes all Jackpot Viewer Items of this Jackpot Viewer.
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean DB_InitializeJackpotViewerItems(System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      // A new viewer has no stored items, so there is nothing to delete.
      if (this.IsNew)
      {
        return true;
      }
      if (!new JackpotViewerItem().DeleteByJackpotViewerId(JackpotViewerId, SqlTrx))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Saves in DB the jackpotviewer Items.
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    internal override bool DB_Save(System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      try
      {
        int _idx = 0;

        foreach (JackpotViewerItem _jvi_item in this.Items)
        {
          // Orders are rewritten 1, 2, 3 from list position on every save, overriding any stored
          // order.
          _jvi_item.Order = ++_idx;
          _jvi_item.JackpotViewerId = JackpotViewerId;

          if (!_jvi_item.Save(SqlTrx))
          {
            return false;
          }
        }
        return true;
      }
      catch (Exception _ex)
      {
        // An exception from an item save is logged and reported as false.
        Log.Error(string.Format("JackpotViewerItemsList.DB_Save -> JackpotId: {0}", JackpotViewerId));
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion
  }
}
