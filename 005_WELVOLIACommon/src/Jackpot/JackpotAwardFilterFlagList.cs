using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace WELVOLIA.Common.Jackpot
{
  /// <summary>
  /// This Class is used to load the list of Flags conditioning the winning criteria from Jackpot Award
  /// </summary>
   public class JackpotAwardFilterFlagList : JackpotBase
  {
    /// <summary>
     /// Jackpot Id of the jackpot that will hold the flags as conditions.
     /// </summary>
    public Int32 JackpotId { get; set; }

    /// <summary>
    /// List of affected flags.
    /// </summary>
    public List<JackpotAwardFilterFlag> Items { get; set; }

    /// <summary>
    /// List of flags to save for the jackpot.
    /// </summary>
    public List<JackpotAwardFilterFlag> RelatedFlags
    {
      // Built fresh on each access, so it is a snapshot separate from Items.
      get
      {
        return FlagsToSave();
      }
    }

    /// <summary>
    /// CONSTRUCTOR.
    /// </summary>
    public JackpotAwardFilterFlagList()
    {
      Items = new List<JackpotAwardFilterFlag>();
    }

    /// <summary>
    /// Loads the filter flags for the specific jackpot.
    /// </summary>
    /// <param name="JackpotId"></param>
    /// <returns></returns>
    public bool Read(Int32 JackpotId)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return Read(JackpotId, _db_trx.SqlTransaction);
      }
    } // Read

    public bool Read(Int32 JackpotId, SqlTransaction SqlTrx)
    {
      List<JackpotAwardFilterFlag> _itemlist;
      if (!new JackpotAwardFilterFlag().GetAllFlags(JackpotId, out _itemlist, SqlTrx))
      {
        return false;
      }

      this.JackpotId = JackpotId;
      this.Items = _itemlist;

      return true;
    } // Read

    /// <summary>
    /// Returns the items that contain Flags or are marked as deleted
    /// </summary>
    /// <returns></returns>
    public List<JackpotAwardFilterFlag> FlagsToSave()
    {
      return FlagsToSaveInternal();
    } // FlagsToSave

    /// <summary>
    /// Reset Jackpot Filter Flags
    /// </summary>
    public override void Reset()
    {
      base.Reset();
      this.JackpotId = -1;

      if (Items != null)
      {
        //Loop in items to reset flags
        foreach(var _flagsobject in Items)
        {
          _flagsobject.Reset();
        }
      }
    } // Reset

    /// <summary>
    /// Mark all flags  to deleted
    /// </summary>
    public void MarkAllToDeleted()
    {
      if (Items != null)
      {
        //Loop in items to mark flags as deleted
        foreach (var _flagsobject in Items)
        {
          // Clearing the count is not what selects these for saving; IsDeleted alone includes them
          // in the flags to save.
          _flagsobject.FlagCount = 0;
          _flagsobject.IsDeleted = true;
          _flagsobject.LastModification = WGDB.Now;
        }
      }
    }

    #region PRIVATE FUNCTIONS

    /// <summary>
    /// Saves in DB the related Flags
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    internal override bool DB_Save(System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      try
      {
        // Iterates the snapshot from RelatedFlags, so removing from Items inside the loop does not
        // break the enumeration.
        foreach (var _flag in this.RelatedFlags)
        {
          _flag.JackpotId = JackpotId;
          if (!_flag.Save(SqlTrx))
          {
            return false;
          }
          // A deleted flag leaves Items only after it was saved successfully.
          if (_flag.IsDeleted)
          {
            Items.Remove(_flag);
          }
        }
        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(string.Format("JackpotAwardFilterFlagsList.DB_Save -> JackpotId: {0}", JackpotId));
        Log.Exception(_ex);
      }

      return false;
    }

    #endregion

    internal JackpotAwardFilterFlagList Clone()
    {
      JackpotAwardFilterFlagList _clone = new JackpotAwardFilterFlagList();
      _clone.JackpotId = this.JackpotId;
      _clone.Items = this.Items.Clone();

      return _clone;
    }

    internal List<JackpotAwardFilterFlag> FlagsToSaveInternal()
    {
      List<JackpotAwardFilterFlag> _list = new List<JackpotAwardFilterFlag>();
      foreach (var _flag in this.Items)
      {
        // Flags with a zero count that are not deleted are skipped and never written.
        if (_flag.FlagCount > 0 || _flag.IsDeleted)
        {
          _list.Add(_flag);
        }
      }
      return _list;
    }
  }
}
