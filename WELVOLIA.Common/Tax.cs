/*
 * Computes the special taxes charged on an amount, and maps tax settings to movements and to
 * waiver decisions. SpecialTaxes takes a base amount and picks one tax: the custody tax, or the
 * bill-in tax when custody is off. It stores that TaxParameter in a dictionary and keeps running
 * totals of tax and net. Custody and BillIn read their percent and enable flags from general
 * parameters when constructed, so each result follows the configuration at that moment. The static
 * Tax members use cashier parameters to decide whether tax collection applies, and look up account
 * or cashier movements in fixed tables.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.Data;
using WELVOLIA.Common.TITO;
using WELVOLIA.Common.Juridic;
using Bralavia.Enums;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{

  public partial class Tax
  {
    public class SpecialTaxes
    {
      #region Members

      /// <summary>
      /// Base amount as given to the amount constructor; it is never changed afterwards.
      /// </summary>
      Currency m_base_amount;
      /// <summary>
      /// Running sum of the TaxAmount of every tax passed to AddTax.
      /// </summary>
      Currency m_tax_amount;
      /// <summary>
      /// Starts equal to the base amount and is reduced by each tax added, so it always equals base
      /// minus the sum of added taxes.
      /// </summary>
      Currency m_net_amount;
      Custody m_custody;
      BillIn m_bill_in;

      #endregion

      #region  Properties

      /// <summary>
      /// Keyed by each tax's Type, so at most one tax per type can be held. After the parameterless
      /// constructor this stays null until a caller assigns it or AddTax runs.
      /// </summary>
      public Dictionary<TaxType, TaxParameter> Taxes { get; set; }
      public BillIn BillInTax { get { return m_bill_in; } }
      public Custody CustodyTax { get { return m_custody; } }

      public Currency BaseAmount { get { return m_base_amount; } }
      public Currency TaxAmount { get { return m_tax_amount; } }
      public Currency NetAmount { get { return m_net_amount; } }

      #endregion

      #region Constructors

      public SpecialTaxes()
      {
        // Initializes the calculator with default values.
      }

      /// <summary>
      /// Applies at most one tax. Custody takes priority, and bill-in is only tried when custody is
      /// disabled and the sale is not a chips sale with recharge. If neither applies, the
      /// dictionary is empty and net equals base.
      /// </summary>
      public SpecialTaxes(Currency BaseAmount, Boolean IsChipsSaleWithRecharge = false)
      {

        m_base_amount = BaseAmount;
        m_net_amount = BaseAmount;

        // The dictionary must exist before any tax is added, so that Tax() can be called even when
        // no tax applies.
        this.InitializeTaxes();

        // Calculates Custody Tax.
        if (Custody.IsTaxEnabled())
        {
          m_custody = new Custody(BaseAmount, IsChipsSaleWithRecharge);
          this.AddTax(m_custody);
        }
        else
        { // Calculates Bill In Tax.
          if (CommonA.Misc.IsLorraNexCashInTaxEnabled() && !IsChipsSaleWithRecharge)
          {
            m_bill_in = new BillIn(BaseAmount);
            this.AddTax(m_bill_in);
          }
        }

      }

      /// <summary>
      /// Creates the dictionary lazily and never replaces an existing one, so taxes set through the
      /// property are kept.
      /// </summary>
      private void InitializeTaxes()
      {
        if (this.Taxes == null)
        {
          this.Taxes = new Dictionary<TaxType, TaxParameter>();
        }
      }

      /// <summary>
      /// Dictionary.Add throws if a tax with the same Type is already present, so calling this
      /// twice with the same type fails instead of overwriting.
      /// </summary>
      private void AddTax(TaxParameter Tax)
      {
        InitializeTaxes();
        this.Taxes.Add(Tax.Type, Tax);

        // Update tax amount.
        m_tax_amount = m_tax_amount + Tax.TaxAmount;

        // Update net amount.
        m_net_amount = m_net_amount - Tax.TaxAmount;
      }

      /// <summary>
      /// Returns the tax parameter associated to the tax type specified. Returns null if tax don't exist.
      /// </summary>
      /// <param name="Type">Tax type.</param>
      public TaxParameter Tax(TaxType Type)
      {
        TaxParameter _tax;

        // A missing type gives null rather than an exception; callers must check for null before
        // using the result.
        if (this.Taxes.TryGetValue(Type, out _tax))
        {
          return _tax;
        }

        return null;
      } // Tax

      #endregion

      #region Custody Tax

      /// <summary>
      /// Class with pure static methods for calculate Custody Tax.
      /// </summary>
      public class Custody : TaxParameter
      {
        #region Constructors

        public Custody()
        {
          // Initializes the calculator with default values.
        } // Custody

        /// <summary>
        /// Fills in the defaults first, so a disabled tax still yields a valid parameter with zero
        /// tax and net equal to base.
        /// </summary>
        public Custody(Currency BaseAmount, Boolean IsChipsSaleWithRecharge)
        {

          TaxBase = BaseAmount;
          // PctToApply returns 0 while the mode parameter is not positive, so TaxPct is only
          // non-zero when the tax is enabled.
          this.TaxPct = PctToApply();
          this.Type = TaxType.Custody;
          this.TaxAmount = 0;
          this.NetAmount = this.TaxBase;

          if (!IsTaxEnabled())
          {
            return;
          }

          // Calculates Custody Tax.
          Currency cash_in = BaseAmount;
          // TaxAmount starts at zero and takes the custody tax computed below.
          Currency tax_custody = this.TaxAmount;
          // The amount is passed both as cash-in and as the redeemable amount. CalculateTax lowers
          // both by the same tax, but only the returned tax is read back.
          Currency split_b = cash_in;

          // The third ref argument is thrown away here. Only the tax result is used, to set the tax
          // and net amounts.
          Custody.CalculateTax(ref tax_custody, ref cash_in, ref split_b, IsChipsSaleWithRecharge);
          this.TaxAmount = tax_custody;

          // Update net amount.
          this.NetAmount = BaseAmount - tax_custody;
        } // Custody

        #endregion

        #region Methods

        /// <summary>
        /// Check if tax Enabled.
        /// </summary>
        /// <returns>
        ///   true or false.
        /// </returns>
        public static Boolean IsTaxEnabled()
        {
          // Any positive Mode value enables the tax; zero, negative or an absent parameter
          // (default 0) disables it.
          return GeneralParam.GetInt32("Cashier.TaxCustody", "Mode", 0) > 0;
        } // IsTaxEnabled

        /// <summary>
        /// Return the tax type.
        /// </summary>
        /// <returns>
        ///   0: Residents.
        ///   1: No residents.
        /// </returns>
        public static Int32 GetTaxType()
        {
          return GeneralParam.GetInt32("Cashier.TaxCustody", "Type", 0);

        } // GetTaxType

        /// <summary>
        /// Return the Tax Percent to apply.
        /// </summary>
        /// <returns>
        /// Tax percent.
        /// </returns>
        public static Decimal PctToApply()
        {
          if (IsTaxEnabled())
          {
            // Read with no default argument, so the value comes entirely from the stored
            // Cashier.TaxCustody Pct parameter.
            return GeneralParam.GetDecimal("Cashier.TaxCustody", "Pct");
          }

          return 0;
        } // PctToApply

        /// <summary>
        /// Calculates the custody tax and discounts it from the cash in and redeemable amounts.
        /// </summary>
        public static void CalculateTax(ref Currency TaxCustody, ref Currency CashInAmount, ref Currency RedeemableAmount, Boolean IsChipsSaleWithRecharge)
        {
          TaxCustody = 0;

          if (IsTaxEnabled() && CommonA.Misc.ApplyCustodyConfiguration(IsChipsSaleWithRecharge))
          {
            CommonA.Misc.TaxCustodyMode _current_custody_mode = CommonA.Misc.GetCustodyMode();

            switch (_current_custody_mode)
            {
              // Split mode treats the whole cash-in as the taxable base and takes the tax off both
              // cash-in and redeemable.
              case CommonA.Misc.TaxCustodyMode.TaxOnSplit1:

                TaxCustody = Accounts.CalculateTaxCustody(CashInAmount, IsChipsSaleWithRecharge);
                CashInAmount = CashInAmount - TaxCustody;
                RedeemableAmount = RedeemableAmount - TaxCustody;

                break;

              // Deposit mode, which any unlisted mode also uses, treats the amount as already
              // including the tax. It first strips the tax out by dividing, computes the tax on
              // that smaller base, then subtracts it from the original amount.
              case CommonA.Misc.TaxCustodyMode.TaxOnDeposit:
              default:
                {
                  // Calculates Cash In Amount, the total amount minus tax custody amount.
                  Currency _old_CashIn = CashInAmount;

                  if (IsChipsSaleWithRecharge)
                  {
                    // Chips sales with recharge use the gaming-tables percent; everything else
                    // uses the general custody percent.
                    CashInAmount = Math.Round(CashInAmount / (1 + CommonA.Misc.GamingTablesTaxCustodyPct() / 100.0m), 2);
                  }
                  else
                  {
                    // Worked example: a cash-in of 110 with a percent of 10 gives 110 / 1.10 =
                    // 100.00, rounded to two decimals. The tax is then computed on 100 instead of
                    // on 110.
                    CashInAmount = Math.Round(CashInAmount / (1 + CommonA.Misc.TaxCustodyPct() / 100.0m), 2);
                  }

                  TaxCustody = Accounts.CalculateTaxCustody(CashInAmount, IsChipsSaleWithRecharge);
                  // Restores the original gross before subtracting, so the rounded intermediate
                  // base is only used to size the tax.
                  CashInAmount = _old_CashIn - TaxCustody;
                  RedeemableAmount = RedeemableAmount - TaxCustody;

                }
                break;
            }

          }

        } // CalculateTax

        #endregion
      } // Custody

      #endregion Custody Tax

      #region Bill In Tax


      /// Class with pure static methods for calculate Bill In Tax.
      public class BillIn : TaxParameter
      {
        #region Enums

        public enum SourceType
        {
          /// <summary>
          /// Numeric values are fixed, and the names are used as text prefixes in alarm source
          /// names.
          /// </summary>
          EGM = 0,
          Cashier = 1,
          Kiosk = 2,
        }


        #endregion
        #region Properties

        public SourceType Source { get; set; }
        public Int32 TerminalId { get; set; }
        public Currency Denomination { get; set; }
        public String UID { get; set; }

        #endregion

        #region Constructors

        public BillIn()
        {
          // Initializes the calculator with default values.

        } // BillIn


        /// <summary>
        /// Defaults give zero tax and net equal to base. The tax is only computed in TITO mode with
        /// the LorraNex cash-in tax enabled; otherwise the early returns keep those defaults.
        /// </summary>
        public BillIn(Currency BaseAmount)
        {

          TaxBase = BaseAmount;
          TaxPct = PctToApply();
          Type = TaxType.Custody;
          TaxAmount = 0;
          NetAmount = TaxBase;

          if (!TITO.Utils.IsTitoMode())
          {
            return;
          }

          if (!CommonA.Misc.IsLorraNexCashInTaxEnabled())
          {
            return;
          }

          CalculateTax();
        } // BillIn

        #endregion

        #region Methods

        /// <summary>
        /// Return the Tax Percent to apply.
        /// </summary>
        /// <returns>
        /// Tax percent.
        /// </returns>
        public static Decimal PctToApply()
        {
          if (CommonA.Misc.IsLorraNexCashInTaxEnabled())
          {
            // Defaults to 0 when the parameter is missing, which makes CalculateTax produce a zero
            // tax.
            return GeneralParam.GetDecimal("LorraNex", "CashInTax.PCT", 0);
          }

          return 0;
        } // PctToApply

        /// <summary>
        /// Returns the name used for tax
        /// </summary>
        /// <returns>
        ///  Concept name.
        /// /// </returns>
        public static String TaxConcept()
        {
          // An empty or missing configured name falls back to the localized resource string.
          String _str = GeneralParam.GetString("LorraNex", "CashInTax.Name", "");

          if (string.IsNullOrEmpty(_str))
          {
            return Resource.String("STR_BILL_IN_TAX_NAME");
          }

          return _str;
        }

        /// <summary>
        /// Check if tax Enabled.
        /// </summary>
        /// <returns>
        ///   true or false.
        /// </returns>
        public static Boolean IsTaxEnabled()
        {
          // Reads the LorraNex CashInTax.Enabled flag directly. The constructor and CalculateTax
          // use CommonA.Misc.IsLorraNexCashInTaxEnabled instead.
          return GeneralParam.GetBoolean("LorraNex", "CashInTax.Enabled", false);
        } // IsTaxEnabled

        /// <summary>
        /// Check if tax Enabled.
        /// </summary>
        /// <returns>
        ///   true or false.
        /// </returns>
        public static Boolean IsCashierCashInTaxEnabled()
        {
          // Separate flag under the Cashier group; nothing in this class reads it.
          return GeneralParam.GetBoolean("Cashier", "CashInTax.Enabled", false);
        } // IsCashierCashInTaxEnabled

        /// <summary>
        /// Calculates the bill in tax included in the tax base.
        /// </summary>
        private void CalculateTax()
        {
          if (CommonA.Misc.IsLorraNexCashInTaxEnabled())
          {
            // The percent is turned into a rate, so 10 becomes 0.10.
            Decimal _tax_rate_in_pct = PctToApply() / 100;
            // Worked example: base 110 at 10 percent gives 110 × 0.10 / 1.10 = 10.00 tax, so
            // NetAmount becomes 100.00. Rounding is to two decimals.
            TaxAmount = Math.Round((TaxBase * _tax_rate_in_pct) / (1 + _tax_rate_in_pct), 2);
          }
          else
          {
            TaxAmount = 0;
          }
          // Net is recomputed in both branches, so it is always base minus tax even when the tax
          // is reset to 0.
          NetAmount = TaxBase - TaxAmount;

        } // CalculateTax

        #endregion

        #region Alarms

        /// <summary>
        /// Static helpers that write informational configuration-change alarms and applied-tax
        /// alarms for the bill-in tax.
        /// </summary>
        public class Alarms
        {
          /// <summary>
          /// Registers an Info alarm under the GUI user with the configuration-change code. The
          /// caller supplies the message text.
          /// </summary>
          public static void MakeAppConfChangedInAlarm(Int32 GuiUser, String SourceName, String Message)
          {
            Bralavia.Database.Alarm.Register(AlarmSourceCode.User, GuiUser, SourceName, (UInt32)AlarmCode.User_BillInTax_Config, Message, Bralavia.Constants.Legacy.AlarmSeverity.Info);
          }

          public static void MakeTerminalConfChangedInAlarm(Int32 GuiUser, String SourceName, String Message)
          {
            // The source name is prefixed with "EGM: " for terminal-level configuration changes.
            Bralavia.Database.Alarm.Register(AlarmSourceCode.User, GuiUser, SourceType.EGM.ToString() + ": " + SourceName, (UInt32)AlarmCode.User_BillInTax_ConfigTerminal, Message, Bralavia.Constants.Legacy.AlarmSeverity.Info);
          }

          public static Boolean IsBillInAppliedAlarmEnabled()
          {
            return GeneralParam.GetBoolean("LorraNex", "CashInTax.AlarmOnApplied", false);
          }

          public static Boolean IsCashierBillInAppliedAlarmEnabled()
          {
            return GeneralParam.GetBoolean("LorraNex", "Cashier.AlarmOnApplied", false);
          }


          /// <summary>
          /// Nothing is written unless the LorraNex AlarmOnApplied flag is on. Cashier sources also
          /// need their own Cashier.AlarmOnApplied flag.
          /// </summary>
          public static void MakeAppliedInAlarm(SpecialTaxes.BillIn.SourceType Source, Int32 TerminalId, String TerminalName, String SourceName)
          {
            // Stays TerminalPromobox for Kiosk and for any value not listed in the switch.
            AlarmSourceCode _source = AlarmSourceCode.TerminalPromobox;
            if (!IsBillInAppliedAlarmEnabled())
            {
              return;
            }


            switch (Source)
            {

              case SpecialTaxes.BillIn.SourceType.EGM:
                _source = AlarmSourceCode.TerminalSystem;
                break;

              case SpecialTaxes.BillIn.SourceType.Cashier:
                _source = AlarmSourceCode.Cashier;
                if (!IsCashierBillInAppliedAlarmEnabled())
                {
                  return;
                }
                break;

              case SpecialTaxes.BillIn.SourceType.Kiosk:
                _source = AlarmSourceCode.TerminalPromobox;
                break;

              default:
                break;
            }

            // The alarm is tied to the terminal id, and its source text is the enum name plus the
            // terminal name, for example "Kiosk: " followed by the name.
            Bralavia.Database.Alarm.Register(_source, TerminalId, Source.ToString() + ": " + TerminalName, (UInt32)AlarmCode.TerminalUser_BillInTax_Applied, Resource.String("STR_BILL_IN_TAX_NAME_APPLIED").ToString(), AlarmSeverity());
          }

          private static AlarmSeverity AlarmSeverity()
          {
            // This reports Error when the LorraNex bill-in flag is off, so a tax applied while that
            // flag is disabled stands out.
            if (SpecialTaxes.BillIn.IsTaxEnabled())
            {
              return Bralavia.Constants.Legacy.AlarmSeverity.Info;
            }
            else
            {
              return Bralavia.Constants.Legacy.AlarmSeverity.Error;
            }
          }

        }
        #endregion
      } // BillIn

      #endregion
    }

    /// <summary>
    /// Selects which of the three numbered movements in the lookup tables is returned for a tax
    /// kind.
    /// </summary>
    public enum NumberType
    {
      Tax1 = 1,
      Tax2 = 2,
      Tax3 = 3
    }
    public static Boolean ServiceChageOnlyCancellable { get; set; }
    #region Public Methods

    /// <summary>
    /// Finds the Cashier.TITOTaxWaiver parameter key for the handpay type and returns true when
    /// that value is positive.
    /// </summary>
    public static Boolean ApplyTaxCollectionByHandPay(HANDPAY_TYPE HandPayType, Int32 HandPay_level = 0)
    {
      String _sql;

      switch (HandPayType)
      {
        case HANDPAY_TYPE.MACHINE_METER:

          _sql = "Handpay.Machine.ApplyTaxesByDefault";

          // Machine meter handpays short-circuit to true when jackpot tax is enabled, and the
          // waiver parameter is then ignored.
          if (CommonA.Misc.GetJackpotTaxEnabled())
          {
            return true;
          }
          break;

        case HANDPAY_TYPE.MANUAL_HANDPAY_JACKPOT:

          _sql = "Handpay.Manual.Jackpot.ApplyTaxesByDefault";

          // Levels 1 to 63 use the progressive jackpot key and level 64 uses the max prize key.
          // Level 0, the default, and other values keep the plain jackpot key.
          if (HandPay_level > 0 && HandPay_level < 64)
          {
            _sql = "Handpay.Manual.ProgJackpot.ApplyTaxesByDefault";
          }
          else if (HandPay_level == 64)
          {
            _sql = "Handpay.Manual.MaxPrize.ApplyTaxesByDefault";
          }

          // When jackpot tax is enabled this returns true whatever the level-specific parameter
          // says.
          if (CommonA.Misc.GetJackpotTaxEnabled())
          {
            return true;
          }
          break;

        case HANDPAY_TYPE.AUTOMATIC_EFT:

          // Automatic EFT shares the machine key, but unlike MACHINE_METER it has no jackpot-tax
          // short-circuit.
          _sql = "Handpay.Machine.ApplyTaxesByDefault";
          break;

        case HANDPAY_TYPE.MANUAL_CANCEL_CREDITS:
          _sql = "Handpay.Manual.CancelCredits.ApplyTaxesByDefault";
          break;

        case HANDPAY_TYPE.MANUAL_OTHER:
          _sql = "Handpay.Manual.Other.ApplyTaxesByDefault";
          break;

        case HANDPAY_TYPE.JACKPOT:
          _sql = "Handpay.Manual.Jackpot.ApplyTaxesByDefault";

          if (CommonA.Misc.GetJackpotTaxEnabled())
          {
            return true;
          }
          break;

        case HANDPAY_TYPE.MANUAL_PROGRESSIVE:
          // Manual progressive reuses the jackpot key without the jackpot-tax short-circuit.
          _sql = "Handpay.Manual.Jackpot.ApplyTaxesByDefault";
          break;

        default:
          // Unlisted handpay types pass an empty key to the parameter lookup.
          _sql = String.Empty;
          break;
      }

      return GeneralParam.GetInt32("Cashier.TITOTaxWaiver", _sql) > 0;
    }

    /// <summary>
    /// Check if app need to apply tax by cashier movement type
    /// </summary>
    /// <param name="CashierMovement"></param>
    /// <returns></returns>
    public static Boolean ApplyTaxCollectionByMovementType(CASHIER_MOVEMENT CashierMovement)
    {
      //convert to interface
      Bralavia.Taxes.Application.Controllers.Interfaces.ITaxController _tax_controller = new Bralavia.Taxes.Application.Controllers.TaxController(Bralavia.Logger.Log.GetLogger());
      Boolean _tax_enabled;
      Boolean _movement_enabled = false;

      _tax_enabled = _tax_controller.TaxBusinessLogic.EnableTitoTaxWaiver(true);

      switch (CashierMovement)
      {
        case CASHIER_MOVEMENT.TITO_TICKET_PAYMENT:

          _movement_enabled = ApplyTaxCollectionTicketPayment();
          break;

        case CASHIER_MOVEMENT.CANCEL_TITO_TICKET_ONLY_REDEEMABLE:
        case CASHIER_MOVEMENT.CANCEL_TITO_TICKET_REDEEMABLE_PLAY_ONLY_RESTRICTED_TO_POINTS:
        case CASHIER_MOVEMENT.CANCEL_TITO_TICKET_REDEEMABLE_PLAY_ONLY_RESTRICTED_TO_PROMOTION:
        case CASHIER_MOVEMENT.CANCEL_TITO_TICKET_REDEEMABLE_PLAY_RESTRICTED:
        case CASHIER_MOVEMENT.CANCEL_TITO_TICKET_REDEEMABLE_PLAY_UNRESTRICTED:
        case CASHIER_MOVEMENT.TITO_VOUCHER_CANCELLATION:

          // Cancellations are routed through the manual jackpot rule with level 0. They use the
          // plain jackpot key, or return true when jackpot tax is enabled.
          _movement_enabled = ApplyTaxCollectionByHandPay(HANDPAY_TYPE.MANUAL_HANDPAY_JACKPOT);
          break;

        case CASHIER_MOVEMENT.ESCALATED_HOST_VALIDATION:
        case CASHIER_MOVEMENT.ESCALATED_WRONG_AMOUNTS:

          // Escalated validations use the same manual jackpot rule as cancellations.
          _movement_enabled = ApplyTaxCollectionByHandPay(HANDPAY_TYPE.MANUAL_HANDPAY_JACKPOT);
          break;
      }

      return _tax_enabled && _movement_enabled;
    }

    /// <summary>
    /// Check if tax Enabled.
    /// </summary>
    /// <returns>
    ///   true or false.
    /// </returns>
    public static Boolean ApplyTaxCollectionTicketPayment()
    {
      return (GeneralParam.GetInt32("Cashier.TITOTaxWaiver", "TicketPayment.ApplyTaxesByDefault") > 0);
    } // ApplyTaxCollectionTicketPayment

    public static Boolean ApplyTaxChipsPurchase()
    {
      return (GeneralParam.GetInt32("Cashier.TITOTaxWaiver", "ChipsPurchase.ApplyTaxesByDefault") > 0);
    }

    /// <summary>
    /// Check if button Enabled
    /// </summary>
    /// <returns>
    ///   true or false.
    /// </returns>
    public static Boolean ApplyTaxButtonEnabled(Decimal TotalPaid)
    {
      // Strictly greater than the first prize-tax threshold, so a total equal to the threshold
      // leaves the button disabled.
      return (TotalPaid > GeneralParam.GetDecimal("Cashier", "Tax.OnPrize.1.Threshold") );
    }

    #endregion

    #region Private Methodos

    /// <summary>
    /// Resolves a tax kind and number to an account movement type through the account table.
    /// </summary>
    internal static MovementType GetAccountMovement(ENUM_TAX_TYPE TaxType, NumberType NumberType)
    {
      return GetMovement(GetAccountTaxMovements(), NumberType, TaxType);
    }

    /// <summary>
    /// Same lookup as GetAccountMovement, but against the cashier movement table.
    /// </summary>
    internal static CASHIER_MOVEMENT GetCashierMovement(ENUM_TAX_TYPE TaxType, NumberType NumberType)
    {
      return GetMovement(GetCashierTaxMovements(), NumberType, TaxType);
    }

    /// <summary>
    /// Linear scan that returns the first entry matching both the number and the tax kind. If
    /// nothing matches, the result is default(T).
    /// </summary>
    private static T GetMovement<T>(IList<ItemMovement<T>> list, NumberType numberType, ENUM_TAX_TYPE taxType)
    {
      T _movement = default(T);

      foreach (var item in list)
      {
        if (item.NumberType == numberType && item.TaxType == taxType)
        {
          _movement = item.Movement;
          break;
        }
      }

      return _movement;
    }

    private static IList<ItemMovement<MovementType>> GetAccountTaxMovements()
    {
      // The table is rebuilt on every call and holds 12 entries: three numbers for each of four
      // tax kinds.
      List<ItemMovement<MovementType>> list = new List<ItemMovement<MovementType>>();
      list.Add(ItemMovementFactory<MovementType>.Create(NumberType.Tax1, ENUM_TAX_TYPE.RETENTION, MovementType.HandpayTaxCollected1));
      list.Add(ItemMovementFactory<MovementType>.Create(NumberType.Tax2, ENUM_TAX_TYPE.RETENTION, MovementType.HandpayTaxCollected2));
      list.Add(ItemMovementFactory<MovementType>.Create(NumberType.Tax3, ENUM_TAX_TYPE.RETENTION, MovementType.HandpayTaxCollected3));
      list.Add(ItemMovementFactory<MovementType>.Create(NumberType.Tax1, ENUM_TAX_TYPE.NATIONAL_TAX, MovementType.OperationTaxCollected1));
      list.Add(ItemMovementFactory<MovementType>.Create(NumberType.Tax2, ENUM_TAX_TYPE.NATIONAL_TAX, MovementType.OperationTaxCollected2));
      list.Add(ItemMovementFactory<MovementType>.Create(NumberType.Tax3, ENUM_TAX_TYPE.NATIONAL_TAX, MovementType.OperationTaxCollected3));
      list.Add(ItemMovementFactory<MovementType>.Create(NumberType.Tax1, ENUM_TAX_TYPE.NORMAL_TAX, MovementType.TaxOnPrize1));
      list.Add(ItemMovementFactory<MovementType>.Create(NumberType.Tax2, ENUM_TAX_TYPE.NORMAL_TAX, MovementType.TaxOnPrize2));
      list.Add(ItemMovementFactory<MovementType>.Create(NumberType.Tax3, ENUM_TAX_TYPE.NORMAL_TAX, MovementType.TaxOnPrize3));
      // PROVISIONAL maps to the same TaxOnPrize movements as NORMAL_TAX, so the two kinds cannot
      // be told apart from the movement alone.
      list.Add(ItemMovementFactory<MovementType>.Create(NumberType.Tax1, ENUM_TAX_TYPE.PROVISIONAL, MovementType.TaxOnPrize1));
      list.Add(ItemMovementFactory<MovementType>.Create(NumberType.Tax2, ENUM_TAX_TYPE.PROVISIONAL, MovementType.TaxOnPrize2));
      list.Add(ItemMovementFactory<MovementType>.Create(NumberType.Tax3, ENUM_TAX_TYPE.PROVISIONAL, MovementType.TaxOnPrize3));

      return list;
    }

    private static IList<ItemMovement<CASHIER_MOVEMENT>> GetCashierTaxMovements()
    {
      List<ItemMovement<CASHIER_MOVEMENT>> list = new List<ItemMovement<CASHIER_MOVEMENT>>();
      list.Add(ItemMovementFactory<CASHIER_MOVEMENT>.Create(NumberType.Tax1, ENUM_TAX_TYPE.RETENTION, CASHIER_MOVEMENT.HANDPAY_TAX_COLLECTED_1));
      list.Add(ItemMovementFactory<CASHIER_MOVEMENT>.Create(NumberType.Tax2, ENUM_TAX_TYPE.RETENTION, CASHIER_MOVEMENT.HANDPAY_TAX_COLLECTED_2));
      list.Add(ItemMovementFactory<CASHIER_MOVEMENT>.Create(NumberType.Tax3, ENUM_TAX_TYPE.RETENTION, CASHIER_MOVEMENT.HANDPAY_TAX_COLLECTED_3));
      list.Add(ItemMovementFactory<CASHIER_MOVEMENT>.Create(NumberType.Tax1, ENUM_TAX_TYPE.NATIONAL_TAX, CASHIER_MOVEMENT.OPERATION_TAX_COLLECTED_1));
      list.Add(ItemMovementFactory<CASHIER_MOVEMENT>.Create(NumberType.Tax2, ENUM_TAX_TYPE.NATIONAL_TAX, CASHIER_MOVEMENT.OPERATION_TAX_COLLECTED_2));
      list.Add(ItemMovementFactory<CASHIER_MOVEMENT>.Create(NumberType.Tax3, ENUM_TAX_TYPE.NATIONAL_TAX, CASHIER_MOVEMENT.OPERATION_TAX_COLLECTED_3));
      list.Add(ItemMovementFactory<CASHIER_MOVEMENT>.Create(NumberType.Tax1, ENUM_TAX_TYPE.NORMAL_TAX, CASHIER_MOVEMENT.TITO_TAX_ON_PRIZE_1));
      list.Add(ItemMovementFactory<CASHIER_MOVEMENT>.Create(NumberType.Tax2, ENUM_TAX_TYPE.NORMAL_TAX, CASHIER_MOVEMENT.TITO_TAX_ON_PRIZE_2));
      list.Add(ItemMovementFactory<CASHIER_MOVEMENT>.Create(NumberType.Tax3, ENUM_TAX_TYPE.NORMAL_TAX, CASHIER_MOVEMENT.TITO_TAX_ON_PRIZE_3));
      // As in the account table, PROVISIONAL shares the TITO tax-on-prize cashier movements with
      // NORMAL_TAX.
      list.Add(ItemMovementFactory<CASHIER_MOVEMENT>.Create(NumberType.Tax1, ENUM_TAX_TYPE.PROVISIONAL, CASHIER_MOVEMENT.TITO_TAX_ON_PRIZE_1));
      list.Add(ItemMovementFactory<CASHIER_MOVEMENT>.Create(NumberType.Tax2, ENUM_TAX_TYPE.PROVISIONAL, CASHIER_MOVEMENT.TITO_TAX_ON_PRIZE_2));
      list.Add(ItemMovementFactory<CASHIER_MOVEMENT>.Create(NumberType.Tax3, ENUM_TAX_TYPE.PROVISIONAL, CASHIER_MOVEMENT.TITO_TAX_ON_PRIZE_3));

      return list;
    }

    #endregion
  } // Common.Tax

} // WELVOLIA.Common
