/*
 * Reads cashier, site, account and meter settings through GeneralParam. Most members wrap a single
 * group and subject key with its default, and most defaults are off (false or 0) when the key is
 * absent. A few combine several settings: the buffet draw, commission to company B, payment order
 * check codes, the barred list without reception, the split concept per operation and the tax
 * custody. Some delegate to WELVOLIA.Common.Misc so both classes answer alike. Nothing is stored
 * here: each call asks GeneralParam again.
 */
using System;
using Bralavia.Enums;
using Bralavia.Constants.Legacy.Cages;
using WELVOLIA.Common;
using WELVOLIA.Common.Entrances.Enums;

namespace WELVOLIA.CommonA
{
  // Misc: the features and modes that general params switch on or off.
  public static partial class Misc
  {
    #region Draws and promotions

    public static Boolean IsCashDeskDrawEnabled()
    {
      // False when the key is absent.
      return GeneralParam.GetBoolean("CashDesk.Draw", "Enabled", false);
    } // IsCashDeskDrawEnabled

    // The terminal draw is the cash desk draw of configuration 02.
    public static Boolean IsTerminalDrawEnabled()
    {
      // A separate group from CashDesk.Draw, so enabling one draw does not enable the other.
      return GeneralParam.GetBoolean("CashDesk.Draw.02", "Enabled", false);
    } // IsTerminalDrawEnabled

    public static Boolean IsBuffetTerminalDrawEnabled()
    {
      // The buffet draw needs the terminal draw on as well; Cashier.Buffet.Draw.Enabled alone
      // gives false.
      return IsTerminalDrawEnabled() && GeneralParam.GetBoolean("Cashier", "Buffet.Draw.Enabled", false);
    } // IsBuffetTerminalDrawEnabled

    public static Boolean IsPromoGamesEnabled()
    {
      return GeneralParam.GetBoolean("PromoGames", "Enabled", false);
    } // IsPromoGamesEnabled

    public static Boolean IsDrawingsEnabled()
    {
      return GeneralParam.GetBoolean("Drawings", "Enabled", false);
    } // IsDrawingsEnabled

    public static Boolean IsBonusingGamesEnabled()
    {
      return GeneralParam.GetBoolean("BonusingGames", "Enabled", false);
    } // IsBonusingGamesEnabled

    public static Boolean IsExternalLoyaltyProgramEnabled()
    {
      // Any non-zero Mode counts as enabled, negative values included.
      return GeneralParam.GetInt32("PlayerTracking.ExternalLoyaltyProgram", "Mode", 0) != 0;
    } // IsExternalLoyaltyProgramEnabled

    public static String PromotionsExternalSourceName()
    {
      return GeneralParam.GetString("PlayerTracking.ExternalLoyaltyProgram", "Name", String.Empty);
    } // PromotionsExternalSourceName

    // Prize computation mode 2 (WithoutDevolution) of Cashier.PrizeComputationMode.
    public static Boolean PrizeComputationWithoutDevolution()
    {
      // Any other mode value gives false.
      return GeneralParam.GetInt32("Cashier", "PrizeComputationMode", 0) == (Int32)PrizeComputationMode.WithoutDevolution;
    } // PrizeComputationWithoutDevolution

    public static PlayModeState PlayMode()
    {
      // MODE_OFF when the key is absent; the value is cast to PlayModeState.
      return (PlayModeState)GeneralParam.GetInt32("Cashier", "PlayMode", (Int32)PlayModeState.MODE_OFF, (Int32)PlayModeState.MODE_OFF, (Int32)PlayModeState.MODE_ON);
    } // PlayMode

    #endregion

    #region Vouchers

    // The voucher mode of the cashier (Cashier.Voucher.Mode).
    public static Int32 GetVoucherMode()
    {
      // 0 when unset, a value none of the mode checks below compares against.
      return GeneralParam.GetInt32("Cashier.Voucher", "Mode", 0);
    } // GetVoucherMode

    // Voucher mode 8.
    public static Boolean IsVoucherModeTV()
    {
      // Each mode check is an equality test, so a voucher mode is one value at a time and not a
      // set of bit flags.
      return GetVoucherMode() == 8;
    } // IsVoucherModeTV

    // Voucher mode 3.
    public static Boolean IsVoucherModeJalvofen()
    {
      return GetVoucherMode() == 3;
    } // IsVoucherModeJalvofen

    // Voucher mode 16.
    public static Boolean IsVoucherModeMelnolorNewSeries()
    {
      return GetVoucherMode() == 16;
    } // IsVoucherModeMelnolorNewSeries

    public static Boolean IsVoucherModeWinpotNewSeries()
    {
      // A boolean key of its own, separate from the Mode number, so it can be true together with
      // any voucher mode.
      return GeneralParam.GetBoolean("Cashier.Voucher", "Mode.WinpotNewSeries", false);
    } // IsVoucherModeWinpotNewSeries

    #endregion

    #region Cashier, split and taxes

    public static Boolean ApplySplitConcept()
    {
      // The general switch, tested first by the overload below.
      return GeneralParam.GetBoolean("Cashier", "SplitConcept.Enabled", false);
    } // ApplySplitConcept

    // Whether the split concept is taken from an operation: it is on and the operation's concept percentage
    // (Cashier.Split.Concept.ChipsSalePct for a chips sale, CashInPct else) is above 0. No session (below 0)
    // or no operation (NOT_SET) asks for any operation; a movement other than the operation as a whole
    // (NOT_SET, UNASSIGNED, OPERATION) asks for that movement: the concept moves only between the cash in splits.
    public static Boolean ApplySplitConcept(Int64 CashierSessionId, OperationCode OperationCode, CASHIER_MOVEMENT Movement)
    {
      Decimal _cash_in_pct;
      Decimal _chips_sale_pct;

      // With the general switch off, nothing else is read and the answer is false.
      if (!ApplySplitConcept())
      {
        return false;
      }

      // CASH_IN_SPLIT1 and CASH_IN_SPLIT2 pass, as do the three whole-operation values. Any other
      // movement returns false before the percentages are read.
      if (Movement != CASHIER_MOVEMENT.NOT_SET
          && Movement != CASHIER_MOVEMENT.UNASSIGNED
          && Movement != CASHIER_MOVEMENT.OPERATION
          && Movement != CASHIER_MOVEMENT.CASH_IN_SPLIT1
          && Movement != CASHIER_MOVEMENT.CASH_IN_SPLIT2)
      {
        return false;
      }

      // Both percentages default to 0 and are compared with > 0, so a negative percentage counts
      // as off, like 0.
      _cash_in_pct = GeneralParam.GetDecimal("Cashier", "Split.Concept.CashInPct", 0);
      _chips_sale_pct = GeneralParam.GetDecimal("Cashier", "Split.Concept.ChipsSalePct", 0);

      // With no session or no operation, either percentage is enough: session -1, cash-in 0 and
      // chips sale 5 give true.
      if (CashierSessionId < 0 || OperationCode == OperationCode.NOT_SET)
      {
        return _cash_in_pct > 0 || _chips_sale_pct > 0;
      }

      switch (OperationCode)
      {
        case OperationCode.CHIPS_SALE:
        case OperationCode.CHIPS_SALE_WITH_RECHARGE:
        case OperationCode.INTEGRATED_CHIPS_SALE:
          // The three chip sale codes look only at the chips sale percentage: CHIPS_SALE with
          // chips 0 and cash-in 10 gives false.
          return _chips_sale_pct > 0;

        default:
          // Every other operation code uses the cash-in percentage.
          return _cash_in_pct > 0;
      }
    } // ApplySplitConcept

    public static String GetSplitConceptName()
    {
      return GeneralParam.GetString("Cashier", "SplitConcept.Name", String.Empty);
    } // GetSplitConceptName

    public static String GetCardPlayerConceptName()
    {
      return GeneralParam.GetString("Cashier.PlayerCard", "ConceptName", String.Empty);
    } // GetCardPlayerConceptName

    // The player card price goes to company B (Cashier.PlayerCard.AmountToCompanyB).
    public static Boolean IsCardPlayerToCompanyB()
    {
      return GeneralParam.GetBoolean("Cashier.PlayerCard", "AmountToCompanyB", false);
    } // IsCardPlayerToCompanyB

    public static Boolean IsCommissionToCompanyBEnabled()
    {
      // Both keys must be true; CommissionToCompanyB without Split.B.Enabled gives false.
      return GeneralParam.GetBoolean("Cashier", "Split.B.Enabled", false) && GeneralParam.GetBoolean("Cashier", "CommissionToCompanyB", false);
    } // IsCommissionToCompanyBEnabled

    public static Boolean IsBankTransRefundEnabled()
    {
      // The value is read as a string and compared with exactly "1", so "true" or " 1" gives
      // false.
      return GeneralParam.GetString("Cashier", "BankTransRefund.Enabled", "0") == "1";
    } // IsBankTransRefundEnabled

    public static Boolean IsTaxRetentionEnabled()
    {
      return GeneralParam.GetBoolean("Cashier", "TaxRetention.Enabled", false);
    } // IsTaxRetentionEnabled

    public static Boolean IsLorraNexCashInTaxEnabled()
    {
      return GeneralParam.GetBoolean("LorraNex", "CashInTax.Enabled", false);
    } // IsLorraNexCashInTaxEnabled

    public static Boolean IsIPLyCCashInTaxEnabled()
    {
      return GeneralParam.GetBoolean("IPLyC", "CashInTax.Enabled", false);
    } // IsIPLyCCashInTaxEnabled

    public static Boolean IsEveriTaxesEnabled()
    {
      return GeneralParam.GetBoolean("Everi", "Taxes.Enabled", false);
    } // IsEveriTaxesEnabled

    public static Boolean GetJackpotTaxEnabled()
    {
      return GeneralParam.GetBoolean("JackpotTax", "Enabled", false);
    } // GetJackpotTaxEnabled

    // Cashier.TaxCustody.Mode as TaxCustody.CustodyMode maps it.
    public static TaxCustodyMode GetCustodyMode()
    {
      // Each call builds a new TaxCustody(false) just to read its CustodyMode and cast it.
      return (TaxCustodyMode)new WELVOLIA.Common.TaxCustody(false).CustodyMode;
    } // GetCustodyMode

    public static Decimal TaxCustodyPct()
    {
      return GeneralParam.GetDecimal("Cashier.TaxCustody", "Pct", 0);
    } // TaxCustodyPct

    public static Decimal GamingTablesTaxCustodyPct()
    {
      return GeneralParam.GetDecimal("GamingTables.TaxCustody", "Pct", 0);
    } // GamingTablesTaxCustodyPct

    public static String TaxCustodyName()
    {
      // Defaults to a resource string, so an unset key still gives localized text; the two methods
      // below do the same.
      return GeneralParam.GetString("Cashier.TaxCustody", "Voucher.Name", Resource.String("STR_CUSTODY_TAX_NAME"));
    } // TaxCustodyName

    public static String TaxCustodyRefundName()
    {
      return GeneralParam.GetString("Cashier.TaxCustody", "Voucher.RefundName", Resource.String("STR_VOUCHER_TAX_DEV_CUSTODY_TITLE"));
    } // TaxCustodyRefundName

    public static String TaxCustodyConcept()
    {
      return GeneralParam.GetString("Cashier.TaxCustody", "Voucher.Title", Resource.String("STR_VOUCHER_TAX_CUSTODY_CONCEPT"));
    } // TaxCustodyConcept

    // The custody is charged when there is a custody percentage, except on a chips sale with recharge
    // where it is charged only in the deposit mode.
    public static Boolean ApplyCustodyConfiguration(Boolean IsChipsSaleWithRecharge)
    {
      // A custody percentage of zero or below means no custody whatever the mode.
      if (TaxCustodyPct() <= 0)
      {
        return false;
      }

      // With a percentage of 5, a normal operation gives true, while a chips sale with recharge
      // gives true only when the mode is TaxOnDeposit.
      return !IsChipsSaleWithRecharge || GetCustodyMode() == TaxCustodyMode.TaxOnDeposit;
    } // ApplyCustodyConfiguration

    public static Boolean IsTITOCanceledCreditsGrossAmountEnabled()
    {
      return GeneralParam.GetBoolean("TITO", "CanceledCredits.GrossAmount", false);
    } // IsTITOCanceledCreditsGrossAmountEnabled

    public static Boolean IsTITOJackpotsGrossAmountEnabled()
    {
      return GeneralParam.GetBoolean("TITO", "Jackpots.GrossAmount", false);
    } // IsTITOJackpotsGrossAmountEnabled

    // The TITO payment grace period: null when TITO.Payment.GracePeriod.Mode is 0, a number of days
    // when it is 1, a day of the year when it is 2.
    public static Object GetTITOPaymentGracePeriod()
    {
      DateTime _date;

      // The result is boxed: an Int32 for mode 1, a DateTime for mode 2, or null. Callers must
      // check its runtime type, and any mode other than 1 or 2 gives null.
      switch (GeneralParam.GetInt32("TITO", "Payment.GracePeriod.Mode", 0))
      {
        case 1:
          // The day count is returned even when it is 0 because the key is unset.
          return GeneralParam.GetInt32("TITO", "Payment.GracePeriod.Days", 0);

        case 2:
          // DateTime.TryParse uses the current culture, so the same text can parse differently on
          // machines with other regional settings. Empty or unparseable text gives null, the same
          // as mode 0.
          if (DateTime.TryParse(GeneralParam.GetString("TITO", "Payment.GracePeriod.Date", String.Empty), out _date))
          {
            return _date;
          }
          return null;

        default:
          return null;
      }
    } // GetTITOPaymentGracePeriod

    #endregion

    #region Payment methods

    public static Boolean IsPinPadEnabled()
    {
      return GeneralParam.GetBoolean("PinPad", "Enabled", false);
    } // IsPinPadEnabled

    // A bank card exchange goes through the pin pad when the pin pad is enabled.
    public static Boolean IsOperationWithPinPad(CurrencyExchangeResult ExchangeResult)
    {
      // A null result gives false without reading InType; only a CARD input type counts.
      return IsPinPadEnabled() && ExchangeResult != null && ExchangeResult.InType == CurrencyExchangeType.CARD;
    } // IsOperationWithPinPad

    public static Boolean IsBankCardCloseCashEnabled()
    {
      return GeneralParam.GetBoolean("Cashier.PaymentMethod", "BankCard.CloseCash", false);
    } // IsBankCardCloseCashEnabled

    public static BankCardUndoMode GetBankCardUndoMode()
    {
      // FROM_TOTAL_AMOUNT when the key is absent.
      return (BankCardUndoMode)GeneralParam.GetInt32("Cashier.PaymentMethod", "BankCard.UndoMode", (Int32)BankCardUndoMode.FROM_TOTAL_AMOUNT, (Int32)BankCardUndoMode.FROM_TOTAL_AMOUNT, (Int32)BankCardUndoMode.FROM_AMOUNT_CONCEPT);
    } // GetBankCardUndoMode

    public static Boolean IsEnableMessageTraceForBankCardUndo()
    {
      return GeneralParam.GetBoolean("Cashier.PaymentMethod", "BankCard.Undo.MessageTrace", false);
    } // IsEnableMessageTraceForBankCardUndo

    // Short and over of bank cards are hidden when the pin pad conciliates them.
    public static Boolean HasToHideShortOrOverOnBankCardWithPinpadAndConciliation()
    {
      // Conciliation counts only while the pin pad itself is enabled. The overload that takes cash
      // desk overview parameters builds on this answer.
      return IsPinPadEnabled() && GeneralParam.GetBoolean("PinPad", "Conciliation.Enabled", false);
    } // HasToHideShortOrOverOnBankCardWithPinpadAndConciliation

    public static Boolean IsPaymentOrderCheckCodeEnabled()
    {
      // Check codes require payment orders to be enabled as well.
      return GeneralParam.GetBoolean("PaymentOrder", "Enabled", false) && GeneralParam.GetBoolean("PaymentOrder", "CheckCode.Enabled", false);
    } // IsPaymentOrderCheckCodeEnabled

    public static Boolean IsMultiCurrencyExchangeEnabled()
    {
      return GeneralParam.GetBoolean("MultiSite.Multicurrency", "Enabled", false);
    } // IsMultiCurrencyExchangeEnabled

    public static Boolean IsFloorDualCurrencyEnabled()
    {
      // Delegates to WELVOLIA.Common.Misc, so both classes give the same answer; the other
      // delegating members below work the same way.
      return WELVOLIA.Common.Misc.IsFloorDualCurrencyEnabled();
    } // IsFloorDualCurrencyEnabled

    #endregion

    #region Site, gaming hall and cage

    public static Boolean IsMexicoRouteEnabled()
    {
      return GeneralParam.GetBoolean("MexicoRoute", "Enabled", false);
    } // IsMexicoRouteEnabled

    public static Boolean IsLocalCollection()
    {
      // Read on its own, without checking MexicoRoute.Enabled.
      return GeneralParam.GetBoolean("MexicoRoute", "LocalCollection", false);
    } // IsLocalCollection

    public static Boolean IsGamingDayEnabled()
    {
      return GeneralParam.GetBoolean("GamingDay", "Enabled", false);
    } // IsGamingDayEnabled

    public static Boolean IsNoteAcceptorEnabled()
    {
      return GeneralParam.GetBoolean("NoteAcceptor", "Enabled", false);
    } // IsNoteAcceptorEnabled

    public static Boolean IsCountREnabled()
    {
      return GeneralParam.GetBoolean("CountR", "Enabled", false);
    } // IsCountREnabled

    public static Boolean IsGameGatewayEnabled()
    {
      return GeneralParam.GetBoolean("GameGateway", "Enabled", false);
    } // IsGameGatewayEnabled

    public static Boolean IsWinupWalletEnabled()
    {
      return GeneralParam.GetBoolean("WinUp", "Wallet.Enabled", false);
    } // IsWinupWalletEnabled

    public static Boolean IsPlaySafeEnabled()
    {
      return GeneralParam.GetBoolean("PlaySafe", "Enabled", false);
    } // IsPlaySafeEnabled

    public static Boolean IsTerminalReservationEnabled()
    {
      return GeneralParam.GetBoolean("TerminalReservation", "Enabled", false);
    } // IsTerminalReservationEnabled

    public static Boolean IsKioskAutomaticCloseSessionsEnabled()
    {
      return GeneralParam.GetBoolean("BralaviaKiosk", "AutomaticCloseSessions.Enabled", false);
    } // IsKioskAutomaticCloseSessionsEnabled

    public static Int32 AutomaticCloseSessionsDelaySecondsToClose()
    {
      // 0 seconds when unset.
      return GeneralParam.GetInt32("BralaviaKiosk", "AutomaticCloseSessions.DelaySecondsToClose", 0);
    } // AutomaticCloseSessionsDelaySecondsToClose

    public static Boolean IsSoftCountPartialClose()
    {
      return WELVOLIA.Common.Misc.IsSoftCountPartialClose();
    } // IsSoftCountPartialClose

    // Cage.ShowDenominations: 0 amounts only, 1 every denomination.
    public static ShowDenominationsMode CageDenominationsShowMode()
    {
      // ShowAllDenominations when absent; the integer is cast without a range check, so an unknown
      // value passes through.
      return (ShowDenominationsMode)GeneralParam.GetInt32("Cage", "ShowDenominations", (Int32)ShowDenominationsMode.ShowAllDenominations);
    } // CageDenominationsShowMode

    public static Boolean IsOpenCloseLoopEnabled()
    {
      return WELVOLIA.Common.Misc.IsOpenCloseLoopEnabled();
    } // IsOpenCloseLoopEnabled

    public static String OpenCloseLoopName()
    {
      return WELVOLIA.Common.Misc.OpenCloseLoopName();
    } // OpenCloseLoopName

    public static Boolean BralaviaSignEnabled()
    {
      return GeneralParam.GetBoolean("Site", "BralaviaSign.Enabled", false);
    } // BralaviaSignEnabled

    public static Boolean IsResourcesResourceRestricted()
    {
      return GeneralParam.GetBoolean("Site", "Resources.Restricted", false);
    } // IsResourcesResourceRestricted

    public static Boolean ShowUSFunctionalities()
    {
      return GeneralParam.GetBoolean("Site", "ShowUSFunctionalities", false);
    } // ShowUSFunctionalities

    public static Boolean ExcludeTerminalDrawsOnCashSummaryMail()
    {
      return GeneralParam.GetBoolean("Mailing", "CashSummary.ExcludeTerminalDraws", false);
    } // ExcludeTerminalDrawsOnCashSummaryMail

    #endregion

    #region Accounts, reception and sessions

    public static ENUM_RECEPTION_MODE GetReceptionMode()
    {
      // Cast without a range check; an unset key gives the enum's value 0.
      return (ENUM_RECEPTION_MODE)GeneralParam.GetInt32("Reception", "Mode", 0);
    } // GetReceptionMode

    public static Boolean BarredListEnabled()
    {
      return GeneralParam.GetBoolean("Reception", "BarredList.Enabled", false);
    } // BarredListEnabled

    // The barred list is checked even where reception is off.
    public static Boolean IsBarredListWithoutReception()
    {
      // True only when the barred list is on and IsReceptionEnabled is false.
      return BarredListEnabled() && !IsReceptionEnabled();
    } // IsBarredListWithoutReception

    public static Boolean IsUseBarredListExtended()
    {
      return GeneralParam.GetBoolean("Reception", "BarredListExtended.Enabled", false);
    } // IsUseBarredListExtended

    public static Boolean IsDocumentExtendedSupportEnabled()
    {
      return GeneralParam.GetBoolean("Account", "DocumentExtendedSupport", false);
    } // IsDocumentExtendedSupportEnabled

    public static Boolean IsSSNEncryptedEnabled()
    {
      return GeneralParam.GetBoolean("Account", "SSN.Encrypted", false);
    } // IsSSNEncryptedEnabled

    public static Boolean IsFeatureBeneficiaryConstancyEnabled()
    {
      return GeneralParam.GetBoolean("Features", "BeneficiaryConstancy", false);
    } // IsFeatureBeneficiaryConstancyEnabled

    // The beneficiary is asked at the cashier and no external anti money laundering control does it.
    public static Boolean HasBeneficiaryAndNotAMLExternalControl()
    {
      // The beneficiary must be enabled and the external anti money laundering control off; both
      // keys default to false.
      return GeneralParam.GetBoolean("Account", "Beneficiary.Enabled", false) && !GeneralParam.GetBoolean("AntiMoneyLaundering", "ExternalControl.Enabled", false);
    } // HasBeneficiaryAndNotAMLExternalControl

    public static Boolean IsFeatureValidateDNIEnabled()
    {
      return GeneralParam.GetBoolean("Features", "ValidateDNI", false);
    } // IsFeatureValidateDNIEnabled

    public static Boolean IsEnabledMethodContact()
    {
      // One of the few keys that defaults to true: the contact method shows unless it is turned
      // off.
      return GeneralParam.GetBoolean("Account.Visible", "MethodContact", true);
    } // IsEnabledMethodContact

    public static Boolean IsEnabledAuthorizedMethodContact()
    {
      // Group Account.VisibleField, not Account.Visible as in the method above, and it defaults to
      // false.
      return GeneralParam.GetBoolean("Account.VisibleField", "AuthorizedMethodContact", false);
    } // IsEnabledAuthorizedMethodContact

    public static Boolean IsEmailValidationBlockPromotionsEnabled()
    {
      return GeneralParam.GetBoolean("EmailValidation", "BlockPromotions", false);
    } // IsEmailValidationBlockPromotionsEnabled

    public static Boolean IsEmailValidationBlockUsersEnabled()
    {
      return GeneralParam.GetBoolean("EmailValidation", "BlockUsers", false);
    } // IsEmailValidationBlockUsersEnabled

    // The account's e-mail validation status (AC_HOLDER_EMAIL_VALIDATION_STATUS) says validated.
    public static Boolean IsEmailValidated(Int32 EmailValidationStatus)
    {
      // Compares the raw integer with the enum value, so any other status, unknown values
      // included, gives false.
      return EmailValidationStatus == (Int32)HolderEmailValidationClass.HoderEmailValidationValues.MailValidated;
    } // IsEmailValidated

    public static String GetGuiLanguage()
    {
      return GeneralParam.GetString("BralaviaGUI", "Language", String.Empty);
    } // GetGuiLanguage

    public static Int32 SessionTimeoutGui()
    {
      return GeneralParam.GetInt32("BralaviaGUI", "SessionTimeout", 0);
    } // SessionTimeoutGui

    public static Int32 SessionTimeoutCashier()
    {
      return GeneralParam.GetInt32("Cashier", "SessionTimeout", 0);
    } // SessionTimeoutCashier

    public static Int32 DisplayTouchDefaultTimeout()
    {
      return GeneralParam.GetInt32("DisplayTouch", "DefaultTimeout", 0);
    } // DisplayTouchDefaultTimeout

    #endregion

    #region Meters

    public static Boolean IsHistoryStatsEnabled()
    {
      return GeneralParam.GetBoolean("WCP", "HistoryStats.Enabled", false);
    } // IsHistoryStatsEnabled

    public static Boolean IsHistorificationMetersAdvancedLogEnabled()
    {
      return GeneralParam.GetBoolean("WCP", "Historification.AdvancedLog.Enabled", false);
    } // IsHistorificationMetersAdvancedLogEnabled

    // The highest SAS meter code that is historified; -1 means every code.
    public static Int32 GetSpeficMetersforHistorifying()
    {
      // Defaults to -1 when the key is absent.
      return GeneralParam.GetInt32("WCP", "Historification.MaxMeterCode", -1);
    } // GetSpeficMetersforHistorifying

    public static Int32 GetWcpSasMeterValidInterval()
    {
      // 30 when the key is absent.
      return GeneralParam.GetInt32("WCP", "SASMetersInterval", 30);
    } // GetWcpSasMeterValidInterval

    public static Int32 GetWcpProcessSasMeterPreMeterGetNumTerminals()
    {
      // 0 when the key is absent.
      return GeneralParam.GetInt32("WCP", "HistorificationPreMeter.NumTerminals", 0);
    } // GetWcpProcessSasMeterPreMeterGetNumTerminals

    #endregion
  } // Misc
}
