/*
 * Runs the cash-desk draw that can come with an account recharge and books its money effects on
 * the account, the cashier and the draw tables. ConditionallyCashDeskDraw is the entry point. It
 * either grants a coupon promotion instead of a draw, or generates and saves a draw through
 * GenerateCashdeskDraw and SaveDraw, charges the participation price, opens a play session for
 * PlayerSession and Terminal modes, and credits what is left as winner or loser promotions. Every
 * per-draw setting is read from the GeneralParam groups "CashDesk.Draw" or
 * "CashDesk.DrawConfiguration" plus the suffix from GetCashDeskPostfij, so one configuration
 * number selects a whole set of settings. Gross-up helpers turn net prizes into gross amounts plus
 * taxes, and separate helpers write movements for in-kind and cash prizes. Database work runs in
 * the caller's SqlTransaction, except UploadDraws, which copies pending draws to an external
 * database under throttling kept in static fields.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Data.SqlClient;
using System.Globalization;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Every member is static, so the class is used as a set of draw operations rather than
  /// instantiated. Its only changing state is the upload throttling pair m_last_tick and
  /// m_wait_hint, which all callers in the process share.
  /// </summary>
  public class CashDeskDrawBusinessLogic
  {
    #region Class Attributes

    private static int m_raffler_terminal_id = 10002;

    #endregion

    #region Enums

    /// <summary>
    /// Selects which tax parameter set is read. AddPrizeCashPrize and GetOutCashPrizeMode both use
    /// TAX_DRAW_CASH_PRIZE, so the cash-prize gross-up and the winner's devolution split work from
    /// the same tax settings.
    /// </summary>
    public enum ENUM_TAX_TYPE
    {
      TAX_DEFAULT = 0,
      TAX_CHIPS = 1,
      TAX_PROMO_RE = 2,
      TAX_DRAW_CASH_PRIZE = 3,
      TAX_W2G = 4,
      TAX_1042S = 5,
    }

    public enum ErrorCode
    {
      Unknown = 0,
      WebServiceNoConnected = 1,
      RemoteServerNotConnected = 2,
    }

    /// <summary>
    /// Stored as an integer under the ActionOnServerDown setting. GetActionOnServerDown maps only
    /// the values 0 and 1 by name, and it turns every other stored value into RechargeDisabled with
    /// a warning.
    /// </summary>
    public enum ActionOnServerDown
    {
      RechargeDisabled     = 0, // No recharge until service is restored
      PrizeCoupon          = 1, // Prize coupon and recharge
      ComplementaryVoucher = 2, // Complementary voucher and recharge
    }

    /// <summary>
    /// Read from the AccountingMode setting by GetPrizeMode with a plain cast. A stored integer
    /// outside 0..3 therefore gives an unnamed value that matches none of the mode predicates and
    /// takes the default branches.
    /// </summary>
    public enum PrizeMode
    {
      Promotion      = 0,
      PlayerSession  = 1,
      CashPrize        = 2,
      Terminal       = 3,
    }
   
    /// <summary>
    /// SaveDraw writes this value to CD_UPLOAD_TO_EXT_DB. UploadDrawsToExternalDataBase selects
    /// only rows in LocalPendingToUpload and moves them to LocalUploaded once they are copied, so
    /// Local and Remote rows are never uploaded.
    /// </summary>
    public enum DrawGenerationStatus
    {
      Local                   = 0,
      LocalPendingToUpload    = 10,
      LocalUploaded           = 11,
      LocalUploadFailed       = 12,
      Remote                  = 20,
    }

    /// <summary>
    /// UploadDrawsToExternalDataBase returns one of these, and UploadDraws turns it into the pause
    /// before the next attempt. The pauses are none for SomethingUploaded, one minute for
    /// NothingToUpload, two for ErrorUploading and ten for the rest.
    /// </summary>
    public enum DrawUploadStatus
    {
      NotConfigured    = 0,
      NothingToUpload  = 1,
      SomethingUploaded = 2,
      ErrorUploading   = 3,
      Error            = 4
    }

    /// <summary>
    /// Draw configuration numbers. The value also serves as the cash-desk id given to
    /// GetCashDeskPostfij, so DRAW_00 reads the unsuffixed settings groups and DRAW_01 and DRAW_02
    /// read the groups ending in ".01" and ".02".
    /// </summary>
    public enum ENUM_DRAW_CONFIGURATION
    {
      DRAW_00 = 0,
      DRAW_01 = 1,
      DRAW_02 = 2
    }

    #endregion

    #region Public Methods

    public static bool IsEnabledCashDeskDraws (short CashDeskId = 0)
    {
      // Each setting getter in this group appends GetCashDeskPostfij(CashDeskId) to its group
      // name. Id 0 reads "CashDesk.Draw" and id 2 reads "CashDesk.Draw.02". A missing boolean
      // falls back to false.
      return GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "Enabled", false);
    } // IsEnabledCashDeskDraws

    public static bool IsEnabledPreviewCashDeskDraws(short CashDeskId = 0)
    {
      return GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "ShowCashDeskDraws", false);
    } // IsEnabledPreviewCashDeskDraws

    public static bool IsEnabledCashDeskDrawsVouchers (short CashDeskId = 0)
    {
      return GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "VoucherOnCashDeskDraws.Winner", false);
    } // IsEnabledCashDeskDrawsVouchers

    public static bool IsEnabledCashDeskDrawsComplementaryVouchers (short CashDeskId = 0)
    {
      return GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "VoucherOnCashDeskDraws.Loser", false);
    } // IsEnabledCashDeskDrawsComplementaryVouchers 

    public static String GetCashDeskDrawVoucherTitle (short CashDeskId = 0)
    {
      return GeneralParam.GetString("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "WinnerPrizeVoucherTitle");
    } // GetCashDeskDrawVoucherTitle

    public static String GetCashDeskDrawVoucherComplementaryTitle (short CashDeskId = 0)
    {
      return GeneralParam.GetString("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "LoserPrizeVoucherTitle");
    } // GetCashDeskDrawVoucherComplementaryTitle 

    public static bool IsLoserPromotionEnabled (short CashDeskId = 0)
    {
      // This one reads the "CashDesk.DrawConfiguration" group rather than "CashDesk.Draw".
      // ValidateCashDeskDrawConfiguration demands loser prize categories only when this returns
      // true.
      return GeneralParam.GetBoolean("CashDesk.DrawConfiguration" + GetCashDeskPostfij(CashDeskId), "LoserPrize1.Enabled", false);
    } // IsLoserPromotionEnabled

    public static PrizeMode GetPrizeMode (short CashDeskId = 0)
    {
      // The stored integer is cast with no range check, and the default 0 means Promotion mode.
      return (PrizeMode)GeneralParam.GetInt32("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "AccountingMode", 0);
    }
    public static bool IsPlayerSessionCashDeskDraw(ENUM_DRAW_CONFIGURATION drawConfiguration)
    {
      // All three mode predicates pass the configuration number as the cash-desk id. Each one
      // therefore checks the AccountingMode of that configuration's own settings group, e.g.
      // DRAW_01 reads "CashDesk.Draw.01".
      return GetPrizeMode((short)drawConfiguration) == PrizeMode.PlayerSession;
    }
    public static Boolean IsCashPrizeCashDeskDraw(ENUM_DRAW_CONFIGURATION drawConfiguration)
    {
      return GetPrizeMode((short)drawConfiguration) == PrizeMode.CashPrize;
    }

    public static bool IsTerminalDraw(ENUM_DRAW_CONFIGURATION DrawConfiguration)
    {
      return GetPrizeMode((short)DrawConfiguration) == PrizeMode.Terminal;
    }

    public static Decimal GetMaxParticipationPrice(short CashDeskId = 0)
    {
      // Cap used in Terminal mode, where the participation price is a percentage of SplitA. The
      // participation price calculations and SetDrawPrize_WelcomeDraw take the smaller of the
      // percentage amount and this cap.
      return GeneralParam.GetDecimal("CashDesk.DrawConfiguration" + GetCashDeskPostfij(CashDeskId), "ParticipationMaxPrice", 0);
    } // GetMaxParticipationPrice

    /// <summary>
    /// Parses "min-max;price" entries, separated by '|', into a range table. Commas are turned into
    /// dots before invariant parsing, so "0-100;5|100,5-500;10" yields {0,100}→5 and
    /// {100.5,500}→10. An entry that doesn't split into exactly two parts around ';', or whose
    /// price fails to parse, is skipped. The result is rebuilt in order of min with the outer
    /// bounds opened, so the example ends as {0,100}→5 and {100.5, Decimal.MaxValue}→10.
    /// </summary>
    private static Dictionary<Decimal[], Decimal> DeserializeRangePrices(String RangesPrizesSerialized)
    {
      Dictionary<Decimal[], Decimal> rangePrices;
      Decimal priceRange;
      String[] priceData;
      String[] valueMinMax;
      Decimal valueMin;
      Decimal valueMax;
   
      rangePrices = new Dictionary<Decimal[], Decimal>();
     
      System.Globalization.CultureInfo newCulture = (CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
      newCulture.NumberFormat.NumberDecimalSeparator = ",";
      newCulture.NumberFormat.NumberGroupSeparator = ".";

      // The only caller checks the string with IsNullOrEmpty first, so Split here always has
      // input.
      foreach (String rangeValues in RangesPrizesSerialized.Split('|'))
      {
        priceData = rangeValues.Split(';');

        if (priceData != null && priceData.Length == 2)
        {
          valueMin = 0;
          valueMax = 0;
          priceRange = 0;

          // The price part is parsed first, and the range part is examined only when the price
          // parses.
          if (Decimal.TryParse(priceData[1].Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out priceRange))
          {

            valueMinMax = priceData[0].Split('-');

            if (valueMinMax == null || valueMinMax.Length != 2 || (Decimal.TryParse(valueMinMax[0].Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out valueMin)
&&
             Decimal.TryParse(valueMinMax[1].Replace(",", "."), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out valueMax)))
            {
              //WIG-2246
              rangePrices.Add(new Decimal[] { valueMin, valueMax }, priceRange);
            }
          }
        }
      }

      Dictionary<Decimal[], Decimal> sortRangePrices;

      sortRangePrices = new Dictionary<Decimal[], Decimal>();

      if( rangePrices != null && rangePrices.Count > 0 )
      {
        // A dictionary keyed by arrays compares keys by reference. The list holds the same array
        // objects, which is why the lookup below still finds each entry after its bounds are
        // changed in place.
        List<Decimal[]> arrRangeValues = new List<Decimal[]>(rangePrices.Keys);

        // Sorting looks at the lower bound only. Two ranges with the same min compare as equal,
        // and List.Sort does not keep their original order.
        arrRangeValues.Sort(new ComparerRangePrices());

        for(int i = 0; i < arrRangeValues.Count; i++)
        {
         Decimal[] sortRange = arrRangeValues[i];


          if( i == 0 )
          {
            // Forcing the first min to 0 and the last max to Decimal.MaxValue makes every
            // non-negative bet fall in some range. With a single entry both changes hit the same
            // array, which becomes {0, Decimal.MaxValue}.
            sortRange[0] = 0;
          }

          if (i == arrRangeValues.Count - 1)
          {
            sortRange[1] = Decimal.MaxValue;// Disponemos de un tope máximo
          }

          sortRangePrices.Add(sortRange, rangePrices[sortRange]);
        }
      }


      return sortRangePrices;
    }

    /// <summary>
    /// Orders range keys by their lower bound and ignores the upper bound, so {0,50} and {0,500}
    /// compare as equal.
    /// </summary>
    class ComparerRangePrices : IComparer<Decimal[]>
    {
      public int Compare(Decimal[] x, Decimal[] y)
      {
        Decimal a = x[0];
        Decimal b = y[0];

        if (a.CompareTo(b) != 0)
          return a.CompareTo(b);

        return 0;
      }
    }

    /// <summary>
    /// Starts from the flat price of the amount-only GetParticipationPrice. Outside Terminal mode
    /// it replaces that price with the price of the first range that holds BetAmount, with both
    /// bounds inclusive. With the table {0,100}→5 and {100.5,Max}→10, a bet of 200 costs 10 and a
    /// bet of 100 costs 5. A bet of 0, an empty range setting or Terminal mode keeps the flat
    /// price.
    /// </summary>
    public static Decimal GetParticipationPriceWithRangePrice(Currency SplitA, Currency SplitB, short CashDeskId, Decimal BetAmount = 0)
    {
      String prizeRanges;
      Dictionary<Decimal[], Decimal> rangePrices;
      Decimal particiationPrice;

      // The range string is fetched without CashDeskId, while the flat price below does depend on
      // the configuration.
      prizeRanges = CashDeskDraw.CashDeskDrawPrinceRange();
      rangePrices = new Dictionary<Decimal[], Decimal>();

      if (!String.IsNullOrEmpty(prizeRanges))
      {
        rangePrices = DeserializeRangePrices(prizeRanges);        
      }

      particiationPrice = GetParticipationPrice(SplitA, SplitB, (ENUM_DRAW_CONFIGURATION)CashDeskId);

      if (!IsTerminalDraw((ENUM_DRAW_CONFIGURATION)CashDeskId) && rangePrices.Count > 0 && BetAmount > 0)
      {
        // Ranges are tried in the dictionary's enumeration order. Where two ranges overlap, the
        // one reached first sets the price.
        foreach (var minMaxRanges in rangePrices.Keys)
        {
          //WIG-2246
          Decimal min = minMaxRanges[0];
          Decimal max = minMaxRanges[1];

          if (max >= BetAmount && BetAmount >= min)
          {
            particiationPrice = rangePrices[minMaxRanges];
            break;
          }
        }
      }

      return particiationPrice;
    }

    public static Decimal GetParticipationPrice(short CashDeskId = 0)
    {
      // In CashPrize and PlayerSession modes this is an amount. In Terminal mode the same setting
      // is read as a percentage of SplitA.
      return GeneralParam.GetDecimal("CashDesk.DrawConfiguration" + GetCashDeskPostfij(CashDeskId), "ParticipationPrice", 0);
    } // GetParticipationPrice

    /// <summary>
    /// Only this method reads ActionOnServerDown. ConditionallyCashDeskDraw continues after a
    /// failed draw only when it returns PrizeCoupon. A missing setting reads through GetInt32 and,
    /// unless it is 1, ends as RechargeDisabled.
    /// </summary>
    private static ActionOnServerDown GetActionOnServerDown(short CashDeskId = 0)
    {
      Int32 _action = GeneralParam.GetInt32("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "ActionOnServerDown");

      switch (_action) 
      {
        case (Int32)ActionOnServerDown.RechargeDisabled:
          return ActionOnServerDown.RechargeDisabled;

        case (Int32)ActionOnServerDown.PrizeCoupon:
          return ActionOnServerDown.PrizeCoupon;

        default:
          Log.Warning("Unknown CashDesk.Draw.ActionOnServerDown: " + _action.ToString() + ", -> RechargeDisabled");

          return ActionOnServerDown.RechargeDisabled;
      }
    } // GetActionOnServerDown

    public static Boolean AskForParticipation(short CashDeskId = 0)
    {
      return GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId),"AskForParticipation",false);
    } // AskForParticipation 
        
    public static String GetCashDrawTitle(short CashDeskId = 0)
    {
      // Lower-cased copy of the WinnerPrizeVoucherTitle setting, which GetCashDeskDrawVoucherTitle
      // returns unchanged.
      return GeneralParam.GetString("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId),"WinnerPrizeVoucherTitle").ToLower();
    } // GetCashDrawTitle 
    
    public static CashDeskDraw.RelatedDeviceDrawMode DrawInRelatedDevice(CashierSessionInfo CashierSessionInfo, ENUM_DRAW_CONFIGURATION DrawType)
    {
      // Only configuration DRAW_00 in PlayerSession mode can run on a related device. For it, the
      // cashier session's related-device mode is returned unless that mode is NoDeviceAutoDraw.
      // Every other case answers NoDeviceAutoDraw, which callers compare against to detect "no
      // device".
      if ((int)DrawType == 0 && CashDeskDraw.RelatedDeviceDraw(CashierSessionInfo) != CashDeskDraw.RelatedDeviceDrawMode.NoDeviceAutoDraw && IsPlayerSessionCashDeskDraw(DrawType))
      {
        return CashDeskDraw.RelatedDeviceDraw(CashierSessionInfo);
      }
      else
      {
        return CashDeskDraw.RelatedDeviceDrawMode.NoDeviceAutoDraw;
      }
    }

    #region  GenerateCashdeskDraw

    /// <summary>
    /// Creates a draw for configuration DrawMode, runs it on an external server or locally, and
    /// stores it with SaveDraw inside Trx. The new draw is handed out through Draw even when false
    /// is returned. RechargeErrorCode starts as ERROR_GENERIC and is not reset on success, so
    /// callers must rely on the return value. ErrorMessage is first set by validation and is
    /// overwritten by the later failure messages.
    /// </summary>
    public static Boolean GenerateCashdeskDraw(Int64 OperationId, Int64 AccountId, Currency SplitA, Currency SplitB, Currency TaxProvisions, out CashDeskDraw Draw, 
                                               out RECHARGE_ERROR_CODE RechargeErrorCode, out String ErrorMessage,
                                               ENUM_DRAW_CONFIGURATION DrawMode,
                                               SqlTransaction Trx,
                                               Int64 GameId = 0)     
    {
      RechargeErrorCode = RECHARGE_ERROR_CODE.ERROR_GENERIC;

      Draw = new CashDeskDraw((Int16)DrawMode, GameId);

      // Both splits make up the total cash-in, while SplitA alone is the bet amount. SaveDraw
      // later rewrites the bet fields from these values through SetDrawPrizeBet.
      Draw.Parameters.m_total_cash_in = SplitA + SplitB;
      Draw.Parameters.m_tax_provisions = TaxProvisions;
      Draw.Parameters.m_account_id = AccountId;
      Draw.Parameters.m_operation_id = OperationId;
      Draw.Parameters.m_bet_amount = SplitA;
      Draw.DrawId = (Int16)DrawMode;

      // Validation runs before any draw is produced. A bad ball, prize or probability setting
      // stops the recharge with ERROR_RECHARGE_WITH_CASH_DESK_DRAW_ENABLED, and nothing is
      // written.
      if (!ValidateCashDeskDrawConfiguration(Draw, out ErrorMessage))
      {
        Log.Error("Wrong Draw Configuration.");
        RechargeErrorCode = RECHARGE_ERROR_CODE.ERROR_RECHARGE_WITH_CASH_DESK_DRAW_ENABLED;

        return false;
      }

      String _draw_postfij = CashDeskDrawBusinessLogic.GetCashDeskPostfij((Int16)DrawMode);

      // The external path is taken only when LocalServer is false and at least one of
      // ServerAddress1 and ServerAddress2 is set. SaveDraw repeats the same test to mark the
      // stored row as Remote.
      if (!GeneralParam.GetBoolean("CashDesk.Draw" + _draw_postfij, "LocalServer")
          && (!String.IsNullOrEmpty(GeneralParam.GetString("CashDesk.Draw" + _draw_postfij, "ServerAddress1"))
              || !String.IsNullOrEmpty(GeneralParam.GetString("CashDesk.Draw" + _draw_postfij, "ServerAddress2"))))
      {
        // External Server
        if (!ExternalCashDeskDraw(Draw.Parameters, (Int16)DrawMode))
        {
          Log.Error("CashDeskDrawBusinessLogic.GenerateCashdeskDraw - Error in ExternalCashDeskDraw");

          RechargeErrorCode = RECHARGE_ERROR_CODE.ERROR_GENERATE_CASH_DESK_DRAW_EXTERNAL;
          ErrorMessage = "Error in ExternalCashDeskDraw";

          return false;
        }
      }
      else
      {
        // Local Server
        if (!Draw.Draw())
        {
          ErrorMessage = "Error in general params configuration";
          RechargeErrorCode = RECHARGE_ERROR_CODE.ERROR_CASH_DESK_DRAW_CONFIGURATION;
          Log.Error(String.Format("CashDeskDrawBusinessLogic.GenerateCashdeskDraw - {0}", ErrorMessage));
          return false;
        }
      }

      // Both paths save inside the caller's transaction, so a later rollback of the recharge also
      // removes the draw row.
      if (!SaveDraw(Draw, Trx))
      {
        ErrorMessage = "SaveDraw failed!";
        RechargeErrorCode = RECHARGE_ERROR_CODE.ERROR_INSERT_CASH_DESK_DRAW_DB;
        Log.Error(ErrorMessage);

        return false;
      }

      return true;
    } // GenerateCashdeskDraw

    #endregion


    /// <summary>
    /// Splits a cash prize into a gross amount and three taxes, using the TAX_DRAW_CASH_PRIZE tax
    /// parameters and, when enabled, the service charge. With IsNetPrize, the prize is the amount
    /// the player must keep, and the gross is found by a cent-by-cent search. Otherwise the taxes
    /// are computed on the prize and added to it. All outputs are zero whenever false is returned.
    /// </summary>
    public static Boolean AddPrizeCashPrize(Boolean IsNetPrize, Currency Prize, out Currency Gross, out Currency Tax1, out Currency Tax2
                                            , out Currency Tax3
                             )
    {
      Decimal _aux_gross;
      Decimal _tax_1;
      Decimal _tax_2;
      Decimal _tax_3;
      Decimal _total_tax;
      Percentage _tax_1_pct;
      Percentage _tax_2_pct;
      Percentage _tax_3_pct;
      Percentage _service_charge_pct;
      Boolean _service_charge_enabled;

      Gross = 0;
      Tax1 = 0;
      Tax2 = 0;
      Tax3 = 0;

      TaxParameters _tax_params;

      _tax_params = TaxParameters.Read(ENUM_TAX_TYPE.TAX_DRAW_CASH_PRIZE);

      _tax_1_pct = _tax_params[0].TaxPct;
      _tax_2_pct = _tax_params[1].TaxPct;
      _tax_3_pct = _tax_params[2].TaxPct;

      // The service charge stays at zero unless Cashier.ServiceCharge.Enabled is true. Its
      // OnWinner.PrizePct is divided by 100 to become a fraction, so 5 becomes 0.05.
      _service_charge_enabled = GeneralParam.GetBoolean("Cashier.ServiceCharge", "Enabled", false);
      _service_charge_pct = 0;
      if (_service_charge_enabled)
      {
        _service_charge_pct = GeneralParam.GetDecimal("Cashier.ServiceCharge", "OnWinner.PrizePct") / 100;
      }


      if (IsNetPrize)
      {
        // The summed rates give the first estimate, gross = prize / (1 − rate). For example, a
        // combined rate of 0.2 on a prize of 100 estimates 125.00.
        _total_tax = (Decimal)_tax_1_pct + (Decimal)_tax_2_pct + (Decimal)_tax_3_pct + (Decimal)_service_charge_pct;

        if (_total_tax >= 100)
        {
          Log.Error("Sum of Tax.OnPrize.?.Pct + ServiceCharge >= 100%");

          return false;
        }

        _aux_gross = Math.Round(Prize / (1.0m - _total_tax), 2, MidpointRounding.AwayFromZero);

        // Starting one cent under the rounded estimate lets the loop below settle on the first
        // cent value whose net, after separately rounded charges, reaches the prize.
        _aux_gross = _aux_gross - 0.01m;

        // Each pass rounds every charge on its own, away from zero at the cent, and raises the
        // gross by 0.01 while gross minus charges is still under the prize. With one tax of 0.2
        // and a prize of 100, 124.99 gives tax 25.00 and net 99.99. The gross then moves to
        // 125.00, whose tax of 25.00 leaves exactly 100.00 and ends the loop.
        while (true)
        {
          _tax_1 = Math.Round(_aux_gross * (Decimal)_tax_1_pct, 2, MidpointRounding.AwayFromZero);
          _tax_2 = Math.Round(_aux_gross * (Decimal)_tax_2_pct, 2, MidpointRounding.AwayFromZero);
          _tax_3 = Math.Round(_aux_gross * (Decimal)_tax_3_pct, 2, MidpointRounding.AwayFromZero);

          // The service charge takes part in the search but isn't returned. Only the three taxes
          // leave through the out values, so Gross − Tax1 − Tax2 − Tax3 is at least the prize plus
          // the service charge.
          Decimal _service_charge_amount = Math.Round(_aux_gross * (Decimal)_service_charge_pct, 2, MidpointRounding.AwayFromZero);

          _total_tax = _tax_1 + _tax_2 + _tax_3 + _service_charge_amount;

          if (_aux_gross - _total_tax < Prize)
            _aux_gross += 0.01m;
          else
            break;
        }
      }
      else
      {
        // Gross-amount case: the prize is the base, and the three taxes are added on top. A prize
        // of 100 with one tax of 0.2 gives a gross of 120.00.
        _aux_gross = Prize;

        _tax_1 = Math.Round(_aux_gross * (Decimal)_tax_1_pct, 2, MidpointRounding.AwayFromZero);
        _tax_2 = Math.Round(_aux_gross * (Decimal)_tax_2_pct, 2, MidpointRounding.AwayFromZero);
        _tax_3 = Math.Round(_aux_gross * (Decimal)_tax_3_pct, 2, MidpointRounding.AwayFromZero);

        Decimal _service_charge_amount = Math.Round(Prize * (Decimal)_service_charge_pct, 2, MidpointRounding.AwayFromZero);

        _aux_gross = _aux_gross + _tax_1 + _tax_2 + _tax_3;
      }

      Gross = _aux_gross;
      Tax1 = _tax_1;
      Tax2 = _tax_2;
      Tax3 = _tax_3;

      return true;

    } // AddPrizeCashPrize
    
    /// <summary>
    /// Same contract as AddPrizeCashPrize, but it uses the in-kind rates
    /// Cashier.Tax.OnPrizeInKind.1–3.Pct, all of which must be set, and no service charge. In the
    /// gross-amount case Gross stays equal to Prize, and only the taxes are computed on it.
    /// </summary>
    public static Boolean AddPrizeUNR(Boolean IsNetPrize, Currency Prize, out Currency Gross, out Currency Tax1, out Currency Tax2
                                      , out Currency Tax3
                                      )
    {
      Decimal _aux_gross;
      Decimal _tax_1;
      Decimal _tax_2;
      Decimal _tax_3;
      Decimal _total_tax;
      Percentage _tax_1_pct;
      Percentage _tax_2_pct;
      Percentage _tax_3_pct;

      Gross   = 0;
      Tax1    = 0;
      Tax2    = 0;
      Tax3    = 0;

      // An empty setting for any of the three rates stops the calculation with false and zero
      // outputs, even if the other two are set.
      if (String.IsNullOrEmpty(GeneralParam.GetString("Cashier", "Tax.OnPrizeInKind.1.Pct"))
          || String.IsNullOrEmpty(GeneralParam.GetString("Cashier", "Tax.OnPrizeInKind.2.Pct"))
          || String.IsNullOrEmpty(GeneralParam.GetString("Cashier", "Tax.OnPrizeInKind.3.Pct")))
      {
        Log.Error("Tax.OnPrizeInKind.?.Pct not defined");

        return false;
      }

      // The settings hold percentages, and dividing by 100 gives the multipliers used below, so 10
      // becomes 0.10.
      _tax_1_pct = GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.1.Pct") / 100;
      _tax_2_pct = GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.2.Pct") / 100;
      _tax_3_pct = GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.3.Pct") / 100;

      if (IsNetPrize)
      {
        _total_tax = (Decimal)_tax_1_pct + (Decimal)_tax_2_pct + (Decimal)_tax_3_pct;

        if (_total_tax >= 100)
        {
          Log.Error("Sum of Tax.OnPrizeInKind.?.Pct >= 100%");

          return false;
        }

        // Starting point of the upward search. For a prize of 100 with a single 10% tax, the loop
        // stops at a gross of 111.11, whose tax of 11.11 leaves 100.00. At 111.10 the tax still
        // rounds to 11.11, which leaves only 99.99.
        _aux_gross = Math.Round(Prize / (1.0m - _total_tax / 100), 2, MidpointRounding.AwayFromZero);

        // min 0.01
        _aux_gross = _aux_gross - 0.01m;

        while (true)
        {
          // Each tax is rounded separately at the cent, so the taxes can add up to a cent more or
          // less than the combined rate applied to the gross.
          _tax_1 = Math.Round(_aux_gross * _tax_1_pct, 2, MidpointRounding.AwayFromZero);
          _tax_2 = Math.Round(_aux_gross * _tax_2_pct, 2, MidpointRounding.AwayFromZero);
          _tax_3 = Math.Round(_aux_gross * _tax_3_pct, 2, MidpointRounding.AwayFromZero);

          _total_tax = _tax_1 + _tax_2 + _tax_3;

          if (_aux_gross - _total_tax < Prize)
            _aux_gross += 0.01m;
          else
            break;
        }
      }
      else
      {
        _aux_gross = Prize;

        _tax_1 = Math.Round(_aux_gross * _tax_1_pct, 2, MidpointRounding.AwayFromZero);
        _tax_2 = Math.Round(_aux_gross * _tax_2_pct, 2, MidpointRounding.AwayFromZero);
        _tax_3 = Math.Round(_aux_gross * _tax_3_pct, 2, MidpointRounding.AwayFromZero);
      }

      Gross   = _aux_gross;
      Tax1    = _tax_1;
      Tax2    = _tax_2;
      Tax3    = _tax_3;

      return true;

    } // AddPrizeUNR

    /// <summary>
    /// Books the accounting side of an in-kind prize that AddPrizeUNR has already grossed up. For
    /// InKind1_TaxesFromAccount the player pays the taxes: the balance is read, one account
    /// movement per enabled tax chains it downward, the total tax is debited, and cashier movements
    /// record the gross and the taxes. For InKind2_TaxesFromSite only cashier movements are
    /// written, and the balance is not touched. Any other prize type, or an exception, returns
    /// false.
    /// </summary>
    public static Boolean GenerateMovementsUNR (Int64 OperationId, Int64 AccountId, AccountPromotion.PrizeType PrizeType, 
                                                 Decimal Gross, Decimal Tax1, Decimal Tax2, Decimal Tax3
                                                ,AccountMovementsTable AccountMovements, CashierMovementsTable CashierMovements
                                                ,SqlTransaction SqlTrx)
    {
      Decimal _balance;
      Decimal _total_tax;
      Boolean _tax1_enabled;
      Boolean _tax2_enabled;
      Boolean _tax3_enabled;
      MultiPromos.AccountBalance _final_balance;
      Decimal _points_balance;

      // Check for enabled taxes
      _tax1_enabled = (Decimal)GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.1.Pct", 0) != 0;
      // A tax counts as enabled when its configured percentage is non-zero. A missing setting
      // reads as 0 and disables that tax's movements.
      _tax2_enabled = (Decimal)GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.2.Pct", 0) != 0;
      _tax3_enabled = (Decimal)GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.3.Pct", 0) != 0;

      try
      {
        // The debit below uses the sum of all three taxes, including any whose movement is skipped
        // because its rate is zero.
        _total_tax = Tax1 + Tax2 + Tax3;

        switch (PrizeType)
        {
          // Adding a zero balance through Trx_UpdateAccountBalance returns the current balance
          // without changing it. That reading is where the chain of tax movements starts.
          case AccountPromotion.PrizeType.InKind1_TaxesFromAccount:
            // Read account BALANCE
            if (!MultiPromos.Trx_UpdateAccountBalance(AccountId, MultiPromos.AccountBalance.Zero, 0, out _final_balance, out _points_balance, SqlTrx))
            {
              return false;
            }
            _balance = _final_balance.TotalBalance; //  REDEEMABLE + PROMO_REDEEMABLE + PROMO_NOT_REDEEMABLE;

            // INSERT MOVEMENT Containing IN-KIND-TAXES
            if (_tax1_enabled)
            {
              AccountMovements.Add (OperationId, AccountId, WELVOLIA.Common.MovementType.TaxOnPrize1, _balance, Tax1, 0, _balance - Tax1);
            }

            // The running balance drops by each tax even when that tax's movement is skipped, so
            // later movements start from the right figure. A balance of 200 with taxes 10 and 5
            // gives movements 200→190 and 190→185.
            _balance = _balance - Tax1;

            if (_tax2_enabled)
            {
              AccountMovements.Add (OperationId, AccountId, WELVOLIA.Common.MovementType.TaxOnPrize2, _balance, Tax2, 0, _balance - Tax2);
            }

            _balance = _balance - Tax2;

            if (_tax3_enabled && Tax3 > 0)
            {
              AccountMovements.Add(OperationId, AccountId, WELVOLIA.Common.MovementType.TaxOnPrize3, _balance, Tax3, 0, _balance - Tax3);
            }

            _balance = _balance - Tax3;

            // UPDATE BALANCE
            MultiPromos.AccountBalance _operation_balance;

            // The total tax is debited once from the first balance component. The movements above
            // are records only and don't change the balance themselves.
            _operation_balance = new MultiPromos.AccountBalance(-_total_tax, 0, 0);

            if (!MultiPromos.Trx_UpdateAccountBalance(AccountId, _operation_balance, 0, out _final_balance, out _points_balance, SqlTrx))
            {
              return false;
            }

            // Cashier records for a player-paid in-kind prize: the gross first, then one record
            // per enabled tax.
            CashierMovements.Add(OperationId,
                                 CASHIER_MOVEMENT.PRIZE_IN_KIND1_GROSS,
                                 Gross,
                                 AccountId,
                                 "");

            if (_tax1_enabled)
            {
              CashierMovements.Add(OperationId,
                                  CASHIER_MOVEMENT.PRIZE_IN_KIND1_TAX1,
                                  Tax1,
                                  AccountId,
                                  "");
            }

            if (_tax2_enabled)
            {
              CashierMovements.Add(OperationId,
                                  CASHIER_MOVEMENT.PRIZE_IN_KIND1_TAX2,
                                  Tax2,
                                  AccountId,
                                  "");
            }
            if (_tax3_enabled)
            {
              CashierMovements.Add(OperationId,
                                  CASHIER_MOVEMENT.PRIZE_IN_KIND1_TAX3,
                                  Tax3,
                                  AccountId,
                                  "");
            }

            break;

          case AccountPromotion.PrizeType.InKind2_TaxesFromSite:
            // Site-paid taxes: the gross and tax amounts are recorded for the cashier, but the
            // account is neither read nor charged.
            CashierMovements.Add(OperationId, 
                                 CASHIER_MOVEMENT.PRIZE_IN_KIND2_GROSS, 
                                 Gross,
                                 AccountId, 
                                 "");

            if (_tax1_enabled)
            {
              CashierMovements.Add(OperationId,
                                   CASHIER_MOVEMENT.PRIZE_IN_KIND2_TAX1,
                                   Tax1,
                                   AccountId,
                                   "");
            }

            if (_tax2_enabled)
            {
              CashierMovements.Add(OperationId,
                                   CASHIER_MOVEMENT.PRIZE_IN_KIND2_TAX2,
                                   Tax2,
                                   AccountId,
                                   "");
            }
            if (_tax3_enabled)
            {
              CashierMovements.Add(OperationId,
                                   CASHIER_MOVEMENT.PRIZE_IN_KIND2_TAX3,
                                   Tax3,
                                   AccountId,
                                   "");
            }

            break;
          
          case AccountPromotion.PrizeType.None:
          default:
            // PrizeType.None, and any type not handled above, is logged and refused before any
            // cashier movement is added for it.
            Log.Error("Unknown PrizeType: " + PrizeType.ToString());
            return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GenerateMovementsUNR

    /// <summary>
    /// Same sequence as GenerateMovementsUNR for redeemable prizes in kind. It reads the same
    /// in-kind tax settings and differs only in the PRIZE_RE_IN_KIND cashier movement types and the
    /// log text.
    /// </summary>
    public static Boolean GenerateMovementsReInKind(Int64 OperationId, Int64 AccountId, AccountPromotion.PrizeType PrizeType,
                                                   Decimal Gross, Decimal Tax1, Decimal Tax2, Decimal Tax3
                                                  ,AccountMovementsTable AccountMovements, CashierMovementsTable CashierMovements
                                                  ,SqlTransaction SqlTrx)
    {
      Decimal _balance;
      Decimal _total_tax;
      Boolean _tax1_enabled;
      Boolean _tax2_enabled;
      Boolean _tax3_enabled;
      MultiPromos.AccountBalance _final_balance;
      Decimal _points_balance;

      // Check for enabled taxes
      _tax1_enabled = (Decimal)GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.1.Pct", 0) != 0;
      _tax2_enabled = (Decimal)GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.2.Pct", 0) != 0;
      _tax3_enabled = (Decimal)GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind.3.Pct", 0) != 0;

      try
      {
        _total_tax = Tax1 + Tax2 + Tax3;

        switch (PrizeType)
        {
          case AccountPromotion.PrizeType.InKind1_TaxesFromAccount:
            // Read account BALANCE
            if (!MultiPromos.Trx_UpdateAccountBalance(AccountId, MultiPromos.AccountBalance.Zero, 0, out _final_balance, out _points_balance, SqlTrx))
            {
              return false;
            }
            // Taken from the zero-amount update above, so the tax movement chain starts from the
            // balance at this point of the transaction.
            _balance = _final_balance.TotalBalance; //  REDEEMABLE + PROMO_REDEEMABLE + PROMO_NOT_REDEEMABLE;

            // INSERT MOVEMENT Containing IN-KIND-TAXES
            if (_tax1_enabled)
            {
              AccountMovements.Add(OperationId, AccountId, WELVOLIA.Common.MovementType.TaxOnPrize1, _balance, Tax1, 0, _balance - Tax1);
            }

            _balance = _balance - Tax1;

            if (_tax2_enabled)
            {
              AccountMovements.Add(OperationId, AccountId, WELVOLIA.Common.MovementType.TaxOnPrize2, _balance, Tax2, 0, _balance - Tax2);
            }

            _balance = _balance - Tax2;

            if (_tax3_enabled && Tax3 > 0)
            {
              AccountMovements.Add(OperationId, AccountId, WELVOLIA.Common.MovementType.TaxOnPrize3, _balance, Tax3, 0, _balance - Tax3);
            }

            _balance = _balance - Tax3;

            // UPDATE BALANCE
            MultiPromos.AccountBalance _operation_balance;

            // A single debit of all three taxes from the first balance component, applied after
            // the movements that describe it are queued.
            _operation_balance = new MultiPromos.AccountBalance(-_total_tax, 0, 0);

            if (!MultiPromos.Trx_UpdateAccountBalance(AccountId, _operation_balance, 0, out _final_balance, out _points_balance, SqlTrx))
            {
              return false;
            }

            CashierMovements.Add(OperationId,
                                 CASHIER_MOVEMENT.PRIZE_RE_IN_KIND1_GROSS,
                                 Gross,
                                 AccountId,
                                 "");

            if (_tax1_enabled)
            {
              CashierMovements.Add(OperationId,
                                  CASHIER_MOVEMENT.PRIZE_RE_IN_KIND1_TAX1,
                                  Tax1,
                                  AccountId,
                                  "");
            }

            if (_tax2_enabled)
            {
              CashierMovements.Add(OperationId,
                                  CASHIER_MOVEMENT.PRIZE_RE_IN_KIND1_TAX2,
                                  Tax2,
                                  AccountId,
                                  "");
            }
            if (_tax3_enabled)
            {
              CashierMovements.Add(OperationId,
                                  CASHIER_MOVEMENT.PRIZE_RE_IN_KIND1_TAX3,
                                  Tax3,
                                  AccountId,
                                  "");
            }

            break;

          case AccountPromotion.PrizeType.InKind2_TaxesFromSite:
            CashierMovements.Add(OperationId,
                                 CASHIER_MOVEMENT.PRIZE_RE_IN_KIND2_GROSS,
                                 Gross,
                                 AccountId,
                                 "");

            if (_tax1_enabled)
            {
              CashierMovements.Add(OperationId,
                                   CASHIER_MOVEMENT.PRIZE_RE_IN_KIND2_TAX1,
                                   Tax1,
                                   AccountId,
                                   "");
            }

            if (_tax2_enabled)
            {
              CashierMovements.Add(OperationId,
                                   CASHIER_MOVEMENT.PRIZE_RE_IN_KIND2_TAX2,
                                   Tax2,
                                   AccountId,
                                   "");
            }
            if (_tax3_enabled)
            {
              CashierMovements.Add(OperationId,
                                   CASHIER_MOVEMENT.PRIZE_RE_IN_KIND2_TAX3,
                                   Tax3,
                                   AccountId,
                                   "");
            }

            break;

          case AccountPromotion.PrizeType.None:
          default:
            Log.Error("RE in Kind: Unknown PrizeType: " + PrizeType.ToString());
            return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GenerateMovementsReInKind

    /// <summary>
    /// Books a won cash prize when the draw runs in CashPrize mode. The gross/net split from
    /// GetOutCashPrizeMode is stored back into OutPutParams so later steps see the same figures.
    /// For a winner, account movements walk the balance through a cash-out of the net prize, each
    /// tax, the service charge and a cash-in of the net prize. One balance update then applies the
    /// real change, and cashier movements record the gross, taxes, service charge and cash-in. A
    /// loser gets no movements, and true is returned.
    /// </summary>
    public static Boolean GenerateMovementsPrizeModeCashPrize(Int64 AccountId, RechargeInputParameters InPutParams, RechargeOutputParameters OutPutParams, AccountMovementsTable AccountMovements, CashierMovementsTable CashierMovements, SqlTransaction SqlTrx)
    {
      OutPutParams.CashDeskDrawResult.CashPrizeMode = GetOutCashPrizeMode(OutPutParams);

      Decimal _gross_prize;
      Currency _service_charge_base;
      Currency _service_charge_tax;

      // The service charge is split into a base and a tax part. Only the tax part travels with the
      // service-charge cashier movement below.
      Accounts.CalculateSplit2Tax(OutPutParams.CashDeskDrawResult.CashPrizeMode.ServiceCharge, out _service_charge_base, out _service_charge_tax);

      // Read account BALANCE
      MultiPromos.AccountBalance _final_balance;
      // Zero-amount update used to read the current balance, which is the first figure of the
      // movement chain.
      if (!MultiPromos.Trx_UpdateAccountBalance(AccountId, MultiPromos.AccountBalance.Zero, out _final_balance, SqlTrx))
      {
        return false;
      }

      Decimal _initial_balance;
      Decimal _balance;

      _initial_balance = _final_balance.TotalBalance; //  REDEEMABLE + PROMO_REDEEMABLE + PROMO_NOT_REDEEMABLE;
      _balance = _initial_balance;
      _gross_prize = 0;
      if (OutPutParams.CashDeskDrawResult.m_is_winner)
      {
        _initial_balance = _final_balance.TotalBalance;
        _balance = _initial_balance - OutPutParams.CashDeskDrawResult.CashPrizeMode.NetPrize;

        // Example with a balance of 50, gross 125, taxes 20 and 5, no service charge and a net of
        // 100: CashOut 50→−50, Tax1 −50→−70, Tax2 −70→−75, service charge −75→−75, CashIn −75→25.
        // These are ledger records only; the balance itself changes once, further down.
        AccountMovements.Add(OutPutParams.OperationId, AccountId, MovementType.CashOut, _initial_balance, OutPutParams.CashDeskDrawResult.CashPrizeMode.GrossPrize,
                             OutPutParams.CashDeskDrawResult.CashPrizeMode.GrossPrize - OutPutParams.CashDeskDrawResult.CashPrizeMode.NetPrize, _balance);

        _initial_balance = _balance;
        _balance = _initial_balance - OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax1.TaxAmount;

        // Add Taxes Movement
        AccountMovements.Add(OutPutParams.OperationId, AccountId, MovementType.TaxOnPrize1, _initial_balance,
                             OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax1.TaxAmount, 0, _balance);

        _initial_balance = _balance;
        _balance = _initial_balance - OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax2.TaxAmount;

        // Add Taxes Movement
        AccountMovements.Add(OutPutParams.OperationId, AccountId, MovementType.TaxOnPrize2, _initial_balance,
                            OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax2.TaxAmount, 0, _balance);

        _initial_balance = _balance;
        _balance = _initial_balance - OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax3.TaxAmount;
        // The third tax gets an account movement only when its amount is positive. The first two
        // and the service charge are always recorded, even at zero.
        if (OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax3.TaxAmount > 0)
        {
          // Add Taxes Movement
          AccountMovements.Add(OutPutParams.OperationId, AccountId, MovementType.TaxOnPrize3, _initial_balance,
                              OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax3.TaxAmount, 0, _balance);
        }

        _initial_balance = _balance;
        _balance = _initial_balance - OutPutParams.CashDeskDrawResult.CashPrizeMode.ServiceCharge;

        AccountMovements.Add(OutPutParams.OperationId, AccountId, MovementType.ServiceCharge, _initial_balance,
          OutPutParams.CashDeskDrawResult.CashPrizeMode.ServiceCharge, 0, _balance);

        _initial_balance = _balance;
        _balance = _initial_balance + OutPutParams.CashDeskDrawResult.CashPrizeMode.NetPrize;

        AccountMovements.Add(OutPutParams.OperationId, AccountId, MovementType.CashIn, _initial_balance, 0,
                             OutPutParams.CashDeskDrawResult.CashPrizeMode.NetPrize, _balance);

        if (OutPutParams.CashDeskDrawResult.m_is_winner)
        {
          _gross_prize = OutPutParams.CashDeskDrawResult.CashPrizeMode.GrossPrize;
        }

        // Rebuild balance
        MultiPromos.AccountBalance _balance_update;
        // The first component changes by (NetPrize − GrossPrize) + GrossPrize, which is NetPrize,
        // and the second drops by GrossPrize. With gross 125 and net 100 that is +100 and −125, a
        // total of −25 that matches the taxes in the movement chain.
        _balance_update = new MultiPromos.AccountBalance((OutPutParams.CashDeskDrawResult.CashPrizeMode.NetPrize - OutPutParams.CashDeskDrawResult.CashPrizeMode.GrossPrize) + _gross_prize, -_gross_prize, 0);

        if (!MultiPromos.Trx_UpdateAccountBalance(AccountId, _balance_update, out _final_balance, SqlTrx))
        {
          return false;
        }

        CashierMovements.Add(OutPutParams.OperationId, CASHIER_MOVEMENT.PRIZE_DRAW_GROSS_OTHER,
                                                      OutPutParams.CashDeskDrawResult.CashPrizeMode.GrossPrize,
                                                      AccountId,
                                                      InPutParams.ExternalTrackData);

        // The Tax1 and Tax2 cashier movements depend on a non-zero rate, while Tax3 depends on a
        // non-zero amount. A configured first or second tax that rounds to 0.00 therefore still
        // records a zero movement.
        if (OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax1.TaxPct > 0)
        {
          CashierMovements.Add(OutPutParams.OperationId, CASHIER_MOVEMENT.TAX_ON_PRIZE1,
            OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax1.TaxAmount,
            AccountId,
            InPutParams.ExternalTrackData);
        }

        if (OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax2.TaxPct > 0)
        {
          CashierMovements.Add(OutPutParams.OperationId, CASHIER_MOVEMENT.TAX_ON_PRIZE2,
            OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax2.TaxAmount,
            AccountId,
            InPutParams.ExternalTrackData);
        }

        if (OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax3.TaxAmount > 0)
        {
          CashierMovements.Add(OutPutParams.OperationId, CASHIER_MOVEMENT.TAX_ON_PRIZE3,
            OutPutParams.CashDeskDrawResult.CashPrizeMode.Tax3.TaxAmount,
            AccountId,
            InPutParams.ExternalTrackData);
        }

        // AttributedToCompany, default "B" and compared in upper case, picks the cashier movement
        // type that carries the service charge. Any value other than "B" books it as
        // SERVICE_CHARGE_ON_COMPANY_A.
        string _service_charge_attributed_to = GeneralParam.GetString("Cashier.ServiceCharge", "AttributedToCompany", "B").ToUpper();
        if (_service_charge_attributed_to == "B")
        {
          CashierMovements.Add(OutPutParams.OperationId, CASHIER_MOVEMENT.SERVICE_CHARGE, OutPutParams.CashDeskDrawResult.CashPrizeMode.ServiceCharge, AccountId, InPutParams.ExternalTrackData, "", "", 0, 0, 0, _service_charge_tax);
        }
        else
        {
          CashierMovements.Add(OutPutParams.OperationId, CASHIER_MOVEMENT.SERVICE_CHARGE_ON_COMPANY_A, OutPutParams.CashDeskDrawResult.CashPrizeMode.ServiceCharge, AccountId, InPutParams.ExternalTrackData, "", "", 0, 0, 0, _service_charge_tax);
        }

        CashierMovements.Add(OutPutParams.OperationId, CASHIER_MOVEMENT.CASH_IN_SPLIT1, OutPutParams.CashDeskDrawResult.CashPrizeMode.NetPrize,
                            AccountId, InPutParams.ExternalTrackData);
      }
      return true;
    }

    /// <summary>
    /// Builds the gross, taxes, service charge and net of a draw result. Winners get a devolution
    /// split of m_re_gross under TAX_DRAW_CASH_PRIZE. Losers get no split, and their gross is the
    /// larger of the redeemable gross and awarded amounts when a redeemable gross exists, otherwise
    /// the larger of the non-redeemable pair. Net and Awarded are the gross minus the three taxes
    /// and the service charge.
    /// </summary>
    public static OutCashPrizeMode GetOutCashPrizeMode(RechargeOutputParameters OutPutParams)
    {
      OutCashPrizeMode _out_params;
      DevolutionPrizeParts _dvpp;

      _out_params = new OutCashPrizeMode();

      if (OutPutParams.CashDeskDrawResult.m_is_winner)
      {
        _dvpp = new DevolutionPrizeParts(ENUM_TAX_TYPE.TAX_DRAW_CASH_PRIZE);

        _out_params.GrossPrize = OutPutParams.CashDeskDrawResult.m_re_gross;
        _dvpp.Compute( OutPutParams.CashDeskDrawResult.m_re_gross, 0, true, true);

        _out_params.Tax1 = _dvpp.Tax1;
        _out_params.Tax2 = _dvpp.Tax2;
        _out_params.Tax3 = _dvpp.Tax3;
        _out_params.ServiceCharge = _dvpp.ServiceCharge;
      }
      else
      {
        if (OutPutParams.CashDeskDrawResult.m_re_gross > 0)
        {
          // A loser with m_re_gross 40 and m_re_awarded 35 gets a gross of 40. A loser with no
          // redeemable gross, m_nr_gross 0 and m_nr_awarded 15 gets 15.
          _out_params.GrossPrize = Math.Max(OutPutParams.CashDeskDrawResult.m_re_gross, OutPutParams.CashDeskDrawResult.m_re_awarded);
        }
        else
        {
          _out_params.GrossPrize = Math.Max(OutPutParams.CashDeskDrawResult.m_nr_gross, OutPutParams.CashDeskDrawResult.m_nr_awarded);
        }
      }

      _out_params.NetPrize = _out_params.GrossPrize - _out_params.Tax1.TaxAmount - _out_params.Tax2.TaxAmount - _out_params.Tax3.TaxAmount - _out_params.ServiceCharge;
      _out_params.Awarded = _out_params.NetPrize;
      _out_params.Winner = OutPutParams.CashDeskDrawResult.m_is_winner;

      return _out_params;
    }


    #region ConditionallyCashDeskDraw
    /// <summary>
    /// Handles the paths where a coupon replaces the draw. When a coupon type is given, Continue
    /// becomes false and, if SplitB is positive, that coupon promotion is credited with SplitB.
    /// Separately, a positive NR2 is credited as a cover-coupon promotion, except in CashPrize mode
    /// when draws are enabled and the player has not declined. False is returned only when reading
    /// or inserting a promotion fails.
    /// </summary>
    private static Boolean ConditionallyCashDeskDraw_InsertPromotion(Int64 OperationId, RechargeInputParameters InputParameters,
                                                        Promotion.PROMOTION_TYPE PromoPrizeCoupon, Currency RedeemableAmountToAdd, DataTable Promotions,
                                                        Currency SplitB, AccountPromotion AccountPromotion, Currency NR2, SqlTransaction SqlTrx,
                                                        out Boolean Continue, out AccountPromotion AuxPromotion)
    {
      Boolean _is_cash_prize;

      Continue = true;
      AuxPromotion = null;

      if (PromoPrizeCoupon != Promotion.PROMOTION_TYPE.UNKNOWN)
      {
        Continue = false;

        if (SplitB > 0)
        {
          if (!Promotion.ReadPromotionData(SqlTrx, PromoPrizeCoupon, out AuxPromotion))
          {
            Log.Error(String.Format("ConditionallyCashDeskDraw_InsertPromotion: Promotion.ReadPromotionData(0). Promotion {0}",
                                    PromoPrizeCoupon.ToString()));

            return false;
          }

          if (!AccountPromotion.InsertPromotionToAccount(OperationId, InputParameters.AccountId, InputParameters.AccountLevel, RedeemableAmountToAdd,
                                                            0, true, SplitB, AuxPromotion, AccountPromotion, Promotions))
          {
            Log.Error(String.Format("ConditionallyCashDeskDraw_InsertPromotion: AccountPromotion.InsertPromotionToAccount(0).OperationId {0}; AccountId: {1} ",
                                    OperationId.ToString(), InputParameters.AccountId.ToString()));

            return false;
          }
        }
      }

      // This part runs whether or not a coupon was chosen above, so one recharge can receive both
      // the coupon and the cover coupon.
      if (NR2 > 0)
      {
        _is_cash_prize = false;

        // In CashPrize mode, NR2 is held back when the draw actually takes place. Every other mode
        // always pays NR2 as a cover coupon.
        if (IsCashPrizeCashDeskDraw(InputParameters.CashDeskDraw))
        {
          if (!IsEnabledCashDeskDraws(Convert.ToInt16(InputParameters.CashDeskDraw))
              || InputParameters.ParticipateInCashDeskDraw == ParticipateInCashDeskDraw.No)
          {
            _is_cash_prize = true;
          }
        }
        else
        {
          _is_cash_prize = true;
        }


        if (_is_cash_prize)
        {
          if (!Promotion.ReadPromotionData(SqlTrx, Promotion.PROMOTION_TYPE.AUTOMATIC_PER_RECHARGE_COVER_COUPON, out AuxPromotion))
          {
            Log.Error(String.Format("ConditionallyCashDeskDraw_InsertPromotion: Promotion.ReadPromotionData(1). Promotion {0}",
                                    Promotion.PROMOTION_TYPE.AUTOMATIC_PER_RECHARGE_COVER_COUPON.ToString()));

            return false;
          }

          if (!AccountPromotion.InsertPromotionToAccount(OperationId, InputParameters.AccountId, InputParameters.AccountLevel, RedeemableAmountToAdd,
                                                              0, true, NR2, AuxPromotion, AccountPromotion, Promotions))
          {
            Log.Error(String.Format("ConditionallyCashDeskDraw_InsertPromotion: AccountPromotion.InsertPromotionToAccount(1).OperationId {0}; AccountId: {1}; IsCashPrizeCashDeskDraw: {2} ",
                                    OperationId.ToString(), InputParameters.AccountId.ToString(), true.ToString()));

            return false;
          }
        }
      }
      return true;
    } // ConditionallyCashDeskDraw_InsertPromotion

    /// <summary>
    /// Overload that takes the configuration from InputParameters.CashDeskDraw and forwards to the
    /// balance-shaped version.
    /// </summary>
    private static MultiPromos.AccountBalance GetParticipationPrice(RechargeInputParameters InputParameters, Currency SplitA, Currency SplitB, PromoGame Promogame, out MultiPromos.AccountBalance CargeDrawToSubstract)
    {
      return GetParticipationPrice(InputParameters.CashDeskDraw, SplitA, SplitB, Promogame, out CargeDrawToSubstract);
    }

    /// <summary>
    /// Amount-only price, used as the starting value by GetParticipationPriceWithRangePrice.
    /// Because &amp;&amp; binds tighter than ||, the first branch is taken in PlayerSession mode
    /// whatever SplitB is, and in CashPrize mode only when SplitB isn't zero. Promotion mode, and
    /// CashPrize with SplitB of zero, cost nothing.
    /// </summary>
    private static decimal GetParticipationPrice(Currency SplitA, Currency SplitB, ENUM_DRAW_CONFIGURATION CashDeskDrawConfiguration)
    {
      decimal ParticipationPrice;
      ParticipationPrice = 0;

      if (SplitB != 0 && IsCashPrizeCashDeskDraw(CashDeskDrawConfiguration) || IsPlayerSessionCashDeskDraw(CashDeskDrawConfiguration) )
        {
        decimal tmp_splits = SplitA + SplitB;
        // The flat price is capped by what was paid in: a price of 10 with splits 6 and 2 costs 8.
        ParticipationPrice = Math.Min(GetParticipationPrice((Int16)CashDeskDrawConfiguration), tmp_splits);
      }
      else if (IsTerminalDraw(CashDeskDrawConfiguration))
      {
        decimal max_prize = GetMaxParticipationPrice((Int16)CashDeskDrawConfiguration);

        // Terminal mode reads the price as a percentage of SplitA. A price of 10, SplitA of 300
        // and a cap of 20 give min(30, 20) = 20.
        ParticipationPrice = Math.Min((Currency)(GetParticipationPrice((Int16)CashDeskDrawConfiguration) / 100) * SplitA, max_prize);
      }

      return ParticipationPrice;
    }

    /// <summary>
    /// Balance-shaped price, negative because callers add it to the account. CashPrize and
    /// PlayerSession use the range price for the whole amount paid in. Terminal mode uses the promo
    /// game's balances when there is a promo game, and the capped percentage otherwise. Promotion
    /// mode uses the flat price. CargeDrawToSubstract, the part the caller debits right away, is
    /// set only for promo games and Promotion mode and stays zero in the other cases.
    /// </summary>
    private static MultiPromos.AccountBalance GetParticipationPrice(ENUM_DRAW_CONFIGURATION CashDeskDrawConfiguration, Currency SplitA, Currency SplitB, PromoGame Promogame, out MultiPromos.AccountBalance CargeDrawToSubstract)
    {
      MultiPromos.AccountBalance ParticipationPrice;

      ParticipationPrice = MultiPromos.AccountBalance.Zero;
      CargeDrawToSubstract = MultiPromos.AccountBalance.Zero;

      if (IsCashPrizeCashDeskDraw(CashDeskDrawConfiguration) || IsPlayerSessionCashDeskDraw(CashDeskDrawConfiguration))
      {
        // The range lookup gets SplitA + SplitB as the bet, so a recharge of 150 paid as 100 + 50
        // is priced by the range that holds 150.
        ParticipationPrice = new MultiPromos.AccountBalance(GetParticipationPriceWithRangePrice(SplitA, SplitB, (Int16)CashDeskDrawConfiguration, SplitA + SplitB) * -1, 0, 0);
      }
      else if (IsTerminalDraw(CashDeskDrawConfiguration))
      {
        if (Promogame.IsPromoGame)
        {
          ParticipationPrice = Promogame.GetPriceBalance(true);
          CargeDrawToSubstract = Promogame.GetPriceBalanceToSubstract();
        }
        else
        {
          // The charge is the smaller of this percentage amount and the cap, negated.
          decimal tmp_splits = (Decimal)(Currency)(GetParticipationPrice((Int16)CashDeskDrawConfiguration) / 100) * SplitA;

          decimal max_prize = GetMaxParticipationPrice((Int16)CashDeskDrawConfiguration);

          // Negated so the result can be added to the balance: SplitA 300, price 10 and cap 20
          // give (−20, 0, 0).
          ParticipationPrice = new MultiPromos.AccountBalance(Math.Min(tmp_splits, max_prize) * -1, 0, 0);
        }
      }
      else
      {
        // Promotion mode, and any unknown mode, charges the flat price in full and marks all of it
        // for immediate debit.
        ParticipationPrice = new MultiPromos.AccountBalance(GetParticipationPrice((Int16)CashDeskDrawConfiguration) * -1, 0, 0);
        CargeDrawToSubstract = ParticipationPrice;
      }

      return ParticipationPrice;
    }

    /// <summary>
    /// Used when draws run on the tablet. It reads the balance, limits SplitA to the total balance
    /// and returns a charge of −SplitA. SplitA changes for the caller through ref: SplitA of 100
    /// with a balance of 60 becomes 60, and the charge becomes −60.
    /// </summary>
    private static Boolean GetAccountBalanceResult( RechargeInputParameters InputParameters, ref Currency SplitA,  ref Currency SplitB,  ref Currency RedeemableAmountToAdd,
                                                   out MultiPromos.AccountBalance AmountCharged, SqlTransaction SqlTrx)
    {
      MultiPromos.AccountBalance _initial_balance;

      AmountCharged = null;

      if (!MultiPromos.Trx_UpdateAccountBalance(InputParameters.AccountId, MultiPromos.AccountBalance.Zero, out _initial_balance, SqlTrx))
      {
        Log.Error(String.Format("ConditionallyCashDeskDraw_GetAccountBalanceResult: MultiPromos.Trx_UpdateAccountBalance(1). AccountId: {0}; BalanceRedeem: {1} BalanceToAdd: {2}",
                                InputParameters.AccountId.ToString(), _initial_balance.TotalRedeemable, MultiPromos.AccountBalance.Zero.ToString()));

        return false;
      }

      // The charge can never exceed what the account holds, so the debit that follows doesn't need
      // to overdraw for this reason.
      SplitA = Math.Min(_initial_balance.TotalBalance, SplitA);

      RedeemableAmountToAdd = (SplitA + SplitB) % RedeemableAmountToAdd + (SplitA + SplitB);

      // The whole clamped SplitA is charged, not the participation price. The price is reported
      // separately by the caller's next step.
      AmountCharged = new MultiPromos.AccountBalance(SplitA * -1,0,0);
      return true;
    }

    private static Boolean CheckIfUpdateDrawPriceBalance(RechargeInputParameters InputParameters)
    {
      // True for every mode that charges a participation price in ConditionallyCashDeskDraw.
      // Promotion mode, or an unknown stored value, takes the zero-amount movement branch there
      // instead.
      return (IsCashPrizeCashDeskDraw(InputParameters.CashDeskDraw)) || (IsPlayerSessionCashDeskDraw(InputParameters.CashDeskDraw)) || (IsTerminalDraw(InputParameters.CashDeskDraw));
    }

    /// <summary>
    /// Debits the draw price without allowing negative credits, then writes one participation
    /// movement. With terminal draws enabled, or a related device running the draw, that movement
    /// is StartCardSession at the draw terminal. Otherwise CashdeskDrawParticipation is written
    /// only when CashDeskDrawMode reports NoTabletDraw. InitBalance and FinalBalance come back
    /// filled and are reused by the final balance step.
    /// </summary>
    private static Boolean ConditionallyCashDeskDraw_UpdateBalanceLessDrawBetCost(Int64 OperationId, RechargeInputParameters InputParameters, 
                                                                  String CashdeskDrawTerminalName,
                                                                  MultiPromos.AccountBalance DrawPrice, SqlTransaction SqlTrx,
                                                                  ref AccountMovementsTable AccountMovements, ref MultiPromos.AccountBalance FinalBalance,
                                                                  ref MultiPromos.AccountBalance InitBalance, ref CashierMovementsTable CashierMovements)
    {
      if (!UpdateAccountBalance_SubstractDrawPrice(InputParameters.CashDeskDraw, InputParameters.AccountId, DrawPrice, out InitBalance, out FinalBalance, false, SqlTrx))
      {
        return false;
      }
      if (Misc.IsTerminalDrawEnabled() || DrawInRelatedDevice(CashierMovements.CashierSessionInfo, InputParameters.CashDeskDraw) != CashDeskDraw.RelatedDeviceDrawMode.NoDeviceAutoDraw)
      {
        if (Misc.IsTerminalDrawEnabled())
        {
          // CashdeskDrawTerminalName is passed by value, so the name fetched here serves only this
          // movement. A failed lookup leaves an empty name instead of stopping the operation.
          if (!Misc.GetTerminalName(InputParameters.TerminalId, out CashdeskDrawTerminalName, SqlTrx))
          {
            CashdeskDrawTerminalName = "";
          }
        }

        // The movement shows the price as a positive amount: a DrawPrice of −10 on a balance of 50
        // records 50 → 40.
        AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.StartCardSession, InitBalance.TotalBalance, (DrawPrice.TotalBalance * -1), 0, FinalBalance.TotalBalance, "", InputParameters.TerminalId, CashdeskDrawTerminalName);
      }
      // Cashdesk over win type tablet
      else
      {
        CashDeskDraw.RelatedDeviceDrawMode CashDeskDrawTypeDevice;
        // Insert CashDeskDrawParticipation Movement if the draw is in the cash desk
        if (!CashDeskDrawBusinessLogic.CashDeskDrawMode(CashierMovements.CashierSessionInfo.TerminalId, SqlTrx, out CashDeskDrawTypeDevice))
        {
          return false;
        }

        // With a tablet mode other than NoTabletDraw the balance is still debited above, but no
        // participation movement is recorded here.
        if (CashDeskDrawTypeDevice == CashDeskDraw.RelatedDeviceDrawMode.NoTabletDraw)
        {
          AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.CashdeskDrawParticipation, InitBalance.TotalBalance, (DrawPrice.TotalBalance * -1), 0, FinalBalance.TotalBalance);
        }
      }
      return true;
    }

    /// <summary>
    /// Tablet counterpart of the bet-cost step. It debits AmountCharged (the whole clamped SplitA)
    /// while allowing negative credits, reports the participation price as a positive amount in the
    /// result, and writes either a StartCardSession movement or, when CreateAccountMovement allows
    /// it, a CashdeskDrawParticipation movement.
    /// </summary>
    private static Boolean ConditionallyCashDeskDraw_UpdateBalanceLessAmountCharged(Int64 OperationId, RechargeInputParameters InputParameters,
                                                                   String CashdeskDrawTerminalName,
                                                                   MultiPromos.AccountBalance AmountCharged, MultiPromos.AccountBalance ChargeDraw, 
                                                                   SqlTransaction SqlTrx, ref AccountMovementsTable AccountMovements, 
                                                                   ref MultiPromos.AccountBalance FinalBalance, ref MultiPromos.AccountBalance InitBalance, ref RechargeOutputParameters OutputParameters)
    {
      if (!UpdateAccountBalance_SubstractDrawPrice(InputParameters.CashDeskDraw, InputParameters.AccountId, AmountCharged, out InitBalance, out FinalBalance, true, SqlTrx))
      {
        return false;
      }

      // ChargeDraw is negative, so a price balance of −10 is reported as a participation amount of
      // 10.
      OutputParameters.CashDeskDrawResult.m_participation_amount = ChargeDraw.TotalBalance * -1;

      if (Misc.IsTerminalDrawEnabled() || CashDeskDraw.IsCashDeskDrawTabletEnabled())
      {
        AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.StartCardSession, InitBalance.TotalBalance, (AmountCharged.TotalBalance * -1), 0, FinalBalance.TotalBalance, "", InputParameters.TerminalId, CashdeskDrawTerminalName);
      }
      else
      {
        if (CashDeskDraw.CreateAccountMovement())
        {
          AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.CashdeskDrawParticipation, InitBalance.TotalBalance, (AmountCharged.TotalBalance * -1), 0, FinalBalance.TotalBalance);
        }
      }

      return true;
    }

    /// <summary>
    /// Finishes PlayerSession and Terminal draws. It stores a play session for the draw, links it
    /// to the saved draw row, applies the redeemable prize together with the participation price,
    /// credits non-redeemable winnings as a hidden promotion, and writes the closing movement for
    /// the mode in use. IniAccountBalance is returned as the balance the session is shown to start
    /// from. Finished is set for winners so the caller skips its own promotion step.
    /// </summary>
    private static Boolean ConditionallyCashDeskDraw_SetFinalAccountBalance(Int64 OperationId, Currency SplitA, RechargeInputParameters InputParameters, bool IsTerminalDraw, bool IsPlayerSession,
                                                             Currency RedeemableAmountToAdd, MultiPromos.AccountBalance ChargeDraw, PromoGame Promogame,
                                                             ref Int64 PlaySessionId, ref CashDeskDraw Draw, ref AccountMovementsTable AccountMovements,
                                                             ref MultiPromos.AccountBalance InitialBalance, ref String CashdeskDrawTerminalName, ref MultiPromos.AccountBalance FinalBalance,
                                                             ref AccountPromotion AuxPromotion, ref CashierMovementsTable CashierMovements, 
                                                             ref AccountPromotion AccountPromotion, ref DataTable Promotions, ref MultiPromos.AccountBalance IniAccountBalance,
                                                             ref Boolean Finished,
                                                             SqlTransaction SqlTrx
                                                             )
    {
      long _sorter_terminal_id;
      MultiPromos.AccountBalance _account_balance;
      Currency _re_awarded;
      Currency _cash_desk_balance;
      MultiPromos.AccountBalance _account_balance_to_update;
      decimal _points_balance;

      IniAccountBalance = null;
      PlaySessionId = 0;

      // Balance right after the participation step. The tablet end-of-session movement uses it as
      // its starting total.
      _cash_desk_balance = FinalBalance.TotalBalance;

      decimal _total_aux = SplitA;
      decimal _total_aux_tablet = SplitA;
      decimal _awarded_ilimited;
      MultiPromos.AccountBalance _awarded_termnials_limited;

      // Only SplitA is counted as this draw's company-A cash-in, and CashdeskDrawPlaySession
      // movements use it as the played amount.
      Draw.Parameters.m_total_cash_in_company_a = SplitA;

      // Only DRAW_02 takes the terminal and an existing play session from the request. With a
      // positive session id, Trx_InsertPlaySession updates that session instead of inserting a new
      // one.
      if (Draw.DrawId == (Int16)ENUM_DRAW_CONFIGURATION.DRAW_02)
      {
        Draw.Parameters.m_terminal_id = InputParameters.TerminalId;
        Draw.Parameters.m_play_session_id = InputParameters.PlaySessionId;
      }

      // InitialBalance, the balance before the participation charge, becomes the session's initial
      // balance. _sorter_terminal_id receives the terminal the session was stored against.
      if (!Trx_InsertPlaySession(Draw, InitialBalance, out PlaySessionId, out _sorter_terminal_id, InputParameters.CashDeskDraw, SqlTrx))
      {
        Log.Error(String.Format("ConditionallyCashDeskDraw: Trx_InsertPlaySession."));

        return false;
      }
      if (Draw != null)
      {
        // Links the saved CASHDESK_DRAWS row to the new session and terminal by draw id.
        Trx_UpdateCashDeskDraw(Draw, PlaySessionId, _sorter_terminal_id, SqlTrx);
      }

      // Participation amount of the result. It is used below as the bet of end-of-session
      // movements and to reduce the tablet figures.
      _awarded_ilimited = Draw.Result.m_participation_amount;
      _re_awarded = 0;

      // Only winners count awards in this step. Loser awards are credited as promotions by the
      // caller.
      if (Draw.Result.m_is_winner)
      {
        _re_awarded = Draw.Result.m_nr_awarded + Draw.Result.m_re_awarded;
      }

      AccountMovements.SetPlaySessionId(PlaySessionId);

      _account_balance = new MultiPromos.AccountBalance(0, 0, 0);

      // Inicializar el balance con el promoREdeemable.
      if (Draw.Result.m_is_winner && Draw.Result.m_re_awarded > 0)
      {
        // Terminal draws pay the redeemable prize into the first component. Terminal promo games
        // split it into the second component (redeemable) and the third (non-redeemable). Other
        // modes pay it into the second. For 50 won that gives terminal (50,0,0), promo game
        // (0,50,nr) and player session (0,50,0).
        if (IsTerminalDraw)
        {
          _account_balance = new MultiPromos.AccountBalance(Draw.Result.m_re_awarded, 0, 0);
          if (Promogame.IsPromoGame)
          {
            _account_balance = new MultiPromos.AccountBalance(0, Draw.Result.m_re_awarded, Draw.Result.m_nr_awarded);
          }
        }
        else
        {
          _account_balance = new MultiPromos.AccountBalance(0, Draw.Result.m_re_awarded, 0);
        }
      }

      if (!CashDeskDraw.IsCashDeskDrawTabletEnabled())
      {
        // Without the tablet only the redeemable prize is prepared here, in the second component.
        // The participation price is applied with it in the update below.
        _awarded_termnials_limited = new MultiPromos.AccountBalance(0, Draw.Result.m_re_awarded, 0);
      }
      else
      {
        // Cashier draws with re-use win balance.
        // Remove win amount from cashier stats.
        _total_aux_tablet = _total_aux - _awarded_ilimited + _re_awarded;

        // On the tablet the player keeps SplitA minus the participation amount as the first
        // component, plus the redeemable prize. SplitA 100, participation 10 and a prize of 50
        // give (90, 50, 0), and the tablet total above becomes 100 − 10 + 50 = 140.
        _awarded_termnials_limited = new MultiPromos.AccountBalance((SplitA - _awarded_ilimited), Draw.Result.m_re_awarded, 0);
      }

      //Ahora sí actualizamos el balance, puesto que sé la cantidad de PROMO_REDEEMABLE a añadir.            
      if (!CashDeskDraw.IsCashDeskDrawTabletEnabled())
      {
        // Without the tablet, the prize and the negative ChargeDraw are applied together, so a
        // prize of (0,50,0) and a price of −10 change the balance by (−10, 50, 0). For terminal
        // promo games with a game id above 1, nothing is written and the balances are only
        // computed.
        if (!UpdateAccountBalance_AddDrawPrize(InputParameters.CashDeskDraw, Promogame.Id, InputParameters.AccountId, _account_balance, ChargeDraw, ref InitialBalance, out _account_balance_to_update, out _points_balance, SqlTrx))
        {
          return false;
        }
      }
      else
      {
        // The failure here is logged and stops processing.
        if (!MultiPromos.Trx_UpdateAccountBalance(InputParameters.AccountId, _awarded_termnials_limited, true, 0, out _account_balance_to_update, out _points_balance, SqlTrx))
        {
          Log.Error(String.Format("ConditionallyCashDeskDraw: MultiPromos.Trx_UpdateAccountBalance(3). AccountId: {0}; BalanceRedeem: {1} BalanceToAdd: {2}",
                                  InputParameters.AccountId.ToString(), InitialBalance.TotalRedeemable, _account_balance.TotalBalance.ToString()));

          return false;
        }
      }

      // Start balance shown for the session: the updated balance with the prize taken out and the
      // negative charge subtracted, which adds the price back. A charge of −10 raises the figure
      // by 10.
      IniAccountBalance = _account_balance_to_update - _account_balance - ChargeDraw;
      // Total after the prize update. The tablet end-of-session movement uses it as its final
      // balance.
      Currency _draw_final_Balance = _account_balance_to_update.TotalBalance;

      //Ahora actualizaremos el balance con NO_REDEEMBALE y otros datos tales como cash-in, reserva, etc.
      if (Draw.Result.m_is_winner && Draw.Result.m_nr_awarded > 0)
      {
        // Non-redeemable winnings become a hidden promotion, except for terminal promo games,
        // whose figures come from the prize balance built above.
        if (!CashDeskDrawBusinessLogic.IsTerminalDraw(InputParameters.CashDeskDraw) || !Promogame.IsPromoGame)
        {
          // Insertar promoción.
          if (!Promotion.ReadPromotionData(SqlTrx, Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_PLAY_SESSION_WINNER_NR_HIDDEN, out AuxPromotion))
          {
            Log.Error(String.Format("ConditionallyCashDeskDraw: Promotion.ReadPromotionData(2). Promotion {0}",
                                    Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_PLAY_SESSION_WINNER_NR_HIDDEN.ToString()));
            return false;
          }

          if (!AccountPromotion.InsertPromotionToAccount(OperationId, InputParameters.AccountId, InputParameters.AccountLevel, RedeemableAmountToAdd,
               0, true, Draw.Result.m_nr_awarded, AuxPromotion, AccountPromotion, Promotions))
          {
            Log.Error(String.Format("ConditionallyCashDeskDraw: AccountPromotion.InsertPromotionToAccount(3). OperationId {0}; AccountId: {1}",
                                    OperationId.ToString(), InputParameters.AccountId.ToString()));

            return false;
          }

          // The promotion credit isn't applied to the balance here. The third component is added
          // only to the figures used for the session movements.
          _account_balance = new MultiPromos.AccountBalance(0, 0, Draw.Result.m_nr_awarded);

          IniAccountBalance = _account_balance_to_update;

          _account_balance_to_update = _account_balance_to_update + _account_balance;

          // With DrawReserveBalance the session start is raised by the participation amount, so a
          // price of 10 makes the session appear to start 10 higher.
          if (CashDeskDraw.DrawReserveBalance())
          {
            MultiPromos.AccountBalance _add_total = new MultiPromos.AccountBalance(_awarded_ilimited, 0, 0);

            IniAccountBalance = _account_balance_to_update - _account_balance + _add_total;
          }
        }
        else
        {
          IniAccountBalance = InitialBalance;
          _account_balance_to_update = InitialBalance + _account_balance;
        }

        // Cashier draws with re-use win balance.
        // Add win amount for session initial balance
        // IniAccountBalance is different that 0 here.
        if (CashDeskDraw.IsCashDeskDrawTabletEnabled())
        {
          // On the tablet the session start is likewise raised by the participation amount,
          // replacing whatever the branches above computed.
          MultiPromos.AccountBalance _add_total = new MultiPromos.AccountBalance(_awarded_ilimited, 0, 0);

          IniAccountBalance = _account_balance_to_update - _account_balance + _add_total;
        }
      }

      // A closing movement is written for every player-session draw and, in the other modes that
      // reach this step, only for winners.
      if (IsPlayerSession || (Draw.Result.m_is_winner))
      {
        // Start Session
        if (GetPrizeMode(Draw.DrawId) == PrizeMode.Terminal)
        {
          // Terminal mode without terminal draws writes a cash-desk play-session movement. With
          // terminal draws it ends the card session at the terminal and, for cashier terminals,
          // also updates the draw terminal's statistics.
          if (!Misc.IsTerminalDrawEnabled())
          {
            if (!CashDeskDraw_PlaySession(OperationId, (int)Draw.DrawTerminalId, InputParameters, AccountMovements, CashdeskDrawTerminalName, IniAccountBalance, _account_balance_to_update, _re_awarded, SqlTrx))
            {       
              return false;
            }
          }
          else
          {         
            // The participation amount is the bet and _re_awarded the win of the EndCardSession
            // movement written here.
            if (!CashDeskTerminalDraw_EndCardSession(OperationId, InputParameters, AccountMovements, CashdeskDrawTerminalName, IniAccountBalance, _account_balance_to_update, _re_awarded,
                                                     _awarded_ilimited, SqlTrx))
            {
              return false;
            }
            if (InputParameters.IsCashier)
            {
              if (!UpdateTerminalStatsAndInsertTerminalGame(SqlTrx, Draw, out CashdeskDrawTerminalName))
              {
                return false;
              }
            }
          }
        }
        // Cashier draws with re-use win balance.
        else if (CashDeskDraw.IsCashDeskDrawTabletEnabled())
        {
          // Tablet mode records one EndCardSession with the tablet prize total, the balance after
          // the participation step and the balance after the prize update.
          if (!CashDeskDrawTablet_EndCardSession(OperationId, Draw, InputParameters, AccountMovements, _total_aux_tablet, _cash_desk_balance, _draw_final_Balance, SqlTrx))
          {
            return false;
          }
        }
        else
        {
          if (CashDeskDraw.CreateAccountMovement())
          {
            // Only when CreateAccountMovement allows it. The played amount is the SplitA stored in
            // the draw parameters, and the win is the redeemable plus non-redeemable award.
            AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.CashdeskDrawPlaySession, IniAccountBalance.TotalBalance,
            Draw.Parameters.m_total_cash_in_company_a, _re_awarded, _account_balance_to_update.TotalBalance, "", (int)Draw.DrawTerminalId, CashdeskDrawTerminalName);
          }
        }
      }

      // Winners are fully paid at this point, and the caller returns as soon as it sees Finished.
      if (Draw.Result.m_is_winner)
      {
        Finished = true;
      }
      return true;
    } // ConditionallyCashDeskDraw_SetFinalAccountBalance
     
    /// <summary>
    /// Writes an EndCardSession movement with BetAmount played and WonAmount won. With terminal
    /// draws enabled the terminal name is fetched again, and a failed lookup returns false.
    /// Exceptions are logged and return false.
    /// </summary>
    private static bool CashDeskTerminalDraw_EndCardSession(Int64 OperationId, RechargeInputParameters InputParameters, AccountMovementsTable AccountMovements,
                                                  String CashdeskDrawTerminalName, MultiPromos.AccountBalance IniBalance,
                                                  MultiPromos.AccountBalance FinBalance, Currency WonAmount, Currency BetAmount, SqlTransaction SqlTrx)
    {
      
      try
      {
        if (Misc.IsTerminalDrawEnabled())
        {
          // DrawCashier TerminalName in Effective
          if (!Cashier.CashDeskDrawGetTerminalName(SqlTrx, InputParameters.TerminalId, out CashdeskDrawTerminalName))
          {
            return false;
          }
        }

        AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.EndCardSession, IniBalance.TotalBalance, BetAmount, 
                                WonAmount, FinBalance.TotalBalance, "", InputParameters.TerminalId, CashdeskDrawTerminalName);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }
    /// <summary>
    /// Writes a CashdeskDrawPlaySession movement with no bet and WonAmount won, but only when
    /// CreateAccountMovement allows it and the terminal's related mode is NoTabletDraw. In every
    /// other case it succeeds without writing anything.
    /// </summary>
    private static bool CashDeskDraw_PlaySession(Int64 OperationId, int CashdeskDrawTerminalId, RechargeInputParameters InputParameters, AccountMovementsTable AccountMovements,
                                                  String CashdeskDrawTerminalName, MultiPromos.AccountBalance IniBalance,
                                                  MultiPromos.AccountBalance FinBalance, Currency WonAmount, SqlTransaction SqlTrx)
    {
      try
      {
        CashDeskDraw.RelatedDeviceDrawMode CashDeskDrawTypeDevice;

        if (!CashDeskDrawMode(CashdeskDrawTerminalId, SqlTrx, out CashDeskDrawTypeDevice))
        {
          return false;
        }
        // Cashdesk over win type tablet does not insert play session
        if (CashDeskDraw.CreateAccountMovement() && CashDeskDrawTypeDevice == CashDeskDraw.RelatedDeviceDrawMode.NoTabletDraw)
        {
          AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.CashdeskDrawPlaySession, IniBalance.TotalBalance,
                                    0, WonAmount, FinBalance.TotalBalance, "", CashdeskDrawTerminalId, CashdeskDrawTerminalName);
        }
        
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Refreshes the draw terminal's statistics as if one game had been played. The participation
    /// amount is the played amount, and one win is counted with the sum of the redeemable and
    /// non-redeemable awards. Draw_terminal_name is set from the lookup, and callers use it for
    /// their own movements.
    /// </summary>
    public static bool UpdateTerminalStatsAndInsertTerminalGame(SqlTransaction SqlTrx, CashDeskDraw Draw, out String Draw_terminal_name)
    {
      // Get current draw_terminal_name
      if (!Cashier.CashDeskDrawGetTerminalName(SqlTrx, Draw.DrawTerminalId, out Draw_terminal_name))
      {
          return false;
      }
      TerminalStats _terminal_stats = new TerminalStats();

      _terminal_stats.TerminalId = (Int32)Draw.DrawTerminalId;
      _terminal_stats.TerminalName = Draw_terminal_name;
      _terminal_stats.GameId = Cashier.GetCashierDrawGame(SqlTrx);

      _terminal_stats.LastPlayedAmount = Draw.Result.m_participation_amount;
      _terminal_stats.LastWonCount = 1;
      _terminal_stats.LastWonAmount = Draw.Result.m_nr_awarded + Draw.Result.m_re_awarded;

      if (!_terminal_stats.UpdateTerminalStats(SqlTrx)) // Update like in table drop.
      {
        return false;
      }
      _terminal_stats.InsertTerminalGameTranslation(SqlTrx);
      return true;
    }

    // CashDeskDrawTablet_EndCardSession is the same as CashDeskDraw_PlaySession but inserts 
    // more data for Cashier stats and 2 values from the play session has been changed by draws data.
    private static bool CashDeskDrawTablet_EndCardSession(Int64 OperationId, CashDeskDraw Draw, RechargeInputParameters InputParameters, AccountMovementsTable AccountMovements,
                                                  Currency TotalPrize, Currency InitialTotalBalance, Currency FinTotalBalance,
                                                  SqlTransaction SqlTrx)
    {
      // The name comes back from UpdateTerminalStatsAndInsertTerminalGame, so the statistics
      // update runs before the movement and its failure stops the movement.
      String Draw_terminal_name;

      try
      {
        if (!UpdateTerminalStatsAndInsertTerminalGame(SqlTrx, Draw, out Draw_terminal_name))
        {
          return false;
        }

        AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.EndCardSession, InitialTotalBalance, 0, TotalPrize, 
                                FinTotalBalance, "", (int)Draw.DrawTerminalId, Draw_terminal_name);

        return true;
      }

      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Entry point of the draw that comes with a recharge. When draws are disabled, the player
    /// declines, or the draw fails with PrizeCoupon configured, a coupon promotion replaces the
    /// draw and the method ends. Otherwise the draw is generated and saved, the participation price
    /// is charged and recorded, PlayerSession and Terminal draws get their play session and may
    /// finish there, and the remaining awards are credited as winner or loser promotions.
    /// Everything runs in SqlTrx, and false is returned at the first step that fails.
    /// </summary>
    public static Boolean ConditionallyCashDeskDraw (Int64 OperationId, RechargeInputParameters InputParameters, 
                                                    Currency RedeemableAmountToAdd, DataTable Promotions,
                                                    AccountMovementsTable AccountMovements, CashierMovementsTable CashierMovements, 
                                                    SqlTransaction SqlTrx, 
                                                    Currency SplitA, Currency SplitB, Currency ProvisioningTax, Currency NR2,
                                                    AccountPromotion AccountPromotion, 
                                                    Int64 GameId,
                                                    out RechargeOutputParameters OutputParameters,
                                                    out Int64 PlaySessionId)
    {
      Boolean _ok;
      CashDeskDraw _draw;
      AccountPromotion _promotion;
      Promotion.PROMOTION_TYPE _promo_prize_coupon;
      Promotion.PROMOTION_TYPE _room_promotion;
      Promotion.PROMOTION_TYPE _promo_loser_coupon;
      Boolean _continue;
      Boolean _finished;
      Boolean _isplay_session;
      Boolean _isterminal;
      MultiPromos.AccountBalance _ini_balance;
      MultiPromos.AccountBalance _final_balance;
      MultiPromos.AccountBalance _charge_draw;
      MultiPromos.AccountBalance _AmountCharged;
      MultiPromos.AccountBalance _cash_draw_charge;
      MultiPromos.AccountBalance _participation_price;
      CashDeskDraw.RelatedDeviceDrawMode _DrawInRelatedDevice;
      Int64 _ModifiedPlaySession;
      int _terminalID;
      String _terminalName;

      PlaySessionId = 0;
      // Created up front, so a coupon path still hands back an empty result tied to the operation.
      OutputParameters = new RechargeOutputParameters(OperationId);

      _draw = null;
      _promotion = null;
      _promo_prize_coupon = Promotion.PROMOTION_TYPE.UNKNOWN;
      _promo_loser_coupon = Promotion.PROMOTION_TYPE.UNKNOWN;
      _final_balance = MultiPromos.AccountBalance.Zero;
      _ini_balance = MultiPromos.AccountBalance.Zero;

      _room_promotion = Promotion.PROMOTION_TYPE.UNKNOWN;

      _cash_draw_charge = null;
      _ModifiedPlaySession = 0;
      _terminalID = 0;
      _terminalName = null;
      _charge_draw = MultiPromos.AccountBalance.Zero;
      _AmountCharged = MultiPromos.AccountBalance.Zero;
      _participation_price = MultiPromos.AccountBalance.Zero;
      _isplay_session = false;
      _isterminal = false;
      _finished = false;

      PromoGame _PromoGameTerminalWelcome;
      _PromoGameTerminalWelcome = new PromoGame();

      // A game id above 1 loads a promo game. An id of 0 or 1 keeps the empty PromoGame, whose
      // IsPromoGame the later steps test.
      if (GameId > 1)
      {
        _PromoGameTerminalWelcome = new PromoGame(GameId);
      }

      _ok = IsEnabledCashDeskDraws(Convert.ToInt16(InputParameters.CashDeskDraw));

      // Check if it's a cash desk draw
      InputParameters.IsCashier = Cashier.CheckIsTerminalCashier(InputParameters.TerminalId, SqlTrx);

      // A draw terminal must be found even when draws are disabled, because the method fails here
      // before any coupon is granted.
      if (!GetCashDeskDrawTerminalData(TerminalTypes.CASHDESK_DRAW, out _terminalID, out _terminalName, InputParameters.WebGameTablet, SqlTrx))
      {
        Log.Error(String.Format("ConditionallyCashDeskDraw: GetCashDeskDrawTerminalData()."));

        return false;
      }

      // For a cashier terminal the request's terminal id is replaced by the draw terminal's id, so
      // every later movement and session refers to the draw terminal.
      if (InputParameters.IsCashier)
      {
        InputParameters.TerminalId = _terminalID;
      }

      // Stores the related draw mode in the cashier session, where DrawInRelatedDevice reads it
      // later.
      if (!Cashier.ReadRelatedDrawMode(SqlTrx, InputParameters.TerminalId, out CashierMovements.CashierSessionInfo.RelatedDeviceDraw))
      {
        Log.Error(String.Format("ConditionallyCashDeskDraw: Cashier.ReadRelatedDrawMode()."));

        return false;
      }

      // Choosing a coupon type here is what later makes ConditionallyCashDeskDraw_InsertPromotion
      // stop the method after crediting it.
      if (!_ok)
      {
        _promo_prize_coupon = Promotion.PROMOTION_TYPE.AUTOMATIC_PER_RECHARGE_PRIZE_COUPON;
      }
      else
      {
        if (InputParameters.ParticipateInCashDeskDraw == ParticipateInCashDeskDraw.No)
        {
          _promo_prize_coupon = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_PLAYER_SAID_NO;
        }
        else
        {

          if (!CashDeskDrawBusinessLogic.GenerateCashdeskDraw(OperationId, InputParameters.AccountId, SplitA,
                                                              SplitB, ProvisioningTax, out _draw, out OutputParameters.ErrorCode,
                                                              out OutputParameters.ErrorMessage,
                                                              InputParameters.CashDeskDraw,
                                                              SqlTrx,
                                                              (Int64)GameId))
          {
            CashDeskDrawBusinessLogic.ActionOnServerDown _why;
            _why = CashDeskDrawBusinessLogic.GetActionOnServerDown(Convert.ToInt16(InputParameters.CashDeskDraw));

            // Only PrizeCoupon keeps the recharge going after a failed draw. Every other action
            // returns false, and the error code and message from GenerateCashdeskDraw stay in
            // OutputParameters.
            if (_why != CashDeskDrawBusinessLogic.ActionOnServerDown.PrizeCoupon)
            {
              Log.Warning("ConditionallyCashDeskDraw: ActionOnServerDown.RechargeDisabled");

              return false;
            }
            _promo_prize_coupon = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_SERVER_DOWN;
          }
          else
          {
            // The draw is tied to the terminal id in use at this point, possibly the replaced draw
            // terminal. The final-balance step and the session movements read it as
            // DrawTerminalId.
            _draw.DrawTerminalId = InputParameters.TerminalId;
          }
        }
      }

      if (!ConditionallyCashDeskDraw_InsertPromotion(OperationId, InputParameters, _promo_prize_coupon, RedeemableAmountToAdd,
                                                    Promotions, SplitB, AccountPromotion, NR2,
                                                    SqlTrx, out _continue, out _promotion))
      {

        return false;
      }

      // A coupon was granted instead of a draw, and the recharge goes on without any draw effects.
      if (!_continue)
      {
        return true;
      }

      // Past the coupon check, GenerateCashdeskDraw has succeeded, so this guards only against it
      // handing back no draw.
      if( _ok && _draw == null)
      {
        Log.Error(String.Format("ConditionallyCashDeskDraw: Draw Null"));

        return false;
      }

      // Both flags come from the configuration stored in the draw, and they decide below whether
      // the final-balance step runs.
      _isplay_session = (GetPrizeMode(_draw.DrawId) == CashDeskDrawBusinessLogic.PrizeMode.PlayerSession);
      _isterminal = (GetPrizeMode(_draw.DrawId) == CashDeskDrawBusinessLogic.PrizeMode.Terminal);
      OutputParameters.CashDeskDrawResult = _draw.Result;

      // _participation_price is the full negative price, and _charge_draw is the part debited in
      // the bet-cost step. In CashPrize and PlayerSession modes _charge_draw stays zero.
      _participation_price = GetParticipationPrice( InputParameters,  SplitA, SplitB, _PromoGameTerminalWelcome, out _charge_draw);
     
      // Chip-sale recharges skip the cashier participation movement.
      if (!InputParameters.ChipSaleRegister)
      {
        // Insert CashDeskDrawParticipation Movement if the draw is in the cash desk
        if (!CashDeskDrawBusinessLogic.CashDeskDrawMode(CashierMovements.CashierSessionInfo.TerminalId, SqlTrx, out _DrawInRelatedDevice))
        {
          return false;
        }

        if (CashDeskDraw.CreateCashierMovement())
        {
          if (_DrawInRelatedDevice == CashDeskDraw.RelatedDeviceDrawMode.NoTabletDraw)
          {
            CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PARTICIPATION_IN_CASHDESK_DRAW, (_participation_price.TotalBalance * -1), InputParameters.AccountId, InputParameters.ExternalTrackData);
          }
        }
      }
      if (CheckIfUpdateDrawPriceBalance(InputParameters))
      {
        // Stored as a positive amount in the result that is handed back to the caller.
        OutputParameters.CashDeskDrawResult.m_participation_amount = _participation_price.TotalBalance * -1;

        // If CashDesk game mode lets draws in equipment take into account player game mode
        if (!CashDeskDraw.IsCashDeskDrawTabletEnabled())
        {
          // _final_balance and _ini_balance come back filled and are passed on to the
          // final-balance step. _terminalName is passed by value, so names fetched inside don't
          // return.
          if (!ConditionallyCashDeskDraw_UpdateBalanceLessDrawBetCost(OperationId, InputParameters, _terminalName, _charge_draw, SqlTrx, ref AccountMovements, 
                                                                                         ref _final_balance, ref _ini_balance, ref CashierMovements))
          {
            return false;
          }
        }
        else
        {
          // Tablet mode charges the whole clamped SplitA instead of the price. SplitA and
          // RedeemableAmountToAdd may change for the rest of this method.
          if (!GetAccountBalanceResult(InputParameters, ref SplitA, ref SplitB, ref RedeemableAmountToAdd, out _AmountCharged, SqlTrx))
          {
            return false;
          }
          // Cashier draws with re-use win balance.
          // Withdraw draws data as a single movement
          if (!ConditionallyCashDeskDraw_UpdateBalanceLessAmountCharged(OperationId, InputParameters, _terminalName, _AmountCharged,
                                                                                                 _participation_price, SqlTrx, ref AccountMovements, ref _final_balance, ref _ini_balance, ref OutputParameters))
          {
            return false;
          }
        }
      }
      else // If it isn't winner it has to be register participation movement, re-use sell logic
      {
        // Promotion mode: no money moves, but a zero-amount participation or card-session movement
        // marks the draw in the account history.
        if (!Misc.IsTerminalDrawEnabled())
        {
          CashDeskDraw.RelatedDeviceDrawMode CashDeskDrawTypeDevice;
          // Cashdesk with draw type in tablet does not insert CashDeskDrawParticipation movements
          if (!CashDeskDrawBusinessLogic.CashDeskDrawMode(CashierMovements.CashierSessionInfo.TerminalId, SqlTrx, out CashDeskDrawTypeDevice))
          {
            return false;
          }
          if (CashDeskDraw.CreateAccountMovement() && CashDeskDrawTypeDevice == CashDeskDraw.RelatedDeviceDrawMode.NoTabletDraw)
          {
            // Same NoTabletDraw and CreateAccountMovement conditions as the other participation
            // movements, but with all amounts at zero.
            AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.CashdeskDrawParticipation, 0, 0, 0, 0);
          }
        }
        else
        {
          AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.StartCardSession, 0, 0, 0, 0);
        }
      }

      // If the user is winner always will be a cash desk draw.

      if (_isplay_session || _isterminal)
      {
        // _cash_draw_charge receives the session start balance, which is used again for the
        // terminal closing movements at the end.
        if (!ConditionallyCashDeskDraw_SetFinalAccountBalance(OperationId, SplitA, InputParameters, _isterminal, _isplay_session,
                                                              RedeemableAmountToAdd, _participation_price, _PromoGameTerminalWelcome, ref _ModifiedPlaySession, ref _draw,
                                                              ref AccountMovements, ref _ini_balance, ref _terminalName, ref _final_balance,
                                                              ref _promotion, ref CashierMovements, ref AccountPromotion, ref Promotions, ref _cash_draw_charge, ref _finished,
                                                              SqlTrx))
        {
          return false;
        }

        // Winners in these modes were paid inside the final-balance step.
        if (_finished)
        {

          return true;
        }
      }

      // Promotion choice: winners use the WINNER types, with NR2-in-kind for UNR and NoRedeemable2
      // prizes and RE-in-kind for ReInKind. Losers with a prize type other than Nothing use the
      // LOSER types.
      if (_draw.Result.m_is_winner)
      {
        _promo_loser_coupon = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_RE;
        _room_promotion = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_NR;

        // Only the non-redeemable promotion type changes for these prize types. The redeemable one
        // stays AUTOMATIC_CASH_DESK_DRAW_WINNER_RE.
        if (_draw.Result.m_prize_category.m_prize_type == PrizeType.UNR
            || _draw.Result.m_prize_category.m_prize_type == PrizeType.NoRedeemable2)
        {
          _room_promotion = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_NR2_IN_KIND;
        }
        else if (_draw.Result.m_prize_category.m_prize_type == PrizeType.ReInKind)
        {
          _promo_loser_coupon = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_RE_IN_KIND;
        }

      }
      else
      {
        // A loser whose prize type is Nothing keeps both promotion types at UNKNOWN.
        if (_draw.Result.m_prize_category.m_prize_type != PrizeType.Nothing)
        {
          _promo_loser_coupon = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_LOSER_RE;
          _room_promotion = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_LOSER_NR;

          if (_draw.Result.m_prize_category.m_prize_type == PrizeType.UNR
              || _draw.Result.m_prize_category.m_prize_type == PrizeType.NoRedeemable2)
          {
            _room_promotion = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_LOSER_NR2_IN_KIND;
          }
        }
      }

      // Insert promotions -----------------------------------
      if (_draw.Result.m_nr_awarded > 0)
      {
        // The non-redeemable award is credited through the promotion type chosen above.
        if (!Promotion.ReadPromotionData(SqlTrx, _room_promotion, out _promotion))
        {
          Log.Error(String.Format("ConditionallyCashDeskDraw: Promotion.ReadPromotionData(3). OperationId {0}; AccountId: {1}",
                                  OperationId.ToString(), InputParameters.AccountId.ToString()));

          return false;
        }

        // In Terminal mode the non-redeemable promotion is increased by the absolute value of the
        // price's first component. An award of 15 with a price of −10 credits 25.
        if (!AccountPromotion.InsertPromotionToAccount(OperationId, InputParameters.AccountId, InputParameters.AccountLevel, RedeemableAmountToAdd,
                                                            0, true, _draw.Result.m_nr_awarded + (_isterminal ? Math.Abs(_participation_price.Redeemable) : 0), _promotion, AccountPromotion, Promotions))
        {
          Log.Error(String.Format("ConditionallyCashDeskDraw: AccountPromotion.InsertPromotionToAccount(4). OperationId {0}; AccountId: {1}; ChargeTerminalDraw: {2}",
                                  OperationId.ToString(), InputParameters.AccountId.ToString(), _participation_price.Redeemable.ToString()));

          return false;
        }

        // The taxes of the promotion just inserted are read from the first row of Promotions, with
        // database nulls read as 0.
        _draw.Result.m_unr_tax1 = Promotions.Rows[0]["ACP_PRIZE_TAX1"] == DBNull.Value ? 0 : (Decimal)Promotions.Rows[0]["ACP_PRIZE_TAX1"];
        _draw.Result.m_unr_tax2 = Promotions.Rows[0]["ACP_PRIZE_TAX2"] == DBNull.Value ? 0 : (Decimal)Promotions.Rows[0]["ACP_PRIZE_TAX2"];
        _draw.Result.m_unr_tax3 = Promotions.Rows[0]["ACP_PRIZE_TAX3"] == DBNull.Value ? 0 : (Decimal)Promotions.Rows[0]["ACP_PRIZE_TAX3"];
      }

      // The redeemable award is credited through the type held in _promo_loser_coupon, which the
      // choice above also sets for winners.
      if (_draw.Result.m_re_awarded > 0)
      {
        if (!Promotion.ReadPromotionData(SqlTrx, _promo_loser_coupon, out _promotion))
        {
          Log.Error(String.Format("ConditionallyCashDeskDraw: Promotion.ReadPromotionData(4). OperationId {0}; AccountId: {1}",
                                  OperationId.ToString(), InputParameters.AccountId.ToString()));

          return false;
        }

        decimal _award_amount = _draw.Result.m_re_awarded;

        // CashPrize and Terminal winners are credited the gross redeemable prize, and everyone
        // else gets m_re_awarded.
        if ((GetPrizeMode(_draw.DrawId) == CashDeskDrawBusinessLogic.PrizeMode.CashPrize || _isterminal) && _draw.Result.m_is_winner)
        {
          _award_amount = _draw.Result.m_re_gross;
        }

        if (!AccountPromotion.InsertPromotionToAccount(OperationId, InputParameters.AccountId, InputParameters.AccountLevel, RedeemableAmountToAdd,
                                                            0, true, _award_amount, _promotion, AccountPromotion, Promotions))
        {
          Log.Error(String.Format("ConditionallyCashDeskDraw: AccountPromotion.InsertPromotionToAccount(5). OperationId {0}; AccountId: {1}; AmountAwarded: {2}",
                                  OperationId.ToString(), InputParameters.AccountId.ToString(), _award_amount.ToString()));

          return false;
        }
      }

      // Terminal draws that get this far close with a zero-amount movement at the start balance
      // from the final-balance step. That is a play-session movement at the cash desk, or
      // EndCardSession at the terminal when terminal draws are enabled.
      if (_isterminal)
      {
        if (!Misc.IsTerminalDrawEnabled())
        {
          CashDeskDraw.RelatedDeviceDrawMode CashDeskDrawTypeDevice;

          // The draw type is now cash desk, no in terminal so don't insert movement
          if (!CashDeskDrawBusinessLogic.CashDeskDrawMode(CashierMovements.CashierSessionInfo.TerminalId, SqlTrx, out CashDeskDrawTypeDevice))
          {
            return false;
          }
          // At the cash desk the closing movement also needs CreateAccountMovement and the
          // NoTabletDraw mode.
          if (CashDeskDraw.CreateAccountMovement() && CashDeskDrawTypeDevice == CashDeskDraw.RelatedDeviceDrawMode.NoTabletDraw)
          {
            AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.CashdeskDrawPlaySession, _cash_draw_charge.TotalBalance,
                0, 0, _cash_draw_charge.TotalBalance, "", _terminalID, _terminalName);
          }
        }
        else
        {
          if (Misc.IsTerminalDrawEnabled())
          {
            // A failed name lookup leaves an empty name instead of stopping the operation.
            if (!Misc.GetTerminalName(InputParameters.TerminalId, out _terminalName, SqlTrx))
            {
              _terminalName = "";
            }
          }
          AccountMovements.Add(OperationId, InputParameters.AccountId, MovementType.EndCardSession, _cash_draw_charge.TotalBalance,
              0, 0, _cash_draw_charge.TotalBalance, "", InputParameters.TerminalId, _terminalName);
        }
      }

      return true;

    } // ConditionallyCashDeskDraw

    #endregion

    /// <summary>
    /// Reads the balance into InitBalance and then adds DrawPrice, which callers pass as a negative
    /// amount, to get FinalBalance. AllowNegativeCredits decides whether that update may take the
    /// balance below zero. When it can't, the second update fails and the failure is logged as
    /// insufficient credit.
    /// </summary>
    private static Boolean UpdateAccountBalance_SubstractDrawPrice(ENUM_DRAW_CONFIGURATION CashDeskDraw, 
                                                                   Int64 AccountId, 
                                                                   MultiPromos.AccountBalance DrawPrice, 
                                                                   out MultiPromos.AccountBalance InitBalance,
                                                                   out MultiPromos.AccountBalance FinalBalance,
                                                                   Boolean AllowNegativeCredits,
                                                                   SqlTransaction SqlTrx)
    {
      InitBalance = MultiPromos.AccountBalance.Zero;
      FinalBalance = MultiPromos.AccountBalance.Zero;

      // Zero-amount update that only reads the starting balance, used by callers as the movement's
      // initial figure.
      if (!MultiPromos.Trx_UpdateAccountBalance(AccountId, MultiPromos.AccountBalance.Zero, out InitBalance, SqlTrx))
      {
        Log.Error(String.Format("Error on UpdateAccountBalance_SubstractDrawPrice: MultiPromos.Trx_UpdateAccountBalance(1). AccountId: {0}; BalanceRedeem: {1} BalanceToAdd: {2}",
                                AccountId.ToString(), InitBalance.TotalRedeemable, MultiPromos.AccountBalance.Zero.ToString()));

        return false;
      }

      if (!MultiPromos.Trx_UpdateAccountBalance(AccountId, DrawPrice, AllowNegativeCredits, out FinalBalance, SqlTrx))
      {
        Log.Error("Error on UpdateAccountBalance_SubstractDrawPrice: Insufficient credit.");

        Log.Error(String.Format("ConditionallyCashDeskDraw: MultiPromos.Trx_UpdateAccountBalance(2). AccountId: {0}; BalanceRedeem: {1} BalanceToAdd: {2}",
                                AccountId.ToString(), FinalBalance.TotalRedeemable, DrawPrice.TotalBalance.ToString()));

        return false;
      }

      return true;
    }

    /// <summary>
    /// Applies a prize and a negative price in one balance update and returns the result in
    /// FinalBalance. For terminal promo games with a game id above 1, nothing is written.
    /// InitBalance, passed by ref, is lowered by the price and FinalBalance is computed from it.
    /// </summary>
    private static Boolean UpdateAccountBalance_AddDrawPrize(ENUM_DRAW_CONFIGURATION CashDeskDraw,
                                                             Int64 GameId,
                                                             Int64 AccountId,
                                                             MultiPromos.AccountBalance DrawPrize,
                                                             MultiPromos.AccountBalance DrawPrice,
                                                             ref MultiPromos.AccountBalance InitBalance,
                                                             out MultiPromos.AccountBalance FinalBalance,
                                                             out Decimal PointsBalance,
                                                             SqlTransaction SqlTrx)
    {
      FinalBalance        = MultiPromos.AccountBalance.Zero;
      PointsBalance       = 0;

      if (IsTerminalDraw(CashDeskDraw) && GameId > 1)
      {
        // Example: InitBalance (50,0,0), price (−10,0,0) and prize (0,40,0) give InitBalance
        // (40,0,0) and FinalBalance (40,40,0).
        InitBalance = InitBalance + DrawPrice;
        FinalBalance = InitBalance + DrawPrize;
        return true;
      }

      MultiPromos.AccountBalance _operation_balance;

      _operation_balance = null;
      // A prize of (0,50,0) with a price of (−10,0,0) changes the account by (−10,50,0) in one
      // step.
      _operation_balance = DrawPrize + DrawPrice;

      if (!MultiPromos.Trx_UpdateAccountBalance(AccountId, _operation_balance, 0, out FinalBalance, out PointsBalance, SqlTrx))
      {
        Log.Error(String.Format("ConditionallyCashDeskDraw: MultiPromos.Trx_UpdateAccountBalance(3). AccountId: {0}; BalanceRedeem: {1} BalanceToAdd: {2}",
                                AccountId.ToString(), FinalBalance.TotalRedeemable, _operation_balance.TotalBalance.ToString()));

        return false;
      }

      return true;
    }

    /// <summary>
    /// Lowers AC_INITIAL_CASH_IN by SplitB. Success requires exactly one updated row, so an unknown
    /// account id returns false. SQL errors are logged and return false, and other exceptions pass
    /// to the caller.
    /// </summary>
    private static Boolean Trx_DecreaseInitialCashInBySplitB(Int64 AccountId, Currency SplitB, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        // Decrease Initial Cash-In by B
        _sb = new StringBuilder();

        _sb.AppendLine ("UPDATE   ACCOUNTS                                            ");
        _sb.AppendLine ("   SET   AC_INITIAL_CASH_IN = AC_INITIAL_CASH_IN - @pSplitB  ");
        _sb.AppendLine (" WHERE   AC_ACCOUNT_ID      = @pAccountId                    ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pSplitB", SqlDbType.Money).Value = (Decimal)SplitB;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          if (_sql_cmd.ExecuteNonQuery() == 1)
          {
            return true;
          }
        }
      }
      catch (SqlException _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return false;
    }

    /// <summary>
    /// Contacts the draw service only when at least one server address is configured for this
    /// configuration. With both addresses empty it returns false without trying.
    /// </summary>
    private static Boolean ExternalCashDeskDraw (Parameters CashierDraw, Int16 CashDeskId)
    {
      String _draw_postfij;

      _draw_postfij = GetCashDeskPostfij(CashDeskId);

      if (String.IsNullOrEmpty(GeneralParam.GetString("CashDesk.Draw" + _draw_postfij, "ServerAddress1"))
              && String.IsNullOrEmpty(GeneralParam.GetString("CashDesk.Draw" + _draw_postfij, "ServerAddress2")))
      {
        return false;
      }

      return ConnectToWS(CashierDraw);
    }

    private static Boolean ConnectToWS (Parameters CashierDraw)
    {
      Log.Warning("CashDeskDrawBusinessLogic.ConnectToWS - Not Implemented!!!!!");
      return false;
    }

    /// <summary>
    /// Stores the draw in another database through its own connection. The transaction is committed
    /// only when SaveDraw succeeds. Otherwise it is disposed uncommitted, which rolls it back.
    /// Exceptions are logged and return false.
    /// </summary>
    private static Boolean SaveDrawToExternalDataBase (String ConnectionString, CashDeskDraw Draw)
    {
      try
      {
        using (SqlConnection _sql_conn = new SqlConnection(ConnectionString))
        {
          _sql_conn.Open();

          using (SqlTransaction _sql_tx = _sql_conn.BeginTransaction())
          {
            if (SaveDraw(Draw, _sql_tx))
            {
              _sql_tx.Commit();

              return true;
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Inserts one CASHDESK_DRAWS row for the draw. The draw id is taken from a sequence when it
    /// isn't set yet, the bet fields are recomputed, and the upload status is chosen from the
    /// settings. For Terminal-mode winners, the game's calculated price is added to the awards in
    /// Draw.Result itself, so the in-memory result changes too. True only when exactly one row is
    /// inserted.
    /// </summary>
    public static Boolean SaveDraw(CashDeskDraw Draw,
                                   SqlTransaction SqlTrx)
    {
      Int64 _draw_id;
      PrizeMode _prize_mode;
      long _sorter_terminal_id;
 
      _prize_mode = GetPrizeMode(Draw.DrawId);
      // A zero from this lookup means no terminal of the matching draw type was found, and the row
      // stores NULL for it.
      _sorter_terminal_id = GetSorterTerminalID(Draw.DrawId, SqlTrx);

      try
      {
        if (Draw.Result.m_draw_id == 0)
        {
          if (!Sequences.GetValue(SqlTrx, SequenceId.CashDeskDraw, out _draw_id))
          {
            return false;
          }

          // Sequence value times 1000 plus the site identifier modulo 1000. Sequence 42 at site
          // 1234 gives 42234, so sites whose identifiers differ modulo 1000 never produce the same
          // id.
          Draw.Result.m_draw_id = (_draw_id * 1000) + (GeneralParam.GetInt32("Site", "Identifier", 0) % 1000);
        }

        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine (" INSERT INTO   CASHDESK_DRAWS     ");
        _sb.AppendLine ("             ( CD_SITE_ID         ");
        _sb.AppendLine ("             , CD_DRAW_ID         ");
        _sb.AppendLine ("             , CD_OPERATION_ID    ");
        _sb.AppendLine ("             , CD_ACCOUNT_ID      ");
        _sb.AppendLine ("             , CD_DRAW_DATETIME   ");
        _sb.AppendLine ("             , CD_COMBINATION_BET ");
        _sb.AppendLine ("             , CD_COMBINATION_WON ");
        _sb.AppendLine ("             , CD_NR_BET          ");
        _sb.AppendLine ("             , CD_NR_WON          ");
        _sb.AppendLine ("             , CD_RE_BET          ");
        _sb.AppendLine ("             , CD_RE_WON          ");
        _sb.AppendLine ("             , CD_PRIZE_ID        ");
        _sb.AppendLine ("             , CD_UPLOAD_TO_EXT_DB");
        _sb.AppendLine ("             , CD_TERMINAL        ");
        _sb.AppendLine ("             , CD_SESSION_ID)     ");
        _sb.AppendLine ("      VALUES                      ");
        _sb.AppendLine ("             ( @pSiteId           ");
        _sb.AppendLine ("             , @pDrawId      ");
        _sb.AppendLine ("             , @pOperationId      ");
        _sb.AppendLine ("             , @pAccountId        ");
        _sb.AppendLine ("             , @pDrawDateTime     ");
        _sb.AppendLine ("             , @pCombinationBet   ");
        _sb.AppendLine ("             , @pCombinationWon   ");
        _sb.AppendLine ("             , @pNrBet            ");
        _sb.AppendLine ("             , @pNrWon            ");
        _sb.AppendLine ("             , @pReBet            ");
        _sb.AppendLine ("             , @pReWon            ");
        _sb.AppendLine ("             , @pPrizeId          ");
        _sb.AppendLine ("             , @pUploadToExtDB    ");
        _sb.AppendLine ("             , @pTerminal         ");
        _sb.AppendLine ("             , @pSessionId)       ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = Draw.Result.m_draw_id;
          _sql_cmd.Parameters.Add("@pSiteId", SqlDbType.Int).Value = Draw.Parameters.m_site_id;
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = Draw.Parameters.m_operation_id;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Draw.Parameters.m_account_id;
          _sql_cmd.Parameters.Add("@pDrawDateTime", SqlDbType.DateTime).Value = Draw.Result.m_date_draw;
          _sql_cmd.Parameters.Add("@pCombinationBet", SqlDbType.NVarChar).Value = Draw.Result.FormatBetNumbers();
          _sql_cmd.Parameters.Add("@pCombinationWon", SqlDbType.NVarChar).Value = Draw.Result.FormatWinningCombination();

          // Bets are cleared first because SetDrawPrizeBet sets only the field that applies to the
          // mode.
          Draw.Parameters.m_re_bet = 0;
          Draw.Parameters.m_nr_bet = 0;
          Draw.Parameters.m_points_bet = 0;

          SetDrawPrizeBet(Draw);

          _sql_cmd.Parameters.Add("@pReBet", SqlDbType.Money).Value = Draw.Parameters.m_re_bet.SqlMoney;
          _sql_cmd.Parameters.Add("@pNrBet", SqlDbType.Money).Value = Draw.Parameters.m_nr_bet.SqlMoney;

          if (_sorter_terminal_id != 0)
          {
            _sql_cmd.Parameters.Add("@pTerminal", SqlDbType.Int).Value = _sorter_terminal_id;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pTerminal", SqlDbType.Int).Value = System.DBNull.Value;
          }

          _sql_cmd.Parameters.Add("@pSessionId", SqlDbType.Money).Value = System.DBNull.Value;

          // Rows flagged IsCashDeskDraw get a NULL status, so the upload query never selects them.
          if (GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(Draw.DrawId),"IsCashDeskDraw"))
          {
            _sql_cmd.Parameters.Add("@pUploadToExtDB", SqlDbType.Bit).Value = System.DBNull.Value;
          }
          else
          {
            DrawGenerationStatus _upload_to_db;
            String _draw_postfij;

            _upload_to_db = DrawGenerationStatus.Local;
            _draw_postfij = GetCashDeskPostfij(Draw.DrawId);

            // Same test as GenerateCashdeskDraw. An externally generated draw is Remote. A local
            // draw with ServerBDConnectionString set is LocalPendingToUpload. Anything else is
            // Local.
            if (!GeneralParam.GetBoolean("CashDesk.Draw" + _draw_postfij, "LocalServer")
                && (!String.IsNullOrEmpty(GeneralParam.GetString("CashDesk.Draw" + _draw_postfij, "ServerAddress1"))
                    || !String.IsNullOrEmpty(GeneralParam.GetString("CashDesk.Draw" + _draw_postfij, "ServerAddress2"))))
            {
              _upload_to_db = DrawGenerationStatus.Remote;
            }
            else
            {
              if (!String.IsNullOrEmpty(GeneralParam.GetString("CashDesk.Draw" + _draw_postfij, "ServerBDConnectionString")))
              {
                _upload_to_db = DrawGenerationStatus.LocalPendingToUpload;
              }
            }

            _sql_cmd.Parameters.Add("@pUploadToExtDB", SqlDbType.Int).Value = (Int32)_upload_to_db;
          }

          if (Draw.Result.m_is_winner)
          {
            _sql_cmd.Parameters.Add("@pPrizeId", SqlDbType.Int).Value = Draw.Result.m_prize_category.m_prize_id;

            if (_prize_mode == PrizeMode.Terminal)
            {
              // A game whose return units aren't REDEEMABLE adds its calculated price to the
              // non-redeemable award, and a redeemable one adds it to the redeemable award.
              if (Draw.Parameters.m_game != null && Draw.Parameters.m_game.ReturnPriceUnits != ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE)
              {
                Draw.Result.m_nr_awarded += Draw.Parameters.m_game.TotalPriceCalculated;
              }
              else if (Draw.Parameters.m_game != null)
              {
                Draw.Result.m_re_awarded += Draw.Parameters.m_game.TotalPriceCalculated;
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
            // Losers are stored with Prize_5 and zero wins, whatever loser awards they received.
            _sql_cmd.Parameters.Add("@pPrizeId", SqlDbType.Int).Value = PrizeCategory.Prize_5;
            _sql_cmd.Parameters.Add("@pReWon", SqlDbType.Money).Value = 0;
            _sql_cmd.Parameters.Add("@pNrWon", SqlDbType.Money).Value = 0;
          }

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
    }

    /// <summary>
    /// Chooses the bet by the prize mode of m_cash_desk_id. CashPrize bets the flat price, Terminal
    /// and PlayerSession go through SetDrawPrize_Terminal, and other modes bet the whole bet amount
    /// as redeemable.
    /// </summary>
    private static void SetDrawPrizeBet(CashDeskDraw Draw)
    {
      switch (GetPrizeMode(Draw.Parameters.m_cash_desk_id))
      {
        case PrizeMode.CashPrize:
          SetDrawPrize_CashPrize(Draw);
          break;

        case PrizeMode.Terminal:
          SetDrawPrize_Terminal(Draw);
          break;

        case PrizeMode.PlayerSession:
          SetDrawPrize_Terminal(Draw);
          break;

        default:
          Draw.Parameters.m_re_bet = Draw.Parameters.m_bet_amount;
          break;
      }
    }

    private static void SetDrawPrize_CashPrize(CashDeskDraw Draw)
    {
      // The flat price of that configuration, not the range price charged by the cash-prize
      // participation step.
      Draw.Parameters.m_re_bet = GetParticipationPrice(Draw.Parameters.m_cash_desk_id);
    }

    private static void SetDrawPrize_Terminal(CashDeskDraw Draw)
    {
      // A game id above 1 prices the bet from the game. Otherwise the welcome-draw rules apply.
      if (Draw.GameId > 1)
      {
        SetDrawPrize_GameId(Draw);
        return;
      }

      SetDrawPrize_WelcomeDraw(Draw);
    }
    
    /// <summary>
    /// The bet becomes the game's price, placed in the redeemable bet when the game's price units
    /// are REDEEMABLE and in the non-redeemable bet otherwise, rounded to two decimals.
    /// </summary>
    private static void SetDrawPrize_GameId(CashDeskDraw Draw)
    {
      Draw.Parameters.m_re_bet = 0;
      Draw.Parameters.m_nr_bet = 0;
      Draw.Parameters.m_points_bet = 0;

      Draw.Parameters.m_bet_amount = (Currency)Draw.Parameters.m_game.Price;

      ACCOUNT_PROMO_CREDIT_TYPE _draw_promo_type;
      _draw_promo_type = Draw.Parameters.m_game.PriceUnits;

      if (_draw_promo_type == ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE)
      {
        Draw.Parameters.m_re_bet = Math.Round(Draw.Parameters.m_bet_amount, 2);

        return;
      }

      Draw.Parameters.m_nr_bet = Math.Round(Draw.Parameters.m_bet_amount, 2);
    }
    
    /// <summary>
    /// PlayerSession bets the flat price. Other modes bet min(price% × previous bet, cap), so a bet
    /// of 300 with price 10 and cap 20 becomes 20. The bet amount itself is overwritten, and the
    /// redeemable bet follows it.
    /// </summary>
    private static void SetDrawPrize_WelcomeDraw(CashDeskDraw Draw)
    {
      decimal _max_prize;
      PrizeMode _mode_draw = GetPrizeMode(Draw.Parameters.m_cash_desk_id);
      
      if (_mode_draw == PrizeMode.PlayerSession)
      {
        Draw.Parameters.m_bet_amount = GetParticipationPrice(Draw.DrawId);
      }
      else
      {
        _max_prize = GetMaxParticipationPrice(Draw.DrawId);
                
        Draw.Parameters.m_bet_amount = Math.Min(GetParticipationPrice(Draw.DrawId) / 100 * Draw.Parameters.m_bet_amount.Decimal, _max_prize);
      }

      Draw.Parameters.m_re_bet = Draw.Parameters.m_bet_amount;
    }

    #region Vouchers

    /// <summary>
    /// Builds the vouchers for a draw result. A main voucher is built when winner vouchers are
    /// enabled and the result has bet numbers and a winning combination. A complementary voucher is
    /// added for losers with awards when loser vouchers are enabled. Vouchers are saved only in
    /// Print mode, and the list is returned in every mode. Disabled draws or a null result give an
    /// empty list.
    /// </summary>
    public static List<VoucherDrawCashDesk> GenerateVoucherDrawCashDesk(String[] VoucherAccountInfo, Result CashDeskDrawResult, 
                                                                        Int64 OperationId, OperationCode OperationCode,
                                                                        PrintMode Mode,
                                                                        SqlTransaction SQLTransaction, TYPE_SPLITS SplitInformation, ENUM_DRAW_CONFIGURATION CasDeskId)
    {
      List<VoucherDrawCashDesk> _vouchers;
      VoucherDrawCashDesk _voucher;

      _vouchers = new List<VoucherDrawCashDesk>();
      _voucher = null;

      if (!IsEnabledCashDeskDraws(Convert.ToInt16(CasDeskId)))
      {
        return _vouchers;
      }

      if (CashDeskDrawResult == null)
      {
        return _vouchers;
      }

      if (IsEnabledCashDeskDrawsVouchers(Convert.ToInt16(CasDeskId)))
      {
        if (CashDeskDrawResult.m_bet_numbers != null && CashDeskDrawResult.m_winning_combination != null)
        {
          _voucher = new VoucherDrawCashDesk(VoucherAccountInfo, CashDeskDrawResult, OperationId, 
              false, OperationCode, Mode, CasDeskId, SQLTransaction);

          // With Voucher.HideCurrencySymbol set, and a current culture that has a currency symbol,
          // the symbol is removed from the voucher text.
          if (GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(Convert.ToInt16(CasDeskId)),
            "Voucher.HideCurrencySymbol", false)
            && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
          {

            _voucher.ReplaceCurrencySimbol("");
          }

          if (Mode == PrintMode.Print)
          {
            _voucher.Save(OperationId, SQLTransaction);
          }
          _vouchers.Add(_voucher);
        }
      }

      // In CashPrize mode, a losing result with a Redeemable prize type gets no complementary
      // voucher, even if it was awarded something.
      if ((CashDeskDrawResult.m_prize_category.m_prize_type == PrizeType.Redeemable && !CashDeskDrawResult.m_is_winner)
           && CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw(CasDeskId))
      {
        return _vouchers;
      }
        
      // If lucky losers are available lets add a new voucher
      if (!CashDeskDrawResult.m_is_winner
           && (CashDeskDrawResult.m_re_awarded + CashDeskDrawResult.m_nr_awarded) > 0
           && IsEnabledCashDeskDrawsComplementaryVouchers(Convert.ToInt16(CasDeskId)))
      {
        _voucher = new VoucherDrawCashDesk(VoucherAccountInfo, CashDeskDrawResult, OperationId, 
          true, OperationCode, Mode, CasDeskId, SQLTransaction);

        if (GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(Convert.ToInt16(CasDeskId)),
          "Voucher.HideCurrencySymbol", false)
            && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
        {

          _voucher.ReplaceCurrencySimbol("");
        }

        if (Mode == PrintMode.Print)
        {
          _voucher.Save(OperationId, SQLTransaction);
        }
        _vouchers.Add(_voucher);
      }

      return _vouchers;
    }

    #endregion

    #region Calcuate Cash Desk Draw Prize

    /// <summary>
    /// Picks a prize category by probability and computes its amount for this recharge.
    /// Non-redeemable and in-kind prizes are grossed up where their type asks for it, and a prize
    /// whose taxes exceed SplitA is set to zero with a warning. Redeemable prizes in CashPrize mode
    /// report both the net RE and the gross ReGross. True with all amounts at zero for an UNKNOWN
    /// credit type, and false for an empty category list, a failed gross-up or another credit type.
    /// </summary>
    public static Boolean CalculateCashDeskDrawPrize(Currency SplitA, Currency SplitB, Currency TaxProvisions, List<SinglePrizeCategory> PrizeCategories
                                                    , Int16 CashDeskId, Int16 DrawId
                                                    , out SinglePrizeCategory PrizeCategory, out Currency RE, out Currency NR, out Currency ReGross)
    {
      Currency _aux_amount; 
      Currency _gross;
      Decimal _price_draw;
      Decimal _max_price;
      Currency _tax_amount;
      Currency _tax_1;
      Currency _tax_2;
      Currency _tax_3;

      ProbabilityDraws _p_draw;

      RE = 0;
      NR = 0;
      ReGross = 0;
      PrizeCategory = new SinglePrizeCategory(0, 0, 0, 0, PrizeType.Unknown, false);

      if (PrizeCategories.Count == 0)
      {
        Log.Error("PrizeCategories is empty.");

        return false;
      }

      _p_draw = new ProbabilityDraws(PrizeCategories);

      PrizeCategory = _p_draw.Draw();

      _price_draw = 0;
      // The price added to the prize follows the mode of CashDeskId. CashPrize uses the range
      // price for SplitA + SplitB, PlayerSession the flat price, Terminal the capped percentage of
      // SplitA, and Promotion adds nothing.
      if (GetPrizeMode(CashDeskId) == PrizeMode.CashPrize)
      {
        _price_draw = GetParticipationPriceWithRangePrice(SplitA, SplitB, CashDeskId, SplitA + SplitB);
      }
      if (GetPrizeMode(CashDeskId) == PrizeMode.Terminal || GetPrizeMode(CashDeskId) == PrizeMode.PlayerSession)
      {
        if (GetPrizeMode(CashDeskId) == PrizeMode.PlayerSession)
        {
          _price_draw = GetParticipationPrice(DrawId);
        }
        else
        {
          _max_price = GetMaxParticipationPrice(DrawId);
          _price_draw = Math.Min(GetParticipationPrice(DrawId) / 100 * SplitA.Decimal, _max_price);

        }
      }
      // Amount = fixed + SplitB + (SplitA + SplitB + TaxProvisions) × percent/100 + price, rounded
      // to the cent. Fixed 5, SplitB 20, SplitA 100, no provisions, 10% and a price of 10 give 5 +
      // 20 + 12 + 10 = 47.
      _aux_amount = Math.Round(PrizeCategory.m_fixed + SplitB + (SplitA + SplitB + TaxProvisions) * PrizeCategory.m_percent / 100 + _price_draw, 2, MidpointRounding.AwayFromZero);


      switch (PrizeCategory.m_credit_type)
      {
        case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
        case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
        case ACCOUNT_PROMO_CREDIT_TYPE.UNR1:
        case ACCOUNT_PROMO_CREDIT_TYPE.UNR2:
        case ACCOUNT_PROMO_CREDIT_TYPE.NR3:

          // Non-redeemable credit types are floored at zero. Only the UNR prize type is grossed
          // up, and when the taxes on the gross exceed SplitA the prize drops to 0. For example,
          // SplitA 5 with taxes of 11.11 gives NR 0.
          NR = Math.Max(_aux_amount, 0);

          if (PrizeCategory.m_prize_type == PrizeType.UNR)
          {
            if (!AddPrizeUNR(true, NR, out _gross, out _tax_1, out _tax_2, out _tax_3))
            {
              return false;
            }
            NR = _gross;
            _tax_amount = _tax_1 + _tax_2 + _tax_3;

            if (_tax_amount > SplitA)
            {
              NR = 0;

              Log.Warning("UNR Taxes on Gross are greater than SplitA, SplitA: " + SplitA.ToString()
                + ", Gross: " + _gross.ToString()
                + ", Taxes: " + _tax_amount.ToString()
                );
            }
          }

          return true;

        case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE_IN_KIND:
          // Redeemable prizes in kind are grossed up with the in-kind rates, and RE becomes the
          // gross amount.
          RE = Math.Max(_aux_amount, 0);

          if (!AddPrizeUNR(true, RE, out _gross, out _tax_1, out _tax_2, out _tax_3))
          {
            return false;
          }
          RE = _gross;
          _tax_amount = _tax_1 + _tax_2 + _tax_3;

          if (_tax_amount > SplitA)
          {
            RE = 0;

            Log.Warning("RE Taxes on Gross are greater than SplitA, SplitA: " + SplitA.ToString()
              + ", Gross: " + _gross.ToString()
              + ", Taxes: " + _tax_amount.ToString()
              );
          }

          return true;

        case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE:
          // In CashPrize mode RE stays the net amount and ReGross receives the gross. When the
          // taxes exceed SplitA, RE drops to 0 while ReGross keeps its value.
          if (CashDeskDrawBusinessLogic.GetPrizeMode(CashDeskId) == CashDeskDrawBusinessLogic.PrizeMode.CashPrize)
          {
            RE = Math.Max(_aux_amount, 0);

            if (!AddPrizeCashPrize(true, RE, out _gross, out _tax_1, out _tax_2, out _tax_3))
            {
              return false;
            }

            ReGross = _gross;
            _tax_amount = _tax_1 + _tax_2 + _tax_3;

            if (_tax_amount > SplitA)
            {
              RE = 0;

              Log.Warning("RE Taxes on Gross are greater than SplitA, SplitA: " + SplitA.ToString()
                + ", Gross: " + _gross.ToString()
                + ", Taxes: " + _tax_amount.ToString()
                );
            }
          }
          else
          {
            RE = Math.Max(_aux_amount, 0);
          }

          return true;

        case ACCOUNT_PROMO_CREDIT_TYPE.UNKNOWN:

          // A category without a credit type is a valid outcome, and the category is still
          // reported with RE and NR at zero.
          return true;

        default:
          Log.Error("PrizeCategory Unknown CreditType: " + PrizeCategory.m_credit_type.ToString());

          return false;


      }


    } // CalculateCashDeskDrawPrize

    #endregion

    #region Check Data

    /// <summary>
    /// Checks that a draw is playable. The total ball count must exceed the extracted count, which
    /// must exceed the participant's count, which must be positive. Winner prizes must exist, and
    /// loser prizes too when the loser promotion is enabled. The probabilities of all prizes must
    /// round to 100. ErrorMessage holds a localized text for the first failed rule.
    /// </summary>
    public static Boolean ValidateCashDeskDrawConfiguration(CashDeskDraw CashDeskDraw,
                                        out String ErrorMessage)
    {
      Decimal _sum_prize_probability;

      ErrorMessage = "";

      // Check balls
      if (CashDeskDraw.Parameters.total_balls_number <= CashDeskDraw.Parameters.balls_extracted || 
        CashDeskDraw.Parameters.balls_extracted <= CashDeskDraw.Parameters.balls_of_participant ||
        CashDeskDraw.Parameters.balls_of_participant <= 0)
      {
        ErrorMessage = Resource.String("STR_CASHDESK_DRAW_ERROR_MSG_01");
        Log.Error("ValidateCashDeskDrawConfiguration. Wrong Draw Configuration: wrong Keno configuration");

        return false;
      }

      // Check winner prizes
      if (CashDeskDraw.Parameters.m_winner_prizes.Count == 0)
      {
        ErrorMessage = Resource.String("STR_CASHDESK_DRAW_ERROR_MSG_02");
        Log.Error("ValidateCashDeskDrawConfiguration. Wrong Draw Configuration: winner prizes not defined");

        return false;
      }

      // Check loser prizes
      if (CashDeskDraw.Parameters.m_loser_prizes.Count == 0 && IsLoserPromotionEnabled(CashDeskDraw.DrawId) )
      {
        ErrorMessage = Resource.String("STR_CASHDESK_DRAW_ERROR_MSG_03");
        Log.Error("ValidateCashDeskDrawConfiguration. Wrong Draw Configuration: loser prizes not defined");

        return false;
      }

      // Check probability
      _sum_prize_probability = 0;
      foreach (SinglePrizeCategory _spc in CashDeskDraw.Parameters.m_winner_prizes)
      {
        _sum_prize_probability += _spc.m_percent_probability;
      }

      foreach (SinglePrizeCategory _spc in CashDeskDraw.Parameters.m_loser_prizes)
      {
        _sum_prize_probability += _spc.m_percent_probability;
      }

      // Math.Round on a decimal with 0 digits rounds halves to even, so sums of 99.5 and 100.5
      // both give 100 and pass, while 99.4 gives 99 and fails.
      if (Math.Round(_sum_prize_probability, 0) != 100)
      {
        ErrorMessage = Resource.String("STR_CASHDESK_DRAW_ERROR_MSG_04");
        Log.Error("ValidateCashDeskDrawConfiguration.  Wrong Draw Configuration: probability all winner and loser prizes not sum 100");

        return false;
      }

      return true;
    } // ValidateCashDeskDrawConfiguration

    #endregion

    #region Send Draws Methods
    /// <summary>
    /// Throttling state for UploadDraws: the tick of the last run and the pause required before the
    /// next one. The initial pause of zero lets the first call run.
    /// </summary>
    private static int m_last_tick = Misc.GetTickCount();
    private static int m_wait_hint = 0;
    
    /// <summary>
    /// Copies pending draws to the external database at most as often as the previous outcome
    /// allows. Once a run starts, it repeats batches while they upload something and less than a
    /// minute has passed, then sets the next pause from the last status.
    /// </summary>
    public static void UploadDraws()
    {
      DrawUploadStatus   _upload_status;

      // Returns at once while the pause set by the previous run hasn't elapsed, so frequent calls
      // cost only this check.
      if (Misc.GetElapsedTicks(m_last_tick) < m_wait_hint)
      {
        return;
      }

      m_last_tick = Misc.GetTickCount();

      _upload_status = DrawUploadStatus.Error;

      try
      {
        // Each pass moves at most 100 draws, so a backlog of 250 takes three passes within the
        // same minute if they all succeed.
        do
        {
          _upload_status = UploadDrawsToExternalDataBase();
        }
        while (Misc.GetElapsedTicks(m_last_tick) <= 60000 && _upload_status == DrawUploadStatus.SomethingUploaded);

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        // An exception from a batch counts as Error, which leads to the ten-minute pause.
        _upload_status = DrawUploadStatus.Error;
      }

      // Last tick
      m_last_tick = Misc.GetTickCount();

      switch (_upload_status)
      {
        case DrawUploadStatus.SomethingUploaded:
          m_wait_hint = 0;                // 00 seconds
          break;

        case DrawUploadStatus.NothingToUpload:
          m_wait_hint = 60 * 1000;        // 01 min
          break;

        case DrawUploadStatus.ErrorUploading:
          m_wait_hint = 2 * 60 * 1000;   // 02 min
          break;

        case DrawUploadStatus.NotConfigured:
        case DrawUploadStatus.Error:
        default:
          m_wait_hint = 10 * 60 * 1000;  // 10 min  
          break;
      }

    } // UploadDraws

    /// <summary>
    /// Copies up to 100 draws marked LocalPendingToUpload, in draw id order, to the external
    /// database in one transaction, then marks them LocalUploaded locally. It returns NotConfigured
    /// without a connection string, NothingToUpload when no row is pending, and ErrorUploading or
    /// Error on failures.
    /// </summary>
    public static DrawUploadStatus UploadDrawsToExternalDataBase()
    {
      DataTable _table;
      StringBuilder _sb;
      String _external_connection_string;

      // Only the unsuffixed "CashDesk.Draw" group's connection string is read here, whatever
      // configuration the draws belong to.
      _external_connection_string = GeneralParam.GetString("CashDesk.Draw", "ServerBDConnectionString");
      if (String.IsNullOrEmpty(_external_connection_string))
      {
        return DrawUploadStatus.NotConfigured;
      }

      _table = new DataTable();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine ("  SELECT   TOP 100                                      ");
        _sb.AppendLine ("           CD_SITE_ID                                   ");
        _sb.AppendLine ("         , CD_DRAW_ID                                   ");
        _sb.AppendLine ("         , CD_OPERATION_ID                              ");
        _sb.AppendLine ("         , CD_ACCOUNT_ID                                ");
        _sb.AppendLine ("         , CD_DRAW_DATETIME                             ");
        _sb.AppendLine ("         , CD_COMBINATION_BET                           ");
        _sb.AppendLine ("         , CD_COMBINATION_WON                           ");
        _sb.AppendLine ("         , CD_RE_BET                                    ");
        _sb.AppendLine ("         , CD_NR_BET                                    ");
        _sb.AppendLine ("         , CD_RE_WON                                    ");
        _sb.AppendLine ("         , CD_NR_WON                                    ");
        _sb.AppendLine ("         , CD_PRIZE_ID                                  ");
        // The index hint requires IX_cd_upload to exist on CASHDESK_DRAWS, since SQL Server
        // rejects a query whose hinted index is missing.
        _sb.AppendLine ("    FROM   CASHDESK_DRAWS WITH(INDEX(IX_cd_upload))     ");
        _sb.AppendLine ("   WHERE   CD_UPLOAD_TO_EXT_DB = @pLocalPendingToUpload ");
        _sb.AppendLine ("ORDER BY   CD_DRAW_ID                                   ");

        // Get pending draws to send
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pLocalPendingToUpload", SqlDbType.Int).Value = DrawGenerationStatus.LocalPendingToUpload;
            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
            {
              _sql_da.Fill(_table);
            }
          }
        }

        // Nothing to upload
        if (_table.Rows.Count <= 0)
        {
          return DrawUploadStatus.NothingToUpload;
        }

        // SetAdded marks each fetched row as new, so the adapter's Update runs the insert command
        // for every one.
        foreach (DataRow _row in _table.Rows)
        {
          _row.SetAdded();
        }

        _sb.Length = 0;

        // Deleting any existing row with the same site and draw id before inserting makes a
        // repeated upload replace the remote row instead of failing on a duplicate.
        _sb.AppendLine ("IF EXISTS ( SELECT   1                       ");
        _sb.AppendLine ("              FROM   CASHDESK_DRAWS          ");
        _sb.AppendLine ("             WHERE   CD_SITE_ID = @pSiteId   ");
        _sb.AppendLine ("               AND   CD_DRAW_ID = @pDrawId ) ");
        _sb.AppendLine ("BEGIN                                        ");
        _sb.AppendLine ("  DELETE   FROM CASHDESK_DRAWS               ");
        _sb.AppendLine ("   WHERE   CD_SITE_ID = @pSiteId             ");
        _sb.AppendLine ("     AND   CD_DRAW_ID = @pDrawId             ");
        _sb.AppendLine ("END                                          ");
        _sb.AppendLine ("INSERT   INTO CASHDESK_DRAWS                 ");
        _sb.AppendLine ("       ( CD_SITE_ID                          ");
        _sb.AppendLine ("       , CD_DRAW_ID                          ");
        _sb.AppendLine ("       , CD_OPERATION_ID                     ");
        _sb.AppendLine ("       , CD_ACCOUNT_ID                       ");
        _sb.AppendLine ("       , CD_DRAW_DATETIME                    ");
        _sb.AppendLine ("       , CD_COMBINATION_BET                  ");
        _sb.AppendLine ("       , CD_COMBINATION_WON                  ");
        _sb.AppendLine ("       , CD_RE_BET                           ");
        _sb.AppendLine ("       , CD_NR_BET                           ");
        _sb.AppendLine ("       , CD_RE_WON                           ");
        _sb.AppendLine ("       , CD_NR_WON                           ");
        _sb.AppendLine ("       , CD_PRIZE_ID                         ");
        _sb.AppendLine ("       )                                     ");
        _sb.AppendLine ("VALUES ( @pSiteId                            ");
        _sb.AppendLine ("       , @pDrawId                            ");
        _sb.AppendLine ("       , @pOperationId                       ");
        _sb.AppendLine ("       , @pAccountID                         ");
        _sb.AppendLine ("       , @pDrawDatetime                      ");
        _sb.AppendLine ("       , @pCombinationBet                    ");
        _sb.AppendLine ("       , @pCombinationWon                    ");
        _sb.AppendLine ("       , @pReBet                             ");
        _sb.AppendLine ("       , @pNrBet                             ");
        _sb.AppendLine ("       , @pReWon                             ");
        _sb.AppendLine ("       , @pNrWon                             ");
        _sb.AppendLine ("       , @pPrizeId                           ");
        _sb.AppendLine ("       )                                     ");

        // Insert in the External DataBase
        using (SqlConnection _sql_conn = new SqlConnection(_external_connection_string))
        {
          _sql_conn.Open();

          using (SqlTransaction _sql_tx = _sql_conn.BeginTransaction())
          {
            using (SqlCommand _insert_command = new SqlCommand(_sb.ToString(), _sql_tx.Connection, _sql_tx))
            {
              _insert_command.Parameters.Add("@pSiteId", SqlDbType.Int).SourceColumn = "CD_SITE_ID";
              _insert_command.Parameters.Add("@pDrawId", SqlDbType.BigInt).SourceColumn = "CD_DRAW_ID";
              _insert_command.Parameters.Add("@pOperationId", SqlDbType.BigInt).SourceColumn = "CD_OPERATION_ID";
              _insert_command.Parameters.Add("@pAccountID", SqlDbType.BigInt).SourceColumn = "CD_ACCOUNT_ID";
              _insert_command.Parameters.Add("@pDrawDatetime", SqlDbType.DateTime).SourceColumn = "CD_DRAW_DATETIME";
              _insert_command.Parameters.Add("@pCombinationBet", SqlDbType.NVarChar).SourceColumn = "CD_COMBINATION_BET";
              _insert_command.Parameters.Add("@pCombinationWon", SqlDbType.NVarChar).SourceColumn = "CD_COMBINATION_WON";
              _insert_command.Parameters.Add("@pReBet", SqlDbType.Money).SourceColumn = "CD_RE_BET";
              _insert_command.Parameters.Add("@pNrBet", SqlDbType.Money).SourceColumn = "CD_NR_BET";
              _insert_command.Parameters.Add("@pReWon", SqlDbType.Money).SourceColumn = "CD_RE_WON";
              _insert_command.Parameters.Add("@pNrWon", SqlDbType.Money).SourceColumn = "CD_NR_WON";
              _insert_command.Parameters.Add("@pPrizeId", SqlDbType.BigInt).SourceColumn = "CD_PRIZE_ID";

              using (SqlDataAdapter _sql_da = new SqlDataAdapter())
              {
                _sql_da.InsertCommand = _insert_command;
                _sql_da.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
                _sql_da.UpdateBatchSize = 500;

                // Every row must be inserted. Otherwise the remote transaction is rolled back,
                // ErrorUploading is returned, and the local rows stay pending for the next run.
                if (_sql_da.Update(_table) != _table.Rows.Count)
                {
                  Log.Error("SendDrawToExternalDataBase. Draws not inserted.");
                  _sql_tx.Rollback();

                  return DrawUploadStatus.ErrorUploading;
                }

                _sql_tx.Commit();
              }
            }
          }
        }

        // SetModified switches the same rows over to the adapter's update command.
        foreach (DataRow _row in _table.Rows)
        {
          _row.SetModified();
        }

        // Update local draws
        _sb.Length = 0;

        _sb.AppendLine ("UPDATE   CASHDESK_DRAWS                 ");
        _sb.AppendLine ("   SET   CD_UPLOAD_TO_EXT_DB = @pUpload ");
        _sb.AppendLine (" WHERE   CD_DRAW_ID          = @pDrawId ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).SourceColumn = "CD_DRAW_ID";
            _sql_cmd.Parameters.Add("@pUpload", SqlDbType.Int).Value = DrawGenerationStatus.LocalUploaded;

            using (SqlDataAdapter _sql_da = new SqlDataAdapter())
            {
              _sql_da.UpdateCommand = _sql_cmd;
              _sql_da.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
              _sql_da.UpdateBatchSize = 500;

              // A failure here leaves the rows pending locally although the remote copy is
              // committed. The next run copies them again, and the delete-then-insert replaces the
              // remote rows.
              if (_sql_da.Update(_table) != _table.Rows.Count)
              {
                Log.Error("SendDrawToExternalDataBase. Local draws not updated.");

                return DrawUploadStatus.Error;
              }

              _db_trx.Commit();
            }
          }
        }

        return DrawUploadStatus.SomethingUploaded;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return DrawUploadStatus.Error;
    } // UploadDrawsToExternalDataBase

    #endregion

    #region AccountMovements

    /// <summary>
    /// Returns the id and name of one terminal of the given type. The query has no ORDER BY, so
    /// with several matches any one of them may come back. False when none matches or an exception
    /// is logged, with the outputs left at −1 and empty.
    /// </summary>
    public static Boolean GetCashDeskDrawTerminalData(TerminalTypes TerminalType, out Int32 TerminalId, out String TerminalName, SqlTransaction Trx)
    {
      TerminalId = -1;
      TerminalName = "";

      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        _sb.AppendLine(" SELECT   TOP 1                             ");
        _sb.AppendLine("          TE_TERMINAL_ID                    ");
        _sb.AppendLine("        , TE_NAME                           ");
        _sb.AppendLine("   FROM   TERMINALS                         ");
        _sb.AppendLine("  WHERE   TE_TERMINAL_TYPE = @pTerminalType ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = TerminalType;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            if (!_reader.Read()) return false;

            TerminalId = _reader.GetInt32(0);
            TerminalName = _reader.GetString(1);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }//GetCashDeskDrawTerminalData

    /// <summary>
    /// Finds the draw terminal by the web-game draw mode. In GameTerminalSetting mode, an empty
    /// WebGameTablet or "No" uses the plain type lookup, and any other value uses the
    /// tablet-specific lookup. TerminalCashierWebGame mode uses its own lookup. Success requires an
    /// id other than −1 and a non-empty name, so any other mode returns false.
    /// </summary>
    public static Boolean GetCashDeskDrawTerminalData(TerminalTypes TerminalType, out Int32 TerminalId, out String TerminalName,
                                                        String WebGameTablet, SqlTransaction Trx)
    {
      TerminalId = -1;
      TerminalName = "";

      switch (CashierWebGameDraws.DrawGameTerminalMode())
      {
        case CashierWebGameDraws.CashierWebGameDrawMode.GameTerminalSetting:
          if (String.IsNullOrEmpty(WebGameTablet) || WebGameTablet == "No")
          {
            return GetCashDeskDrawTerminalData(TerminalType, out TerminalId, out TerminalName, Trx);
          }
          else
          {
            CashierWebGameDraws.GetCashDeskDrawTerminalDataGameTerminalSettingMode(TerminalType, out TerminalId, out TerminalName, WebGameTablet, Trx);
          }
          break;

        case CashierWebGameDraws.CashierWebGameDrawMode.TerminalCashierWebGame:
          CashierWebGameDraws.GetCashDeskDrawTerminalDataCashierWebGameMode(out TerminalId, out TerminalName, Trx);
          break;
      }

      return ((TerminalId != -1) && (!String.IsNullOrEmpty(TerminalName)));
    }//GetCashDeskDrawTerminalData
    
    /// <summary>
    /// Returns the lowest terminal id of the draw terminal type that matches the draw number, or 0
    /// when no such terminal exists. For draw numbers other than 0, 1 and 2 no parameter is added,
    /// the query fails, and the logged exception also leads to 0.
    /// </summary>
    public static long GetSorterTerminalID(Int16 Draw, SqlTransaction Trx)
    {
      long _terminal_id;
      TerminalTypes _terminalType;

      _terminal_id = 0;

      try
      {
        // Get the sorted in terminal, for cashdesk and in terminal draw modes
        // Networking terminals type according to Draw type
        // Draw 0 -> Random -> TerminalTypes.DRAW_RANDOM  (106) 

        // Draw 1 -> Sorter -> TerminalTypes.DRAW_SORTER  (111) 
        // Draw 2 -> Raffler-> TerminalTypes.DRAW_RAFFLER (113) 

        StringBuilder _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   CAST(ISNULL(MIN(TE_TERMINAL_ID), 0) AS BIGINT) ");
        _sb.AppendLine("   FROM   TERMINALS                                      ");
        _sb.AppendLine("  WHERE   TE_TERMINAL_TYPE = @pTerminalType              ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          switch (Draw)
          {
            case 0:
              _terminalType = TerminalTypes.DRAW_RANDOM ;
              _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = (Int32)_terminalType;
              break;
            case 1:
              _terminalType = TerminalTypes.DRAW_SORTER;
              _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = (Int32)_terminalType;
              break;
            case 2:
              _terminalType = TerminalTypes.DRAW_RAFFLER;
              _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = (Int32)_terminalType;
              break;
          }

          _terminal_id = (long)_sql_cmd.ExecuteScalar();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _terminal_id;
    }//GetSorterTerminalID

    /// <summary>
    /// Builds the INSERT for a draw play session. The terminal id comes from a parameter for
    /// DRAW_00, the first terminal of the given type for DRAW_01, and the request's terminal for
    /// DRAW_02. The new session id and the terminal used come back through output parameters.
    /// PS_FINISHED is set five seconds after PS_STARTED.
    /// </summary>
    private static String GetSQLPlaySessionCashDeskDrawInsert(CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION CashDeskId, CashDeskDraw Draw)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("DECLARE @_terminal_id INT                                                           ");

      switch (CashDeskId)
      {
        case ENUM_DRAW_CONFIGURATION.DRAW_00 :
          //RandomTerminalDrawId
          _sb.AppendLine("SET @_terminal_id = (@pRandomTerminalDrawId)");

          break;
        case ENUM_DRAW_CONFIGURATION.DRAW_01:
          //SorterTerminalId
          _sb.AppendLine("SET @_terminal_id = (SELECT TOP 1 TE_TERMINAL_ID FROM TERMINALS WHERE TE_TERMINAL_TYPE = @pTerminalType)");
          break;
        case ENUM_DRAW_CONFIGURATION.DRAW_02:
          //RafflerTerminalId
          _sb.AppendLine("SET @_terminal_id = @pTerminalId                                                ");
          break;
      }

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
      // Redeemable cash-out is initial + redeemable won − redeemable played, so 50 + 20 − 10 gives
      // 60.
      _sb.AppendLine("                          , @pInitialBalance + @pReWonAmount - @pRePlayedAmount     ");
      _sb.AppendLine("                          , @pNrWonAmount                                           ");
      _sb.AppendLine("                          , @pNrWonAmount                                           ");
      _sb.AppendLine("                          , @pStatus                                                ");
      _sb.AppendLine("                          , GETDATE()                                               ");
      _sb.AppendLine("                          , DATEADD(SECOND, 5, GETDATE())                           ");
      _sb.AppendLine("                          , 0                                                       ");
      _sb.AppendLine("                          , 0                                                       ");
      _sb.AppendLine("                          )                                                         ");

      // SCOPE_IDENTITY returns the identity created by this INSERT, not by other statements in the
      // session.
      _sb.AppendLine("                           SET @pPlaySessionId = SCOPE_IDENTITY()                   ");
      _sb.AppendLine("                           SET @pterminal_id_out = @_terminal_id                    ");

      return _sb.ToString();
    }

    private static String GetSQLPlaySessionCashDeskDrawUpdate()
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine("DECLARE @_terminal_id INT                                                                  ");

      _sb.AppendLine("UPDATE  PLAY_SESSIONS                                                                      ");
      _sb.AppendLine("   SET  PS_TYPE                    = @pType                                                ");
      _sb.AppendLine("      , PS_INITIAL_BALANCE         = @pInitialBalance                                      ");
      _sb.AppendLine("      , PS_REDEEMABLE_CASH_IN      = @pInitialBalance                                      ");
      _sb.AppendLine("      , PS_FINAL_BALANCE           = @pFinalBalance                                        ");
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
      _sb.AppendLine("      , PS_FINISHED                = DATEADD(SECOND, 5, GETDATE())                         ");
      _sb.AppendLine("      , PS_STAND_ALONE             = 0                                                     ");
      _sb.AppendLine("      , PS_PROMO                   = 0                                                     ");

      _sb.AppendLine("WHERE   PS_PLAY_SESSION_ID         = @pPlaySessionId                                       ");

      _sb.AppendLine("  SET   @pterminal_id_out          = @_terminal_id                                         ");


      return _sb.ToString();
    }

    public static Boolean Trx_InsertPlaySession(CashDeskDraw Draw, out Int64 PlaySessionId,out Int64 TerminalID, 
                                                ENUM_DRAW_CONFIGURATION CashDeskId, SqlTransaction Trx)
    {
      // Convenience overload for callers with no balance to report, so the session's initial
      // balance is zero.
      return Trx_InsertPlaySession(Draw, new MultiPromos.AccountBalance(0, 0, 0), out PlaySessionId, out TerminalID, CashDeskId, Trx);
    } // Trx_InsertPlaySession

    /// <summary>
    /// Inserts a play session for a draw, or for DRAW_02 with an existing session id updates that
    /// session. Amounts, status and terminal type depend on the configuration and on whether the
    /// draw was won. PlaySessionId and TerminalID return −1 on failure. Exceptions are logged by
    /// message and return false.
    /// </summary>
    public static Boolean Trx_InsertPlaySession(CashDeskDraw Draw, MultiPromos.AccountBalance AccountBalance, out Int64 PlaySessionId, out Int64 TerminalID,
                                                ENUM_DRAW_CONFIGURATION CashDeskId, SqlTransaction Trx)
    {
      String _sql_query;
      SqlParameter _play_session_param;
      SqlParameter _terminal_id;

      PlaySessionId = -1;
      TerminalID = -1;
      _play_session_param = null;
      _terminal_id = null;

      PlaySessionType _type;
      PlaySessionStatus _status;
      decimal _amply_aux;
      Currency _nr_won;
      Currency _ply_won;
      Currency _initial_balance;
      decimal _redeemable_player;
      decimal _re_promotion;
      int _won_count;

      _type = PlaySessionType.DRAW;
      _status = PlaySessionStatus.DrawLoser;
      _amply_aux = Draw.Result.m_participation_amount;
      _nr_won = 0;
      _ply_won = 0;
      _initial_balance = 0;
      _redeemable_player = 0;
      _re_promotion = 0;
      _won_count = 0;

      // Winners count their awards as session wins. A loser's redeemable award is kept apart as a
      // promotion amount, which only DRAW_02 uses.
      if (Draw.Result.m_is_winner)
      {
        _status = PlaySessionStatus.DrawWinner;
        _won_count = 1;
        _nr_won = Draw.Result.m_nr_awarded;
        _ply_won = Draw.Result.m_re_awarded;
      }
      else
      {
        _re_promotion = Draw.Result.m_re_awarded;
      }

      try
      {

        if ((CashDeskId == ENUM_DRAW_CONFIGURATION.DRAW_02) && (Draw.Parameters.m_play_session_id > 0))
        {
          _sql_query = GetSQLPlaySessionCashDeskDrawUpdate();
        }
        else
        {
          _sql_query = GetSQLPlaySessionCashDeskDrawInsert(CashDeskId, Draw);
        }
       
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_query, Trx.Connection, Trx))
        {
          // The account id parameter is needed only by the INSERT. The UPDATE keeps the session's
          // existing account.
          if (Draw.Parameters.m_play_session_id <= 0)
          {
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Draw.Parameters.m_account_id;
          }

          switch (CashDeskId)
          {
            case ENUM_DRAW_CONFIGURATION.DRAW_00:
              // DRAW_00 counts losers as winners of their awards too, and plays the participation
              // amount as the redeemable bet.
              _initial_balance = AccountBalance.TotalRedeemable + AccountBalance.TotalNotRedeemable;

              // Si ha perdido el pagamos como premio.
              if(!Draw.Result.m_is_winner)
              {
                _status = PlaySessionStatus.DrawLoser;
                _won_count = 1;
                _nr_won = Draw.Result.m_nr_awarded;
                _ply_won = Draw.Result.m_re_awarded;
              }
              
              _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = (Int32)TerminalTypes.DRAW_RANDOM;

              _sql_cmd.Parameters.Add("@pInitialBalance", SqlDbType.Money).Value = _initial_balance.SqlMoney;
              _sql_cmd.Parameters.Add("@pRedeemablePlayer", SqlDbType.Money).Value = _amply_aux;
              // Final balance = initial + redeemable won + non-redeemable won − participation. For
              // example, 50 + 20 + 0 − 10 gives 60.
              _sql_cmd.Parameters.Add("@pFinalBalance", SqlDbType.Money).Value = _initial_balance + _ply_won + _nr_won - _amply_aux;
              _sql_cmd.Parameters.Add("@pRePlayedAmount", SqlDbType.Money).Value = _amply_aux;
              _sql_cmd.Parameters.Add("@pPlayedCount", SqlDbType.BigInt).Value = 1;  
              _sql_cmd.Parameters.Add("@pReWonAmount", SqlDbType.Money).Value = _ply_won.SqlMoney;
              // Parameter for Random Terminal DrawID.
              _sql_cmd.Parameters.Add("@pRandomTerminalDrawId", SqlDbType.Int).Value = Draw.DrawTerminalId;

              break;

            case ENUM_DRAW_CONFIGURATION.DRAW_02:              
              _type = PlaySessionType.TERMINAL_DRAW;

              // A forced open session, requested only when no session exists yet, is stored as
              // Opened with no games played. Trx_CloseOpenPlaySessions and
              // Trx_UpdatePlaySessionFinished are what close such sessions.
              if (Draw.Parameters.m_force_open_session && Draw.Parameters.m_play_session_id <= 0)
              {
                // Force open the session to the cashier draws
                _status = PlaySessionStatus.Opened;
                _sql_cmd.Parameters.Add("@pPlayedCount", SqlDbType.BigInt).Value = 0;
              }
              else
              {
                // In Jalvofen voucher mode the session keeps the DrawWinner or DrawLoser status
                // instead of Closed.
                if (!Misc.IsVoucherModeJalvofen())
                {
                  _status = PlaySessionStatus.Closed;
                }
                _sql_cmd.Parameters.Add("@pPlayedCount", SqlDbType.BigInt).Value = 1;
              }
              
              _amply_aux = Draw.Parameters.m_bet_amount;
              _initial_balance = AccountBalance.TotalRedeemable +  AccountBalance.TotalNotRedeemable;
              TerminalID = Draw.Parameters.m_terminal_id;

              decimal _ply_prom;
              decimal _ply_won_terminal;

              _ply_prom = 0;
              _ply_won_terminal = 0;
             
              // Prizes count in the final balance for winners, or for anyone outside Jalvofen
              // voucher mode.
              if (Draw.Result.m_is_winner || !Misc.IsVoucherModeJalvofen())
              {

                _ply_prom = _ply_won + _re_promotion;
                _ply_won_terminal = _nr_won;
              }
                            
              _redeemable_player = Draw.Parameters.m_bet_amount;

              _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = (Int32)TerminalTypes.DRAW_RAFFLER;

              _sql_cmd.Parameters.Add("@pInitialBalance", SqlDbType.Money).Value = _initial_balance.SqlMoney;
              _sql_cmd.Parameters.Add("@pRedeemablePlayer", SqlDbType.Money).Value = _amply_aux;
              // Final balance = initial − bet + redeemable won + loser promotion + non-redeemable
              // won. Initial 50, bet 10, redeemable 20 and non-redeemable 5 give 65.
              _sql_cmd.Parameters.Add("@pFinalBalance", SqlDbType.Money).Value = _initial_balance - _redeemable_player + _ply_prom + _ply_won_terminal;
              _sql_cmd.Parameters.Add("@pRePlayedAmount", SqlDbType.Money).Value = Draw.Parameters.m_bet_amount.SqlMoney;
              _sql_cmd.Parameters.Add("pRePromotion", SqlDbType.Money).Value = _re_promotion;
              _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalID;
              _sql_cmd.Parameters.Add("@pReWonAmount", SqlDbType.Money).Value = _ply_prom;

              break;

            // DRAW_01 and any other configuration record the session against the sorter terminal
            // type with no redeemable play.
            default:
              _initial_balance = AccountBalance.TotalRedeemable +  AccountBalance.TotalNotRedeemable;

            
              if (!Draw.Result.m_is_winner)
              {
                _status = PlaySessionStatus.DrawLoser;
                _won_count = 1;
                _nr_won = Draw.Result.m_nr_awarded;
                _ply_won = Draw.Result.m_re_awarded;
              }

              _sql_cmd.Parameters.Add("@pPlayedCount", SqlDbType.BigInt).Value = 1;                
              _sql_cmd.Parameters.Add("@pInitialBalance", SqlDbType.Money).Value = _initial_balance.SqlMoney;
              _sql_cmd.Parameters.Add("@pTerminalType", SqlDbType.Int).Value = (Int32)TerminalTypes.DRAW_SORTER;
              _sql_cmd.Parameters.Add("@pRedeemablePlayer", SqlDbType.Money).Value = 0;
              // Final balance = initial − bet + redeemable won. For example, 50 − 10 + 20 gives
              // 60.
              _sql_cmd.Parameters.Add("@pFinalBalance", SqlDbType.Money).Value = _initial_balance - Draw.Parameters.m_bet_amount + _ply_won;
              _sql_cmd.Parameters.Add("@pRePlayedAmount", SqlDbType.Money).Value = 0;
              _sql_cmd.Parameters.Add("@pReWonAmount", SqlDbType.Money).Value = _ply_won.SqlMoney;
              break;
          }

          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = _type;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = _status;
          _sql_cmd.Parameters.Add("@pBetAmount", SqlDbType.Money).Value = _amply_aux;
          _sql_cmd.Parameters.Add("@pWonCount", SqlDbType.Int).Value = _won_count;
          _sql_cmd.Parameters.Add("@pNrWonAmount", SqlDbType.Money).Value = _nr_won.SqlMoney;
          
          _terminal_id = _sql_cmd.Parameters.Add("@pterminal_id_out", SqlDbType.BigInt);
          _terminal_id.Direction = ParameterDirection.Output;

          // A new session returns its id through an output parameter, while an existing one is
          // passed in and reported back unchanged.
          if (Draw.Parameters.m_play_session_id <= 0)
          {
            _play_session_param = _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt);
            _play_session_param.Direction = ParameterDirection.Output;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = Draw.Parameters.m_play_session_id;
            PlaySessionId = Draw.Parameters.m_play_session_id;
          }

          // Exactly one row must be inserted or updated, or the method returns false.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
          if (Draw.Parameters.m_play_session_id <= 0)
          {
            PlaySessionId = (Int64)_play_session_param.Value;
            TerminalID = (Int64)_terminal_id.Value;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(_ex.Message);
      }

      return false;
    }

    /// <summary>
    /// Compares a session's computed end, start plus Milliseconds, with the database clock and the
    /// machine clock, each moved five minutes ahead. When the end lies beyond either, it only logs
    /// a message. Nothing is changed, and errors are logged by message.
    /// </summary>
    public static void Trx_isPlaySessionFinishedAceptable(Int64 PlaySessionId, Int64 Milliseconds, SqlTransaction Trx)
    {
      DateTime _db_now;
      DateTime _ps_start;
      DateTime _ps_finish;

      try
      {
        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine(" SELECT                                                                ");
        _sb.AppendLine("   DB_NOW = GETDATE(),                                                 ");
        _sb.AppendLine("   PS_STARTED,                                                         ");
        _sb.AppendLine("   PS_FINISHED = (DATEADD(MILLISECOND, @pMillisecond,PS_STARTED))      ");
        _sb.AppendLine(" FROM    PLAY_SESSIONS                                                 ");
        _sb.AppendLine(" WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId                          ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          _sql_cmd.Parameters.Add("@pMillisecond", SqlDbType.BigInt).Value = Milliseconds;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _db_now = _reader.GetDateTime(0);
              _ps_start = _reader.GetDateTime(1);
              _ps_finish = _reader.GetDateTime(2);
              _db_now = _db_now.AddMinutes(5);

              DateTime _machine_now = DateTime.Now.AddMinutes(5);

              // A session started at 10:00 with 600000 ms ends at 10:10. A database time of 10:04
              // becomes 10:09, which is earlier, so the message is logged.
              if (DateTime.Compare(_db_now, _ps_finish) < 0 || DateTime.Compare(_machine_now, _ps_finish) < 0)
              {
                Log.Message(string.Format("ERROR, the (datefinished > dbnow) or (datefinished > machinenow) in PlaySession. On PS_STARTED:{0}/PS_FINISHED:{1}/DB_NOW:{2} and Now:{3}", _ps_start, _ps_finish, _db_now, _machine_now));
               
              }
            }
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Error(_ex.Message);

      }
    } // Trx_isPlaySessionFinishedAceptable

    /// <summary>
    /// Sets a session's end to its start plus Milliseconds and, when asked, closes it if it is
    /// still Opened. True only when exactly one row is updated.
    /// </summary>
    public static Boolean Trx_UpdatePlaySessionFinished(Int64 PlaySessionId, Int64 Milliseconds, Boolean ClosePlaySession, SqlTransaction Trx)
    {
      try
      {
        // Durations under one second are raised to one second, so 300 becomes 1000.
        Milliseconds = (Milliseconds < 1000) ? 1000 : Milliseconds;

        // The clock check runs only when dealer ticket validation is disabled, and it never stops
        // the update.
        if (!GamingTableBusinessLogic.IsEnableCashDeskDealerTicketsValidation())
        {
          Trx_isPlaySessionFinishedAceptable(PlaySessionId, Milliseconds, Trx);
        }

        StringBuilder _sb = new StringBuilder();

        _sb.AppendLine(" UPDATE   PLAY_SESSIONS                                                 ");
        _sb.AppendLine("    SET   PS_FINISHED = (DATEADD(MILLISECOND, @pMillisecond,            ");
        _sb.AppendLine("                      (SELECT   PS_STARTED                              ");
        _sb.AppendLine("                         FROM   PLAY_SESSIONS                           ");
        _sb.AppendLine("                        WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId))) ");

        if (ClosePlaySession)
        {
          // Only Opened sessions are closed. Any other status is kept as it is.
          _sb.AppendLine("      , PS_STATUS = CASE WHEN PS_STATUS = @pStatusOpened THEN @pStatus ELSE PS_STATUS END ");
        }
        
        _sb.AppendLine("  WHERE   PS_PLAY_SESSION_ID = @pPlaySessionId                          ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;
          _sql_cmd.Parameters.Add("@pMillisecond", SqlDbType.BigInt).Value = Milliseconds;

          if (ClosePlaySession)
          {
            _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = PlaySessionStatus.Closed;
            _sql_cmd.Parameters.Add("@pStatusOpened", SqlDbType.Int).Value = PlaySessionStatus.Opened;
          }
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(_ex.Message);
      }

      return false;
    }   

    /// <summary>
    /// Stores the terminal and play session of a saved draw on its CASHDESK_DRAWS row, found by
    /// draw id alone. True only when exactly one row is updated.
    /// </summary>
    public static Boolean Trx_UpdateCashDeskDraw(CashDeskDraw Draw, Int64 PlaySessionId , Int64 TerminalId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();

        _sb.AppendLine(" UPDATE   CASHDESK_DRAWS             ");
        _sb.AppendLine("    SET   CD_TERMINAL   = @pTerminal ");
        _sb.AppendLine("        , CD_SESSION_ID = @pSession  ");
        _sb.AppendLine("  WHERE   CD_DRAW_ID    = @pDraw     ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pTerminal", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pSession", SqlDbType.Int).Value = PlaySessionId;
          _sql_cmd.Parameters.Add("@pDraw", SqlDbType.BigInt).Value = Draw.Result.m_draw_id;

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(_ex.Message);
        Log.Error(_ex.StackTrace);
      }

      return false;
    }

    /// <summary>
    /// Suffix that selects a configuration's settings groups. Configuration 0 gets no suffix, and
    /// others get a dot and at least two digits, so 1 becomes ".01" and 12 becomes ".12".
    /// </summary>
    public static String GetCashDeskPostfij(Int16 CashDeskId)
    {
      String _cash_desk_postfij = string.Empty;
      
      if (CashDeskId != (Int16)ENUM_DRAW_CONFIGURATION.DRAW_00)
      {

        _cash_desk_postfij = "." + CashDeskId.ToString("00").PadLeft(2);
      }

      return _cash_desk_postfij;
    }

    #endregion

    #region Close Open PlaySessions

    /// <summary>
    /// Closes every Opened TERMINAL_DRAW session of the terminal or of the account and labels it
    /// 'Abandoned'. True even when no session matched. Errors are logged and return false.
    /// </summary>
    public static Boolean Trx_CloseOpenPlaySessions(Int32 TerminalId, Int64 AccountId, SqlTransaction Trx)
    {
      try
      {
        StringBuilder _sb;

        _sb = new StringBuilder();
        _sb.AppendLine(" UPDATE   PLAY_SESSIONS                   ");
        _sb.AppendLine("    SET   PS_STATUS       = @pNewStatus   ");
        _sb.AppendLine("        , PS_TYPE_DATA    = 'Abandoned'   ");
        _sb.AppendLine("  WHERE ( PS_TERMINAL_ID  = @pTerminalId  OR PS_ACCOUNT_ID  = @pAccountId ) ");
        _sb.AppendLine("    AND   PS_STATUS       = @pStatus      ");
        _sb.AppendLine("    AND   PS_TYPE         = @pType        ");
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pNewStatus", SqlDbType.Int).Value = PlaySessionStatus.Closed;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = TerminalId;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = PlaySessionStatus.Opened;
          _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = PlaySessionType.TERMINAL_DRAW;

          _sql_cmd.ExecuteNonQuery();

        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Error(_ex.Message);
      }

      return false;
    }

    #endregion

    // Checks how the draw is managed
    public static Boolean CashDeskDrawMode(Int32 CashierTerminalId, SqlTransaction SqlTrx, out CashDeskDraw.RelatedDeviceDrawMode Mode)
    {
      // Without the tablet the answer is NoTabletDraw. With it, the mode starts as
      // NoDeviceAutoDraw and is replaced by the stored related draw mode of CashierTerminalId. A
      // failed read returns false, and an exception is logged and returns false.
      int _related_draw_mode;

      Mode = CashDeskDraw.RelatedDeviceDrawMode.NoTabletDraw;
      try
      {
        if (CashDeskDraw.IsCashDeskDrawTabletEnabled())
        {
          Mode = CashDeskDraw.RelatedDeviceDrawMode.NoDeviceAutoDraw;
          if (!Cashier.ReadRelatedDrawMode(SqlTrx, CashierTerminalId, out _related_draw_mode))
          {
            Log.Error(String.Format("CashDeskDrawMode: CashDeskDrawBusinessLogic.CashDeskDrawMode()."));
            return false;
          }

          Mode = (CashDeskDraw.RelatedDeviceDrawMode)_related_draw_mode;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    #endregion
  }
}
