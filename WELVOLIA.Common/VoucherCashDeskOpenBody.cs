//------------------------------------------------------------------------------
// 
//   MODULE NAME: VoucherCashDeskOpenBody.cs
// 
//   DESCRIPTION: Class to create a cashier voucher of type "CashDeskOpen Body".
// 
// CREATION DATE: 03-AUG-2007
// 
//------------------------------------------------------------------------------
using System;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Enums;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Renders the block for one currency of a cash desk opening or fill-in: a title for the currency
  /// or chip type, labels that depend on the movement and initial, moved and final values formatted
  /// by currency kind.
  /// </summary>
  public class VoucherCashDeskOpenBody : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public VoucherCashDeskOpenBody(CASHIER_MOVEMENT MovementType, CurrencyIsoType IsoType, Decimal Initial, Decimal Amount, Boolean ShowBalance)
      : this(0, MovementType, IsoType, Initial, Amount, ShowBalance)
    {
    }

    /// <summary>
    /// Loads the skeleton before filling it.
    /// </summary>
    public VoucherCashDeskOpenBody(Int64 OperationId, CASHIER_MOVEMENT MovementType, CurrencyIsoType IsoType, Decimal Initial, Decimal Amount, Boolean ShowBalance)
    {
      LoadVoucher("VoucherCashDeskOpenBody");
      LoadVoucherResources(MovementType, IsoType, Initial, Amount, ShowBalance);
    }

    /// <summary>
    /// Same as the five-argument constructor with ShowBalance set to true.
    /// </summary>
    public VoucherCashDeskOpenBody(CASHIER_MOVEMENT MovementType, CurrencyIsoType IsoType, Decimal Initial, Decimal Amount)
    {
      LoadVoucher("VoucherCashDeskOpenBody");
      LoadVoucherResources(MovementType, IsoType, Initial, Amount, true);
    }

    /// <summary>
    /// From the data VoucherCashDeskOpenBodyFactory fills: the movement, the currency (its ISO code and
    /// type), the initial and moved amounts and whether the balance shows.
    /// </summary>
    public VoucherCashDeskOpenBody(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherCashDeskOpenBodyDto VoucherInformation)
      : this(VoucherInformation.CashierMovement, new CurrencyIsoType(VoucherInformation.CurrencyExchange.IsoCode, VoucherInformation.CurrencyExchange.Type),
             VoucherInformation.Initial, VoucherInformation.Amount, VoucherInformation.ShowBalance)
    {
    }

    /// <summary>
    /// The title comes from FeatureChips for card and chip types and from the currency exchange
    /// description otherwise; the values are then filled by one of three branches: national ISO
    /// code, non-chip currencies, and CASINOCHIP or CASINOCHIP_RE counts.
    /// </summary>
    private void LoadVoucherResources(CASHIER_MOVEMENT MovementType, CurrencyIsoType IsoType, Decimal Initial, Decimal Amount, Boolean ShowBalance)
    {
      String _from_string;
      String _national_currency;
      CurrencyExchange _currency_exchange;
      _currency_exchange = new CurrencyExchange();

      _national_currency = CurrencyExchange.GetNationalCurrency();

      // All card and casino chip types, including CASINOCHIP_COLOR, take their description from
      // FeatureChips rather than from the currency exchange table.
      if (IsoType.Type == CurrencyExchangeType.CARD ||
         IsoType.Type == CurrencyExchangeType.CASINOCHIP ||
         IsoType.Type == CurrencyExchangeType.CASINOCHIP_COLOR ||
         IsoType.Type == CurrencyExchangeType.CASINOCHIP_RE)
      {
        _from_string = FeatureChips.GetChipTypeDescription(IsoType.Type, IsoType.IsoCode);
      }
      else
      {
        CurrencyExchange.ReadCurrencyExchange(IsoType.Type, IsoType.IsoCode, out _currency_exchange);
        _from_string = _currency_exchange.Description;
      }

      // Surrounds the description with line breaks before it is used as the block title.
      _from_string = "<br/>" + _from_string + "<br/>";

      SetParameterValue("@STR_VOUCHER_CASH_DESK_OPEN_TITLE", _from_string);

      // Header
      SetParameterValue("@STR_HR_SIZE_4", @"<hr noshade size=""4"">");

      // The initial and amount labels appear only for FILLER_IN; other movements get empty
      // strings, so only the final balance row is labelled.
      _from_string = "";
      if (MovementType == CASHIER_MOVEMENT.FILLER_IN)
      {
        _from_string = Resource.String("STR_VOUCHER_CASH_DESK_OPEN_BALANCE_INITIAL") + ":";
      }
      this.AddString("STR_VOUCHER_CASH_DESK_OPEN_BALANCE_INITIAL", _from_string);

      _from_string = "";
      if (MovementType == CASHIER_MOVEMENT.FILLER_IN)
      {
        _from_string = Resource.String("STR_VOUCHER_CASH_DESK_FILL_IN_AMOUNT") + ":";
      }
      this.AddString("STR_VOUCHER_CASH_DESK_OPEN_AMOUNT", _from_string);

      // Fill-in and opening use different resource strings for the final balance label.
      if (MovementType == CASHIER_MOVEMENT.FILLER_IN)
      {
        _from_string = Resource.String("STR_VOUCHER_CASH_DESK_FILL_IN_BALANCE_FINAL") + ":";
      }
      else
      {
        _from_string = Resource.String("STR_VOUCHER_CASH_DESK_OPEN_BALANCE_FINAL") + ":";
      }
      this.AddString("STR_VOUCHER_CASH_DESK_OPEN_BALANCE_FINAL", _from_string);

      // Any type under the national ISO code is shown through AddCurrency, including chips.
      if (_national_currency == IsoType.IsoCode)
      {
        if (MovementType == CASHIER_MOVEMENT.FILLER_IN)
        {
          if (ShowBalance)
          {
            // With ShowBalance, the final balance is Initial + Amount: an initial 500 and a
            // fill-in of 200 show 700.
            this.AddCurrency("VOUCHER_CASH_DESK_OPEN_BALANCE_INITIAL", Initial);
            this.AddCurrency("VOUCHER_CASH_DESK_OPEN_AMOUNT", Amount);
            this.AddCurrency("VOUCHER_CASH_DESK_OPEN_BALANCE_FINAL", Initial + Amount);
          }
          else
          {
            // Without ShowBalance, only the moved amount is shown; both balances print "---".
            this.AddString("VOUCHER_CASH_DESK_OPEN_BALANCE_INITIAL", "---");
            this.AddCurrency("VOUCHER_CASH_DESK_OPEN_AMOUNT", Amount);
            this.AddString("VOUCHER_CASH_DESK_OPEN_BALANCE_FINAL", "---");
          }
        }
        else
        {
          // On opening, the amount opened is itself the final balance.
          this.AddString("VOUCHER_CASH_DESK_OPEN_BALANCE_INITIAL", "");
          this.AddString("VOUCHER_CASH_DESK_OPEN_AMOUNT", "");
          this.AddCurrency("VOUCHER_CASH_DESK_OPEN_BALANCE_FINAL", Amount);
        }
      }
      else
      {
        // Because && binds tighter than ||, and this branch already has a non-national ISO code,
        // only the type test decides: every type except CASINOCHIP and CASINOCHIP_RE
        // (CASINOCHIP_COLOR included) is formatted with Currency.Format under its own ISO code.
        if (_national_currency == IsoType.IsoCode && !IsoType.IsCasinoChip || (IsoType.Type != CurrencyExchangeType.CASINOCHIP && IsoType.Type != CurrencyExchangeType.CASINOCHIP_RE))
        {
          if (MovementType == CASHIER_MOVEMENT.FILLER_IN)
          {
            if (ShowBalance)
            {
              this.AddString("VOUCHER_CASH_DESK_OPEN_BALANCE_INITIAL", Currency.Format(Initial, IsoType.IsoCode));
              this.AddString("VOUCHER_CASH_DESK_OPEN_AMOUNT", Currency.Format(Amount, IsoType.IsoCode));
              this.AddString("VOUCHER_CASH_DESK_OPEN_BALANCE_FINAL", Currency.Format(Initial + Amount, IsoType.IsoCode));
            }
            else
            {
              this.AddString("VOUCHER_CASH_DESK_OPEN_BALANCE_INITIAL", "---");
              this.AddString("VOUCHER_CASH_DESK_OPEN_AMOUNT", Currency.Format(Amount, IsoType.IsoCode));
              this.AddString("VOUCHER_CASH_DESK_OPEN_BALANCE_FINAL", "---");
            }
          }
          else
          {
            this.AddString("VOUCHER_CASH_DESK_OPEN_BALANCE_INITIAL", "");
            this.AddString("VOUCHER_CASH_DESK_OPEN_AMOUNT", "");
            // Formatted with this IsoCode, like the fill-in rows.
            this.AddString("VOUCHER_CASH_DESK_OPEN_BALANCE_FINAL", Currency.Format(Amount, IsoType.IsoCode));
          }
        }
        else
        {
          if (MovementType == CASHIER_MOVEMENT.FILLER_IN)
          {
            if (ShowBalance)
            {
              // CASINOCHIP and CASINOCHIP_RE values are shown as whole counts; Convert.ToInt32
              // rounds to the nearest integer with ties to even (12.5 gives 12) and throws
              // OverflowException outside the Int32 range.
              this.AddString("VOUCHER_CASH_DESK_OPEN_BALANCE_INITIAL", Convert.ToInt32(Initial).ToString());
              this.AddString("VOUCHER_CASH_DESK_OPEN_AMOUNT", Convert.ToInt32(Amount).ToString());
              this.AddString("VOUCHER_CASH_DESK_OPEN_BALANCE_FINAL", Convert.ToInt32(Initial + Amount).ToString());
            }
            else
            {
              this.AddString("VOUCHER_CASH_DESK_OPEN_BALANCE_INITIAL", "---");
              this.AddString("VOUCHER_CASH_DESK_OPEN_AMOUNT", Convert.ToInt32(Amount).ToString());
              this.AddString("VOUCHER_CASH_DESK_OPEN_BALANCE_FINAL", "---");
            }
          }
          else
          {
            this.AddString("VOUCHER_CASH_DESK_OPEN_BALANCE_INITIAL", "");
            this.AddString("VOUCHER_CASH_DESK_OPEN_AMOUNT", "");
            // This opening row formats Initial + Amount with Currency.Format, while the other
            // opening branches show Amount alone.
            this.AddString("VOUCHER_CASH_DESK_OPEN_BALANCE_FINAL", Currency.Format(Initial + Amount, IsoType.IsoCode));
          }


        }


      }

      _from_string = "";
      // Only fill-in blocks end with a separator line; otherwise the placeholder is set to an
      // empty string.
      if (MovementType == CASHIER_MOVEMENT.FILLER_IN)
      {
        _from_string = "<hr noshade size='2'>";
      }
      this.SetParameterValue("@VOUCHER_LINE", _from_string);
    }
  }
}
