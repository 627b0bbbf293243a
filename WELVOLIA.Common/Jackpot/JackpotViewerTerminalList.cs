/*
 * Holds the terminal items of one jackpot viewer and loads and saves them as a set. Read fills the
 * list from the database and replaces state only when loading succeeds. Saving an existing,
 * modified list first deletes every stored item for the viewer, then saves each current item under
 * the list's viewer ID, all within the caller's transaction. A new list skips the delete and just
 * saves its items.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using WELVOLIA.Common.TITO;
using System.Data.Common;
using WELVOLIA.Common.Jackpot;
using Bralavia.Database;
using Bralavia.Logger;


namespace WELVOLIA.Common.Jackpot
{
  public class JackpotViewerTerminalList : JackpotBase
  {
    public Int32 JackpotViewerId { get; set; }
    public List<JackpotViewerTerminalItem> Items { get; set; }

    public JackpotViewerTerminalList()
    {
      // -1 marks a list not yet tied to a viewer; Reset returns to this value.
      this.JackpotViewerId = -1;
      Items = new List<JackpotViewerTerminalItem>();
    }

    public Boolean Read(Int32 JackpotId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return Read(JackpotId, _db_trx.SqlTransaction);
      } // DB_TRX 
    } // Read

    public Boolean Read(Int32 JackpotViewerId, SqlTransaction SqlTrx)
    {
      List<JackpotViewerTerminalItem> _items;

      // On failure the current ID and items stay untouched.
      if (!new JackpotViewerTerminalItem().GetTerminalsByJackpotViewerId(JackpotViewerId, out _items, SqlTrx))
      {
        return false;
      }

      this.JackpotViewerId = JackpotViewerId;
      this.Items = _items;

      return true;
    }

    public override Boolean Save(SqlTransaction SqlTrx)
    {
      if (!IsModified)
      {
        return true;
      }

      if (!DB_InitializeJackpotViewerItems(SqlTrx))
      {
        return false;
      }

      return this.DB_Save(SqlTrx);
    }

    public override void Reset()
    {
      this.JackpotViewerId = -1;

      if (Items != null)
      {
        foreach (var _JackpotViewerTerminalItem in Items)
        {
          _JackpotViewerTerminalItem.Reset();
        }
      }
    }

    public JackpotViewerTerminalList Clone()
    {
      JackpotViewerTerminalList _clone = new JackpotViewerTerminalList();
      _clone.JackpotViewerId = this.JackpotViewerId;
      _clone.Items = Items.Clone();

      return _clone;
    }

    private Boolean DB_InitializeJackpotViewerItems(SqlTransaction SqlTrx)
    {
      if (IsNew)
      {
        return true;
      }

      if (!new JackpotViewerTerminalItem().DeleteByJackpotViewerId(JackpotViewerId, SqlTrx))
      {
        return false;
      }

      return true;
    }

    internal override Boolean DB_Save(SqlTransaction SqlTrx)
    {
      try
      {
        foreach (var item in Items)
        {
          // Each item gets the list's viewer ID before saving, so items added without it are
          // stored under this viewer. The loop stops at the first failing item, and earlier saves
          // remain in the caller's transaction.
          item.JackpotViewerId = JackpotViewerId;

          if (!item.Save(SqlTrx))
          {            
            return false;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Error("JackpotViewerTerminalList.DB_Save -> JackpotId: " + JackpotViewerId);
        Log.Exception(ex);
      }

      return false;
    }
  }
}
