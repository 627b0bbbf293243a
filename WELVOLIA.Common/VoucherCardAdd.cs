/*
 * Builds the voucher printed when an amount is added to a card. The constructor loads the
 * VoucherCardAdd template, fills its label placeholders from localized resources, then adds
 * general voucher data. No amounts are set in this class, only labels chosen by two flags.
 * Promotion puts promotion labels into several balance slots, and ShowDeposit decides whether the
 * deposit label appears.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.CommonA.CommonConstants;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class VoucherCardAdd : WELVOLIA.CommonA.Voucher
  {

    public VoucherCardAdd(
      Boolean ShowDeposit, 
      Boolean Promotion, 
      PrintMode Mode, 
      SqlTransaction SQLTransaction)

      : base(Mode, SQLTransaction)
    {
      LoadVoucher("VoucherCardAdd");
      LoadVoucherResources(ShowDeposit, Promotion);
      LoadVoucherGeneralData(true, false);
    }

    /// <summary>
    /// Most labels are a resource string followed by a colon; only the title and total labels are
    /// added without one.
    /// </summary>
    private void LoadVoucherResources(Boolean ShowDeposit, Boolean Promotion)
    {
      String _str_empty;

      _str_empty = "";
      _str_empty = Resource.String("STR_VOUCHER_CARD_ADD_TITLE");
      AddString("STR_VOUCHER_CARD_ADD_TITLE", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_CARD_MB_ID") + ":";
      AddString("STR_VOUCHER_CARD_MB_ID", _str_empty);

      // For a promotion the current-balance label is blanked, and the amount-to-add and
      // initial-balance slots carry the promotion expiry-date and promotion-voucher labels instead
      // of their own texts.
      if (Promotion)
      {
        AddString("STR_VOUCHER_CARD_ADD_CURRENT", "");

        _str_empty = Resource.String("STR_VOUCHER_CARD_ADD_PROMOTION_EXPIRED_DATE") + ":";
        AddString("STR_VOUCHER_CARD_ADD_AMOUNT_TO_ADD", _str_empty);
        _str_empty = Resource.String("STR_VOUCHER_CARD_ADD_PROMOTION_VOUCHER") + ":";
        AddString("STR_VOUCHER_CARD_ADD_BALANCE_INITIAL", _str_empty);
      }
      else
      {
        _str_empty = Resource.String("STR_VOUCHER_CARD_ADD_CURRENT") + ":";
        AddString("STR_VOUCHER_CARD_ADD_CURRENT", _str_empty);

        _str_empty = Resource.String("STR_VOUCHER_CARD_ADD_AMOUNT_TO_ADD") + ":";
        AddString("STR_VOUCHER_CARD_ADD_AMOUNT_TO_ADD", _str_empty);

        _str_empty = Resource.String("STR_VOUCHER_CARD_ADD_BALANCE_INITIAL") + ":";
        AddString("STR_VOUCHER_CARD_ADD_BALANCE_INITIAL", _str_empty);
      }

      _str_empty = "";
      // Without ShowDeposit the deposit slot is still added as an empty string, so that slot
      // always gets a value.
      if (ShowDeposit)
        _str_empty = WELVOLIA.CommonA.Misc.GetCardPlayerConceptName() + ":";
      AddString("STR_VOUCHER_CARD_ADD_CARD_DEPOSIT", _str_empty);

      // A promotion voucher shows no final-balance label; otherwise the resource text plus a colon
      // is used.
      if (Promotion)
      {
        AddString("STR_VOUCHER_CARD_ADD_BALANCE_FINAL", "");
      }
      else
      {
        _str_empty = Resource.String("STR_VOUCHER_CARD_ADD_BALANCE_FINAL") + ":";
        AddString("STR_VOUCHER_CARD_ADD_BALANCE_FINAL", _str_empty);
      }

      _str_empty = Resource.String("STR_VOUCHER_CARD_ADD_TOTAL_AMOUNT");
      AddString("STR_VOUCHER_CARD_ADD_TOTAL_AMOUNT", _str_empty);
    }
  }
}
