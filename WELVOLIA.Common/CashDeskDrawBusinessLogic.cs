//------------------------------------------------------------------------------
//   MODULE NAME: CashDeskDrawBusinessLogic.cs
// 
//   DESCRIPTION: Class to manage the Cash Desk Draw Business Logic
//------------------------------------------------------------------------------

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using WELVOLIA.Common.PlaySafe;

using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Promotions;
using Bralavia.Enums;
using Bralavia.Logger;

using LegacyCashDeskDraw = Bralavia.Constants.Legacy.CashDeskDraw;
using LegacyDrawLogic = Bralavia.Constants.Legacy.CashDeskDrawBusinessLogic;
using LegacyWebGameDraws = Bralavia.Constants.Legacy.CashierWebGameDraws;

namespace WELVOLIA.Common
{
  public partial class CashDeskDrawBusinessLogic
  {
    #region Class Atributes

    private static int m_last_tick = Bralavia.Utilities.Tools.GetTickCount();
    private static int m_wait_hint = 0;

    #endregion

    #region Public Methods

    /// <summary>
    /// Reads the "Enabled" key from group "CashDesk.Draw" plus the suffix from GetCashDeskPostfij.
    /// Desk 0 reads the base group and desk 3 reads "CashDesk.Draw.03". A missing key yields false.
    /// ConditionallyCashDeskDraw calls this once to decide whether any draw runs.
    /// </summary>
    public static Boolean IsEnabledCashDeskDraws(Int16 CashDeskId = 0)
    {
      return GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "Enabled", false);
    }  // IsEnabledCashDeskDraws

    /// <summary>
    /// Uses the same desk-suffixed group as IsEnabledCashDeskDraws, but for the "ShowCashDeskDraws"
    /// key. It returns false when the key is absent.
    /// </summary>
    public static Boolean IsEnabledPreviewCashDeskDraws(Int16 CashDeskId = 0)
    {
      return GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "ShowCashDeskDraws", false);
    }  // IsEnabledPreviewCashDeskDraws

    /// <summary>
    /// Reads from the "CashDesk.DrawConfiguration" group, not "CashDesk.Draw".
    /// ValidateCashDeskDrawConfiguration demands loser prize categories only while this returns
    /// true.
    /// </summary>
    public static Boolean IsLoserPromotionEnabled(Int16 CashDeskId = 0)
    {
      return GeneralParam.GetBoolean("CashDesk.DrawConfiguration" + GetCashDeskPostfij(CashDeskId), "LoserPrize1.Enabled", false);
    }  // IsLoserPromotionEnabled

    /// <summary>
    /// The integer "AccountingMode" is cast straight to PrizeMode and defaults to 0. Nearly every
    /// branch in this class compares against this value: cash prize, Sorter (terminal) and RE in
    /// kind. An unknown number therefore falls into the "other" branch everywhere.
    /// </summary>
    public static PrizeMode GetPrizeMode(Int16 CashDeskId = 0)
    {
      return (PrizeMode)GeneralParam.GetInt32("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "AccountingMode", 0);
    }  // GetPrizeMode

    /// <summary>
    /// The draw configuration enum value is reused as the desk id, so its numeric value picks the
    /// GeneralParam group suffix.
    /// </summary>
    public static Boolean IsPlayerSessionCashDeskDraw(ENUM_DRAW_CONFIGURATION drawConfiguration)
    {
      return GetPrizeMode((Int16)drawConfiguration) == PrizeMode.ReInKind;
    } // IsPlayerSessionCashDeskDraw

    /// <summary>
    /// True when the desk's accounting mode is CashPrize. Like the sibling checks, it rereads
    /// GeneralParam on every call.
    /// </summary>
    public static Boolean IsCashPrizeCashDeskDraw(ENUM_DRAW_CONFIGURATION drawConfiguration)
    {
      return GetPrizeMode((Int16)drawConfiguration) == PrizeMode.CashPrize;
    } // IsCashPrizeCashDeskDraw

    /// <summary>
    /// A "terminal draw" here means the Sorter accounting mode. For it,
    /// GetParticipationPriceWithRangePrice skips range pricing, and the price becomes a percentage
    /// of split A.
    /// </summary>
    public static Boolean IsTerminalDraw(ENUM_DRAW_CONFIGURATION DrawConfiguration)
    {
      return GetPrizeMode((Int16)DrawConfiguration) == PrizeMode.Sorter;
    } // IsTerminalDraw

    /// <summary>
    /// This is the cap used in Sorter mode, where the price is a percentage of split A. For
    /// example, 5% of 200 is 10, which is cut to 8 when this returns 8. The default 0 means a
    /// missing key caps the price at zero.
    /// </summary>
    public static Decimal GetMaxParticipationPrice(Int16 CashDeskId = 0)
    {
      return GeneralParam.GetDecimal("CashDesk.DrawConfiguration" + GetCashDeskPostfij(CashDeskId), "ParticipationMaxPrice", 0);
    }  // GetMaxParticipationPrice

    //------------------------------------------------------------------------------
    // PURPOSE: deserialize a range prices in the serialize string
    //
    //  PARAMS:
    //    - INPUT:
    //              - RangesPrizesSerialized: Serialize range prices [min1-max1;prize1|min2-max2;prize2|min3-max3;prize3...]
    //
    //    - OUTPUT:
    //
    // RETURNS:
    //    - Dictionary: range [min, max] sorted by min and its price
    //
    //   NOTES:
    private static Dictionary<Decimal[], Decimal> DeserializeRangePrices(String RangesPrizesSerialized)
    {
      Dictionary<Decimal[], Decimal> _range_prices;
      String[] _ranges;
      Decimal _min;
      Decimal _max;
      Decimal _prize;
      System.Globalization.CultureInfo _culture;

      // Keys are Decimal arrays, which Dictionary compares by reference. Two entries with
      // identical bounds never collide, and a lookup only succeeds with the very array instance
      // that was inserted.
      _range_prices = new Dictionary<Decimal[], Decimal>();
      _culture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();

      _culture.NumberFormat.NumberDecimalSeparator = ",";
      _culture.NumberFormat.NumberGroupSeparator = ".";

      // Entries are separated by '|'. Each entry must split on ';' into exactly two parts, range
      // and price, for example "10-100;5". Entries with any other number of ';' parts are skipped
      // without notice.
      String[] _ranges_prizes = RangesPrizesSerialized.Split(new char[] { '|' });
      foreach (String _range_price in _ranges_prizes)
      {
        // An entry whose price fails to parse is dropped before its range is even looked at.
        _ranges = _range_price.Split(new char[] { ';' });
        if (_ranges != null && _ranges.Length == 2)
        {
          _min = 0;
          _max = 0;
          _prize = 0;

          // Commas become dots and the value is parsed with InvariantCulture, so "2,50" and "2.50"
          // both give 2.5. A value such as "1.000,50" turns into "1.000.50" and fails to parse,
          // which drops the entry.
          if (Decimal.TryParse(_ranges[1].Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _prize))
          {
            // The range splits on '-', so a negative bound such as "-5-10" yields three parts
            // rather than two.
            String[] _minmax = _ranges[0].Split(new char[] { '-' });

            // An entry is kept when both bounds parse. It is also kept when the range text does
            // not split into exactly two parts; then it is stored with bounds 0 and 0. An entry
            // with two parts where either bound fails to parse is dropped.
            if (_minmax == null || _minmax.Length != 2
                || (Decimal.TryParse(_minmax[0].Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _min)
                    && Decimal.TryParse(_minmax[1].Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _max)))
            {
              // Because every key is a fresh array, duplicate ranges are all kept. They are
              // ordered later only by their minimum.
              _range_prices.Add(new Decimal[] { _min, _max }, _prize);
            }

          }
        }
      }

      Dictionary<Decimal[], Decimal> _list;
      _list = new Dictionary<Decimal[], Decimal>();

      // An input with no valid entry returns an empty dictionary, so the caller falls back to the
      // base price.
      if (_range_prices != null && _range_prices.Count > 0)
      {
        List<Decimal[]> _keys = new List<Decimal[]>(_range_prices.Keys);
        // Sorts by lower bound only, see ComparerRangePrices. Ranges with equal minimums keep no
        // guaranteed order because List.Sort is not stable.
        _keys.Sort(new ComparerRangePrices());

        for (Int32 _i = 0; _i < _keys.Count; _i++)
        {
          Decimal[] _key = _keys[_i];
          // The lowest range is stretched down to 0 and the highest up to Decimal.MaxValue, so a
          // bet outside the configured span still lands in an end range. Example:
          // "10-100;5|100-500;8" becomes [0,100]→5 and [100,MaxValue]→8.
          if (_i == 0)
          {
            // Changing the key array in place does not break the lookup below, because the
            // dictionary hashes arrays by reference, not by contents.
            _key[0] = 0;
          }
          if (_i == _keys.Count - 1)
          {
            _key[1] = Decimal.MaxValue;
          }
          // Entries are copied into a new dictionary in sorted order. A single entry becomes [0,
          // MaxValue], so every bet gets its price.
          _list.Add(_key, _range_prices[_key]);
        }
      }

      return _list;
    } // DeserializeRangePrices

    //------------------------------------------------------------------------------
    // PURPOSE: get the particiipation by range price
    //
    //  PARAMS:
    //    - INPUT:
    //              - SplitA: Split A amount
    //              - SplitB: Split B amount
    //              - CashDeskId: Cashdesk
    //              - BetAmount: Bet amount
    //
    //    - OUTPUT:
    //
    // RETURNS:
    //    - Decimal: Participation pirce
    //
    //   NOTES:
    public static Decimal GetParticipationPriceWithRangePrice(Currency SplitA, Currency SplitB, Int16 CashDeskId, Decimal BetAmount = 0)
    {

      Decimal _participation_price;
      String _low_bucket_range;
      Dictionary<Decimal[], Decimal> _range_prices;

      _participation_price = 0;
      // The serialized range table comes from CashDeskDraw. A null or empty string leaves the
      // dictionary empty, which turns off the range lookup below.
      _low_bucket_range = CashDeskDraw.CashDeskDrawPrinceRange();
      _range_prices = new Dictionary<Decimal[], Decimal>();
      if (!String.IsNullOrEmpty(_low_bucket_range))
      {
        _range_prices = DeserializeRangePrices(_low_bucket_range);
      }

      // The base price from the Decimal overload of GetParticipationPrice is the fallback whenever
      // no range applies. In cash prize and RE-in-kind modes that base is 0 when split B is 0.
      _participation_price = GetParticipationPrice(SplitA, SplitB, (ENUM_DRAW_CONFIGURATION)CashDeskId);

      // Range pricing replaces the base only outside Sorter mode, only when at least one range
      // exists, and only for a positive bet. The callers pass SplitA + SplitB as the bet.
      if (!IsTerminalDraw((ENUM_DRAW_CONFIGURATION)CashDeskId)
        && _range_prices.Count > 0
        && BetAmount > 0)
      {
        Decimal _min;
        foreach (Decimal[] _ranges in _range_prices.Keys)
        {
          _min = _ranges[0];
          // Both bounds are inclusive. A bet on a shared boundary, such as 100 in [0,100] and
          // [100,MaxValue], takes the first match in the dictionary's enumeration order. A bet
          // inside a gap between ranges keeps the base price.
          if (_ranges[1] >= BetAmount && BetAmount >= _min)
          {
            _participation_price = _range_prices[_ranges];
            break;
          }
        }
      }
      return _participation_price;
    } // GetParticipationPriceWithRangePrice

    /// <summary>
    /// Reads "ParticipationPrice" from the DrawConfiguration group. Cash prize and RE-in-kind code
    /// use it as an amount. Sorter code divides it by 100 and applies it as a percentage of split
    /// A.
    /// </summary>
    public static Decimal GetParticipationPrice(Int16 CashDeskId = 0)
    {
      return GeneralParam.GetDecimal("CashDesk.DrawConfiguration" + GetCashDeskPostfij(CashDeskId), "ParticipationPrice", 0);
    }  // GetParticipationPrice

    private static LegacyDrawLogic.ActionOnServerDown GetActionOnServerDown(Int16 CashDeskId = 0)
    {
      Int32 _value;
      LegacyDrawLogic.ActionOnServerDown _ret;

      _value = GeneralParam.GetInt32("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "ActionOnServerDown");

      // Only the two known actions are accepted. Any other stored value is logged and treated as
      // RechargeDisabled, which makes ConditionallyCashDeskDraw abort the recharge when draw
      // generation fails.
      switch (_value)
      {
        case (Int32)LegacyDrawLogic.ActionOnServerDown.RechargeDisabled:
          _ret = LegacyDrawLogic.ActionOnServerDown.RechargeDisabled;
          break;

        case (Int32)LegacyDrawLogic.ActionOnServerDown.EnableRecharge:
          _ret = LegacyDrawLogic.ActionOnServerDown.EnableRecharge;
          break;

        default:
          Log.Warning("Unknown CashDesk.Draw.ActionOnServerDown: " + _value + ", -> RechargeDisabled");
          _ret = LegacyDrawLogic.ActionOnServerDown.RechargeDisabled;
          break;
      }

      return _ret;
    } // GetActionOnServerDown

    //------------------------------------------------------------------------------
    // PURPOSE: from General Params get if is necessary show message to askt participation
    //
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //     - Boolean is necessary question participation
    //
    // NOTES:
    public static Boolean AskForParticipation(Int16 CashDeskId = 0)
    {
      // Returns false when "AskForParticipation" is missing from the desk's group.
      return GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "AskForParticipation", false);
    }  // AskForParticipation

    /// <summary>
    /// Drawing Title
    /// </summary>
    /// <param name="CashDeskId"></param>
    /// <returns></returns>
    public static String GetCashDrawTitle(Int16 CashDeskId = 0)
    {
      // The configured title is lower-cased before it is returned.
      return GeneralParam.GetString("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "WinnerPrizeVoucherTitle").ToLower();
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Get the related device draw mode when the draw is done in a related device
    //
    //  PARAMS :
    //      - INPUT :
    //          - CashierSessionInfo
    //          - DrawType
    //
    // RETURNS :
    //      - Related device draw mode; None if the draw is not done in a related device
    //
    public static LegacyCashDeskDraw.RelatedDeviceDrawMode DrawInRelatedDevice(CashierSessionInfo CashierSessionInfo, ENUM_DRAW_CONFIGURATION DrawType)
    {
      // Only draw configuration ENUM_CASHDESK_ID_0 in RE-in-kind mode can use a related device.
      // Any other configuration or mode returns None, even when the session has a related device
      // mode set.
      if (DrawType == ENUM_DRAW_CONFIGURATION.ENUM_CASHDESK_ID_0 && CashDeskDraw.RelatedDeviceDraw(CashierSessionInfo) != LegacyCashDeskDraw.RelatedDeviceDrawMode.None
        && IsPlayerSessionCashDeskDraw(DrawType))
      {
        // RelatedDeviceDraw is evaluated a second time here to produce the returned mode.
        return CashDeskDraw.RelatedDeviceDraw(CashierSessionInfo);
      }

      return LegacyCashDeskDraw.RelatedDeviceDrawMode.None;
    } //DrawInRelatedDevice

    //------------------------------------------------------------------------------
    // PURPOSE : Generate a cashier draw
    //
    //  PARAMS :
    //      - INPUT :
    //          - OperationId: Operation Id
    //          - AccountId: Account Id
    //          - SplitA
    //          - SplitB
    //          - TaxProvisions
    //
    //      - OUTPUT :
    //          - Draw
    //          - ErrorMessage
    // RETURNS :
    //      - Boolean: true if can generate a draw; false if not
    //
    // NOTES :
    //
    public static Boolean GenerateCashdeskDraw(Int64 OperationId, Int64 AccountId, Currency SplitA, Currency SplitB, Currency TaxProvisions
                                              , out CashDeskDraw Draw, out RECHARGE_ERROR_CODE RechargeErrorCode, out String ErrorMessage, ENUM_DRAW_CONFIGURATION DrawMode, SqlTransaction Trx, Int64 GameId = 0)
    {
      String _postfij;
      Boolean _external_draw;

      RechargeErrorCode = RECHARGE_ERROR_CODE.NO_ERROR;
      // The draw configuration value doubles as draw id and desk id. GameId is handed to the draw
      // so that promo games, with ids above 1, take their bet from the game price in
      // SetDrawPrize_GameId.
      Draw = new CashDeskDraw((short)DrawMode, GameId);
      // Total cash in is A + B, while the bet amount starts as split A alone. SaveDraw later
      // rewrites the bet fields through SetDrawPrizeBet.
      Draw.Parameters.m_total_cash_in = SplitA + SplitB;
      Draw.Parameters.m_tax_provisions = TaxProvisions;
      Draw.Parameters.m_account_id = AccountId;
      Draw.Parameters.m_operation_id = OperationId;
      Draw.Parameters.m_bet_amount = SplitA;
      Draw.DrawId = (short)DrawMode;

      // Validation runs before any server choice. A bad keno or prize setup fails with
      // DRAW_UNHANDLED_ERROR and nothing is written.
      if (!ValidateCashDeskDrawConfiguration(Draw, out ErrorMessage))
      {
        Log.Error("Wrong Draw Configuration.");
        RechargeErrorCode = RECHARGE_ERROR_CODE.DRAW_UNHANDLED_ERROR;

        return false;
      } // if

      _postfij = GetCashDeskPostfij((Int16)DrawMode);
      // The draw counts as external only when LocalServer is false and at least one of
      // ServerAddress1 and ServerAddress2 is set. Otherwise the draw is computed in process by
      // Draw.Draw().
      _external_draw = !GeneralParam.GetBoolean("CashDesk.Draw" + _postfij, "LocalServer")
                       && (!String.IsNullOrEmpty(GeneralParam.GetString("CashDesk.Draw" + _postfij, "ServerAddress1"))
                           || !String.IsNullOrEmpty(GeneralParam.GetString("CashDesk.Draw" + _postfij, "ServerAddress2")));

      if (_external_draw)
      {
        // A failed external draw reports DRAW_SERVER_NOT_AVAILABLE. The caller handles any false
        // from this method through the ActionOnServerDown setting.
        if (!ExternalCashDeskDraw(Draw.Parameters, (Int16)DrawMode))
        {
          Log.Error("CashDeskDrawBusinessLogic.GenerateCashdeskDraw - Error in ExternalCashDeskDraw");
          RechargeErrorCode = RECHARGE_ERROR_CODE.DRAW_SERVER_NOT_AVAILABLE;
          ErrorMessage = "Error in ExternalCashDeskDraw";

          return false;
        }
      }
      else if (!Draw.Draw())
      {
        // The local draw failing is reported as a configuration error, distinct from a server
        // failure.
        ErrorMessage = "Error in general params configuration";
        RechargeErrorCode = RECHARGE_ERROR_CODE.DRAW_CONFIGURATION_ERROR;
        Log.Error(String.Format("CashDeskDrawBusinessLogic.GenerateCashdeskDraw - {0}", ErrorMessage));

        return false;
      }

      // Save generated Draw
      if (!SaveDraw(Draw, Trx))
      {
        // At this point the draw has run and only the insert into CASHDESK_DRAWS failed. This is
        // reported as DRAW_NOT_SAVED.
        ErrorMessage = "SaveDraw failed!";
        RechargeErrorCode = RECHARGE_ERROR_CODE.DRAW_NOT_SAVED;
        Log.Error(ErrorMessage);

        return false;
      }
      // On success, Draw holds the result together with the database draw id that SaveDraw
      // assigned.
      return true;
    } // GenerateCashdeskDraw

    //------------------------------------------------------------------------------
    // PURPOSE: Get net, prize and amount units and add taxes to winner prize
    //          is not possible add taxes to loser prize where care about
    //     
    //  PARAMS:
    //     - INPUT:
    //          - IsNetPrize: Amount is net
    //          - Prize: Prize amount
    //
    //     - OUTPUT:
    //          - Gross amount add taxes 
    //          - Tax1 amount
    //          - Tax2 amount
    //          - Tax3 amount
    //
    // RETURNS: true/false
    //
    //   NOTES:
    //
    public static Boolean AddPrizeUNR(Boolean IsNetPrize, Currency Prize, out Currency Gross
                                                      , out Currency Tax1, out Currency Tax2, out Currency Tax3)
    {
      Decimal _percent_tax1;
      Decimal _percent_tax2;
      Decimal _percent_tax3;
      Decimal _gross;
      Decimal _tax1;
      Decimal _tax2;
      Decimal _tax3;
      Decimal _total_tax;
      Decimal _percent_tax;
      Boolean _repeat;

      Gross = 0;
      Tax1 = 0;
      Tax2 = 0;
      Tax3 = 0;

      // All three tax percentages must be present as strings, even when zero. Any empty one makes
      // the method fail before computing, leaving every output at 0.
      if (String.IsNullOrEmpty(GeneralParam.GetString("Cashier", "Tax.OnPrizeInKind.1.Pct"))
        || String.IsNullOrEmpty(GeneralParam.GetString("Cashier", "Tax.OnPrizeInKind.2.Pct"))
        || String.IsNullOrEmpty(GeneralParam.GetString("Cashier", "Tax.OnPrizeInKind.3.Pct")))
      {
        Log.Error("Tax.OnPrizeInKind.?.Pct not defined");
        return false;
      }

      // conversion of percentage to calculate taxes
      _percent_tax1 = GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.1.Pct") / 100;
      _percent_tax2 = GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.2.Pct") / 100;
      _percent_tax3 = GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.3.Pct") / 100;

      // For a net prize, the loop searches for the gross whose amount after the three rounded
      // taxes is not below Prize. For a gross prize, the taxes are simply computed on Prize and
      // Gross equals Prize.
      if (IsNetPrize)
      {
        _percent_tax = _percent_tax1 + _percent_tax2 + _percent_tax3;

        // A total rate of 100% or more has no finite gross, so it is refused with an error log.
        if (_percent_tax >= 1)
        {
          Log.Error("Sum of Tax.OnPrizeInKind.?.Pct >= 100%");
          return false;
        }

        // The starting guess is rounded to cents and then lowered by one cent, so the loop can
        // climb back up to the first value that meets the condition.
        _gross = Math.Round((Decimal)Prize / (1 - _percent_tax / 100), 2, MidpointRounding.AwayFromZero);
        _gross -= 0.01M;
        // Each pass rounds every tax separately, away from zero, and adds a cent while the net is
        // still short. The result is the first cent value, from the starting guess upward, whose
        // gross minus taxes reaches Prize. If the start already meets that, the loop stops at
        // once.
        do
        {
          _tax1 = Math.Round(_gross * _percent_tax1, 2, MidpointRounding.AwayFromZero);
          _tax2 = Math.Round(_gross * _percent_tax2, 2, MidpointRounding.AwayFromZero);
          _tax3 = Math.Round(_gross * _percent_tax3, 2, MidpointRounding.AwayFromZero);

          _total_tax = _tax1 + _tax2 + _tax3;
          _repeat = (_gross - _total_tax < Prize);
          if (_repeat)
          {
            _gross += 0.01M;
          }
        }
        while (_repeat);
      }
      else
      {
        // Example: Prize 100 with rates 10%, 5% and 0% gives Gross 100, Tax1 10, Tax2 5 and Tax3
        // 0. In this branch the taxes are not added to Gross.
        _gross = Prize;
        _tax1 = Math.Round(_gross * _percent_tax1, 2, MidpointRounding.AwayFromZero);
        _tax2 = Math.Round(_gross * _percent_tax2, 2, MidpointRounding.AwayFromZero);
        _tax3 = Math.Round(_gross * _percent_tax3, 2, MidpointRounding.AwayFromZero);
      }

      Gross = _gross;
      Tax1 = _tax1;
      Tax2 = _tax2;
      Tax3 = _tax3;

      return true;

    } //AddPrizeUNR


    //------------------------------------------------------------------------------
    // PURPOSE: Insert into account movements and cashier movements the movements for an unredeemable coupon
    //     
    //  PARAMS:
    //     - INPUT:
    //          - OperationId: Operation Id
    //          - AccountId: Account Id
    //          - PrizeType: PrizeType (Money/Discount)
    //          - Gross
    //          - Tax1
    //          - Tax2
    //          - Tax3
    //          - AccountMovements
    //          - CashierMovements
    //          - SqlTrx
    //
    //     - OUTPUT:
    //
    // RETURNS: true/false
    //
    //   NOTES:
    //
    public static Boolean GenerateMovementsUNR(Int64 OperationId, Int64 AccountId, Bralavia.Constants.Legacy.Promotions.PrizeType PrizeType
                                                , Decimal Gross, Decimal Tax1, Decimal Tax2, Decimal Tax3
                                                , AccountMovementsTable AccountMovements
                                                , CashierMovementsTable CashierMovements
                                                , SqlTransaction SqlTrx)
    {
      Decimal _pre_balance;
      MultiPromos.AccountBalance _account_balance;
      MultiPromos.AccountBalance _final_balance;
      Decimal _points_balance;
      Boolean _has_tax1;
      Boolean _has_tax2;
      Boolean _has_tax3;
      Decimal _taxes;

      // A tax whose configured percentage is 0 or missing writes no movement. Its amount still
      // lowers the running balance and the total deducted below.
      _has_tax1 = (GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.1.Pct", 0) != 0); // Not Null
      _has_tax2 = (GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.2.Pct", 0) != 0); // Not Null
      _has_tax3 = (GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.3.Pct", 0) != 0); // Not Null

      try
      {
        // The sum of all three taxes is what the Money case deducts from the account.
        _taxes = Tax1 + Tax2 + Tax3;

        switch (PrizeType)
        {
          // Money prizes charge the taxes to the account balance and log each step. The gross
          // prize itself appears only as a cashier movement.
          case Bralavia.Constants.Legacy.Promotions.PrizeType.Money:
            // Account Movements

            // Get balance final
            if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(AccountId, MultiPromos.AccountBalance.Zero, 0, out _account_balance, out _points_balance, SqlTrx))
            {
              return false;
            }
            // The zero-delta update above only reads the current balance inside SqlTrx. Its total
            // starts a chain where each tax movement's final balance is the next one's initial
            // balance. Example: balance 200 with Tax1 10 and Tax2 5 gives 200→190, then 190→185.
            _pre_balance = _account_balance.TotalBalance;

            if (_has_tax1)
            {
              AccountMovements.Add(OperationId, AccountId, MovementType.PrizeTax1, _pre_balance, Tax1, 0, _pre_balance - Tax1);
            }
            _pre_balance -= Tax1;

            if (_has_tax2)
            {
              AccountMovements.Add(OperationId, AccountId, MovementType.PrizeTax2, _pre_balance, Tax2, 0, _pre_balance - Tax2);
            }
            _pre_balance -= Tax2;

            // Tax3 needs both a non-zero rate and a positive amount to get an account movement.
            // The cashier movement below checks only the rate.
            if (_has_tax3 && Tax3 > 0)
            {
              AccountMovements.Add(OperationId, AccountId, MovementType.PrizeTax3, _pre_balance, Tax3, 0, _pre_balance - Tax3);
            }
            _pre_balance -= Tax3;

            // The real balance change is a single update of minus the tax total, applied after the
            // movements were queued. If it fails, the method returns false with those movements
            // already added to AccountMovements.
            _account_balance = new MultiPromos.AccountBalance(-_taxes, 0, 0);
            if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(AccountId, _account_balance, 0, out _final_balance, out _points_balance, SqlTrx))
            {
              return false;
            }

            // Cashier Movements
            CashierMovements.Add(OperationId, CASHIER_MOVEMENT.WINNER_PRIZE, Gross, AccountId);
            // The gross prize is recorded in full, followed by one cashier movement per configured
            // tax. None of these cashier movements depends on the tax amount being positive.
            if (_has_tax1)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PRIZE_TAX1, Tax1, AccountId);
            }
            if (_has_tax2)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PRIZE_TAX2, Tax2, AccountId);
            }
            if (_has_tax3)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PRIZE_TAX3, Tax3, AccountId);
            }
            break;

          // Discount prizes change no balance. Only "to collect" cashier movements are queued, one
          // for the gross and one per configured tax.
          case Bralavia.Constants.Legacy.Promotions.PrizeType.Discount:
            // Cashier Movements
            CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PRIZE_COUPON_TO_COLLECT, Gross, AccountId);
            if (_has_tax1)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PRIZE_COUPON_TAX1_TO_COLLECT, Tax1, AccountId);
            }
            if (_has_tax2)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PRIZE_COUPON_TAX2_TO_COLLECT, Tax2, AccountId);
            }
            if (_has_tax3)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PRIZE_COUPON_TAX3_TO_COLLECT, Tax3, AccountId);
            }
            break;

          default:
            // Any other prize type is logged and refused with nothing added.
            Log.Error("Unknown PrizeType: " + PrizeType.ToString());
            return false;
        }

        return true;
      }

      catch (Exception _ex)
      {
        // Exceptions from the balance updates or movement tables are logged and end as false. Some
        // movements may already have been queued by then.
        Log.Exception(_ex);
      }

      return false;
    } //GenerateMovementsUNR

    /// <summary>
    /// Mirrors GenerateMovementsUNR step for step: read the balance, chain the tax movements,
    /// deduct the taxes once, then add cashier movements. It writes the RE_PRIZE_DRAW family of
    /// cashier movement types instead.
    /// </summary>
    public static Boolean GenerateMovementsReInKind(Int64 OperationId, Int64 AccountId, Bralavia.Constants.Legacy.Promotions.PrizeType PrizeType
      , Decimal Gross, Decimal Tax1, Decimal Tax2, Decimal Tax3
      , AccountMovementsTable AccountMovements
      , CashierMovementsTable CashierMovements
      , SqlTransaction SqlTrx)
    {
      Decimal _pre_balance;
      MultiPromos.AccountBalance _account_balance;
      MultiPromos.AccountBalance _final_balance;
      Decimal _points_balance;
      // As in GenerateMovementsUNR, a zero or missing rate suppresses that tax's movements but not
      // its share of the deduction.
      Boolean _has_tax1 = (GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.1.Pct", 0) != 0); // Not Null 
      Boolean _has_tax2 = (GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.2.Pct", 0) != 0); // Not Null
      Boolean _has_tax3 = (GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.3.Pct", 0) != 0); // Not Null
      Decimal _taxes;

      try
      {
        _taxes = Tax1 + Tax2 + Tax3;

        switch (PrizeType)
        {
          case Bralavia.Constants.Legacy.Promotions.PrizeType.Money:
            // Account Movements
            // Get balance final
            if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(AccountId, MultiPromos.AccountBalance.Zero, 0, out _account_balance, out _points_balance, SqlTrx))
            {
              return false;
            }
            // This is the starting point of the chained tax movements, read through the zero-delta
            // update above.
            _pre_balance = _account_balance.TotalBalance;

            // Esto equivale a restamos el impuesto de poner en caja
            if (_has_tax1)
            {
              AccountMovements.Add(OperationId, AccountId, MovementType.PrizeTax1, _pre_balance, Tax1, 0, _pre_balance - Tax1);
            }
            _pre_balance -= Tax1;

            if (_has_tax2)
            {
              AccountMovements.Add(OperationId, AccountId, MovementType.PrizeTax2, _pre_balance, Tax2, 0, _pre_balance - Tax2);
            }
            _pre_balance -= Tax2;

            // As with the other taxes, the Tax3 account movement also needs the amount to be
            // positive.
            if (_has_tax3 && Tax3 > 0)
            {
              AccountMovements.Add(OperationId, AccountId, MovementType.PrizeTax3, _pre_balance, Tax3, 0, _pre_balance - Tax3);
            }
            _pre_balance -= Tax3;

            // A single deduction of Tax1 + Tax2 + Tax3 is applied to the first balance component.
            _account_balance = new MultiPromos.AccountBalance(-_taxes, 0, 0);
            if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(AccountId, _account_balance, 0, out _final_balance, out _points_balance, SqlTrx))
            {
              return false;
            }

            // Cashier Movements
            CashierMovements.Add(OperationId, CASHIER_MOVEMENT.RE_PRIZE_DRAW, Gross, AccountId);
            if (_has_tax1)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.RE_PRIZE_DRAW_TAX1, Tax1, AccountId);
            }
            if (_has_tax2)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.RE_PRIZE_DRAW_TAX2, Tax2, AccountId);
            }
            if (_has_tax3)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.RE_PRIZE_DRAW_TAX3, Tax3, AccountId);
            }
            break;

          // Coupon prizes queue only cashier movements and leave the account balance untouched.
          case Bralavia.Constants.Legacy.Promotions.PrizeType.Discount:
            // Cashier Movements
            CashierMovements.Add(OperationId, CASHIER_MOVEMENT.RE_PRIZE_DRAW_COUPON, Gross, AccountId);
            if (_has_tax1)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.RE_PRIZE_DRAW_COUPON_TAX1, Tax1, AccountId);
            }
            if (_has_tax2)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.RE_PRIZE_DRAW_COUPON_TAX2, Tax2, AccountId);
            }
            if (_has_tax3)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.RE_PRIZE_DRAW_COUPON_TAX3, Tax3, AccountId);
            }
            break;

          default:
            // Unknown prize types write nothing and fail.
            Log.Error("RE in Kind: Unknown PrizeType: " + PrizeType.ToString());

            return false;
        }
        return true;
      }

      catch (Exception _ex)
      {
        // Exceptions are logged and the method returns false.
        Log.Exception(_ex);
      }

      return false;
    } //GenerateMovementsReInKind

    //------------------------------------------------------------------------------
    // PURPOSE: Insert into account movements and cashier movements the movements for an prize mode CashPrize
    //     
    //  PARAMS:
    //     - INPUT:
    //          - AccountId: Account Id
    //          - InPutParams
    //          - OutPutParams
    //
    //     - OUTPUT:
    //          - AccountMovements
    //          - CashierMovements
    //          - SqlTrx
    //
    // RETURNS: true/false
    //
    //   NOTES:
    //
    public static Boolean GenerateMovementsPrizeModeCashPrize(Int64 AccountId
                                                              , RechargeInputParameters InPutParams
                                                              , RechargeOutputParameters OutPutParams
                                                              , AccountMovementsTable AccountMovements
                                                              , CashierMovementsTable CashierMovements
                                                              , SqlTransaction SqlTrx)
    {
      Decimal _init_balance;
      Decimal _final_balance;
      Currency _initial_split2;
      Currency _final_split2;

      // if Winner: RE/NR is deposited in the your account, otherwise it is not (only participation price)
      OutPutParams.CashDeskDrawResult.CashPrizeMode = GetOutCashPrizeMode(OutPutParams);

      MultiPromos.AccountBalance _update_balance;

      // Calculate Split2
      Accounts.CalculateSplit2Tax(OutPutParams.CashDeskDrawResult.CashPrizeMode.ServiceCharge, out _initial_split2, out _final_split2);

      // A zero-delta update reads the balance inside SqlTrx. Losers stop after this read and write
      // nothing else.
      if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(AccountId, MultiPromos.AccountBalance.Zero, out _update_balance, SqlTrx))
      {
        return false;
      }

      _init_balance = _update_balance.TotalBalance;
      _final_balance = _init_balance;

      Decimal _collectOutdraw = 0;


      // Only a winner gets movements. The chain starts at balance B, goes to B − Net with
      // PrizeSum, then drops by Tax1, Tax2, Tax3 and the service charge, and rises by Net with
      // PrizeNet. Example: B 50, Gross 100, taxes 10 and 5, no charge, Net 85 gives 50 → −35 → −45
      // → −50 → −50 → −50 → 35.
      if (OutPutParams.CashDeskDrawResult.m_is_winner)
      {
        // Gross
        _init_balance = _update_balance.TotalBalance;
        _final_balance = _init_balance - OutPutParams.CashDeskDrawResult.CashPrizeMode.NetPrize;

        AccountMovements.Add(OutPutParams.OperationId, AccountId, MovementType.PrizeSum, _init_balance,
          OutPutParams.CashDeskDrawResult.CashPrizeMode.GrossPrize, OutPutParams.CashDeskDrawResult.CashPrizeMode.GrossPrize - OutPutParams.CashDeskDrawResult.CashPrizeMode.NetPrize, _final_balance);

        // Tax 1                         
        _init_balance = _final_balance;
        _final_balance = _init_balance - OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax1.TaxAmount;

        AccountMovements.Add(OutPutParams.OperationId, AccountId, MovementType.PrizeTax1, _init_balance, OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax1.TaxAmount, 0, _final_balance);

        // Tax 2                      
        _init_balance = _final_balance;
        _final_balance = _init_balance - OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax2.TaxAmount;

        AccountMovements.Add(OutPutParams.OperationId, AccountId, MovementType.PrizeTax2, _init_balance, OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax2.TaxAmount, 0, _final_balance);

        // Tax 3                      
        _init_balance = _final_balance;
        _final_balance = _init_balance - OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax3.TaxAmount;

        // The running balance drops by Tax3 even when the Tax3 movement is skipped for a zero
        // amount.
        if (OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax3.TaxAmount > 0)
        {
          AccountMovements.Add(OutPutParams.OperationId, AccountId, MovementType.PrizeTax3, _init_balance, OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax3.TaxAmount, 0, _final_balance);
        }
        // SplitB or Split3
        _init_balance = _final_balance;
        _final_balance = _init_balance - OutPutParams.CashDeskDrawResult.CashPrizeMode.ServiceCharge;
        // The service charge movement is always written for a winner, even when the charge is 0.
        AccountMovements.Add(OutPutParams.OperationId, AccountId, MovementType.PrizeSplit, _init_balance, OutPutParams.CashDeskDrawResult.CashPrizeMode.ServiceCharge, 0, _final_balance);

        // Net
        _init_balance = _final_balance;
        _final_balance = _init_balance + OutPutParams.CashDeskDrawResult.CashPrizeMode.NetPrize;

        AccountMovements.Add(OutPutParams.OperationId, AccountId, MovementType.PrizeNet, _init_balance, 0, OutPutParams.CashDeskDrawResult.CashPrizeMode.NetPrize, _final_balance);


        // This repeats the enclosing winner check, so _collectOutdraw always ends up equal to
        // GrossPrize here.
        if (OutPutParams.CashDeskDrawResult.m_is_winner)
        {
          _collectOutdraw = OutPutParams.CashDeskDrawResult.CashPrizeMode.GrossPrize;
        }

        // With _collectOutdraw equal to Gross, the update is (Net, −Gross, 0). In the example
        // above that is (85, −100, 0).
        _update_balance = new MultiPromos.AccountBalance(OutPutParams.CashDeskDrawResult.CashPrizeMode.NetPrize - OutPutParams.CashDeskDrawResult.CashPrizeMode.GrossPrize + _collectOutdraw, -_collectOutdraw, 0);

        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(AccountId, _update_balance, out _update_balance, SqlTrx))
        {
          return false;
        }

        //Cashier Movement
        //Gross
        CashierMovements.Add(OutPutParams.OperationId, CASHIER_MOVEMENT.DRAW_PRIZE_WINNER_RE_GROSS, OutPutParams.CashDeskDrawResult.CashPrizeMode.GrossPrize, AccountId, InPutParams.ExternalTrackData);
        //Tax1
        if (OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax1.TaxPct > 0)
        {
          // Tax1 and Tax2 cashier movements are gated by their percentage, and Tax3 by its amount.
          // A configured tax that rounds to zero still writes a zero Tax1 or Tax2 movement.
          CashierMovements.Add(OutPutParams.OperationId, CASHIER_MOVEMENT.TAX_PROVISIONS, OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax1.TaxAmount, AccountId, InPutParams.ExternalTrackData);
        }
        //Tax2
        if (OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax2.TaxPct > 0)
        {
          CashierMovements.Add(OutPutParams.OperationId, CASHIER_MOVEMENT.TAX_PROVISIONS_2, OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax2.TaxAmount, AccountId, InPutParams.ExternalTrackData);
        }
        //Tax3
        if (OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax3.TaxAmount > 0)
        {
          CashierMovements.Add(OutPutParams.OperationId, CASHIER_MOVEMENT.TAX_PROVISIONS_3, OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax3.TaxAmount, AccountId, InPutParams.ExternalTrackData);
        }


        // The setting is compared after upper-casing and defaults to "B", so "b" or a missing key
        // selects DRAW_SPLIT_3GS_AMOUNT. Any other value selects the _TAX variant. Both carry
        // _final_split2 from CalculateSplit2Tax.
        if (GeneralParam.GetString("Cashier.ServiceCharge", "AttributedToCompany", "B").ToUpper() == "B")
        {
          CashierMovements.Add(OutPutParams.OperationId, CASHIER_MOVEMENT.DRAW_SPLIT_3GS_AMOUNT,
                               OutPutParams.CashDeskDrawResult.CashPrizeMode.ServiceCharge, AccountId, InPutParams.ExternalTrackData,
                               "", "", 0, 0, 0, _final_split2);
        }
        else
        {
          CashierMovements.Add(OutPutParams.OperationId, CASHIER_MOVEMENT.DRAW_SPLIT_3GS_AMOUNT_TAX,
                               OutPutParams.CashDeskDrawResult.CashPrizeMode.ServiceCharge, AccountId, InPutParams.ExternalTrackData,
                               "", "", 0, 0, 0, _final_split2);
        }
        //Net prize
        CashierMovements.Add(OutPutParams.OperationId, CASHIER_MOVEMENT.DRAW_PRIZE_NR, OutPutParams.CashDeskDrawResult.CashPrizeMode.NetPrize, AccountId, InPutParams.ExternalTrackData);
      }

      // Losers also get true here, after only the balance read.
      return true;
    } // GenerateMovementsPrizeModeCashPrize

    /// <summary>
    /// Builds the cash prize split from the draw result. A winner's gross comes from m_re_gross and
    /// is taxed through DevolutionPrizeParts. A loser's gross is the larger of the gross and
    /// awarded figures of whichever side, RE or NR, has a gross amount.
    /// </summary>
    public static OutCashPrizeMode GetOutCashPrizeMode(RechargeOutputParameters OutPutParams)
    {
      OutCashPrizeMode _cashPrizeMode = new OutCashPrizeMode();

      // if Winner: RE/NR is deposited in the your account, otherwise it is not (only participation price)
      if (OutPutParams.CashDeskDrawResult.m_is_winner)
      {
        // TAX_TYPE_PRIZE selects the prize tax set. Compute receives the RE gross, and its Tax1 to
        // Tax3 and ServiceCharge are copied as they come.
        DevolutionPrizeParts _dp = new DevolutionPrizeParts(ENUM_TAX_TYPE.TAX_TYPE_PRIZE);

        _cashPrizeMode.GrossPrize = OutPutParams.CashDeskDrawResult.m_re_gross;
        _dp.Compute(OutPutParams.CashDeskDrawResult.m_re_gross, 0, true, true);

        _cashPrizeMode.Tax1 = _dp.Tax1;
        _cashPrizeMode.Tax2 = _dp.Tax2;
        _cashPrizeMode.Tax3 = _dp.Tax3;
        _cashPrizeMode.ServiceCharge = _dp.ServiceCharge;
      }
      else
      {
        // A loser with any RE gross uses the RE figures, otherwise the NR pair. Example:
        // m_re_gross 0, m_nr_gross 12 and m_nr_awarded 15 give Gross 15.
        if (OutPutParams.CashDeskDrawResult.m_re_gross > 0)
        {
          _cashPrizeMode.GrossPrize = Math.Max(OutPutParams.CashDeskDrawResult.m_re_gross, OutPutParams.CashDeskDrawResult.m_re_awarded);
        }
        else
        {
          _cashPrizeMode.GrossPrize = Math.Max(OutPutParams.CashDeskDrawResult.m_nr_gross, OutPutParams.CashDeskDrawResult.m_nr_awarded);
        }
      }

      // Net is derived the same way in both branches. Winner example: Gross 100, taxes 10, 5 and
      // 0, and a charge of 2 give Net 83, also stored as Awarded. For losers, taxes and charge are
      // never set here, so they keep whatever a new OutCashPrizeMode holds.
      _cashPrizeMode.NetPrize = _cashPrizeMode.GrossPrize - _cashPrizeMode.Tax1.TaxAmount - _cashPrizeMode.Tax2.TaxAmount - _cashPrizeMode.Tax3.TaxAmount - _cashPrizeMode.ServiceCharge;
      _cashPrizeMode.Awarded = _cashPrizeMode.NetPrize;
      _cashPrizeMode.Winner = OutPutParams.CashDeskDrawResult.m_is_winner;

      return _cashPrizeMode;
    } // GetOutCashPrizeMode

    //------------------------------------------------------------------------------
    // PURPOSE: inserts promotion to account
    //
    //  PARAMS:
    //      - INPUT:
    //           - OperationId
    //           - InputParameters
    //           - PromoPrizeCoupon
    //           - RedeemableAmountToAdd
    //           - Promotions
    //           - SplitB
    //           - AccountPromotion
    //           - NR2
    //           - SqlTrx
    //                                    
    //  OUTPUT :
    //      - Continue         
    //      - AuxPromotion
    //      
    // RETURNS:
    //
    // NOTES:
    //
    private static Boolean ConditionallyCashDeskDraw_InsertPromotion(Int64 OperationId, RechargeInputParameters InputParameters, PROMOTION_TYPE PromoPrizeCoupon
                                                                     , Currency RedeemableAmountToAdd, DataTable Promotions
                                                                     , Currency SplitB, AccountPromotion AccountPromotion, Currency NR2
                                                                     , SqlTransaction SqlTrx, out Boolean Continue, out AccountPromotion AuxPromotion)
    {
      // Continue stays true only when no fallback promotion type was chosen, which means a draw
      // was generated. The caller ends early when it comes back false.
      Continue = true;
      AuxPromotion = null;
      // A chosen type means no draw runs: draws disabled, player not participating, or server down
      // with recharge enabled. Split B is then granted as a promotion of that type. Nothing is
      // granted for it when split B is 0.
      if (PromoPrizeCoupon != PROMOTION_TYPE.NONE)
      {
        Continue = false;
        if (SplitB > 0)
        {
          if (!Promotion.ReadPromotionData(SqlTrx, PromoPrizeCoupon, out AuxPromotion))
          {
            Log.Error(String.Format("ConditionallyCashDeskDraw_InsertPromotion: Promotion.ReadPromotionData(0). Promotion {0}", PromoPrizeCoupon.ToString()));

            return false;
          }
          if (!AccountPromotion.InsertPromotionToAccount(OperationId
                                                        , InputParameters.AccountId
                                                        , InputParameters.AccountLevel
                                                        , RedeemableAmountToAdd
                                                        , 0
                                                        , true, SplitB, AuxPromotion
                                                        , AccountPromotion, Promotions))
          {
            Log.Error(String.Format("ConditionallyCashDeskDraw_InsertPromotion: AccountPromotion.InsertPromotionToAccount(0).OperationId {0}; AccountId: {1} "
                                  , OperationId.ToString()
                                  , InputParameters.AccountId.ToString()));

            return false;
          }
        }
      }

      // NR2              
      if (NR2 > 0
      && (!IsCashPrizeCashDeskDraw(InputParameters.CashDeskDraw) // Is not Cash Prize
           || !IsEnabledCashDeskDraws(Convert.ToInt16(InputParameters.CashDeskDraw)) // Is enabled CashDeskDraws
           || InputParameters.ParticipateInCashDeskDraw == ParticipateInCashDeskDraw.NotParticipate)) // User with Promotion
      {
        // NR2 is granted as MB_NOT_REDEEMABLE when the draw is not a cash prize draw, draws are
        // disabled, or the player declined. For a participating player in cash prize mode it is
        // left out here. This read replaces any promotion the first block stored in AuxPromotion.
        if (!Promotion.ReadPromotionData(SqlTrx, PROMOTION_TYPE.MB_NOT_REDEEMABLE, out AuxPromotion))
        {
          Log.Error(String.Format("ConditionallyCashDeskDraw_InsertPromotion: Promotion.ReadPromotionData(1). Promotion {0}", PROMOTION_TYPE.MB_NOT_REDEEMABLE.ToString()));

          return false;
        }

        // RedeemableAmountToAdd is passed unchanged to both inserts. The granted amount is NR2
        // here and SplitB in the first block.
        if (!AccountPromotion.InsertPromotionToAccount(OperationId
                                                      , InputParameters.AccountId
                                                      , InputParameters.AccountLevel
                                                      , RedeemableAmountToAdd
                                                      , 0
                                                      , true
                                                      , NR2
                                                      , AuxPromotion
                                                      , AccountPromotion, Promotions))
        {
          Log.Error(String.Format("ConditionallyCashDeskDraw_InsertPromotion: AccountPromotion.InsertPromotionToAccount(1).OperationId {0}; AccountId: {1}; IsCashPrizeCashDeskDraw: {2} "
                                , OperationId.ToString()
                                , InputParameters.AccountId.ToString(), "True"));

          return false;
        }
      }

      // A handled fallback also returns true, with Continue false. A caller must check Continue,
      // not just the result.
      return true;
    } // ConditionallyCashDeskDraw_InsertPromotion

    /// <summary>
    /// This wrapper only reads the draw configuration from the recharge input and delegates.
    /// </summary>
    private static MultiPromos.AccountBalance GetParticipationPrice(RechargeInputParameters InputParameters, Currency SplitA, Currency SplitB, PromoGame Promogame, out MultiPromos.AccountBalance CargeDrawToSubstract)
    {
      return GetParticipationPrice(InputParameters.CashDeskDraw, SplitA, SplitB, Promogame, out CargeDrawToSubstract);
    } // GetParticipationPrice

    //------------------------------------------------------------------------------
    // PURPOSE: get the participation price
    //
    //  PARAMS:
    //    - INPUT:
    //              - SplitA: Split A amount
    //              - SplitB: Split B amount
    //              - CashDeskDrawConfiguration: Draw configuration
    //
    //    - OUTPUT:
    //
    // RETURNS:
    //    - Decimal: the particpition price
    //
    //   NOTES:
    private static Decimal GetParticipationPrice(Currency SplitA, Currency SplitB, ENUM_DRAW_CONFIGURATION CashDeskDrawConfiguration)
    {
      Decimal _participation_price;
      Decimal _max_participation_price;

      // The price stays 0 for any mode not covered below. It also stays 0 in cash prize and
      // RE-in-kind modes when split B is 0.
      _participation_price = 0;

      // Cash Prize or Player Session (Prize Coupon and No Redeemable + RE as NR)
      if (SplitB > 0
        && (CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw(CashDeskDrawConfiguration)
            || CashDeskDrawBusinessLogic.IsPlayerSessionCashDeskDraw(CashDeskDrawConfiguration)))
      {
        // In cash prize and RE-in-kind modes the configured amount is capped by the whole cash in.
        // Example: price 20 with A 10 and B 5 gives 15.
        _max_participation_price = SplitA + SplitB;
        _participation_price = Math.Min(CashDeskDrawBusinessLogic.GetParticipationPrice((Int16)CashDeskDrawConfiguration), _max_participation_price);
      }
      // Terminal draw
      else if (CashDeskDrawBusinessLogic.IsTerminalDraw(CashDeskDrawConfiguration))
      {
        // In Sorter mode the setting is a percentage of split A, capped by ParticipationMaxPrice.
        // Example: 5% of 200 is 10, capped to 8 when the maximum is 8.
        _max_participation_price = CashDeskDrawBusinessLogic.GetMaxParticipationPrice((Int16)CashDeskDrawConfiguration);
        _participation_price = Math.Min(SplitA * (CashDeskDrawBusinessLogic.GetParticipationPrice((Int16)CashDeskDrawConfiguration) / 100), _max_participation_price);
      }

      return _participation_price;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: get the participation price as a balance
    //
    //  PARAMS:
    //    - INPUT:
    //              - CashDeskDrawConfiguration: Draw configuration
    //              - SplitA: Split A amount
    //              - SplitB: Split B amount
    //              - Promogame: Promo game
    //
    //    - OUTPUT: CargeDrawToSubstracs Amount to substract
    //
    // RETURNS:
    //    - AccountBalance: the particpition price
    //
    //   NOTES:
    private static MultiPromos.AccountBalance GetParticipationPrice(ENUM_DRAW_CONFIGURATION CashDeskDrawConfiguration, Currency SplitA, Currency SplitB, PromoGame Promogame, out MultiPromos.AccountBalance CargeDrawToSubstract)
    {
      // Every price is returned negative in the first balance component, so callers can add it to
      // a balance as a charge. CargeDrawToSubstract is the part to take off immediately and can
      // differ from the returned charge.
      MultiPromos.AccountBalance _charge_draw = MultiPromos.AccountBalance.Zero;
      CargeDrawToSubstract = MultiPromos.AccountBalance.Zero;

      // Cash Prize or Player Session (Prize Coupon and No Redeemable + RE as NR)
      if (CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw(CashDeskDrawConfiguration) || CashDeskDrawBusinessLogic.IsPlayerSessionCashDeskDraw(CashDeskDrawConfiguration))
      {
        // Uses the range table with A + B as the bet, so a matching range overrides
        // ParticipationPrice. When split B is 0 the base price is 0, but a matching range still
        // sets a charge.
        _charge_draw = new MultiPromos.AccountBalance(GetParticipationPriceWithRangePrice(SplitA, SplitB, (Int16)CashDeskDrawConfiguration, SplitA + SplitB) * (-1), 0, 0);
        CargeDrawToSubstract = _charge_draw;
      }
      // Terminal draw
      else if (CashDeskDrawBusinessLogic.IsTerminalDraw(CashDeskDrawConfiguration))
      {
        if (Promogame.IsPromoGame)
        {
          // A promo game supplies both the full price balance and the part to substract.
          _charge_draw = Promogame.GetPriceBalance(true);
          CargeDrawToSubstract = Promogame.GetPriceBalanceToSubstract();
        }
        else
        {
          // Without a promo game, the price is the split A percentage capped by the maximum, as in
          // the Decimal overload.
          Decimal _pre_amount = SplitA * (CashDeskDrawBusinessLogic.GetParticipationPrice((Int16)CashDeskDrawConfiguration) / 100);
          Decimal _max_amount = CashDeskDrawBusinessLogic.GetMaxParticipationPrice((Int16)CashDeskDrawConfiguration);
          _charge_draw = new MultiPromos.AccountBalance(Math.Min(_pre_amount, _max_amount) * (-1), 0, 0);
          // With promo games off, nothing is substracted up front. In the non-tablet path,
          // UpdateAccountBalance_AddDrawPrize then adds this negative price together with the
          // prize.
          if (WELVOLIA.CommonA.Misc.IsPromoGamesEnabled())
          {
            CargeDrawToSubstract = _charge_draw;
          }
          else
          {
            CargeDrawToSubstract = MultiPromos.AccountBalance.Zero;
          }
        }
      }
      // Others; No Redeemable (draw price) != No redeemable (Final balance)
      else
      {
        // Any other mode charges the flat ParticipationPrice in full, with no cap.
        _charge_draw = new MultiPromos.AccountBalance(CashDeskDrawBusinessLogic.GetParticipationPrice((Int16)CashDeskDrawConfiguration) * (-1), 0, 0);
        CargeDrawToSubstract = _charge_draw;
      }

      return _charge_draw;
    } // GetParticipationPrice

    //------------------------------------------------------------------------------
    // PURPOSE: gets account balance result
    //
    //  PARAMS:
    //      - INPUT:
    //          - InputParameters
    //          - SqlTrx
    //                      
    //      - OUTPUT :
    //          - SplitA
    //          - RedeemableAmountToAdd
    //          - AmountCharged
    //
    // RETURNS:
    //      - isCorrect
    //
    // NOTES:
    //
    private static Boolean GetAccountBalanceResult(RechargeInputParameters InputParameters, ref Currency SplitA, ref Currency SplitB, ref Currency RedeemableAmountToAdd
                                                    , out MultiPromos.AccountBalance AmountCharged
                                                    , SqlTransaction SqlTrx)
    {
      // AmountCharged stays null when the balance read fails.
      AmountCharged = null;
      MultiPromos.AccountBalance _result;
      // The zero-delta update only reads the current balance inside SqlTrx.
      if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(InputParameters.AccountId, MultiPromos.AccountBalance.Zero, out _result, SqlTrx))
      {
        Log.Error(String.Format("ConditionallyCashDeskDraw_GetAccountBalanceResult: MultiPromos.Trx_UpdateAccountBalance(1). AccountId: {0}; BalanceRedeem: {1} BalanceToAdd: {2}"
          , InputParameters.AccountId.ToString(), _result.TotalRedeemable, MultiPromos.AccountBalance.Zero.ToString()));

        return false;
      }

      // REDEEEM Account balance
      // SplitA only gets split A
      SplitA = Math.Min(_result.TotalBalance, SplitA);

      // Split A has been capped by the total balance. These outputs are ref parameters, so the
      // caller continues with the capped split A and the new RedeemableAmountToAdd. Example: A 30,
      // B 20 and an incoming 40 give 50 % 40 + 50 = 60. An incoming 0 makes the decimal remainder
      // throw DivideByZeroException.
      RedeemableAmountToAdd = (((Decimal)SplitA + (Decimal)SplitB) % (Decimal)RedeemableAmountToAdd)
                            + ((Decimal)SplitA + (Decimal)SplitB);

      // The charge is the capped split A, negated, in the first component.
      AmountCharged = new MultiPromos.AccountBalance((Decimal)(SplitA * -1), 0, 0);

      return true;
    } // GetAccountBalanceResult

    //------------------------------------------------------------------------------
    // PURPOSE: Check if update the balance
    //
    //  PARAMS:
    //      - INPUT:
    //          - InputParameters
    //                      
    //      - OUTPUT :     
    //
    // RETURNS:
    //      - Boolean: Update or not
    //
    // NOTES:
    //
    private static Boolean CheckIfUpdateDrawPriceBalance(RechargeInputParameters InputParameters)
    {
      // True for the three modes that charge the participation from the balance. Any other
      // accounting mode takes the branch in ConditionallyCashDeskDraw that writes only zero-amount
      // placeholder movements.
      return IsCashPrizeCashDeskDraw(InputParameters.CashDeskDraw)
            || IsPlayerSessionCashDeskDraw(InputParameters.CashDeskDraw)
            || IsTerminalDraw(InputParameters.CashDeskDraw);
    } // CheckIfUpdateDrawPriceBalance

    //------------------------------------------------------------------------------
    // PURPOSE: do update account balance double process
    //
    //  PARAMS:
    //      - INPUT:
    //           - InputParameters
    //           - CashdeskDrawTerminalName
    //           - DrawPriceToSubstract
    //           - SqlTrx
    //                      
    //      - OUTPUT :   
    //        - AccountMovements
    //        - FinalBalance
    //        - InitBalance 
    //        - CashierMovements
    //
    // RETURNS:
    //      - Boolean: update correct?
    //
    // NOTES:
    //
    private static Boolean ConditionallyCashDeskDraw_UpdateBalanceLessDrawBetCost(Int64 OperationId, RechargeInputParameters InputParameters, String CashdeskDrawTerminalName
                                                                                  , MultiPromos.AccountBalance DrawPriceToSubstract, SqlTransaction SqlTrx
                                                                                  , ref AccountMovementsTable AccountMovements
                                                                                  , ref MultiPromos.AccountBalance FinalBalance, ref MultiPromos.AccountBalance InitBalance
                                                                                  , ref CashierMovementsTable CashierMovements)
    {

      // Charges without allowing negative credits, so a balance below the price fails here.
      // InitBalance and FinalBalance return the balances before and after the charge to the
      // caller.
      if (!UpdateAccountBalance_SubstractDrawPrice(InputParameters.CashDeskDraw, InputParameters.AccountId, DrawPriceToSubstract, out InitBalance, out FinalBalance, false, SqlTrx))
      {
        return false;
      }

      // Terminal draws, or a draw on a related device, get a DecreaseBalance movement tied to the
      // input terminal. The amount is the charge turned positive.
      if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled() || DrawInRelatedDevice(CashierMovements.CashierSessionInfo, InputParameters.CashDeskDraw) != LegacyCashDeskDraw.RelatedDeviceDrawMode.None)
      {
        // CashdeskDrawTerminalName is a value parameter, so a name looked up here labels only this
        // movement. A failed lookup blanks it.
        if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled() && !WELVOLIA.CommonA.Misc.GetTerminalName(InputParameters.TerminalId, out CashdeskDrawTerminalName, SqlTrx))
        {
          CashdeskDrawTerminalName = "";
        }

        AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.DecreaseBalance, InitBalance.TotalBalance, DrawPriceToSubstract.TotalBalance * (-1), 0, FinalBalance.TotalBalance, "", InputParameters.TerminalId, CashdeskDrawTerminalName);
      }
      else
      {
        LegacyCashDeskDraw.RelatedDeviceDrawMode _ret_val;
        // Otherwise the mode of the cashier's terminal decides. CashDeskDrawMode reports EGM
        // whenever tablets are off, and only EGM writes the DrawCredit compensation.
        if (!CashDeskDrawMode(CashierMovements.CashierSessionInfo.TerminalId, SqlTrx, out _ret_val))
        {
          return false;
        }

        if (_ret_val == LegacyCashDeskDraw.RelatedDeviceDrawMode.EGM)
        {
          // Compensation (Round 0): Discount participation
          AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.DrawCredit, InitBalance.TotalBalance, DrawPriceToSubstract.TotalBalance * -1, 0, FinalBalance.TotalBalance);
        }
      }

      return true;
    } // ConditionallyCashDeskDraw_UpdateBalanceLessDrawBetCost

    //------------------------------------------------------------------------------
    // PURPOSE: proceeds with update account balance less amount charged
    //
    //  PARAMS:
    //      - INPUT:
    //          - InputParameters
    //          - InitBalance
    //          - FinalBalance
    //          - SqlTrx
    //                      
    //      - OUTPUT :
    //
    // RETURNS:
    //      - Boolean: Correct
    //
    // NOTES:
    //
    private static Boolean ConditionallyCashDeskDraw_UpdateBalanceLessAmountCharged(Int64 OperationId, RechargeInputParameters InputParameters, String CashdeskDrawTerminalName, MultiPromos.AccountBalance AmountCharged, MultiPromos.AccountBalance ChargeDraw
                                                                                    , SqlTransaction SqlTrx
                                                                                    , ref AccountMovementsTable AccountMovements, ref MultiPromos.AccountBalance FinalBalance
                                                                                    , ref MultiPromos.AccountBalance InitBalance, ref RechargeOutputParameters OutputParameters)
    {
      // Negative credits are allowed here, unlike the bet-cost path.
      if (!UpdateAccountBalance_SubstractDrawPrice(InputParameters.CashDeskDraw, InputParameters.AccountId, AmountCharged, out InitBalance, out FinalBalance, true, SqlTrx))
      {
        return false;
      }

      // The reported participation is the draw charge, not AmountCharged. ChargeDraw is negative,
      // so negating it gives a positive amount.
      OutputParameters.CashDeskDrawResult.m_participation_amount = ChargeDraw.TotalBalance * -1;

      // With tablets or terminal draws, a DecreaseBalance movement records the charged split A.
      // Otherwise CreateAccountMovement decides whether a DrawCredit is written.
      if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled() || CashDeskDraw.IsCashDeskDrawTabletEnabled())
      {
        AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.DecreaseBalance, InitBalance.TotalBalance, AmountCharged.TotalBalance * (-1), 0, FinalBalance.TotalBalance, "", InputParameters.TerminalId, CashdeskDrawTerminalName);
      }
      else if (CashDeskDraw.CreateAccountMovement())
      {
        // Compensation (Round 0): Discount participation
        AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.DrawCredit, InitBalance.TotalBalance, AmountCharged.TotalBalance * -1, 0, FinalBalance.TotalBalance);
      }

      return true;
    } // ConditionallyCashDeskDraw_UpdateBalanceLessAmountCharged

    //------------------------------------------------------------------------------
    // PURPOSE: Final update
    //
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT :
    //
    // RETURNS:
    //
    // NOTES:
    //
    private static Boolean ConditionallyCashDeskDraw_SetFinalAccountBalance(Int64 OperationId, Currency SplitA, RechargeInputParameters InputParameters
                                                                            , Boolean IsTerminalDraw
                                                                            , Boolean IsPlayerSession
                                                                            , Currency RedeemableAmountToAdd
                                                                            , MultiPromos.AccountBalance ChargeDraw
                                                                            , PromoGame Promogame
                                                                            , ref Int64 PlaySessionId
                                                                            , ref CashDeskDraw Draw
                                                                            , ref AccountMovementsTable AccountMovements
                                                                            , ref MultiPromos.AccountBalance InitialBalance, ref String CashdeskDrawTerminalName
                                                                            , ref MultiPromos.AccountBalance FinalBalance
                                                                            , ref AccountPromotion AuxPromotion, ref CashierMovementsTable CashierMovements

                                                                            , ref AccountPromotion AccountPromotion, ref DataTable Promotions
                                                                            , ref MultiPromos.AccountBalance IniAccountBalance, ref Boolean Finished
                                                                            , SqlTransaction SqlTrx)
    {
      Int64 _sequence_id;
      MultiPromos.AccountBalance _result;

      // Reset before the insert so that a failure leaves the caller with 0.
      PlaySessionId = 0;
      MultiPromos.AccountBalance _add_balance;
      MultiPromos.AccountBalance _tablet_balance;
      MultiPromos.AccountBalance _nr_participation;
      Decimal _points_balance;
      Currency _total_cash_in;
      Currency _NR_cash_in;
      Currency _nr_balance;
      // Stays null until the balance update below succeeds. The caller later reads it for the
      // closing Sorter movement.
      IniAccountBalance = null;

      // FinalBalance holds the balance after the charge step. It is kept as the tablet session's
      // initial total.
      _total_cash_in = FinalBalance.TotalBalance;
      _NR_cash_in = SplitA;
      _nr_balance = SplitA;

      // Set property to BET AMOUNT
      Draw.Parameters.m_total_cash_in_company_a = SplitA;

      // Set terminal_id where the draw is done.
      if (Draw.DrawId == (int)ENUM_DRAW_CONFIGURATION.USER_SESSION)
      {
        // USER_SESSION draws attach to the player's terminal and session. This lets
        // Trx_InsertPlaySession update that session instead of inserting one.
        Draw.Parameters.m_terminal_id = InputParameters.TerminalId;
        Draw.Parameters.m_play_session_id = InputParameters.PlaySessionId;
      }

      // Draw Account Movement -Winner or Loser-
      if (!Trx_InsertPlaySession(Draw, InitialBalance, out PlaySessionId, out _sequence_id, InputParameters.CashDeskDraw, SqlTrx))
      {
        // The play session is created before any balance change. It starts from InitialBalance,
        // which the caller's charge step filled with the balance before the charge.
        Log.Error(String.Format("ConditionallyCashDeskDraw: Trx_InsertPlaySession."));

        return false;
      }

      if (Draw != null)
      {
        // Links the CASHDESK_DRAWS row to the new play session. The value in _sequence_id is the
        // TerminalID output of Trx_InsertPlaySession.
        Trx_UpdateCashDeskDraw(Draw, PlaySessionId, _sequence_id, SqlTrx);
      }

      Decimal _PR_awarded;
      Decimal _PR_gross;

      // Participation feeds the tablet arithmetic, and gross is the total prize for winners only.
      // Example: a winner with NR 10 and RE 5 gives _PR_gross 15.
      _PR_awarded = Draw.Result.m_participation_amount; // Result amount == participation
      _PR_gross = 0;
      if (Draw.Result.m_is_winner)
      {
        _PR_gross = Draw.Result.m_nr_awarded + Draw.Result.m_re_awarded;
      }
      else
      {
        _PR_gross = 0;
      }


      // Passes the new session id to the movements table before the movements below are queued.
      AccountMovements.SetPlaySessionId(PlaySessionId);

      _add_balance = new MultiPromos.AccountBalance(0, 0, 0);
      // Losers get nothing added. Terminal draws credit RE in the first component, or RE and NR in
      // the second and third components for a promo game. Other modes credit RE in the second
      // component.
      if (_PR_gross > 0)
      {
        if (IsTerminalDraw)
        {
          _add_balance = new MultiPromos.AccountBalance(Draw.Result.m_re_awarded, 0, 0);
          if (Promogame.IsPromoGame)
          {
            _add_balance = new MultiPromos.AccountBalance(0, Draw.Result.m_re_awarded, Draw.Result.m_nr_awarded);
          }
        }
        else
        {
          _add_balance = new MultiPromos.AccountBalance(0, Draw.Result.m_re_awarded, 0);
        }
      }

      // Tablet mode adds split A minus participation, plus RE, in one update that allows
      // negatives. Otherwise the prize goes through UpdateAccountBalance_AddDrawPrize, which may
      // also add the negative participation price.
      if (!CashDeskDraw.IsCashDeskDrawTabletEnabled())
      {
        _tablet_balance = new MultiPromos.AccountBalance(0, Draw.Result.m_re_awarded, 0);
      }
      else
      {
        // Example for the tablet NR balance: A 50, participation 5 and gross 15 give 60.
        _nr_balance = _NR_cash_in - _PR_awarded + _PR_gross;
        _tablet_balance = new MultiPromos.AccountBalance(SplitA - _PR_awarded, Draw.Result.m_re_awarded, 0);
      }

      if (!CashDeskDraw.IsCashDeskDrawTabletEnabled())
      {
        if (!UpdateAccountBalance_AddDrawPrize(InputParameters.CashDeskDraw, Promogame.Id, InputParameters.AccountId, _add_balance, ChargeDraw, ref InitialBalance, out _result, out _points_balance, SqlTrx))
        {
          return false;
        }
      }
      else if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(InputParameters.AccountId, _tablet_balance, true, 0, out _result, out _points_balance, SqlTrx))
      {
        Log.Error(String.Format("ConditionallyCashDeskDraw: MultiPromos.Trx_UpdateAccountBalance(3). AccountId: {0}; BalanceRedeem: {1} BalanceToAdd: {2}"
          , InputParameters.AccountId.ToString()
          , InitialBalance.TotalRedeemable, _add_balance.TotalBalance.ToString()));

        return false;
      }

      // IniAccountBalance is the balance after this update minus the prize just added. Except for
      // losers with promo games on, the negative charge is subtracted as well, which adds the
      // participation back.
      if (WELVOLIA.CommonA.Misc.IsPromoGamesEnabled() && !Draw.Result.m_is_winner)
      {
        IniAccountBalance = _result - _add_balance;
      }
      else
      {
        IniAccountBalance = _result - _add_balance - ChargeDraw;
      }

      // Total balance right after the prize update. It is kept for the tablet end-of-session
      // movement, even though _result can change below.
      Currency _comp_result = _result.TotalBalance;
      // Only NR winners enter here. Outside promo-game terminal draws, the NR prize is granted as
      // a promotion rather than a balance update, and _result is advanced by hand to include it.
      if (Draw.Result.m_is_winner && Draw.Result.m_nr_awarded > 0)
      {
        if (!CashDeskDrawBusinessLogic.IsTerminalDraw(InputParameters.CashDeskDraw) || !Promogame.IsPromoGame)
        {
          // NR2
          if (!Promotion.ReadPromotionData(SqlTrx, PROMOTION_TYPE.CASHDESK_DRAWS_PRIZE_NON_REDEEMABLE, out AuxPromotion))
          {
            Log.Error(String.Format("ConditionallyCashDeskDraw: Promotion.ReadPromotionData(2). Promotion {0}"
                                 , PROMOTION_TYPE.CASHDESK_DRAWS_PRIZE_NON_REDEEMABLE.ToString()));

            return false;
          }
          if (!AccountPromotion.InsertPromotionToAccount(OperationId, InputParameters.AccountId, InputParameters.AccountLevel, RedeemableAmountToAdd, 0
                                                        , true, Draw.Result.m_nr_awarded, AuxPromotion
                                                        , AccountPromotion, Promotions))
          {
            Log.Error(String.Format("ConditionallyCashDeskDraw: AccountPromotion.InsertPromotionToAccount(3). OperationId {0}; AccountId: {1}"
                                  , OperationId.ToString(), InputParameters.AccountId.ToString()));


            return false;
          }
          // Reload Discrepancy
          _add_balance = new MultiPromos.AccountBalance(0, 0, Draw.Result.m_nr_awarded);
          // IniAccountBalance becomes the balance before the NR promotion, and _result gains NR in
          // its third component.
          IniAccountBalance = _result;
          _result += _add_balance;

          // With the reserve balance option, the participation is added back into the initial
          // balance.
          if (CashDeskDraw.DrawReserveBalance())
          {
            _nr_participation = new MultiPromos.AccountBalance(_PR_awarded, 0, 0);
            IniAccountBalance = _result - _add_balance + _nr_participation;
          }
        }
        else
        {
          // For promo-game terminal draws, the final balance is derived from InitialBalance.
          // UpdateAccountBalance_AddDrawPrize has already advanced that value by the price without
          // a database write.
          _result = InitialBalance + _add_balance;
        }

        // In tablet mode the initial balance is rebuilt the same way, with the participation added
        // back.
        if (CashDeskDraw.IsCashDeskDrawTabletEnabled())
        {
          _nr_participation = new MultiPromos.AccountBalance(_PR_awarded, 0, 0);
          IniAccountBalance = _result - _add_balance + _nr_participation;
        }
      }

      // Closing movements are written for every RE-in-kind draw, and for other modes only for
      // winners.
      if ((IsPlayerSession || Draw.Result.m_is_winner))
      {
        // In Sorter mode without terminal draws, a related-device DrawTicket may be written. With
        // terminal draws an EndCardSession follows, plus terminal statistics when the recharge
        // came from a cashier.
        if (GetPrizeMode(Draw.DrawId) == PrizeMode.Sorter)
        {
          if (!WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled())
          {
            if (!CashDeskDraw_PlaySession(OperationId, (Int32)Draw.DrawTerminalId, InputParameters, AccountMovements, CashdeskDrawTerminalName, IniAccountBalance, _result, _PR_gross, SqlTrx))
            {
              return false;
            }
          }
          else
          {

            if (!CashDeskTerminalDraw_EndCardSession(OperationId, InputParameters, AccountMovements, CashdeskDrawTerminalName
                                    , IniAccountBalance, _result, _PR_gross, _PR_awarded, SqlTrx))
            {
              return false;
            }

            // 1 Update Terminal Stats for cashierTerminal that is GamblingTable type. If the value relative procedence from GAmbling Terminal, All has to continue.
            if (InputParameters.IsCashier)
            {
              // Overwrites CashdeskDrawTerminalName with the draw terminal's name, and the value
              // flows back to the caller through the ref.
              if (!UpdateTerminalStatsAndInsertTerminalGame(SqlTrx, Draw, out CashdeskDrawTerminalName))
              {
                return false;
              }
            }
          }
        }
        else
        {
          // In non-Sorter modes, tablets close through CashDeskDrawTablet_EndCardSession using the
          // _comp_result snapshot. Otherwise a DrawTicket is written only when account movements
          // are switched on.
          if (CashDeskDraw.IsCashDeskDrawTabletEnabled())
          {
            if (!CashDeskDrawTablet_EndCardSession(OperationId, Draw, InputParameters, AccountMovements, _nr_balance, _total_cash_in, _comp_result, SqlTrx))
            {
              return false;
            }
          }
          else if (CashDeskDraw.CreateAccountMovement())
          {
            AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.DrawTicket, IniAccountBalance.TotalBalance, Draw.Parameters.m_total_cash_in_company_a, _PR_gross, _result.TotalBalance, "", (Int32)Draw.DrawTerminalId, CashdeskDrawTerminalName);
          }
        }
      }

      // Finished is set only for winners and never cleared. In ConditionallyCashDeskDraw a true
      // value makes the method return before the promotion steps.
      if (Draw.Result.m_is_winner)
      {
        Finished = true;
      }

      return true;
    } // ConditionallyCashDeskDraw_SetFinalAccountBalance

    //------------------------------------------------------------------------------
    // PURPOSE: Insert the end card session movement to the terminal draw terminal.
    //
    //    - INPUT:
    //           
    //           - OperationId
    //           - InputParameters
    //           - AccountMovements
    //           - CashdeskDrawTerminalName
    //           - IniBalance
    //           - FinBalance
    //           - WonAmount
    //           - BetAmount
    //           - SqlTrx
    //           
    //
    // RETURNS : true if account movement is inserted:
    //           false: Account movement did not inserted 
    //
    // NOTES:
    //
    private static Boolean CashDeskTerminalDraw_EndCardSession(Int64 OperationId, RechargeInputParameters InputParameters, AccountMovementsTable AccountMovements, String CashdeskDrawTerminalName
                                                               , MultiPromos.AccountBalance IniBalance, MultiPromos.AccountBalance FinBalance, Currency WonAmount, Currency BetAmount, SqlTransaction SqlTrx)
    {

      // Get Terminal Name
      try
      {

        // A failed name lookup fails the whole step. The looked-up name labels only this movement,
        // because the parameter is passed by value.
        if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled() && !Cashier.CashDeskDrawGetTerminalName(SqlTrx, InputParameters.TerminalId, out CashdeskDrawTerminalName))
        {
          return false;
        }

        // Not contain a play session. Not contain a Card Session
        if (WELVOLIA.CommonA.Misc.IsPromoGamesEnabled())
        {
          // With promo games on, the bet is removed from the initial balance and reported as 0.
          // Example: initial 100 and bet 5 give a movement starting at 95 with no played amount.
          IniBalance = IniBalance - new MultiPromos.AccountBalance(BetAmount, 0, 0);
          BetAmount = 0;
        }

        // WonAmount is the draw's gross prize, and FinBalance closes the movement.
        AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.EndCardSession, IniBalance.TotalBalance, BetAmount, WonAmount, FinBalance.TotalBalance
                                                                                , "", InputParameters.TerminalId, CashdeskDrawTerminalName);
        return true;
      }
      catch (Exception _ex)
      {
        // Logged, after which the method returns false.
        Log.Exception(_ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Insert the draw ticket movement to the related device.
    //
    //    - INPUT: 
    //           - OperationId
    //           - CashdeskDrawTerminalId
    //           - InputParameters
    //           - AccountMovements
    //           - CashdeskDrawTerminalName
    //           - IniBalance
    //           - FinBalance
    //           - WonAmount
    //           - SqlTrx
    //           
    //
    // RETURNS : true if account movement is inserted:
    //           false: Account movement did not inserted 
    //
    // NOTES:
    //
    private static Boolean CashDeskDraw_PlaySession(Int64 OperationId, int CashdeskDrawTerminalId, RechargeInputParameters InputParameters, AccountMovementsTable AccountMovements, String CashdeskDrawTerminalName
      , MultiPromos.AccountBalance IniBalance, MultiPromos.AccountBalance FinBalance, Currency WonAmount
      , SqlTransaction SqlTrx)
    {
      // Get Terminal Name
      try
      {
        LegacyCashDeskDraw.RelatedDeviceDrawMode _ret_val;
        // The mode is EGM whenever tablets are off, so in that case only CreateAccountMovement
        // decides.
        if (!CashDeskDrawMode(CashdeskDrawTerminalId, SqlTrx, out _ret_val))
        {
          return false;
        }

        // A DrawTicket with no played amount and the won amount is written only under EGM. Other
        // modes write nothing and still succeed.
        if (CashDeskDraw.CreateAccountMovement() && _ret_val == LegacyCashDeskDraw.RelatedDeviceDrawMode.EGM)
        {
          // Compensation (Round N): Cash in with reward
          AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.DrawTicket, IniBalance.TotalBalance, 0, WonAmount, FinBalance.TotalBalance, "", CashdeskDrawTerminalId, CashdeskDrawTerminalName);
        }
        return true;
      }
      catch (Exception _ex)
      {
        // Logged, after which the method returns false.
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Records one draw in the draw terminal's statistics. The played amount is the participation,
    /// the won count is always 1, and the won amount is NR plus RE.
    /// </summary>
    public static Boolean UpdateTerminalStatsAndInsertTerminalGame(SqlTransaction SqlTrx, CashDeskDraw Draw, out String Draw_terminal_name)
    {
      // The name lookup must succeed. Its value is returned through Draw_terminal_name and used as
      // the statistics' terminal name.
      if (!Cashier.CashDeskDrawGetTerminalName(SqlTrx, Draw.DrawTerminalId, out Draw_terminal_name))
      {
        return false;
      }

      TerminalStats _terminal_stats = new TerminalStats();
      _terminal_stats.TerminalId = (Int32)Draw.DrawTerminalId;
      _terminal_stats.TerminalName = Draw_terminal_name;
      //Let the cashier implementation use the related game
      _terminal_stats.GameId = Cashier.GetCashierDrawGame(SqlTrx);
      _terminal_stats.LastPlayedAmount = Draw.Result.m_participation_amount;
      // A won count of 1 is recorded for losers too.
      _terminal_stats.LastWonCount = 1;
      _terminal_stats.LastWonAmount = Draw.Result.m_nr_awarded + Draw.Result.m_re_awarded;

      // A failed statistics update stops before the game translation insert.
      if (!_terminal_stats.UpdateTerminalStats(SqlTrx))
      {
        return false;
      }
      _terminal_stats.InsertTerminalGameTranslation(SqlTrx);

      return true;
    }

    /// <summary>
    /// Updates the draw terminal's statistics, then writes an EndCardSession. It has no played
    /// amount, TotalPrize as the won amount, and the two totals from the caller as initial and
    /// final balances.
    /// </summary>
    private static Boolean CashDeskDrawTablet_EndCardSession(Int64 OperationId, CashDeskDraw Draw, RechargeInputParameters InputParameters, AccountMovementsTable AccountMovements,
                                                             Currency TotalPrize, Currency InitialTotalBalance, Currency FinTotalBalance, SqlTransaction SqlTrx)
    {
      String _draw_terminal_name;

      try
      {
        // The draw terminal's name from the statistics step labels the movement.
        if (!UpdateTerminalStatsAndInsertTerminalGame(SqlTrx, Draw, out _draw_terminal_name))
        {
          return false;
        }

        AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.EndCardSession
                                         , InitialTotalBalance.Decimal, 0, TotalPrize.Decimal
                                         , FinTotalBalance.Decimal, "", (Int32)Draw.DrawTerminalId, _draw_terminal_name);

        return true;
      }
      catch (Exception _ex)
      {
        // Logged, after which the method returns false.
        Log.Exception(_ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: starts "ConditionallyCashDeskDraw" process
    //    - INPUT:
    //             - OperationId
    //             - InputParameters
    //             - RedeemableAmountToAdd
    //             - Promotions
    //             - AccountMovements
    //             - CashierMovements
    //             - SqlTrx
    //             - SplitA
    //             - SplitB
    //             - ProvisioningTax
    //             - NR2
    //             - AccountPromotion
    //             - GameId
    //
    //    - OUTPUT:
    //             - OutputParameters
    //             - PlaySessionId
    //
    // RETURNS : isCorrect
    //
    // NOTES:
    //
    public static Boolean ConditionallyCashDeskDraw(Int64 OperationId, RechargeInputParameters InputParameters
                                                    , Currency RedeemableAmountToAdd, DataTable Promotions
                                                    , AccountMovementsTable AccountMovements
                                                    , CashierMovementsTable CashierMovements
                                                    , SqlTransaction SqlTrx
                                                    , Currency SplitA, Currency SplitB, Currency ProvisioningTax, Currency NR2
                                                    , AccountPromotion AccountPromotion, Int64 GameId
                                                    , out RechargeOutputParameters OutputParameters, out Int64 PlaySessionId)
    {
      String _cashdesk_draw_terminal_name;
      Int32 _cashdesk_terminal_id;
      CashDeskDraw _cashdesk_draw;
      PROMOTION_TYPE _promo_nre_or_tjp;
      PROMOTION_TYPE _promo_re;
      AccountPromotion _promo;
      Boolean _cashdesk_is_enabled_promobox;
      Int64 _play_session_id;

      Boolean _is_terminal_draw = false;
      Boolean _is_player_session = false;

      _cashdesk_terminal_id = 0;
      _cashdesk_draw_terminal_name = null;
      _play_session_id = 0;

      _is_terminal_draw = false;
      _is_player_session = false;

      Boolean _is_win0 = false;
      _cashdesk_draw = null;

      _promo_nre_or_tjp = PROMOTION_TYPE.NONE;
      _promo_re = PROMOTION_TYPE.NONE;

      MultiPromos.AccountBalance _charge_draw;
      MultiPromos.AccountBalance _cargeDrawToSubstract;
      MultiPromos.AccountBalance _play_session_init_balance;
      MultiPromos.AccountBalance _final_balance;
      MultiPromos.AccountBalance _ini_account_balance;
      PlaySessionId = 0;

      Currency _re_awarded;
      Boolean _no_winner;

      _re_awarded = 0;
      _no_winner = false;
      _play_session_init_balance = MultiPromos.AccountBalance.Zero;
      _final_balance = MultiPromos.AccountBalance.Zero;
      _ini_account_balance = null;

      _charge_draw = MultiPromos.AccountBalance.Zero;
      _cargeDrawToSubstract = MultiPromos.AccountBalance.Zero;

      // The default PromoGame is used unless GameId is above 1. SetDrawPrize_Terminal and
      // UpdateAccountBalance_AddDrawPrize use the same threshold for promo games.
      PromoGame _promogame = new PromoGame();
      if (GameId > 1)
      {
        _promogame = new PromoGame(GameId);
      }

      OutputParameters = new RechargeOutputParameters(OperationId);

      // Read once. When false, the draw is skipped and split B goes to the NO_CASHDESK_DRAWS
      // promotion.
      _cashdesk_is_enabled_promobox = IsEnabledCashDeskDraws(Convert.ToInt16(InputParameters.CashDeskDraw));

      // Check related device mode
      InputParameters.IsCashier = Cashier.CheckIsTerminalCashier(InputParameters.TerminalId, SqlTrx);
      // Looks up a GAMBLING_TABLE terminal, or the web-game or setting terminal. No match aborts
      // the recharge. The id and name found label later draw movements.
      if (!GetCashDeskDrawTerminalData(TerminalTypes.GAMBLING_TABLE, out _cashdesk_terminal_id, out _cashdesk_draw_terminal_name, InputParameters.WebGameTablet, SqlTrx))
      {
        Log.Error(String.Format("ConditionallyCashDeskDraw: GetCashDeskDrawTerminalData()."));
        return false;
      }
      // Cashier recharges are moved onto the draw terminal, so every later use of
      // InputParameters.TerminalId points to it, including the play session.
      if (InputParameters.IsCashier)
      {
        InputParameters.TerminalId = _cashdesk_terminal_id;
      }

      // Stores the related device mode in the cashier session info. DrawInRelatedDevice reads it
      // later in the charge step.
      if (!Cashier.ReadRelatedDrawMode(SqlTrx, InputParameters.TerminalId, out CashierMovements.CashierSessionInfo.RelatedDeviceDraw))
      {
        Log.Error(String.Format("ConditionallyCashDeskDraw: Cashier.ReadRelatedDrawMode()."));
        return false;
      }

      // Not cashdesk draw, no recharge
      if (!_cashdesk_is_enabled_promobox)
      {
        // Order matters here. Disabled draws take precedence over a declined draw, and the draw is
        // generated only when both checks pass.
        _promo_nre_or_tjp = PROMOTION_TYPE.CASHDESK_DRAWS_NO_CASHDESK_DRAWS;
      }
      // No participate: no recharge, no prize -> Prize coupon
      else if (InputParameters.ParticipateInCashDeskDraw == ParticipateInCashDeskDraw.NotParticipate)
      {
        _promo_nre_or_tjp = PROMOTION_TYPE.CASHDESK_DRAWS_NOT_PARTICIPATE;
      }
      // Generate Cashdesk draw (prize)
      else if (!GenerateCashdeskDraw(OperationId, InputParameters.AccountId, SplitA, SplitB, ProvisioningTax
                                    , out _cashdesk_draw, out OutputParameters.ErrorCode, out OutputParameters.ErrorMessage, InputParameters.CashDeskDraw, SqlTrx, GameId))
      {
        LegacyDrawLogic.ActionOnServerDown _action_on_server_down;

        // A failed draw falls back by configuration. EnableRecharge continues with the SEVER_DOWN
        // promotion and no draw. RechargeDisabled or an unknown value returns false.
        // OutputParameters already holds the error code and message from GenerateCashdeskDraw.
        _action_on_server_down = GetActionOnServerDown(Convert.ToInt16(InputParameters.CashDeskDraw));
        switch (_action_on_server_down)
        {
          case LegacyDrawLogic.ActionOnServerDown.EnableRecharge:
            _promo_nre_or_tjp = PROMOTION_TYPE.CASHDESK_DRAWS_SEVER_DOWN;
            break;

          case LegacyDrawLogic.ActionOnServerDown.RechargeDisabled:
          default:
            Log.Warning("ConditionallyCashDeskDraw: ActionOnServerDown.RechargeDisabled");

            return false;
        }
      }
      else
      {
        // The generated draw is tied to the recharge terminal, which for cashiers is now the draw
        // terminal.
        _cashdesk_draw.DrawTerminalId = InputParameters.TerminalId;
      }

      // Grants fallback promotions and NR2 where they apply. _is_win0 receives the Continue flag,
      // which is true only when a draw was generated.
      if (!ConditionallyCashDeskDraw_InsertPromotion(OperationId, InputParameters, _promo_nre_or_tjp
                                                    , RedeemableAmountToAdd, Promotions
                                                    , SplitB, AccountPromotion, NR2, SqlTrx, out _is_win0, out _promo))
      {
        return false;
      }

      // No draw ran, so the recharge succeeds after the fallback promotion without further draw
      // steps.
      if (!_is_win0)
      {
        return true;
      }

      // With draws enabled and Continue true the draw object must exist. This check stops before
      // the dereferences below.
      if (_cashdesk_is_enabled_promobox && _cashdesk_draw == null)
      {
        Log.Error(String.Format("ConditionallyCashDeskDraw: Draw Null"));

        return false;
      }

      // Modes are read per draw id. Sorter and RE in kind each drive the final balance step below.
      _is_terminal_draw = CashDeskDrawBusinessLogic.GetPrizeMode(_cashdesk_draw.DrawId) == PrizeMode.Sorter;
      _is_player_session = CashDeskDrawBusinessLogic.GetPrizeMode(_cashdesk_draw.DrawId) == PrizeMode.ReInKind;

      // The draw result is exposed through the output parameters, and its participation amount is
      // set below.
      OutputParameters.CashDeskDrawResult = _cashdesk_draw.Result;

      // Cost Draw. Substract inmediately from the total cash-in, is not deposit in the account
      _play_session_init_balance = GetParticipationPrice(InputParameters, SplitA, SplitB, _promogame, out _cargeDrawToSubstract);

      // Chip sale registrations skip this cashier movement. Otherwise EGM mode with
      // CreateCashierMovement adds a DECREASE_BET of the positive price.
      if (!InputParameters.ChipSaleRegister)
      {
        LegacyCashDeskDraw.RelatedDeviceDrawMode _ret_val;
        if (!CashDeskDrawMode(CashierMovements.CashierSessionInfo.TerminalId, SqlTrx, out _ret_val))
        {
          return false;
        }

        if (CashDeskDraw.CreateCashierMovement() && _ret_val == LegacyCashDeskDraw.RelatedDeviceDrawMode.EGM)
        {
          // Insert cashier movement
          // Compensation (Round 0): Discount participation
          CashierMovements.Add(OperationId, CASHIER_MOVEMENT.DECREASE_BET, _play_session_init_balance.TotalBalance * -1, InputParameters.AccountId, InputParameters.ExternalTrackData);
        }
      }

      // Only the three charging modes touch the balance. Other modes write zero-amount placeholder
      // movements.
      if (CheckIfUpdateDrawPriceBalance(InputParameters))
      {
        // The reported participation is the positive charge.
        OutputParameters.CashDeskDrawResult.m_participation_amount = _play_session_init_balance.TotalBalance * -1;

        if (!CashDeskDraw.IsCashDeskDrawTabletEnabled())
        {
          // _charge_draw is passed as InitBalance, so afterwards it holds the balance before the
          // charge and becomes InitialBalance for SetFinalAccountBalance. _final_balance holds the
          // balance after the charge.
          if (!ConditionallyCashDeskDraw_UpdateBalanceLessDrawBetCost(OperationId, InputParameters, _cashdesk_draw_terminal_name, _cargeDrawToSubstract
                                                                    , SqlTrx
                                                                    , ref AccountMovements
                                                                    , ref _final_balance, ref _charge_draw, ref CashierMovements))
          {
            return false;
          }
        }
        else
        {
          MultiPromos.AccountBalance _amount_charged;
          // In the tablet path, split A is capped by the balance and RedeemableAmountToAdd is
          // recomputed. Both changes come back through ref and feed every later step.
          if (!GetAccountBalanceResult(InputParameters, ref SplitA, ref SplitB, ref RedeemableAmountToAdd
                                         , out _amount_charged
                                         , SqlTrx))
          {
            return false;
          }

          // Charges the capped split A with negatives allowed, and overwrites the reported
          // participation with the draw price.
          if (!ConditionallyCashDeskDraw_UpdateBalanceLessAmountCharged(OperationId, InputParameters, _cashdesk_draw_terminal_name, _amount_charged, _play_session_init_balance
                                                                      , SqlTrx
                                                                      , ref AccountMovements, ref _final_balance, ref _charge_draw, ref OutputParameters))
          {
            return false;
          }
        }
      }
      else
      {
        LegacyCashDeskDraw.RelatedDeviceDrawMode _ret_val;
        // Non-charging modes write zero-amount DecreaseBalance or DrawCredit movements so the
        // operation still carries a draw movement.
        if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled())
        {
          AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.DecreaseBalance, 0, 0, 0, 0);
        }
        else
        {
          if (!CashDeskDrawMode(CashierMovements.CashierSessionInfo.TerminalId, SqlTrx, out _ret_val))
          {
            return false;
          }

          if (CashDeskDraw.CreateAccountMovement() && _ret_val == LegacyCashDeskDraw.RelatedDeviceDrawMode.EGM)
          {
            // Compensation (Round 0): Discount participation
            AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.DrawCredit, 0, 0, 0, 0);
          }
        }
      }

      // Update final balance
      if (_is_terminal_draw || _is_player_session)
      {
        // RE-in-kind draws pass a zero charge, so UpdateAccountBalance_AddDrawPrize never adds a
        // price for them. Sorter draws pass the negative participation price.
        MultiPromos.AccountBalance _draw_participation = _is_player_session ? MultiPromos.AccountBalance.Zero : _play_session_init_balance;
        if (!ConditionallyCashDeskDraw_SetFinalAccountBalance(OperationId, SplitA
                                                            , InputParameters, _is_terminal_draw, _is_player_session
                                                            , RedeemableAmountToAdd, _draw_participation
                                                            , _promogame
                                                            , ref _play_session_id, ref _cashdesk_draw, ref AccountMovements
                                                            , ref _charge_draw, ref _cashdesk_draw_terminal_name
                                                            , ref _final_balance
                                                            , ref _promo, ref CashierMovements

                                                            , ref AccountPromotion, ref Promotions
                                                            , ref _ini_account_balance, ref _no_winner
                                                            , SqlTrx))
        {
          return false;
        }

        // Winners in Sorter and RE-in-kind modes end here, so the promotion assignment below runs
        // for those modes only as losers. Cash prize draws never enter this block.
        if (_no_winner)
        {
          return true;
        }
      }

      // Set promotiontypes
      if (_cashdesk_draw.Result.m_is_winner)
      {
        // Winners get PRIZECOUPON for NR and PRIZECOUPON_RE for RE. Discount or RedeemCredit
        // prizes switch NR to PRIZECOUPON_TAXES_RE, and RE-in-kind prizes switch RE to
        // CASHDESK_DRAWS_TAX_INKIND_NON_REDEEMABLE.
        _promo_nre_or_tjp = PROMOTION_TYPE.PRIZECOUPON;
        _promo_re = PROMOTION_TYPE.PRIZECOUPON_RE;
        if (_cashdesk_draw.Result.m_prize_category.m_prize_type == LegacyCashDeskDraw.PrizeType.Discount
          || _cashdesk_draw.Result.m_prize_category.m_prize_type == LegacyCashDeskDraw.PrizeType.RedeemCredit)
        {
          _promo_nre_or_tjp = PROMOTION_TYPE.PRIZECOUPON_TAXES_RE;
        }
        else if (_cashdesk_draw.Result.m_prize_category.m_prize_type == LegacyCashDeskDraw.PrizeType.ReInKind)
        {
          _promo_re = PROMOTION_TYPE.CASHDESK_DRAWS_TAX_INKIND_NON_REDEEMABLE;
        }
      }
      else if (_cashdesk_draw.Result.m_prize_category.m_prize_type != LegacyCashDeskDraw.PrizeType.Nothing)
      {
        // Losers with a prize type other than Nothing get the tax devolution types. With Nothing,
        // both types stay NONE.
        _promo_nre_or_tjp = PROMOTION_TYPE.TAXES_DEVOLUTION;
        _promo_re = PROMOTION_TYPE.TAXES_DEVOLUTION_RE;
        if (_cashdesk_draw.Result.m_prize_category.m_prize_type == LegacyCashDeskDraw.PrizeType.Discount
          || _cashdesk_draw.Result.m_prize_category.m_prize_type == LegacyCashDeskDraw.PrizeType.RedeemCredit)
        {
          _promo_nre_or_tjp = PROMOTION_TYPE.TAXES_DEVOLUTION_TJP;
        }
      }

      // NR2
      if (_cashdesk_draw.Result.m_nr_awarded > 0)
      {
        // The NR award uses the NR type chosen above. For terminal draws, the absolute charge in
        // the balance's Redeemable part is added to the granted amount.
        if (!Promotion.ReadPromotionData(SqlTrx, _promo_nre_or_tjp, out _promo))
        {
          Log.Error(String.Format("ConditionallyCashDeskDraw: Promotion.ReadPromotionData(3). OperationId {0}; AccountId: {1}"
                                , OperationId.ToString(), InputParameters.AccountId.ToString()));
          return false;
        }

        // Join if is TERMINAL_DRAW
        if (!AccountPromotion.InsertPromotionToAccount(OperationId, InputParameters.AccountId, InputParameters.AccountLevel, RedeemableAmountToAdd, 0
                                                      , true
                                                      , _cashdesk_draw.Result.m_nr_awarded + (_is_terminal_draw ? Math.Abs(_play_session_init_balance.Redeemable) : 0)
                                                      , _promo
                                                      , AccountPromotion
                                                      , Promotions))
        {
          Log.Error(String.Format("ConditionallyCashDeskDraw: AccountPromotion.InsertPromotionToAccount(4). OperationId {0}; AccountId: {1}; ChargeTerminalDraw: {2}"
                                , OperationId.ToString(), InputParameters.AccountId.ToString(), _play_session_init_balance.Redeemable.ToString()));

          return false;
        }

        // The prize taxes are read back from the first row of Promotions, with DBNull turned into
        // 0.
        _cashdesk_draw.Result.m_unr_tax1 = (Promotions.Rows[0]["ACP_PRIZE_TAX1"] == System.DBNull.Value ? 0 : (Decimal)Promotions.Rows[0]["ACP_PRIZE_TAX1"]);
        _cashdesk_draw.Result.m_unr_tax2 = (Promotions.Rows[0]["ACP_PRIZE_TAX2"] == System.DBNull.Value ? 0 : (Decimal)Promotions.Rows[0]["ACP_PRIZE_TAX2"]);
        _cashdesk_draw.Result.m_unr_tax3 = (Promotions.Rows[0]["ACP_PRIZE_TAX3"] == System.DBNull.Value ? 0 : (Decimal)Promotions.Rows[0]["ACP_PRIZE_TAX3"]);
      }

      // RE
      if (_cashdesk_draw.Result.m_re_awarded > 0)
      {
        if (!Promotion.ReadPromotionData(SqlTrx, _promo_re, out _promo))
        {
          Log.Error(String.Format("ConditionallyCashDeskDraw: Promotion.ReadPromotionData(4). OperationId {0}; AccountId: {1}"
                                , OperationId.ToString(), InputParameters.AccountId.ToString()));
          return false;
        }

        // The RE promotion amount defaults to RE awarded. Winners in cash prize or Sorter mode use
        // the RE gross instead.
        _re_awarded = _cashdesk_draw.Result.m_re_awarded;

        // (Cash Prize or Terminal draw) and winner
        if ((GetPrizeMode(_cashdesk_draw.DrawId) == PrizeMode.CashPrize || _is_terminal_draw) && _cashdesk_draw.Result.m_is_winner)
        {
          _re_awarded = _cashdesk_draw.Result.m_re_gross;
        }

        if (!AccountPromotion.InsertPromotionToAccount(OperationId, InputParameters.AccountId, InputParameters.AccountLevel, RedeemableAmountToAdd, 0
                                                      , true
                                                      , _re_awarded
                                                      , _promo
                                                      , AccountPromotion
                                                      , Promotions))
        {
          Log.Error(String.Format("ConditionallyCashDeskDraw: AccountPromotion.InsertPromotionToAccount(5). OperationId {0}; AccountId: {1}; AmountAwarded: {2}"
                                , OperationId.ToString(), InputParameters.AccountId.ToString(), _re_awarded.ToString()));
          return false;
        }
      }

      // Sorter draws reaching this point are losers. They close with a zero-amount movement at the
      // rebuilt initial balance, which SetFinalAccountBalance always sets for them.
      if (_is_terminal_draw)
      {
        if (!WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled())
        {
          LegacyCashDeskDraw.RelatedDeviceDrawMode _ret_val;
          if (!CashDeskDrawMode(CashierMovements.CashierSessionInfo.TerminalId, SqlTrx, out _ret_val))
          {
            return false;
          }

          // Without terminal draws, a DrawTicket is written only under EGM with account movements
          // on. With terminal draws, an EndCardSession is written, labeled with the recharge
          // terminal's name or blank when the lookup fails.
          if (CashDeskDraw.CreateAccountMovement() && _ret_val == LegacyCashDeskDraw.RelatedDeviceDrawMode.EGM)
          {
            AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.DrawTicket, _ini_account_balance.TotalBalance, 0
                                            , 0, _ini_account_balance.TotalBalance, "", _cashdesk_terminal_id, _cashdesk_draw_terminal_name);
          }
        }
        else
        {
          if (WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled() && !WELVOLIA.CommonA.Misc.GetTerminalName(InputParameters.TerminalId, out _cashdesk_draw_terminal_name, SqlTrx))
          {
            _cashdesk_draw_terminal_name = "";
          }

          AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.EndCardSession, _ini_account_balance.TotalBalance, 0
                                          , 0, _ini_account_balance.TotalBalance, "", InputParameters.TerminalId, _cashdesk_draw_terminal_name);
        }
      }

      // Every path reaching this point succeeds; all failures returned false earlier.
      return true;
    } // ConditionallyCashDeskDraw

    /// <summary>
    /// Reads the balance, then applies DrawPrice in a second update; the callers pass a negative
    /// amount. InitBalance and FinalBalance report the two states.
    /// </summary>
    private static Boolean UpdateAccountBalance_SubstractDrawPrice(ENUM_DRAW_CONFIGURATION CashDeskDraw, Int64 AccountId, MultiPromos.AccountBalance DrawPrice, out MultiPromos.AccountBalance InitBalance, out MultiPromos.AccountBalance FinalBalance, Boolean AllowNegativeCredits, SqlTransaction SqlTrx)
    {
      InitBalance = MultiPromos.AccountBalance.Zero;
      FinalBalance = MultiPromos.AccountBalance.Zero;

      // Get balance
      if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(AccountId, MultiPromos.AccountBalance.Zero, out InitBalance, SqlTrx))
      {
        Log.Error(String.Format("Error on UpdateAccountBalance_SubstractDrawPrice: MultiPromos.Trx_UpdateAccountBalance(1). AccountId: {0}; BalanceRedeem: {1} BalanceToAdd: {2}"
        , AccountId.ToString()
        , InitBalance.TotalRedeemable, MultiPromos.AccountBalance.Zero.ToString()));

        return false;
      }

      // Charge draw
      if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(AccountId, DrawPrice, AllowNegativeCredits, out FinalBalance, SqlTrx))
      {
        // The second update fails when the charge is not allowed, such as a shortfall without
        // AllowNegativeCredits. FinalBalance then keeps whatever that failed call left.
        Log.Error("Error on UpdateAccountBalance_SubstractDrawPrice: Insufficient credit.");
        Log.Error(String.Format("ConditionallyCashDeskDraw: MultiPromos.Trx_UpdateAccountBalance(2). AccountId: {0}; BalanceRedeem: {1} BalanceToAdd: {2}"
        , AccountId.ToString()
        , FinalBalance.TotalRedeemable, DrawPrice.TotalBalance.ToString()));

        return false;
      }

      return true;
    } // UpdateAccountBalance_SubstractDrawPrice

    private static Boolean UpdateAccountBalance_AddDrawPrize(ENUM_DRAW_CONFIGURATION CashDeskDraw, Int64 GameId, Int64 AccountId, MultiPromos.AccountBalance DrawPrize, MultiPromos.AccountBalance DrawPrice, ref MultiPromos.AccountBalance InitBalance, out MultiPromos.AccountBalance FinalBalance, out Decimal PointsBalance, SqlTransaction SqlTrx)
    {
      FinalBalance = MultiPromos.AccountBalance.Zero;
      PointsBalance = 0;
      // Promo-game Sorter draws change no database balance here. InitBalance takes the price and
      // FinalBalance adds the prize, both in memory. Example: initial 100, price −5 and prize 20
      // give InitBalance 95 and FinalBalance 115.
      if (IsTerminalDraw(CashDeskDraw) && GameId > 1)
      {
        InitBalance = InitBalance + DrawPrice;
        FinalBalance = InitBalance + DrawPrize;
        return true;
      }
      MultiPromos.AccountBalance _balance_to_add;
      // With promo games on, only the prize is added. With them off, the negative price is added
      // as well. This matches GetParticipationPrice, which leaves nothing to substract up front
      // for non-promo Sorter draws in that case.
      if (WELVOLIA.CommonA.Misc.IsPromoGamesEnabled())
      {
        _balance_to_add = DrawPrize;
      }
      else
      {
        _balance_to_add = DrawPrize + DrawPrice;
      }
      if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(AccountId, _balance_to_add, 0, out FinalBalance, out PointsBalance, SqlTrx))
      {
        Log.Error(String.Format("ConditionallyCashDeskDraw: MultiPromos.Trx_UpdateAccountBalance(3). AccountId: {0}; BalanceRedeem: {1} BalanceToAdd: {2}"
                              , AccountId.ToString(), FinalBalance.TotalRedeemable, _balance_to_add.TotalBalance.ToString()));

        return false;
      }

      return true;
    } // UpdateAccountBalance_AddDrawPrize

    /// <summary>
    /// Lowers AC_INITIAL_CASH_IN by split B for one account inside SqlTrx. It returns true only
    /// when exactly one row changed, so an unknown account gives false.
    /// </summary>
    private static Boolean Trx_DecreaseInitialCashInBySplitB(Int64 AccountId, Currency SplitB, SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   ACCOUNTS                                            ");
        _sb.AppendLine("   SET   AC_INITIAL_CASH_IN = AC_INITIAL_CASH_IN - @pSplitB  ");
        _sb.AppendLine(" WHERE   AC_ACCOUNT_ID      = @pAccountId                    ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pSplitB", SqlDbType.Money).Value = (Decimal)SplitB;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          if (_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (SqlException _ex)
      {
        // Only SqlException is caught and logged here. Any other exception reaches the caller.
        Log.Exception(_ex);

        return false;
      }

      return false;
    } // Trx_DecreaseInitialCashInBySplitB

    #endregion

    #region Private Methods
    #region "External CashDeskDraw"

    //------------------------------------------------------------------------------
    // PURPOSE : Determines the use of an external DB cashdesk for drawing
    //
    // PARAMS:
    //    - INPUT: Draw Parameters
    //
    // RETURNS: true if the use of an external database for the cashdesk draw is enabled:
    //          false: otherwise
    //
    // NOTES:
    private static Boolean ExternalCashDeskDraw(Parameters CashierDraw, Int16 CashDeskId)
    {
      String _postfij;

      _postfij = GetCashDeskPostfij(CashDeskId);

      // With no server address configured there is no external draw, and the method returns false.
      if (String.IsNullOrEmpty(GeneralParam.GetString("CashDesk.Draw" + _postfij, "ServerAddress1")) &&
           String.IsNullOrEmpty(GeneralParam.GetString("CashDesk.Draw" + _postfij, "ServerAddress2")))
      {
        // do nothing
        return false;
      }
      // Otherwise the result of ConnectToWS decides.
      return ConnectToWS(CashierDraw);
    }  // ExternalCashDeskDraw

    private static Boolean ConnectToWS(Parameters CashierDraw)
    {
      Log.Warning("CashDeskDrawBusinessLogic.ConnectToWS - Not Implemented!!!!!");

      return false;
    }  // ConnectToWS

    //------------------------------------------------------------------------------
    // PURPOSE : Save draw to external database
    //
    //  PARAMS :
    //      - INPUT :
    //          - ConnectionString
    //          - Draw
    //
    // RETURNS :
    //      - Boolean: true if inserted draw to external database. false otherwise
    //
    // NOTES :
    private static Boolean SaveDrawToExternalDataBase(String ConnectionString, CashDeskDraw Draw)
    {
      try 
      {       
        // Opens its own connection and transaction. The transaction is committed only when
        // SaveDraw succeeds; disposing it without a commit rolls it back.
        using (SqlConnection _sql_conn = new SqlConnection(ConnectionString))
        {
          _sql_conn.Open();
          using (SqlTransaction _sql_trx = _sql_conn.BeginTransaction())
          {
            if (!SaveDraw(Draw, _sql_trx))
            {
              return false;
            }

            _sql_trx.Commit();

            return true;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }  //SaveDrawToExternalDataBase
    #endregion

    #region "Cashdesk DrawGenerator"

    public static Boolean SaveDraw(CashDeskDraw Draw, SqlTransaction SqlTrx)
    {
      Int64 _draw_sequence_number;
      PrizeMode _prize_mode;
      Int64 _sorter_terminal_id;

      // Prize mode and sorter terminal are resolved from the draw id before the insert is built.
      _prize_mode = GetPrizeMode(Draw.DrawId);
      _sorter_terminal_id = GetSorterTerminalID(Draw.DrawId, SqlTrx);

      try
      {
        // A draw id of 0 gets a new one: the sequence value times 1000, plus the site identifier
        // modulo 1000. Example: sequence 57 and site 1234 give 57234. An id already set is kept.
        if (Draw.Result.m_draw_id == 0)
        {
          if (!Sequences.GetValue(SqlTrx, SequenceId.CashDeskDrawId, out _draw_sequence_number))
            return false;

          Draw.Result.m_draw_id = (_draw_sequence_number * 1000) + GeneralParam.GetInt32("Site", "Identifier", 0) % 1000;
        }

        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine(" INSERT INTO   CASHDESK_DRAWS     ");
        _sb.AppendLine("             ( CD_SITE_ID         ");
        _sb.AppendLine("             , CD_DRAW_ID         ");
        _sb.AppendLine("             , CD_OPERATION_ID    ");
        _sb.AppendLine("             , CD_ACCOUNT_ID      ");
        _sb.AppendLine("             , CD_DRAW_DATETIME   ");
        _sb.AppendLine("             , CD_COMBINATION_BET ");
        _sb.AppendLine("             , CD_COMBINATION_WON ");
        _sb.AppendLine("             , CD_NR_BET          ");
        _sb.AppendLine("             , CD_NR_WON          ");
        _sb.AppendLine("             , CD_RE_BET          ");
        _sb.AppendLine("             , CD_RE_WON          ");
        _sb.AppendLine("             , CD_PRIZE_ID        ");
        _sb.AppendLine("             , CD_UPLOAD_TO_EXT_DB");
        _sb.AppendLine("             , CD_TERMINAL        ");
        _sb.AppendLine("             , CD_SESSION_ID)     ");
        _sb.AppendLine("      VALUES                      ");
        _sb.AppendLine("             ( @pSiteId           ");
        _sb.AppendLine("             , @pDrawId      ");
        _sb.AppendLine("             , @pOperationId      ");
        _sb.AppendLine("             , @pAccountId        ");
        _sb.AppendLine("             , @pDrawDateTime     ");
        _sb.AppendLine("             , @pCombinationBet   ");
        _sb.AppendLine("             , @pCombinationWon   ");
        _sb.AppendLine("             , @pNrBet            ");
        _sb.AppendLine("             , @pNrWon            ");
        _sb.AppendLine("             , @pReBet            ");
        _sb.AppendLine("             , @pReWon            ");
        _sb.AppendLine("             , @pPrizeId          ");
        _sb.AppendLine("             , @pUploadToExtDB    ");
        _sb.AppendLine("             , @pTerminal         ");
        _sb.AppendLine("             , @pSessionId)       ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = Draw.Result.m_draw_id;
          _sql_cmd.Parameters.Add("@pSiteId", SqlDbType.Int).Value = Draw.Parameters.m_site_id;
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = Draw.Parameters.m_operation_id;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Draw.Parameters.m_account_id;
          _sql_cmd.Parameters.Add("@pDrawDateTime", SqlDbType.DateTime).Value = Draw.Result.m_date_draw;
          _sql_cmd.Parameters.Add("@pCombinationBet", SqlDbType.NVarChar).Value = Draw.Result.FormatBetNumbers();
          _sql_cmd.Parameters.Add("@pCombinationWon", SqlDbType.NVarChar).Value = Draw.Result.FormatWinningCombination();

          // Bet fields are reset and rebuilt from the prize mode before being written. SaveDraw
          // therefore also changes Draw.Parameters, including m_bet_amount in Sorter and
          // RE-in-kind modes.
          Draw.Parameters.m_re_bet = 0;
          Draw.Parameters.m_nr_bet = 0;
          Draw.Parameters.m_points_bet = 0;

          SetDrawPrizeBet(Draw);

          _sql_cmd.Parameters.Add("@pReBet", SqlDbType.Money).Value = Draw.Parameters.m_re_bet.SqlMoney;
          _sql_cmd.Parameters.Add("@pNrBet", SqlDbType.Money).Value = Draw.Parameters.m_nr_bet.SqlMoney;
          if (_sorter_terminal_id == 0)
          {
            _sql_cmd.Parameters.Add("@pTerminal", SqlDbType.Int).Value = _sorter_terminal_id;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pTerminal", SqlDbType.Int).Value = DBNull.Value;
          }
          // The session is left NULL. Trx_UpdateCashDeskDraw later sets CD_TERMINAL and
          // CD_SESSION_ID.
          _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.Money).Value = System.DBNull.Value;

          // The External DataBase is where the operation will be stored in cashier database
          if (GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(Draw.DrawId), "IsCashDeskDraw"))
          {
            // Draws flagged IsCashDeskDraw store NULL. Others store a generation status:
            // RemotingError when a remote server is configured, DatabaseError when only a
            // connection string is set, and ServerOffLine otherwise.
            _sql_cmd.Parameters.Add("@pUploadToExtDB", SqlDbType.Bit).Value = DBNull.Value;
          }
          else
          {
            LegacyDrawLogic.DrawGenerationStatus _generation_status;

            _generation_status = LegacyDrawLogic.DrawGenerationStatus.ServerOffLine;
            String _postfij = GetCashDeskPostfij(Draw.DrawId);
            if (!GeneralParam.GetBoolean("CashDesk.Draw" + _postfij, "LocalServer")
                && (!String.IsNullOrEmpty(GeneralParam.GetString("CashDesk.Draw" + _postfij, "ServerAddress1")) ||
                    !String.IsNullOrEmpty(GeneralParam.GetString("CashDesk.Draw" + _postfij, "ServerAddress2"))))
            {
              _generation_status = LegacyDrawLogic.DrawGenerationStatus.RemotingError;
            }
            else if (!String.IsNullOrEmpty(GeneralParam.GetString("CashDesk.Draw" + _postfij, "ServerBDConnectionString")))
            {
              _generation_status = LegacyDrawLogic.DrawGenerationStatus.DatabaseError;
            }

            _sql_cmd.Parameters.Add("@pUploadToExtDB", SqlDbType.Int).Value = (Int32)_generation_status;
          }

          // Winners store their prize id and amounts. In Sorter mode, the game's calculated price
          // is first added to NR or RE according to its return units. This changes Draw.Result, so
          // callers later see the larger awards.
          if (Draw.Result.m_is_winner)
          {
            _sql_cmd.Parameters.Add("@pPrizeId", SqlDbType.Int).Value = Draw.Result.m_prize_category.m_prize_id;
            if (_prize_mode == PrizeMode.Sorter)
            {
              if (Draw.Parameters.m_game != null
                && Draw.Parameters.m_game.ReturnPriceUnits != ACCOUNT_PROMO_CREDIT_TYPE.RE_Restricted)
              {
                // Any return unit other than RE_Restricted goes to NR.
                Draw.Result.m_nr_awarded = Draw.Result.m_nr_awarded + Draw.Parameters.m_game.TotalPriceCalculated;
              }
              else if (Draw.Parameters.m_game != null)
              {
                Draw.Result.m_re_awarded = Draw.Result.m_re_awarded + Draw.Parameters.m_game.TotalPriceCalculated;
              }

              _sql_cmd.Parameters.Add("@pReWon", SqlDbType.Money).Value = Draw.Result.m_re_awarded.SqlMoney;
            }
            else
            {
              _sql_cmd.Parameters.Add("@pReWon", SqlDbType.Money).Value = Draw.Result.m_re_awarded.SqlMoney;
            }
            _sql_cmd.Parameters.Add("@pNrWon", SqlDbType.Money).Value = Draw.Result.m_nr_awarded.SqlMoney;
          }
          else
          {
            // Losers store the non-winner prize id and zero winnings.
            _sql_cmd.Parameters.Add("@pPrizeId", SqlDbType.Int).Value = PrizeCategory.NON_WINNER_PRIZE_ID;
            _sql_cmd.Parameters.Add("@pReWon", SqlDbType.Money).Value = 0;
            _sql_cmd.Parameters.Add("@pNrWon", SqlDbType.Money).Value = 0;
          }

          // Success requires exactly one inserted row. Any exception is logged and gives false.
          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // SaveDraw

    //------------------------------------------------------------------------------
    // PURPOSE: Sets the Draw Prize value of the member bet depending on the promo mode set
    //
    //  PARAMS:
    //      - INPUT:
    //          - Draw       
    //
    // RETURNS: Set m_re_bet and m_nr_bet
    //                         
    // NOTES:
    //
    private static void SetDrawPrizeBet(CashDeskDraw Draw)
    {
      // The mode is read through m_cash_desk_id. CashPrize prices the RE bet at
      // ParticipationPrice. Sorter and RE in kind go through SetDrawPrize_Terminal. Any other mode
      // bets the current bet amount as RE.
      switch (GetPrizeMode(Draw.Parameters.m_cash_desk_id))
      {
        case PrizeMode.CashPrize:
          SetDrawPrize_CashPrize(Draw);
          break;
        case PrizeMode.Sorter:
          SetDrawPrize_Terminal(Draw);
          break;
        case PrizeMode.ReInKind:
          SetDrawPrize_Terminal(Draw);
          break;
        default:
          Draw.Parameters.m_re_bet = Draw.Parameters.m_bet_amount;
          break;
      }
    } //SetDrawPrizeBet

    //------------------------------------------------------------------------------
    // PURPOSE: Sets the CashPrize Draw Prize value of the member bet
    //
    //  PARAMS:
    //      - INPUT:
    //          - Draw       
    //
    // RETURNS: Set m_re_bet and m_nr_bet
    //                         
    // NOTES:
    //
    private static void SetDrawPrize_CashPrize(CashDeskDraw Draw)
    {
      // Only RE is set; NR stays at the 0 that SaveDraw assigned before this call.
      Draw.Parameters.m_re_bet = GetParticipationPrice(Draw.Parameters.m_cash_desk_id);
    } //SetDrawPrize_CashPrize


    //------------------------------------------------------------------------------
    // PURPOSE: Sets the Terminal Draw Prize value of the member bet
    //
    //  PARAMS:
    //      - INPUT:
    //          - Draw       
    //
    // RETURNS: Set m_re_bet and m_nr_bet
    //                         
    // NOTES:
    //
    private static void SetDrawPrize_Terminal(CashDeskDraw Draw)
    {
      // Game ids above 1 take the game's price. Other draws use the welcome draw rules.
      if(Draw.GameId > 1)
      {
        SetDrawPrize_GameId(Draw);
      }
      else
      {
        SetDrawPrize_WelcomeDraw(Draw);
      }
    } //SetDrawPrize_Terminal

    private static void SetDrawPrize_GameId(CashDeskDraw Draw)
    {
      Draw.Parameters.m_re_bet = 0;
      Draw.Parameters.m_nr_bet = 0;
      Draw.Parameters.m_points_bet = 0;
      // The game price becomes the bet. It is rounded to cents into RE for RE_Restricted units and
      // into NR otherwise.
      Draw.Parameters.m_bet_amount = Draw.Parameters.m_game.Price;
      ACCOUNT_PROMO_CREDIT_TYPE _creditType = Draw.Parameters.m_game.PriceUnits;
      if (_creditType == ACCOUNT_PROMO_CREDIT_TYPE.RE_Restricted)
      {
        Draw.Parameters.m_re_bet = Math.Round((Decimal)Draw.Parameters.m_bet_amount, 2);
      }
      else
      {
        Draw.Parameters.m_nr_bet = Math.Round((Decimal)Draw.Parameters.m_bet_amount, 2);
      }
    }

    private static void SetDrawPrize_WelcomeDraw(CashDeskDraw Draw)
    {
      Decimal _max_amount;

      PrizeMode _prize_mode = GetPrizeMode(Draw.Parameters.m_cash_desk_id);
      // RE in kind bets the flat participation price. Other modes take the percentage of the
      // current bet amount, capped by the maximum. Example: bet 200 at 5% with maximum 8 gives 8.
      // The result always goes to RE.
      if (_prize_mode == PrizeMode.ReInKind)
      {
        Draw.Parameters.m_bet_amount = GetParticipationPrice(Draw.DrawId);
      }
      else
      {
        // Get apply gameplays in % and get limit from MaxParticipationPrice
        _max_amount = GetMaxParticipationPrice(Draw.DrawId);
        Draw.Parameters.m_bet_amount = Math.Min(GetParticipationPrice(Draw.DrawId) / 100 * Draw.Parameters.m_bet_amount.Decimal, _max_amount);
      }
      Draw.Parameters.m_re_bet = Draw.Parameters.m_bet_amount;
    } // SetDrawPrize_WelcomeDraw

    //------------------------------------------------------------------------------
    // PURPOSE: Calculates the Cash desk Draw Prize with the correspondent probability
    //
    //  PARAMS:
    //      - INPUT:
    //          - SplitA       
    //          - SplitB
    //          - TaxProvisions
    //          - PrizeCategories
    //          - CashDeskId
    //          - DrawId
    //
    //      - OUTPUT:
    //          - PrizeCategory
    //          - RE
    //          - NR
    //          - ReGross
    //
    // RETURNS:
    //      - isCorrect
    //
    // NOTES:
    //
    public static Boolean CalculateCashDeskDrawPrize(Currency SplitA, Currency SplitB, Currency TaxProvisions, List<SinglePrizeCategory> PrizeCategories
                                                     , Int16 CashDeskId, Int16 DrawId
                                                     , out SinglePrizeCategory PrizeCategory, out Currency RE, out Currency NR, out Currency ReGross)
    {
      Currency _prize;
      Currency _gross;
      Currency _tax1;
      Currency _tax2;
      Currency _tax3;
      Decimal _max_amount;

      // Outputs start at 0 with a Nothing category. An empty category list returns these with
      // false.
      RE = 0;
      NR = 0;
      ReGross = 0;

      PrizeCategory = new SinglePrizeCategory(0, 0, 0, 0, LegacyCashDeskDraw.PrizeType.Nothing, false);
      ProbabilityDraws _probability_draw;
      Decimal _bet;

      _bet = 0;

      if (PrizeCategories.Count == 0)
      {
        Log.Error("PrizeCategories is empty.");
        return false;
      }
      _probability_draw = new ProbabilityDraws(PrizeCategories);
      // The category comes from ProbabilityDraws.Draw over the configured categories.
      PrizeCategory = _probability_draw.Draw();

      //if Cash prize  , get the Participation price by the range price
      if (GetPrizeMode(CashDeskId) == PrizeMode.CashPrize)
      {
        // In cash prize mode, the bet is the range-aware participation price, with A + B as the
        // amount.
        _bet = GetParticipationPriceWithRangePrice(SplitA, SplitB, CashDeskId, SplitA + SplitB);
      }

      // Get bet when setting prize in terminal win
      if (GetPrizeMode(CashDeskId) == PrizeMode.Sorter
          || GetPrizeMode(CashDeskId) == PrizeMode.ReInKind)
      {
        // In RE-in-kind mode the bet is the flat price. In Sorter mode it is a percentage of split
        // A capped by the maximum, as in SetDrawPrize_WelcomeDraw.
        switch (GetPrizeMode(CashDeskId))
        {
          case PrizeMode.ReInKind:
            _bet = GetParticipationPrice(DrawId);
            break;

          default:
            // Get apply gameplays in % and get limit from MaxParticipationPrice
            _max_amount = GetMaxParticipationPrice(DrawId);
            _bet = Math.Min(GetParticipationPrice(DrawId) / 100 * SplitA.Decimal, _max_amount);
            break;
        }
      }

      // Prize = fixed + split B + bet + (A + B + tax provisions) × percent / 100, rounded to
      // cents. Example: fixed 5, B 10, bet 2, A 100, provisions 0 and percent 10 give 28. Split B
      // and the bet are part of every prize, even for a category with zero fixed and percent.
      _prize = Math.Round(PrizeCategory.m_fixed + SplitB + _bet + (SplitA + SplitB + TaxProvisions) * PrizeCategory.m_percent / 100, 2, MidpointRounding.AwayFromZero);

      switch (PrizeCategory.m_credit_type)
      {
        case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
        case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
        case ACCOUNT_PROMO_CREDIT_TYPE.Points:
        case ACCOUNT_PROMO_CREDIT_TYPE.Voucher:
        case ACCOUNT_PROMO_CREDIT_TYPE.OnlyRedeem:
          // Negative results become 0. Only Discount prizes are grossed up for taxes; other NR
          // types keep the plain prize.
          NR = Math.Max(_prize, 0);
          if (PrizeCategory.m_prize_type == LegacyCashDeskDraw.PrizeType.Discount)
          {
            if (!AddPrizeUNR(true, NR, out _gross, out _tax1, out _tax2, out _tax3))
            {
              return false;
            }
            NR = _gross;
            _tax1 = _tax1 + _tax2 + _tax3;
            // When the total taxes on the gross exceed split A, the NR prize drops to 0 and a
            // warning is logged, but the method still succeeds.
            if (_tax1 > SplitA)
            {
              NR = 0;
              Log.Warning("UNR Taxes on Gross are greater than SplitA, SplitA: " + SplitA.ToString() + ", Gross: " + _gross.ToString() + ", Taxes: " + _tax1.ToString());
            }
          }
          return true;

        case ACCOUNT_PROMO_CREDIT_TYPE.Credit:
          // Credit prizes are always grossed up through AddPrizeUNR, and taxes above split A set
          // RE to 0.
          RE = Math.Max(_prize, 0);
          if (!AddPrizeUNR(true, RE, out _gross, out _tax1, out _tax2, out _tax3))
          {
            return false;
          }
          RE = _gross;
          _tax1 = _tax1 + _tax2 + _tax3;
          if (_tax1 > SplitA)
          {
            RE = 0;
            Log.Warning("RE Taxes on Gross are greater than SplitA, SplitA: " + SplitA.ToString() + ", Gross: " + _gross.ToString() + ", Taxes: " + _tax1.ToString());
          }
          return true;

        case ACCOUNT_PROMO_CREDIT_TYPE.RE_Restricted:
          // Only cash prize mode computes a gross. RE keeps the net prize, and ReGross receives
          // the gross from AddPrizeCashPrize. Other modes return the plain prize as RE, with
          // ReGross left at 0.
          if (GetPrizeMode(CashDeskId) == PrizeMode.CashPrize)
          {
            RE = Math.Max(_prize, 0);
            if (!AddPrizeCashPrize(true, RE, out _gross, out _tax1, out _tax2, out _tax3))
            {
              return false;
            }
            ReGross = _gross;
            _tax1 = _tax1 + _tax2 + _tax3;
            if (_tax1 > SplitA)
            {
              // RE is set to 0 here, but ReGross keeps the gross.
              RE = 0;
              Log.Warning("RE Taxes on Gross are greater than SplitA, SplitA: " + SplitA.ToString() + ", Gross: " + _gross.ToString() + ", Taxes: " + _tax1.ToString());
            }
          }
          else
          {
            RE = Math.Max(_prize, 0);
          }
          return true;

        case ACCOUNT_PROMO_CREDIT_TYPE.NONE:
          // A category with no credit type succeeds with zero awards.
          return true;

        default:
          // Unknown credit types fail, while PrizeCategory still holds the drawn category.
          Log.Error("PrizeCategory Unknown CreditType: " + PrizeCategory.m_credit_type);

          return false;
      }
    } // CalculateCashDeskDrawPrize

    //------------------------------------------------------------------------------
    // PURPOSE: Validate the draw configuration
    //
    //  PARAMS:
    //      - INPUT:
    //          - CashDeskDraw
    //
    //      - OUTPUT:
    //          - ErrorMessage
    //
    // RETURNS:
    //      - true if the configuration is correct; false otherwise
    //
    // NOTES:
    //
    public static Boolean ValidateCashDeskDrawConfiguration(CashDeskDraw CashDeskDraw, out String ErrorMessage)
    {
      Decimal _total_probability;

      ErrorMessage = "";

      // The keno setup must satisfy total balls > extracted > participant balls > 0. For example,
      // 80, 20 and 10 pass, while 20 extracted out of 20 fails.
      if (CashDeskDraw.Parameters.total_balls_number <= CashDeskDraw.Parameters.balls_extracted
        || CashDeskDraw.Parameters.balls_extracted <= CashDeskDraw.Parameters.balls_of_participant
        || CashDeskDraw.Parameters.balls_of_participant <= 0)
      {
        ErrorMessage = Resource.String("STR_CASHDESK_DRAW_ERROR_MSG_01");
        Log.Error("ValidateCashDeskDrawConfiguration. Wrong Draw Configuration: wrong Keno configuration");

        return false;
      }

      if (CashDeskDraw.Parameters.m_winner_prizes.Count == 0)
      {
        ErrorMessage = Resource.String("STR_CASHDESK_DRAW_ERROR_MSG_02");
        Log.Error("ValidateCashDeskDrawConfiguration. Wrong Draw Configuration: winner prizes not defined");

        return false;
      }

      // Loser categories are required only while the loser promotion is enabled for this draw id.
      if (CashDeskDraw.Parameters.m_loser_prizes.Count == 0 && IsLoserPromotionEnabled(CashDeskDraw.DrawId))
      {
        ErrorMessage = Resource.String("STR_CASHDESK_DRAW_ERROR_MSG_03");
        Log.Error("ValidateCashDeskDrawConfiguration. Wrong Draw Configuration: loser prizes not defined");

        return false;
      }

      // Winner and loser probabilities together must round to 100.
      _total_probability = 0;

      foreach (SinglePrizeCategory _winner_prize in CashDeskDraw.Parameters.m_winner_prizes)
      {
        _total_probability += _winner_prize.m_percent_probability;
      }

      foreach (SinglePrizeCategory _loser_prize in CashDeskDraw.Parameters.m_loser_prizes)
      {
        _total_probability += _loser_prize.m_percent_probability;
      }

      // Math.Round to 0 decimals uses banker's rounding. 99.5 and 100.5 both round to 100 and
      // pass, while 99.4 rounds to 99 and fails.
      if (Math.Round(_total_probability, 0) != 100)
      {
        ErrorMessage = Resource.String("STR_CASHDESK_DRAW_ERROR_MSG_04");
        Log.Error("ValidateCashDeskDrawConfiguration.  Wrong Draw Configuration: probability all winner and loser prizes not sum 100");

        return false;
      }

      return true;
    } // ValidateCashDeskDrawConfiguration
    #endregion

    #endregion // Private Methods

    #region "Database DrawGenerator"
    //------------------------------------------------------------------------------
    // PURPOSE: Calculate the prize with taxes unredeemable
    //     
    //  PARAMS:
    //     - INPUT:
    //           - IsNetPrize
    //           - Prize
    //     - OUTPUT:
    //           - Gross
    //           - Tax1
    //           - Tax2
    //           - Tax3
    //
    // RETURNS: True if OK, False if error
    //
    //   NOTES: Algorithm for accepting taxes
    //     
    public static Boolean AddPrizeCashPrize(Boolean IsNetPrize, Currency Prize, out Currency Gross
                                                    , out Currency Tax1, out Currency Tax2, out Currency Tax3)
    {
      Gross = 0;
      Tax1 = 0;
      Tax2 = 0;
      Tax3 = 0;

      TaxParameters _tax_params;

      // Tax rates come from TaxParameters for prize taxes and are used directly as fractions. The
      // service charge setting is a percentage and is divided by 100.
      _tax_params = TaxParameters.Read(ENUM_TAX_TYPE.TAX_TYPE_PRIZE);
      Decimal _tmp_gross;
      Decimal _percent_tax1;
      Decimal _percent_tax2;
      Decimal _percent_tax3;
      Decimal _percent_service_charge;
      Decimal _tax1;
      Decimal _tax2;
      Decimal _tax3;
      Decimal _total_tax;
      Decimal _percent_tax;
      Decimal _service_charge;
      Boolean _repeat;

      _percent_service_charge = 0;
      _percent_tax1 = _tax_params[0].TaxPct;
      _percent_tax2 = _tax_params[1].TaxPct;
      _percent_tax3 = _tax_params[2].TaxPct;
      Boolean _is_charge_service = GeneralParam.GetBoolean("Cashier.ServiceCharge", "Enabled", false);

      // The service charge counts only while "Cashier.ServiceCharge.Enabled" is true; otherwise
      // its rate stays 0.
      if (_is_charge_service)
      {
        _percent_service_charge = GeneralParam.GetDecimal("Cashier.ServiceCharge", "OnWinner.PrizePct") / (Decimal)100.0;
      }

      if (IsNetPrize)
      {
        // Taxes and service charge together must stay below 100%.
        _percent_tax = _percent_tax1 + _percent_tax2 + _percent_tax3 + _percent_service_charge;

        if (_percent_tax >= 1)
        {
          Log.Error("Sum of Tax.OnPrize.?.Pct + ServiceCharge >= 100%");
          return false;
        }

        // The starting guess is one cent under Prize / (1 − rate), rounded to cents.
        _tmp_gross = Math.Round((Decimal)Prize / (1 - _percent_tax), 2, MidpointRounding.AwayFromZero);
        _tmp_gross -= 0.01M;
        // Steps up one cent at a time until gross minus the separately rounded taxes and charge
        // reaches Prize. Example: Prize 85 at 10% and 5% with no charge. 99.99 nets 84.99, so
        // 100.00 is taken, with taxes 10.00 and 5.00.
        do
        {
          _tax1 = Math.Round(_tmp_gross * _percent_tax1, 2, MidpointRounding.AwayFromZero);
          _tax2 = Math.Round(_tmp_gross * _percent_tax2, 2, MidpointRounding.AwayFromZero);
          _tax3 = Math.Round(_tmp_gross * _percent_tax3, 2, MidpointRounding.AwayFromZero);
          _service_charge = Math.Round(_tmp_gross * _percent_service_charge, 2, MidpointRounding.AwayFromZero);

          _total_tax = _tax1 + _tax2 + _tax3 + _service_charge;
          _repeat = (_tmp_gross - _total_tax < Prize);
          if (_repeat)
          {
            _tmp_gross += 0.01M;
          }
        }
        while (_repeat);
      }
      else
      {
        // For a gross input, the taxes are added on top. Prize 100 at 10% and 5% returns Gross
        // 115.
        _tmp_gross = Prize;
        _tax1 = Math.Round(_tmp_gross * _percent_tax1, 2, MidpointRounding.AwayFromZero);
        _tax2 = Math.Round(_tmp_gross * _percent_tax2, 2, MidpointRounding.AwayFromZero);
        _tax3 = Math.Round(_tmp_gross * _percent_tax3, 2, MidpointRounding.AwayFromZero);
        _service_charge = Math.Round(Prize * _percent_service_charge, 2, MidpointRounding.AwayFromZero);

        _tmp_gross += _tax1 + _tax2 + _tax3;
      }

      // The service charge affects only the net search; it is not among the outputs.
      Gross = _tmp_gross;
      Tax1 = _tax1;
      Tax2 = _tax2;
      Tax3 = _tax3;

      return true;

    } //AddPrizeCashPrize
    #endregion // "Database DrawGenerator"

    #region Conditionally CashDeskDraw

    //------------------------------------------------------------------------------
    // PURPOSE: Validate terminal related for a sorter mode, internally.
    //
    //    - INPUT:
    //        - TerminalType 
    //        - SqlTrx
    //
    //    - OUTPUT:
    //        - TerminalId
    //        - TerminalName
    //
    // RETURNS : true if the terminal data is read correctly
    //
    // NOTES:
    //
    public static Boolean GetCashDeskDrawTerminalData(TerminalTypes TerminalType, out Int32 TerminalId, out String TerminalName, SqlTransaction Trx)
    {
      // On any failure the outputs keep −1 and an empty name.
      TerminalId = -1;
      TerminalName = "";

      try
      {
        StringBuilder _sql_str;
        _sql_str = new StringBuilder();

        // TOP 1 has no ORDER BY, so with several terminals of the type the server decides which
        // one comes back.
        _sql_str.AppendLine(" SELECT   TOP 1                             ");
        _sql_str.AppendLine("          TE_TERMINAL_ID                    ");
        _sql_str.AppendLine("        , TE_NAME                           ");
        _sql_str.AppendLine("   FROM   TERMINALS                         ");
        _sql_str.AppendLine("  WHERE   TE_TERMINAL_TYPE = @pTerminalType ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = TerminalType;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            // No terminal of this type returns false.
            if (!_reader.Read())
            {
              return false;
            }

            TerminalId = _reader.GetInt32(0);
            TerminalName = _reader.GetString(1);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Logged, after which the method returns false.
        Log.Exception(_ex);
      }

      return false;
    } // GetCashDeskDrawTerminalData

    /// <summary>
    /// CashDeskDraw Terminal Data.
    /// </summary>
    /// <param name="TerminalType"></param>
    /// <param name="TerminalId"></param>
    /// <param name="TerminalName"></param>
    /// <param name="WebGameTablet"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean GetCashDeskDrawTerminalData(TerminalTypes TerminalType, out Int32 TerminalId, out String TerminalName, String WebGameTablet, SqlTransaction Trx)
    {
      TerminalId = -1;
      TerminalName = "";

      // The web-game draw mode decides where the terminal comes from.
      LegacyWebGameDraws.CashierWebGameDrawMode _drawMode = CashierWebGameDraws.DrawGameTerminalMode();

      switch (_drawMode)
      {
        case LegacyWebGameDraws.CashierWebGameDrawMode.SETTING_TABLE:
          // Without a tablet name, or with "No", the plain TERMINALS lookup is used.
          if (String.IsNullOrEmpty(WebGameTablet) || WebGameTablet == "No")
          {
            return GetCashDeskDrawTerminalData(TerminalType, out TerminalId, out TerminalName, Trx);
          }
          // Otherwise the setting-mode lookup fills the outputs. Success is judged only by the
          // outputs checked at the end.
          CashierWebGameDraws.GetCashDeskDrawTerminalDataGameTerminalSettingMode(TerminalType, out TerminalId, out TerminalName, WebGameTablet, Trx);
          break;
        case LegacyWebGameDraws.CashierWebGameDrawMode.MODE_WEBGAME:
          CashierWebGameDraws.GetCashDeskDrawTerminalDataCashierWebGameMode(out TerminalId, out TerminalName, Trx);
          break;
      }

      // Any other mode leaves −1 and an empty name and therefore fails.
      return (TerminalId != -1) && (!String.IsNullOrEmpty(TerminalName));
    }  //GetCashDeskDrawTerminalData

    //------------------------------------------------------------------------------
    // PURPOSE: Get the Sorter Terminal ID
    //
    //    - INPUT:
    //        - Draw_ID 
    //        - SqlTrx
    //
    // RETURNS : Terminal ID
    //
    // NOTES:
    //
    public static Int64 GetSorterTerminalID(Int16 Draw, SqlTransaction Trx)
    {
      Int64 _terminal;

      _terminal = 0;

      try
      {
        StringBuilder _sb = new StringBuilder();

        // MIN with ISNULL gives the lowest terminal id of the type, or 0 when none exists.
        _sb.AppendLine(" SELECT   CAST(ISNULL(MIN(TE_TERMINAL_ID), 0) AS BIGINT) ");
        _sb.AppendLine("   FROM   TERMINALS                                      ");
        _sb.AppendLine("  WHERE   TE_TERMINAL_TYPE = @pTerminalType              ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // Draw 0 maps to GAMBLING_TABLE, 1 to CASHIER and 2 to WIN. Any other value adds no
          // parameter, so the query fails on the undeclared variable; the exception is logged and
          // 0 is returned.
          switch (Draw)
          {
            case 0:
              _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = (Int32)TerminalTypes.GAMBLING_TABLE;
              break;
            case 1:
              _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = (Int32)TerminalTypes.CASHIER;
              break;

            case 2:
              _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = (Int32)TerminalTypes.WIN;
              break;
          }

          _terminal = (Int64)_sql_cmd.ExecuteScalar();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _terminal;
    } // GetSorterTerminalID

    //------------------------------------------------------------------------------
    // PURPOSE : return the insert sql sentence
    //
    //  PARAMS :
    //      - INPUT :
    //          - CashDeskId
    //          - Draw
    //
    // RETURNS :
    //      - string from sql sentence
    //
    // NOTES :
    private static String GetSQLPlaySessionCashDeskDrawInsert(ENUM_DRAW_CONFIGURATION CashDeskId, CashDeskDraw Draw)
    {
      StringBuilder _sb = new StringBuilder();

      // @_terminal_id starts NULL and stays NULL for configurations other than the three handled
      // below.
      _sb.AppendLine("DECLARE @_terminal_id INT                                                           ");

      // Get TerminalID
      switch (CashDeskId)
      {
        case ENUM_DRAW_CONFIGURATION.ENUM_CASHDESK_ID_0:
          // ENUM_CASHDESK_ID_0 uses the draw's chosen terminal, WIN the first terminal of
          // @pTerminalType, and USER_SESSION the player's terminal.
          _sb.AppendLine("SET @_terminal_id = (@pRandomTerminalDrawId)");
          break;

        case ENUM_DRAW_CONFIGURATION.WIN:
          _sb.AppendLine("SET @_terminal_id = (SELECT TOP 1 TE_TERMINAL_ID FROM TERMINALS WHERE TE_TERMINAL_TYPE = @pTerminalType)");
          break;

        case ENUM_DRAW_CONFIGURATION.USER_SESSION:
          _sb.AppendLine("SET @_terminal_id = @pTerminalId                                                ");
          break;
      }
      // Execute
      _sb.AppendLine("INSERT INTO PLAY_SESSIONS ( PS_ACCOUNT_ID                                           ");
      _sb.AppendLine("                          , PS_TERMINAL_ID                                          ");
      _sb.AppendLine("                          , PS_TYPE                                                 ");
      _sb.AppendLine("                          , PS_INITIAL_BALANCE                                      ");
      _sb.AppendLine("                          , PS_REDEEMABLE_CASH_IN                                   ");
      _sb.AppendLine("                          , PS_FINAL_BALANCE                                        ");
      _sb.AppendLine("                          , PS_PLAYED_COUNT                                         ");
      _sb.AppendLine("                          , PS_PLAYED_AMOUNT                                        ");
      _sb.AppendLine("                          , PS_REDEEMABLE_PLAYED                                    ");
      _sb.AppendLine("                          , PS_WON_COUNT                                            ");
      _sb.AppendLine("                          , PS_WON_AMOUNT                                           ");
      _sb.AppendLine("                          , PS_CASH_IN                                              ");
      _sb.AppendLine("                          , PS_CASH_OUT                                             ");
      _sb.AppendLine("                          , PS_REDEEMABLE_WON                                       ");
      _sb.AppendLine("                          , PS_REDEEMABLE_CASH_OUT                                  ");
      _sb.AppendLine("                          , PS_NON_REDEEMABLE_WON                                   ");
      _sb.AppendLine("                          , PS_NON_REDEEMABLE_CASH_OUT                              ");
      _sb.AppendLine("                          , PS_STATUS                                               ");
      _sb.AppendLine("                          , PS_STARTED                                              ");
      _sb.AppendLine("                          , PS_FINISHED                                             ");
      _sb.AppendLine("                          , PS_STAND_ALONE                                          ");
      _sb.AppendLine("                          , PS_PROMO                                                ");
      _sb.AppendLine("                          )                                                         ");
      _sb.AppendLine("                   VALUES ( @pAccountId                                             ");
      _sb.AppendLine("                          , @_terminal_id                                           ");
      _sb.AppendLine("                          , @pType                                                  ");
      _sb.AppendLine("                          , @pInitialBalance                                        ");
      // The initial balance also fills the redeemable cash in column.
      _sb.AppendLine("                          , @pInitialBalance                                        ");
      _sb.AppendLine("                          , @pFinalBalance                                          ");
      _sb.AppendLine("                          , @pPlayedCount                                           ");
      _sb.AppendLine("                          , @pBetAmount                                             ");
      _sb.AppendLine("                          , @pRedeemablePlayer                                      ");
      _sb.AppendLine("                          , @pWonCount                                              ");
      _sb.AppendLine("                          , (@pReWonAmount + @pNrWonAmount)                         ");
      _sb.AppendLine("                          , 0                                                       ");
      _sb.AppendLine("                          , 0                                                       ");
      _sb.AppendLine("                          , @pReWonAmount                                           ");
      // Redeemable cash out = initial + RE won − RE played. NR won is copied to NR cash out.
      _sb.AppendLine("                          , @pInitialBalance + @pReWonAmount - @pRePlayedAmount     ");
      _sb.AppendLine("                          , @pNrWonAmount                                           ");
      _sb.AppendLine("                          , @pNrWonAmount                                           ");
      _sb.AppendLine("                          , @pStatus                                                ");
      _sb.AppendLine("                          , GETDATE()                                               ");
      // The session starts now and is marked finished 5 seconds later.
      // Trx_UpdatePlaySessionFinished can recompute the end time later.
      _sb.AppendLine("                          , DATEADD(SECOND, 5, GETDATE())                           ");
      _sb.AppendLine("                          , 0                                                       ");
      _sb.AppendLine("                          , 0                                                       ");
      _sb.AppendLine("                          )                                                         ");
      // Returns the new identity and the chosen terminal through output parameters.
      _sb.AppendLine("                           SET @pPlaySessionId = SCOPE_IDENTITY()                   ");
      _sb.AppendLine("                           SET @pterminal_id_out = @_terminal_id                    ");

      return _sb.ToString();
    }  // GetSQLPlaySessionCashDeskDrawInsert

    //------------------------------------------------------------------------------
    // PURPOSE : return the update sql sentence.
    //
    //  PARAMS :
    //
    // RETURNS :
    //      - string from sql sentence
    //
    // NOTES :
    private static String GetSQLPlaySessionCashDeskDrawUpdate()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      // @_terminal_id is declared but never set in this batch, so @pterminal_id_out comes back
      // NULL. Trx_InsertPlaySession reads the outputs only after an insert.
      _sb.AppendLine("DECLARE @_terminal_id INT                                                                  ");
      _sb.AppendLine("UPDATE  PLAY_SESSIONS                                                                      ");
      _sb.AppendLine("   SET  PS_TYPE                    = @pType                                                ");
      _sb.AppendLine("      , PS_INITIAL_BALANCE         = @pInitialBalance                                      ");
      _sb.AppendLine("      , PS_REDEEMABLE_CASH_IN      = @pInitialBalance                                      ");
      _sb.AppendLine("      , PS_FINAL_BALANCE           = @pFinalBalance                                        ");
      // The played count is fixed at 1 here, whatever count the caller binds.
      _sb.AppendLine("      , PS_PLAYED_COUNT            = 1                                                     ");
      _sb.AppendLine("      , PS_PLAYED_AMOUNT           = @pBetAmount                                           ");
      _sb.AppendLine("      , PS_REDEEMABLE_PLAYED       = @pRedeemablePlayer                                    ");
      _sb.AppendLine("      , PS_WON_COUNT               = @pWonCount                                            ");
      _sb.AppendLine("      , PS_WON_AMOUNT              = (@pReWonAmount + @pNrWonAmount)                       ");
      _sb.AppendLine("      , PS_CASH_IN                 = 0                                                     ");
      _sb.AppendLine("      , PS_CASH_OUT                = 0                                                     ");
      _sb.AppendLine("      , PS_REDEEMABLE_WON          = @pReWonAmount                                         ");
      _sb.AppendLine("      , PS_REDEEMABLE_CASH_OUT     = @pInitialBalance + @pReWonAmount - @pRePlayedAmount   ");
      _sb.AppendLine("      , PS_NON_REDEEMABLE_WON      = @pNrWonAmount                                         ");
      _sb.AppendLine("      , PS_NON_REDEEMABLE_CASH_OUT = @pNrWonAmount                                         ");
      _sb.AppendLine("      , PS_STATUS                  = @pStatus                                              ");
      // Only the finish time moves; PS_STARTED keeps its value.
      _sb.AppendLine("      , PS_FINISHED                = DATEADD(SECOND, 5, GETDATE())                         ");
      _sb.AppendLine("      , PS_STAND_ALONE             = 0                                                     ");
      _sb.AppendLine("      , PS_PROMO                   = 0                                                     ");
      _sb.AppendLine("WHERE   PS_PLAY_SESSION_ID         = @pPlaySessionId                                       ");
      _sb.AppendLine("  SET   @pterminal_id_out          = @_terminal_id                                         ");

      return _sb.ToString();
    }  // GetSQLPlaySessionCashDeskDrawUpdate

    public static Boolean Trx_InsertPlaySession(CashDeskDraw Draw, out Int64 PlaySessionId, out Int64 TerminalID, ENUM_DRAW_CONFIGURATION CashDeskId, SqlTransaction Trx)
    {
      // Uses a zero starting balance, so the session's initial balance is 0 and its final balance
      // reflects only the draw.
      return Trx_InsertPlaySession(Draw, new MultiPromos.AccountBalance(0, 0, 0), out PlaySessionId, out TerminalID, CashDeskId, Trx);
    } // Trx_InsertPlaySession

    //------------------------------------------------------------------------------
    // PURPOSE: inserts the play session of draw
    //
    //  PARAMS:
    //     - INPUT:
    //            - AccountBalance
    //            - TerminalID
    //            - SqlTrx
    //           
    //   OUTPUT :
    //           - PlaySessionId
    //           
    //
    // RETURNS : true: the play session was inserted:
    //           false: Otherwise 
    //
    // NOTES:
    //
    public static Boolean Trx_InsertPlaySession(CashDeskDraw Draw, MultiPromos.AccountBalance AccountBalance, out Int64 PlaySessionId, out Int64 TerminalID, ENUM_DRAW_CONFIGURATION CashDeskId, SqlTransaction Trx)
    {
      String _sql_str;
      SqlParameter _paramPlaySessionId = null;
      SqlParameter _paramTerminalId = null;

      PlaySessionId = -1;
      TerminalID = -1;

      PlaySessionType _play_session_type;
      PlaySessionStatus _play_session_status;
      Currency _nr_awarded;
      Currency _re_awarded;
      Currency _initial_session;
      Decimal _re_loser_awarded;
      Decimal _participation_amount;
      Int32 _playedCount;

      _nr_awarded = 0;
      _re_awarded = 0;
      _initial_session = 0;
      _re_loser_awarded = 0;

      // Defaults are a CASHDESK_DRAW session marked as loser, with no played count.
      _play_session_type = PlaySessionType.CASHDESK_DRAW;
      _play_session_status = PlaySessionStatus.DRAW_LOSER;

      _participation_amount = Draw.Result.m_participation_amount;
      _playedCount = 0;

      // If the operation is winner, the status is "Winner",
      // otherwise the status is "Loser". 
      if (Draw.Result.m_is_winner)
      {
        // Winners record a played count of 1 and both awards. Losers keep RE awarded aside as
        // _re_loser_awarded, which only USER_SESSION uses.
        _play_session_status = PlaySessionStatus.DRAW_WINNER;
        _playedCount = 1;
        _nr_awarded = Draw.Result.m_nr_awarded.SqlMoney;
        _re_awarded = Draw.Result.m_re_awarded.SqlMoney;
      }
      else
      {
        _re_loser_awarded = (Decimal)Draw.Result.m_re_awarded;
      }

      try
      {
        // An existing USER_SESSION session is updated in place. Every other case inserts a new
        // session.
        if ((CashDeskId == ENUM_DRAW_CONFIGURATION.USER_SESSION) && (Draw.Parameters.m_play_session_id > 0))
        {
          _sql_str = GetSQLPlaySessionCashDeskDrawUpdate();
        }
        else
        {
          _sql_str = GetSQLPlaySessionCashDeskDrawInsert(CashDeskId, Draw);
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sql_str, Trx.Connection, Trx))
        {
          // The account id is bound only when no session id exists, which is the insert case.
          if (Draw.Parameters.m_play_session_id <= 0)
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Draw.Parameters.m_account_id;
          }

          switch (CashDeskId)
          {
            case ENUM_DRAW_CONFIGURATION.ENUM_CASHDESK_ID_0:

              // For ENUM_CASHDESK_ID_0, losers also count as played once, with their awards. Final
              // = initial + RE + NR − participation. Example: initial 100, participation 10 and a
              // loser with no awards give 90.
              _initial_session = AccountBalance.TotalRedeemable + AccountBalance.TotalNotRedeemable;

              if (!Draw.Result.m_is_winner)
              {
                _play_session_status = PlaySessionStatus.DRAW_LOSER;
                _playedCount = 1;
                _nr_awarded = Draw.Result.m_nr_awarded.SqlMoney;
                _re_awarded = Draw.Result.m_re_awarded.SqlMoney;
              }

              _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = TerminalTypes.GAMBLING_TABLE;
              _sql_cmd.Parameters.Add("@pInitialBalance", SqlDbType.Money).Value = _initial_session.SqlMoney;
              _sql_cmd.Parameters.Add("@pRedeemablePlayer", SqlDbType.Money).Value = _participation_amount;
              _sql_cmd.Parameters.Add("@pFinalBalance", SqlDbType.Money).Value = _initial_session + _re_awarded + _nr_awarded - _participation_amount;
              _sql_cmd.Parameters.Add("@pRePlayedAmount", SqlDbType.Money).Value = _participation_amount;
              _sql_cmd.Parameters.Add("@pPlayedCount", SqlDbType.BigInt).Value = 1;
              _sql_cmd.Parameters.Add("@pReWonAmount", SqlDbType.Money).Value = _re_awarded.SqlMoney;
              _sql_cmd.Parameters.Add("@pRandomTerminalDrawId", SqlDbType.Int).Value = Draw.DrawTerminalId;
              break;

            case ENUM_DRAW_CONFIGURATION.USER_SESSION:
              _play_session_type = PlaySessionType.CARDSESSION_PROMOGAME;
              // A forced-open session without an id starts OPENED with played count 0. Otherwise
              // the session closes, unless IsVoucherModeJalvofen, in which case the winner or
              // loser status stays.
              if (Draw.Parameters.m_force_open_session && Draw.Parameters.m_play_session_id <= 0)
              {
                _play_session_status = PlaySessionStatus.OPENED;
                _sql_cmd.Parameters.Add("@pPlayedCount", SqlDbType.BigInt).Value = 0;
              }
              else
              {
                if (!WELVOLIA.CommonA.Misc.IsVoucherModeJalvofen())
                {
                  _play_session_status = PlaySessionStatus.CLOSED;
                }
                _sql_cmd.Parameters.Add("@pPlayedCount", SqlDbType.BigInt).Value = 1;
              }
              _participation_amount = Draw.Parameters.m_bet_amount;
              _initial_session = AccountBalance.TotalRedeemable + AccountBalance.TotalNotRedeemable;
              TerminalID = Draw.Parameters.m_terminal_id;

              Decimal _awarded;
              Decimal _promotion;
              Decimal _gross;

              _awarded = 0;
              _promotion = 0;
              _gross = 0;
              // Awards count toward the final balance for winners, or for everyone outside
              // IsVoucherModeJalvofen mode, with RE including the loser RE. Final = initial − bet
              // + RE + NR. Example: initial 50, bet 5 and RE 20 give 65.
              if (Draw.Result.m_is_winner || !WELVOLIA.CommonA.Misc.IsVoucherModeJalvofen())
              {
                _awarded = (Decimal)_re_awarded.SqlMoney + _re_loser_awarded;
                _gross = _nr_awarded;
              }
              _promotion = Draw.Parameters.m_bet_amount;

              _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = TerminalTypes.WIN;
              _sql_cmd.Parameters.Add("@pInitialBalance", SqlDbType.Money).Value = _initial_session.SqlMoney;
              _sql_cmd.Parameters.Add("@pRedeemablePlayer", SqlDbType.Money).Value = _participation_amount;
              _sql_cmd.Parameters.Add("@pFinalBalance", SqlDbType.Money).Value = _initial_session - _promotion + _awarded + _gross;
              _sql_cmd.Parameters.Add("@pRePlayedAmount", SqlDbType.Money).Value = Draw.Parameters.m_bet_amount.SqlMoney;
              _sql_cmd.Parameters.Add("pRePromotion", SqlDbType.Money).Value = _re_loser_awarded;
              _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalID;
              _sql_cmd.Parameters.Add("@pReWonAmount", SqlDbType.Money).Value = _awarded;
              break;

            default:
              // Other configurations record a CASHIER-type terminal and no redeemable played.
              // Final = initial − bet + RE.
              _initial_session = AccountBalance.TotalRedeemable + AccountBalance.TotalNotRedeemable;

              if (!Draw.Result.m_is_winner)
              {
                _play_session_status = PlaySessionStatus.DRAW_LOSER;
                _playedCount = 1;
                _nr_awarded = Draw.Result.m_nr_awarded.SqlMoney;
                _re_awarded = Draw.Result.m_re_awarded.SqlMoney;
              }

              _sql_cmd.Parameters.Add("@pPlayedCount", SqlDbType.BigInt).Value = 1;
              _sql_cmd.Parameters.Add("@pInitialBalance", SqlDbType.Money).Value = _initial_session.SqlMoney;
              _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = TerminalTypes.CASHIER;
              _sql_cmd.Parameters.Add("@pRedeemablePlayer", SqlDbType.Money).Value = 0;
              _sql_cmd.Parameters.Add("@pFinalBalance", SqlDbType.Money).Value = _initial_session - Draw.Parameters.m_bet_amount + _re_awarded;
              _sql_cmd.Parameters.Add("@pRePlayedAmount", SqlDbType.Money).Value = 0;
              _sql_cmd.Parameters.Add("@pReWonAmount", SqlDbType.Money).Value = _re_awarded.SqlMoney;
              break;
          }

          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = _play_session_type;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = _play_session_status;
          _sql_cmd.Parameters.Add("@pBetAmount", SqlDbType.Money).Value = _participation_amount;
          // The won count reuses the played count, so it is 1 whenever the session counts as
          // played.
          _sql_cmd.Parameters.Add("@pWonCount", SqlDbType.Int).Value = _playedCount;
          _sql_cmd.Parameters.Add("@pNrWonAmount", SqlDbType.Money).Value = _nr_awarded.SqlMoney;

          // The terminal output is always bound. The session id is bound as output only for
          // inserts; existing sessions keep their id.
          _paramTerminalId = _sql_cmd.Parameters.Add("@pterminal_id_out", SqlDbType.BigInt);
          _paramTerminalId.Direction = ParameterDirection.Output;

          if (Draw.Parameters.m_play_session_id <= 0)
          {
            _paramPlaySessionId = _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt);
            _paramPlaySessionId.Direction = ParameterDirection.Output;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = Draw.Parameters.m_play_session_id;
            PlaySessionId = Draw.Parameters.m_play_session_id;
          }

          // Exactly one affected row is required.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }

          // New sessions read back their generated id and terminal.
          if (Draw.Parameters.m_play_session_id <= 0)
          {
            PlaySessionId = (Int64)_paramPlaySessionId.Value;
            TerminalID = (Int64)_paramTerminalId.Value;
          }

          // Promo-game sessions also publish a status-change event, with the open flag true only
          // for OPENED, and set the terminal's current draw session.
          if (_play_session_type.Equals(PlaySessionType.CARDSESSION_PROMOGAME))
          {
            if (!PlaySafeBusinessLogic.InsertEventPlaySessionStatusChanged((Int32)TerminalID, PlaySessionId,_play_session_status.Equals(PlaySessionStatus.OPENED), Trx))
            {
              return false;
            }

            if (!Terminal.UpdateCurrentDrawSessionId(TerminalID, PlaySessionId, _play_session_status, Trx))
            {
              Log.Error("Error on Update CurrentDraw SessionId: TerminalId=" + TerminalID + " PlaySessionId=" + PlaySessionId);
              return false;
            }
          }

          return true;
        }
      }
      catch (Exception ex)
      {
        // Only the message is logged, and the method returns false.
        Log.Error(ex.Message);
      }

      return false;
    } // Trx_InsertPlaySession

    //------------------------------------------------------------------------------
    // PURPOSE: check if the play session is finished acceptable
    //
    //  PARAMS:
    //              - PlaySessionId
    //              - Milliseconds
    //              - Trx
    //
    // RETURNS:
    //
    // NOTES:
    //
    public static void Trx_isPlaySessionFinishedAceptable(Int64 PlaySessionId, Int64 Milliseconds, SqlTransaction Trx)
    {
      // Only checks and logs; it changes nothing and reports nothing to the caller.
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();

        _sb.AppendLine(" SELECT                                                                ");
        _sb.AppendLine("   DB_NOW = GETDATE(),                                                 ");
        _sb.AppendLine("   PS_STARTED,                                                         ");
        // The expected end is PS_STARTED plus Milliseconds.
        _sb.AppendLine("   PS_FINISHED = (DATEADD(MILLISECOND, @pMillisecond,PS_STARTED))      ");
        _sb.AppendLine(" FROM    PLAY_SESSIONS                                                 ");
        _sb.AppendLine(" WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId                          ");

        DateTime _play_session_now;
        DateTime _play_session_started;
        DateTime _playsessionfinished;
        DateTime _playsession_machinenow;


        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          _sql_cmd.Parameters.Add("@pMillisecond", SqlDbType.BigInt).Value = Milliseconds;

          using (SqlDataReader sqlReader = _sql_cmd.ExecuteReader())
          {
            while (sqlReader.Read())
            {
              _play_session_now = sqlReader.GetDateTime(0);
              _play_session_started = sqlReader.GetDateTime(1);
              _playsessionfinished = sqlReader.GetDateTime(2);
              // Both the database clock and the local clock get a five-minute margin, and an
              // expected end beyond either is logged. Example: a start of 10:00 with 600000 ms
              // ends at 10:10. A database time of 10:01 becomes 10:06, which is earlier, so the
              // message is logged.
              _play_session_now = _play_session_now.AddMinutes(5);

              _playsession_machinenow = DateTime.Now.AddMinutes(5);

              if (DateTime.Compare(_play_session_now, _playsessionfinished) < 0 || DateTime.Compare(_playsession_machinenow, _playsessionfinished) < 0)
              {
                Log.Message(String.Format("ERROR, the (datefinished > dbnow) or (datefinished > machinenow) in PlaySession. On PS_STARTED:{0}/PS_FINISHED:{1}/DB_NOW:{2} and Now:{3}",
                                        _play_session_started, _playsessionfinished, _play_session_now, _playsession_machinenow));
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Failures are only logged.
        Log.Error(ex.Message);
      }
    } // Trx_isPlaySessionFinishedAceptable

    //------------------------------------------------------------------------------
    // PURPOSE: Updates the play session of revious insert
    //    - INPUT:
    //              - PlaySessionId
    //              - Milliseconds
    //              - Play ClosePlaySession
    //              - Trx
    //
    // RETURNS : true: the play session was inserted:
    //           false: Otherwise 
    //
    // NOTES:
    //
    public static Boolean Trx_UpdatePlaySessionFinished(Int32 TerminalId, Int64 PlaySessionId, Int64 Milliseconds, Boolean ClosePlaySession, SqlTransaction Trx)
    {

      try
      {

        // Durations under one second are raised to 1000 ms.
        Milliseconds = Milliseconds < 1000 ? 1000 : Milliseconds;
        // The sanity check is skipped when dealer ticket validation is on.
        if (!GamingTableBusinessLogic.IsEnableCashDeskDealerTicketsValidation())
        {
          Trx_isPlaySessionFinishedAceptable(PlaySessionId, Milliseconds, Trx);
        }

        StringBuilder _sb;
        _sb = new StringBuilder();

        _sb.AppendLine(" UPDATE   PLAY_SESSIONS                                                 ");
        // The end time becomes PS_STARTED plus the duration, read through a subquery on the same
        // row.
        _sb.AppendLine("    SET   PS_FINISHED = (DATEADD(MILLISECOND, @pMillisecond,            ");
        _sb.AppendLine("                      (SELECT   PS_STARTED                              ");
        _sb.AppendLine("                         FROM   PLAY_SESSIONS                           ");
        _sb.AppendLine("                        WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId))) ");

        if (ClosePlaySession)
        {
          // Closes only sessions that are still OPENED; other statuses are left as they are.
          _sb.AppendLine("      , PS_STATUS = CASE WHEN PS_STATUS = @pStatusOpened THEN @pStatus ELSE PS_STATUS END ");
        }

        _sb.AppendLine("  WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId                          ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          _sql_cmd.Parameters.Add("@pMillisecond", SqlDbType.BigInt).Value = Milliseconds;

          if (ClosePlaySession)
          {
            _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = PlaySessionStatus.CLOSED;
            _sql_cmd.Parameters.Add("@pStatusOpened", SqlDbType.Int).Value = PlaySessionStatus.OPENED;
          }

          // Exactly one session must match.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }
        // The event is always sent as not opened. The terminal's current draw session is marked
        // CLOSED even when ClosePlaySession is false.
        if (!PlaySafeBusinessLogic.InsertEventPlaySessionStatusChanged(TerminalId, PlaySessionId, false, Trx))
        {
          return false;
        }

        if (!Terminal.UpdateCurrentDrawSessionId(TerminalId, PlaySessionId, PlaySessionStatus.CLOSED, Trx))
        {
          Log.Error("Error on Update CurrentDraw SessionId: TerminalId=" + TerminalId + " PlaySessionId=" + PlaySessionId);
          return false;
        }

        return true;

      }
      catch (Exception ex)
      {
        Log.Error(ex.Message);
      }

      return false;
    }  //Trx_UpdatePlaySessionFinished

    //------------------------------------------------------------------------------
    // PURPOSE: updates draw data
    //
    //  PARAMS:
    //      - INPUT:
    //         - Draw
    //         - PlaySessionId
    //         - TerminalId
    //         - Trx
    //                      
    //      - OUTPUT :
    //
    // RETURNS:
    //      - Is correct the updated data? true/false
    //
    // NOTES:
    //
    public static Boolean Trx_UpdateCashDeskDraw(CashDeskDraw Draw, Int64 PlaySessionId, Int64 TerminalId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();

        // Matches by draw id only. Exactly one row must change.
        _sb.AppendLine(" UPDATE   CASHDESK_DRAWS             ");
        _sb.AppendLine("    SET   CD_TERMINAL   = @pTerminal ");
        _sb.AppendLine("        , CD_SESSION_ID = @pSession  ");
        _sb.AppendLine("  WHERE   CD_DRAW_ID    = @pDraw     ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTerminal", SqlDbType.BigInt).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pSession", SqlDbType.BigInt).Value = PlaySessionId;
          _sql_cmd.Parameters.Add("@pDraw", SqlDbType.BigInt).Value = Draw.Result.m_draw_id;

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception ex)
      {
        // The message and stack trace are logged, and the method returns false.
        Log.Error(ex.Message);
        Log.Error(ex.StackTrace);
      }

      return false;
    }  // Trx_UpdateCashDeskDraw

    //------------------------------------------------------------------------------
    // PURPOSE: to get the postfij of the cashdesk
    //
    //  PARAMS:
    //   - INPUT:
    //              - CashDeskId
    //
    // RETURNS:
    //
    // NOTES:
    //
    public static String GetCashDeskPostfij(Int16 CashDeskId)
    {
      String _postfij;
      Int16 _cashdesk_id;

      _postfij = String.Empty;

      // Draw.01: CashDeskId == 0 (no postfij), CashDeskId > 0 (Add 2 digits left-rigths)
      _cashdesk_id = CashDeskId;
      // 0 gives "", so configuration uses the base group. 5 gives ".05" and 12 gives ".12". For
      // ids 0 to 99 the two-digit format already fills the width, so PadLeft adds nothing.
      if (_cashdesk_id != 0)
      {
        _postfij = "." + _cashdesk_id.ToString("00").PadLeft(2);
      }

      return _postfij;
    } // GetCashDeskPostfij


    /// <summary>
    /// Finish all opened session to terminal
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <param name="AccountId"></param>
    /// <param name="Trx"></param>
    /// <returns></returns>
    public static Boolean Trx_CloseOpenPlaySessions(Int32 TerminalId, Int64 AccountId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   PLAY_SESSIONS                   ");
        _sb.AppendLine("    SET   PS_STATUS       = @pNewStatus   ");
        _sb.AppendLine("        , PS_TYPE_DATA    = 'Abandoned'   ");
        // Closes every OPENED promo-game session on the terminal or belonging to the account, and
        // marks PS_TYPE_DATA as 'Abandoned'.
        _sb.AppendLine("  WHERE ( PS_TERMINAL_ID  = @pTerminalId  OR PS_ACCOUNT_ID  = @pAccountId ) ");
        _sb.AppendLine("    AND   PS_STATUS       = @pStatus      ");
        _sb.AppendLine("    AND   PS_TYPE         = @pType        ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = PlaySessionStatus.CLOSED;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = PlaySessionStatus.OPENED;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = PlaySessionType.CARDSESSION_PROMOGAME;

          // The affected row count is not checked, so closing zero sessions still returns true.
          _sql_cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Error(ex.Message);
      }

      return false;
    } // Trx_CloseOpenPlaySessions


    /// <summary>
    /// Get mode relative device
    /// </summary>
    /// <param name="CashierTerminalId"></param>
    /// <param name="SqlTrx"></param>
    /// <param name="Mode"></param>
    /// <returns></returns>
    /// 
    public static Boolean CashDeskDrawMode(Int32 CashierTerminalId, SqlTransaction SqlTrx, out LegacyCashDeskDraw.RelatedDeviceDrawMode Mode)
    {
      // Defaults to EGM, which is returned unchanged when tablets are off. With tablets on, the
      // mode is read for the given terminal.
      Mode = LegacyCashDeskDraw.RelatedDeviceDrawMode.EGM;
      try
      {
        if (CashDeskDraw.IsCashDeskDrawTabletEnabled())
        {
          // Set to None before the read, so a failed read returns false with None.
          Mode = LegacyCashDeskDraw.RelatedDeviceDrawMode.None;

          Int32 _related_device_draw_mode;
          if (!Cashier.ReadRelatedDrawMode(SqlTrx, CashierTerminalId, out _related_device_draw_mode))
          {
            Log.Error(String.Format("CashDeskDrawMode: CashDeskDrawBusinessLogic.CashDeskDrawMode()."));

            return false;
          }

          Mode = (LegacyCashDeskDraw.RelatedDeviceDrawMode)_related_device_draw_mode;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CashDeskDrawMode
    #endregion
    #region Class ComparerRangePrices

    /// <summary>
    /// Sorting classe
    /// </summary>
    private class ComparerRangePrices : IComparer<Decimal[]>
    {
      /// <summary>
      /// Sorting method
      /// </summary>
      /// <param name="x"></param>
      /// <param name="y"></param>
      /// <returns></returns>
      public int Compare(Decimal[] x, Decimal[] y)
      {
        // Compares lower bounds only. Equal minimums return 0, whatever the maximums are.
        Decimal _resultx = x[0];
        Decimal _resulty = y[0];
        if (_resultx.CompareTo(_resulty) != 0)
          return _resultx.CompareTo(_resulty);
        else
          return 0;
      }
    } // ComparerRangePrices
    #endregion
  }
}
