// Promotion (part): what CheckPromotionApplicable and the activation (AccountPromotion)
// call: the multisite dates with the assigned name, the flag filter with its all/any requirement
// (PM_FLAG_REQUIRE: false = every required flag; true = any one of them), the required flags met,
// the awarded flags given to the account, the "no filter" names and PromotionType.MANUAL.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Promotion
  {
    // Age filter of a promotion: only "no age filter" is named by callers (age_filter holds the PROMOTION_BIRTHDAY_FILTER
    // AGE_INCLUDED / AGE_EXCLUDED numbers otherwise)
    public enum PROMOTION_AGE_FILTER
    {
      PROMOTION_AGE_FILTER_ALL = 0,
    } // PROMOTION_AGE_FILTER

    // The promotion kind as Promotion names it in its PM_TYPE parameter (the number of PROMOTION_TYPE.MANUAL)
    public enum PromotionType
    {
      MANUAL = 0,
    } // PromotionType

    // Holder levels as IsLevelSelected counts them, left to right in the 5-character level filter: the anonymous
    // account (bit 0 of the filter) is the last character, 4
    public enum ACCOUNT_HOLDER_LEVEL
    {
      ANONYMOUS = 4,
    } // ACCOUNT_HOLDER_LEVEL

    /// <summary>
    /// Reads the per-account window of a multisite promotion from its oldest live preassigned row, with the name the
    /// promotion was assigned under (ACP_PROMO_NAME; null when the row has none). False when no such row exists.
    /// </summary>
    public static Boolean GetMultiSitePromotionDates(SqlTransaction SQLTransaction, Int64 PromotionId, Int64 AccountId, out DateTime DateFrom, out DateTime DateTo, out String PromoName)
    {
      StringBuilder _sb;

      DateFrom = WGDB.MinDate;
      DateTo = WGDB.MinDate;
      PromoName = null;

      _sb = new StringBuilder();
      _sb.AppendLine("  SELECT   TOP 1 ACP_PROMO_DATE ");
      _sb.AppendLine("                 ,ACP_EXPIRATION ");
      _sb.AppendLine("                 ,ACP_PROMO_NAME ");
      _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS ");
      _sb.AppendLine("   WHERE   ACP_PROMO_ID   = @pPromoId ");
      _sb.AppendLine("     AND   ACP_ACCOUNT_ID = @pAccountId ");
      _sb.AppendLine("     AND   ACP_STATUS     = @pStatusPreassigned");
      _sb.AppendLine("     AND   GETDATE() < ISNULL(ACP_EXPIRATION,GETDATE()) ");
      _sb.AppendLine("     AND   GETDATE() >= ISNULL(ACP_PROMO_DATE,GETDATE()) ");
      _sb.AppendLine("ORDER BY   ACP_UNIQUE_ID ASC ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
        {
          _cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = PromotionId;
          _cmd.Parameters.Add("@pStatusPreassigned", SqlDbType.Int).Value = ACCOUNT_PROMO_STATUS.PREASSIGNED;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              return false;
            }

            DateFrom = _sql_reader.IsDBNull(0) ? WGDB.MinDate : _sql_reader.GetDateTime(0);
            DateTo = _sql_reader.IsDBNull(1) ? WGDB.MinDate : _sql_reader.GetDateTime(1);
            PromoName = _sql_reader.IsDBNull(2) ? null : _sql_reader.GetString(2);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetMultiSitePromotionDates

    /// <summary>
    /// The flag filter with its requirement: FlagRequireAny false asks every required flag at least PF_FLAG_COUNT times,
    /// true asks any one of them. No required flag always passes.
    /// </summary>
    public static Boolean CheckAccountFlagsPromoFilter(Int64 accountId, DataTable required, DataTable accountFlags, Boolean FlagRequireAny, SqlTransaction transaction)
    {
      DataTable _met;

      return CheckRequiredPromotionFlags(required, accountFlags, FlagRequireAny, out _met);
    } // CheckAccountFlagsPromoFilter

    /// <summary>
    /// Which required flags the account's active flags meet (held at least PF_FLAG_COUNT times): the rows to spend.
    /// Requirement "all" (FlagRequireAny false): every required row when all are met, none otherwise. Requirement "any":
    /// the first required row that is met. Returns whether the requirement is met (true with no required flag).
    /// </summary>
    public static Boolean CheckRequiredPromotionFlags(DataTable Required, DataTable AccountFlags, Boolean FlagRequireAny, out DataTable MetFlags)
    {
      Int32 _held;

      MetFlags = (Required != null) ? Required.Clone() : new DataTable();

      if (Required == null || Required.Rows.Count == 0)
      {
        return true;
      }

      foreach (DataRow _req in Required.Rows)
      {
        _held = 0;

        if (AccountFlags != null)
        {
          foreach (DataRow _flag in AccountFlags.Select("AF_FLAG_ID = " + _req["PF_FLAG_ID"]))
          {
            // Column 1 is AF_COUNT, as GetActiveFlags reads it
            _held += Convert.ToInt32(_flag[1]);
          }
        }

        if (_held >= Convert.ToInt32(_req["PF_FLAG_COUNT"]))
        {
          MetFlags.ImportRow(_req);

          if (FlagRequireAny)
          {
            return true;
          }
        }
        else if (!FlagRequireAny)
        {
          MetFlags.Clear();

          return false;
        }
      }

      return !FlagRequireAny;
    } // CheckRequiredPromotionFlags

    /// <summary>
    /// Gives the account each awarded flag PF_FLAG_COUNT times (one ACCOUNT_FLAGS row per unit).
    /// </summary>
    public static Boolean AddFlagsToAccount(DataTable awardedFlags, Int64 accountId, Int64 promoId, Int64 userId, SqlTransaction transaction)
    {
      try
      {
        if (awardedFlags == null || awardedFlags.Rows.Count == 0)
        {
          return true;
        }

        foreach (DataRow _dr in awardedFlags.Rows)
        {
          for (Int32 _idx = 0; _idx < Convert.ToInt32(_dr["PF_FLAG_COUNT"]); _idx++)
          {
            if (!Accounts.AddAccountFlag(Convert.ToInt64(_dr["PF_FLAG_ID"]), accountId, transaction, promoId, userId))
            {
              return false;
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // AddFlagsToAccount

  } // Promotion
}
