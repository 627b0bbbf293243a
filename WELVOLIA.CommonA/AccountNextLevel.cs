/*
 * Works out an account's place in the loyalty tiers: current level, next level, top level, points
 * still needed for the next level, and that level's colour. DB_ReadNextLevel reads the current
 * level and point totals from GetAccountPointsCache. SetLevel turns those into the derived values,
 * using the tier list and general parameters from LoyaltyProgramLevelsController. The constructors
 * and Reload either run the read in a DB_TRX they open and commit or roll back themselves, or
 * inside the caller's transaction, which they leave untouched. All state sits in the private
 * fields behind the read-write properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using WELVOLIA.Common;
using Bralavia.LoyaltyProgram.Application.Controllers;
using Bralavia.LoyaltyProgram.Application.Controllers.Interfaces;
using WELVOLIA.CommonA;
using System.Data.SqlClient;
using Bralavia.Logger;
using WELVOLIA.Common.Entrances.BaseClasses;
using Bralavia.Database;
using WELVOLIA.Common.Entrances.Constants;

namespace WELVOLIA.CommonA
{
  public class AccountNextLevel
  {
    private int m_level_id;
    private string m_level_name;
    private int m_max_level_id;
    private string m_max_level_name;
    private int m_current_level_id;
    private string m_current_level_name;
    private Points m_points_to_reach;
    private Points m_points_generated;
    private Points m_points_disc;
    private string m_level_tier_color;

    /// <summary>
    /// The values -1 and empty strings mark data not yet loaded. The current level id and name are
    /// not set here, so they keep their defaults of 0 and null.
    /// </summary>
    public AccountNextLevel()
    {
      this.m_level_id = -1;
      this.m_level_name = "";
      this.m_max_level_id = -1;
      this.m_max_level_name = "";
      this.m_points_to_reach = -1;
      this.m_points_generated = -1;
      this.m_points_disc = -1;
      this.m_level_tier_color = "";
    }

    public AccountNextLevel(Int64 AccountId)
      : this(AccountId, null)
    {
    }
    public AccountNextLevel(Int64 AccountId, SqlTransaction SqlTrx)
    {
      // With no transaction given, one is opened just for this read. It is committed only when a
      // row was read and rolled back otherwise.
      if (SqlTrx == null)
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          SqlTrx = _db_trx.SqlTransaction;

          if (DB_ReadNextLevel(AccountId, SqlTrx))
          {
            SqlTrx.Commit();

            return;
          }

          SqlTrx.Rollback();
          return;
        }
      }

      // The result is ignored here. On failure the fields are left as they were.
      DB_ReadNextLevel(AccountId, SqlTrx);
    }

    // Getters
    public Int32 LevelId { get { return this.m_level_id; } set { this.m_level_id = value; } }
    public String LevelName { get { return this.m_level_name; } set { this.m_level_name = value; } }
    public Int32 CurrentLevelId { get { return this.m_current_level_id; } set { this.m_current_level_id = value; } }
    public String CurrentLevelName { get { return this.m_current_level_name; } set { this.m_current_level_name = value; } }
    public Int32 MaxLevelId { get { return this.m_max_level_id; } set { this.m_max_level_id = value; } }
    public String MaxLevelName { get { return this.m_max_level_name; } set { this.m_max_level_name = value; } }
    public string LevelTierColor { get { return m_level_tier_color; } set { this.m_level_tier_color = value; } }
    public Points PointsToReach { get { return this.m_points_to_reach; } set { this.m_points_to_reach = value; } }
    public Points PointsGenerated { get { return this.m_points_generated; } set { this.m_points_generated = value; } }
    public Points PointsDiscretionaries { get { return this.m_points_disc; } set { this.m_points_disc = value; } }


    public Boolean Reload(Int64 AccountId)
    {
      return Reload(AccountId, null);
    }
    /// <summary>
    /// Returns the read result. When SqlTrx is supplied, the caller keeps ownership of it and must
    /// commit or roll back.
    /// </summary>
    public Boolean Reload(Int64 AccountId, SqlTransaction SqlTrx)
    {
      if (SqlTrx == null)
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          SqlTrx = _db_trx.SqlTransaction;

          if (DB_ReadNextLevel(AccountId, SqlTrx))
          {
            SqlTrx.Commit();

            return true;
          }

          SqlTrx.Rollback();
          return false;
        }
      }

      return DB_ReadNextLevel(AccountId, SqlTrx);
    }

    /// <summary>
    /// The tier list is indexed directly by level id, so CurrentLevelId, the next level id and
    /// DefinedLevels must all be valid indexes into it, or indexing throws.
    /// </summary>
    public void SetLevel(Points PointsGenerated, Points PointsDiscretionaries, Int32 CurrentLevelId)
    {
      ILoyaltyProgramLevelsController _loyalty_program_levels = new LoyaltyProgramLevelsController(Log.GetLogger());
      Int32 _level_days_counting_points;
      Int32 _next_level_id;
      string _current_level_name;
      string _next_level_name;
      string _max_level_name;
      Points _points_to_reach;
      string _level_tier_color;
      Int32 _tier_level_color;
      IList<Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos.TierLevelDto> _levels_list = _loyalty_program_levels.LoyaltyProgramLevelsBusinessLogic.GetInitialTierLevelList();
      Bralavia.LoyaltyProgram.Application.BusinessLayer.Dtos.GetBralaviaGeneralParamsDto _tier_level =
        _loyalty_program_levels.LoyaltyProgramLevelsBusinessLogic.GetBralaviaGeneralParams();
      
      _level_days_counting_points = _tier_level.LevelsDaysCountingPoints;

      // On this path only LevelId, LevelName, the three point values and the colour are reset.
      // CurrentLevelId, CurrentLevelName, MaxLevelId and MaxLevelName keep their previous values.
      if ((CurrentLevelId == 0)
         || (_level_days_counting_points == 0))
      {
        // Initial values
        this.LevelId = CurrentLevelId;
        this.LevelName = "";

        this.PointsToReach = 0;
        this.PointsGenerated = 0;
        this.PointsDiscretionaries = 0;
        this.LevelTierColor = "";

        this.LevelTierColor = "";

        return;
      }

      _current_level_name = _levels_list[CurrentLevelId].Name;
      // The next level is clamped to the range 0 to DefinedLevels. With 4 defined levels, level 2
      // gives 3 while level 4 stays 4.
      _next_level_id = Math.Max(0, Math.Min(CurrentLevelId + 1, _tier_level.DefinedLevels));
      _next_level_name = _levels_list[_next_level_id].Name;
      _max_level_name = _levels_list[_tier_level.DefinedLevels].Name;
      // The alpha byte is masked off before formatting, so opaque red (0xFFFF0000) becomes
      // "#FF0000", six digits.
      _tier_level_color = _levels_list[_next_level_id].Color.ToArgb() & 0xFFFFFF;
      // The colour shown is the next level's, not the current level's.
      _level_tier_color = "#" + _tier_level_color.ToString("X6");
      // At the top level the next level equals the current one, so nothing remains to reach.
      if (CurrentLevelId == _next_level_id)
      {
        _points_to_reach = 0;
      }
      else
      {
        // Subtracts the truncated sum of generated and discretionary points from the next level's
        // entry points, floored at 0. For example, entry 1000 with 250.7 and 100.6 gives 1000 -
        // 351 = 649.
        _points_to_reach = Math.Max(0, (Decimal)_levels_list[_next_level_id].PointsToEnter
                                   - Math.Truncate((Decimal)PointsGenerated + (Decimal)PointsDiscretionaries));
      }

      this.CurrentLevelId = CurrentLevelId;
      this.CurrentLevelName = _current_level_name;
      this.LevelId = _next_level_id;
      this.LevelName = _next_level_name;
      this.MaxLevelId = _tier_level.DefinedLevels;
      this.MaxLevelName = _max_level_name;
      this.PointsToReach = _points_to_reach;
      this.PointsGenerated = PointsGenerated;
      this.PointsDiscretionaries = PointsDiscretionaries;
      this.LevelTierColor = _level_tier_color;
    }
    /// <summary>
    /// Returns true only when a row is read. The finally block calls SetLevel only when a level id
    /// was read, so after no row or an early exception the fields are left as they were.
    /// </summary>
    private bool DB_ReadNextLevel(Int64 AccountId, SqlTransaction SqlTrx)
    {
      Int32 _current_level_id;
      Points _points_generated;
      Points _points_disc;

      _current_level_id = -1;
      _points_generated = -1;
      _points_disc = -1;

      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        // The command is a text batch that executes GetAccountPointsCache with the account id.
        _sb.Append("execute   GetAccountPointsCache ");
        _sb.Append("          @pAccountId ");

        using (SqlCommand _command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _command.Parameters.Add("@pTodayOpening", SqlDbType.DateTime).Value = Misc.TodayOpening();
          using (SqlDataReader _reader = _command.ExecuteReader())
          {
            // Only the first row is used.
            if (!_reader.Read())
            {
              return false;
            }
            _current_level_id = _reader.GetInt32(_reader.GetOrdinal("AC_CURRENT_HOLDER_LEVEL"));

            // If a points column fails to read after the level id was read, the finally block
            // still calls SetLevel with -1 for the unread point values.
            _points_generated = _reader.GetDecimal(_reader.GetOrdinal("AM_POINTS_GENERATED"));
            _points_disc = _reader.GetDecimal(_reader.GetOrdinal("AM_POINTS_DISCRETIONARIES"));
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Log
        Log.Exception(_ex);

        return false;
      }
      finally
      {
        // An exception thrown by SetLevel here is not handled by the catch above. It leaves this
        // method and reaches the constructor or Reload caller.
        if (_current_level_id != -1)
        {
          SetLevel(_points_generated, _points_disc, _current_level_id);
        }
      }
    }
  }
}
