// Accounts (anti money laundering): the level an account's recharges or redeems of the gaming day reach
// against the limits of general param group AntiMoneyLaundering.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    /// <summary>
    /// Adds Amount to the account's not undone recharges (cash-in operations) or redeems (cash-out
    /// operations) of today's gaming day and gives in Level the highest level whose limit the total
    /// reaches: general params AntiMoneyLaundering / Recharge. or Prize. + Identification.Warning.Limit,
    /// Report.Warning.Limit, Identification.Limit, Report.Limit, MaxAllowed.Limit (0 = not set).
    /// Report is true when the direction is under control (any of its limits set), as the older code names it
    /// "enabled"; Identified when the holder's anti money laundering data is complete. False only when
    /// the account can't be read.
    /// </summary>
    public static Boolean CheckAntiMoneyLaunderingFilters(Int64 AccountId, ENUM_CREDITS_DIRECTION Direction, Currency Amount, SqlTransaction SqlTrx,
                                                          out ENUM_ANTI_MONEY_LAUNDERING_LEVEL Level, out Boolean Report, out Boolean Identified)
    {
      String _prefix;
      Currency[] _limits;
      Currency _total;
      StringBuilder _sb;
      CardData _card;

      Level = ENUM_ANTI_MONEY_LAUNDERING_LEVEL.None;
      Report = false;
      Identified = false;

      if (Direction == ENUM_CREDITS_DIRECTION.None)
      {
        return true;
      }

      _prefix = Direction == ENUM_CREDITS_DIRECTION.Recharge ? "Recharge." : "Prize.";

      // Indexed by level: None has no limit.
      _limits = new Currency[] { 0,
                                 GeneralParam.GetCurrency("AntiMoneyLaundering", _prefix + "Identification.Warning.Limit", 0),
                                 GeneralParam.GetCurrency("AntiMoneyLaundering", _prefix + "Report.Warning.Limit", 0),
                                 GeneralParam.GetCurrency("AntiMoneyLaundering", _prefix + "Identification.Limit", 0),
                                 GeneralParam.GetCurrency("AntiMoneyLaundering", _prefix + "Report.Limit", 0),
                                 GeneralParam.GetCurrency("AntiMoneyLaundering", _prefix + "MaxAllowed.Limit", 0) };

      foreach (Currency _limit in _limits)
      {
        Report = Report || _limit > 0;
      }

      if (!Report)
      {
        return true;
      }

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   ISNULL(SUM(AO_AMOUNT), 0) ");
        _sb.AppendLine("   FROM   ACCOUNT_OPERATIONS ");
        _sb.AppendLine("  WHERE   AO_ACCOUNT_ID = @pAccountId ");
        _sb.AppendLine("    AND   AO_DATETIME  >= @pOpening ");
        _sb.AppendLine("    AND   ISNULL(AO_UNDO_STATUS, @pUndoNone) = @pUndoNone ");

        if (Direction == ENUM_CREDITS_DIRECTION.Recharge)
        {
          _sb.AppendLine("    AND   AO_CODE IN ( @pCashIn, @pMBCashIn, @pNACashIn ) ");
        }
        else
        {
          _sb.AppendLine("    AND   AO_CODE = @pCashOut ");
        }

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pOpening", SqlDbType.DateTime).Value = WELVOLIA.CommonA.Misc.TodayOpening();
          _cmd.Parameters.Add("@pUndoNone", SqlDbType.Int).Value = (Int32)UndoStatus.None;
          _cmd.Parameters.Add("@pCashIn", SqlDbType.Int).Value = (Int32)OperationCode.CASH_IN;
          _cmd.Parameters.Add("@pMBCashIn", SqlDbType.Int).Value = (Int32)OperationCode.MB_CASH_IN;
          _cmd.Parameters.Add("@pNACashIn", SqlDbType.Int).Value = (Int32)OperationCode.NA_CASH_IN;
          _cmd.Parameters.Add("@pCashOut", SqlDbType.Int).Value = (Int32)OperationCode.CASH_OUT;

          _total = (Decimal)_cmd.ExecuteScalar() + Amount;
        }

        // The levels are ordered by severity: the highest one reached wins.
        for (Int32 _idx = _limits.Length - 1; _idx > 0; _idx--)
        {
          if (_limits[_idx] > 0 && _total >= _limits[_idx])
          {
            Level = (ENUM_ANTI_MONEY_LAUNDERING_LEVEL)_idx;

            break;
          }
        }

        if (Level != ENUM_ANTI_MONEY_LAUNDERING_LEVEL.None)
        {
          _card = new CardData();

          if (!CardData.DB_CardGetPersonalData(AccountId, _card, SqlTrx))
          {
            return false;
          }

          Identified = !new RequiredData(PLAYER_DATA_TO_CHECK.ANTI_MONEY_LAUNDERING_HOLDER).IsAnyEmpty(_card)
                       && (!_card.PlayerTracking.HolderHasBeneficiary
                           || !new RequiredData(PLAYER_DATA_TO_CHECK.ANTI_MONEY_LAUNDERING_BENEFICIARY).IsAnyEmpty(_card));
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CheckAntiMoneyLaunderingFilters
  } // Accounts
}
