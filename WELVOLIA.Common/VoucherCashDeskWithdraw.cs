/*
 * Builds cash-desk fill-out, withdraw and close vouchers. VoucherCashDeskWithdraw makes the
 * header: it picks the title from the movement type and whether the current user is the
 * gaming-table system user, then adds the common labels and the general data.
 * VoucherCashDeskWithdrawBody makes one block per currency or chip type, showing initial balance,
 * amount and final balance. The format of that block depends on whether the code is the national
 * currency, another currency, or color chips.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data.SqlClient;
  using System.Data.SqlTypes;
  using WELVOLIA.Common;

  using Bralavia.Enums;
  using WELVOLIA.Common.TITO;
  using Bralavia.CommonExtended;

  public class VoucherCashDeskWithdraw : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Overloads without an operation id pass 0 and otherwise behave like the overload that takes
    /// one.
    /// </summary>
    public VoucherCashDeskWithdraw(CASHIER_MOVEMENT MovementType, PrintMode Mode, SqlTransaction SQLTransaction) : this(0, MovementType, Mode, SQLTransaction)
    {
    }

    public VoucherCashDeskWithdraw(Int64 OperationId, CASHIER_MOVEMENT MovementType, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, SQLTransaction)
    {
      this.InitializeVoucher(MovementType);
    }

    public VoucherCashDeskWithdraw(CASHIER_MOVEMENT MovementType, PrintMode Mode, SqlTransaction SQLTransaction, CashierVoucherType CashierVoucherType) : this(0, MovementType, Mode, SQLTransaction, CashierVoucherType)
    { }

    public VoucherCashDeskWithdraw(Int64 OperationId, CASHIER_MOVEMENT MovementType, PrintMode Mode, SqlTransaction SQLTransaction, CashierVoucherType CashierVoucherType)
      : base(OperationId, Mode, CashierVoucherType, SQLTransaction)
    {
      this.InitializeVoucher(MovementType);
    }

    /// <summary>
    /// All four constructors end here. The template is loaded, then the labels, then the general
    /// data.
    /// </summary>
    private void InitializeVoucher(CASHIER_MOVEMENT MovementType)
    {
      this.LoadVoucher("VoucherCashDeskWithdraw");

      this.LoadVoucherResources(MovementType);
      this.LoadVoucherGeneralData(true, false);
    }

    private void LoadVoucherResources(CASHIER_MOVEMENT MovementType)
    {
      String _str;

      // The gaming-table lookup runs on every call, even when the close-session check below
      // replaces the title it chose.
      if (IsUserGamingTable())
      {
        _str = Resource.String("STR_VOUCHER_GAMING_TABLE_FILL_OUT_TITLE");
      }
      else
      {
        _str = Resource.String("STR_VOUCHER_CASH_DESK_FILL_OUT_TITLE");
      }

      // A close-session movement always gets the close title, whatever the user is.
      if (MovementType == CASHIER_MOVEMENT.CLOSE_SESSION)
      {
        _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TITLE");
      }
      this.AddString("STR_VOUCHER_CASH_DESK_WITHDRAW_TITLE", _str);

      _str = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      this.AddString("STR_VOUCHER_SITE_ID", _str);

      _str = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_USERNAME", _str);

      _str = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      this.AddString("STR_VOUCHER_AUTHORIZED_BY", _str);

      _str = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_ID", _str);

      _str = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      this.AddString("STR_VOUCHER_VOUCHER_ID", _str);
    } // LoadVoucherResources

    /// <summary>
    /// Returns true when the cashier's user id equals the id of the gaming-table system user. If
    /// the lookup fails, that id becomes 0, so the result is true only for a UserId of 0.
    /// </summary>
    private bool IsUserGamingTable()
    {
      int w_gaming;
      string user_name;
      if (!Cashier.GetSystemUser(Bralavia.Enums.GU_USER_TYPE.SYS_GAMING_TABLE, this.SqlTrx, out w_gaming, out user_name))
      {
        w_gaming = 0;
        user_name = string.Empty;
      }
      return (CommonCashierInformation.UserId == w_gaming);
    }
  }

  /// <summary>
  /// Per-currency body block. Its constructors take no transaction and load no general data, only
  /// the template and these values.
  /// </summary>
  public class VoucherCashDeskWithdrawBody : WELVOLIA.CommonA.Voucher
  {
    public VoucherCashDeskWithdrawBody(CurrencyIsoType IsoType, Decimal Initial, Decimal Amount, Boolean ShowBalance)
    {
      this.LoadVoucher("VoucherCashDeskWithdrawBody");

      this.LoadVoucherResources(IsoType, Initial, Amount, ShowBalance);
    }

    /// <summary>
    /// With this overload, balances are always shown.
    /// </summary>
    public VoucherCashDeskWithdrawBody(CurrencyIsoType IsoType, Decimal Initial, Decimal Amount)
    {
      this.LoadVoucher("VoucherCashDeskWithdrawBody");

      this.LoadVoucherResources(IsoType, Initial, Amount, true);
    }

    private void LoadVoucherResources(CurrencyIsoType IsoType, Decimal Initial, Decimal Amount, Boolean ShowBalance)
    {
      String _str;
      String _nationa_currency;
      WELVOLIA.CommonA.CurrencyExchange _currency;

      _currency = new WELVOLIA.CommonA.CurrencyExchange();
      _nationa_currency = CurrencyExchange.GetNationalCurrency();

      // The four chip types take their description from the chip feature. All other types take the
      // description of their currency exchange record.
      if (IsoType.Type == CurrencyExchangeType.CASINOCHIP || IsoType.Type == CurrencyExchangeType.CASINO_CHIP_RE || IsoType.Type == CurrencyExchangeType.CASINO_CHIP_NRE || IsoType.Type == CurrencyExchangeType.CASINO_CHIP_COLOR)
      {
        _str = FeatureChips.GetChipTypeDescription(IsoType.Type, IsoType.IsoCode);
      }
      else
      {
        WELVOLIA.CommonA.CurrencyExchange.ReadCurrencyExchange(IsoType.Type, IsoType.IsoCode, out _currency);
        _str = _currency.Description;
      }

      // The description is wrapped in line breaks and set directly as a raw template parameter.
      _str = "<br/>" + _str + "<br/>";

      this.SetParameterValue("@STR_VOUCHER_CASH_DESK_WITHDRAW_TITLE", _str);
      this.SetParameterValue("@STR_HR_SIZE_4", "<hr noshade size=\"4\">");
      _str = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_BALANCE_INITIAL") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_WITHDRAW_BALANCE_INITIAL", _str);
      _str = Resource.String("STR_VOUCHER_CASH_DESK_FILL_OUT_AMOUNT") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_WITHDRAW_AMOUNT", _str);
      _str = Resource.String("STR_VOUCHER_CASH_DESK_FILL_OUT_BALANCE_FINAL") + ":";
      this.AddString("STR_VOUCHER_CASH_DESK_WITHDRAW_BALANCE_FINAL", _str);

      // The final balance is always Initial minus Amount. For example, 100 minus 30 gives 70. When
      // ShowBalance is false, initial and final show "---" and only the amount is printed.
      if (_nationa_currency == IsoType.IsoCode)
      {
        if (ShowBalance)
        {
          this.AddCurrency("VOUCHER_CASH_DESK_WITHDRAW_BALANCE_INITIAL", Initial);
          this.AddCurrency("VOUCHER_CASH_DESK_WITHDRAW_AMOUNT", Amount);
          this.AddCurrency("VOUCHER_CASH_DESK_WITHDRAW_BALANCE_FINAL", Initial - Amount);
        }
        else
        {
          this.AddString("VOUCHER_CASH_DESK_WITHDRAW_BALANCE_INITIAL", "---");
          this.AddCurrency("VOUCHER_CASH_DESK_WITHDRAW_AMOUNT", Amount);
          this.AddString("VOUCHER_CASH_DESK_WITHDRAW_BALANCE_FINAL", "---");
        }
      }
      else
      {
        // Foreign currencies and non-color chips are formatted with their own ISO code instead of
        // going through AddCurrency.
        if (IsoType.Type != CurrencyExchangeType.CASINO_CHIP_COLOR)
        {
          if (ShowBalance)
          {
            this.AddString("VOUCHER_CASH_DESK_WITHDRAW_BALANCE_INITIAL", Currency.Format(Initial, IsoType.IsoCode));
            this.AddString("VOUCHER_CASH_DESK_WITHDRAW_AMOUNT", Currency.Format(Amount, IsoType.IsoCode));
            this.AddString("VOUCHER_CASH_DESK_WITHDRAW_BALANCE_FINAL", Currency.Format(Initial - Amount, IsoType.IsoCode));
          }
          else
          {
            this.AddString("VOUCHER_CASH_DESK_WITHDRAW_BALANCE_INITIAL", "---");
            this.AddString("VOUCHER_CASH_DESK_WITHDRAW_AMOUNT", Currency.Format(Amount, IsoType.IsoCode));
            this.AddString("VOUCHER_CASH_DESK_WITHDRAW_BALANCE_FINAL", "---");
          }
        }
        else
        {
          // Color chips are shown as whole counts. Convert.ToInt32 rounds half to even, so 12.5
          // becomes 12, and it throws OverflowException beyond the Int32 range.
          if (ShowBalance)
          {
            this.AddString("VOUCHER_CASH_DESK_WITHDRAW_BALANCE_INITIAL", Convert.ToInt32(Initial).ToString());
            this.AddString("VOUCHER_CASH_DESK_WITHDRAW_AMOUNT", Convert.ToInt32(Amount).ToString());
            this.AddString("VOUCHER_CASH_DESK_WITHDRAW_BALANCE_FINAL", Convert.ToInt32(Initial - Amount).ToString());
          }
          else
          {
            this.AddString("VOUCHER_CASH_DESK_WITHDRAW_BALANCE_INITIAL", "---");
            this.AddString("VOUCHER_CASH_DESK_WITHDRAW_AMOUNT", Convert.ToInt32(Amount).ToString());
            this.AddString("VOUCHER_CASH_DESK_WITHDRAW_BALANCE_FINAL", "---");
          }
        }
      }
    } // LoadVoucherResources
  }
}
