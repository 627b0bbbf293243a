/*
 * Builds the voucher printed for a card redeem. The constructor loads the "VoucherCardRedeem"
 * template, adds the localized labels and then the general voucher data. Each label is stored
 * under its own key, and most get a trailing ":". The title depends on the redeem type:
 * TOTAL_REDEEM gets the total title, while PARTIAL_REDEEM and any other value get the partial
 * title. The card deposit label is filled only for a total redeem. For every other type, the same
 * key is still set, to an empty string.
 */
using WELVOLIA.Common;
using Bralavia.Constants.Legacy;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class VoucherCardRedeem : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Uses the base constructor without an operation id or voucher type.
    /// </summary>
    public VoucherCardRedeem(CASH_MODE RedeemType,
                             PrintMode Mode,
                             System.Data.SqlClient.SqlTransaction SQLTransaction) : base(Mode,
                                                                                          SQLTransaction)
    {
      // Load specific resources of card redeem
      LoadVoucher("VoucherCardRedeem");

      LoadVoucherResources(RedeemType);

      LoadVoucherGeneralData(true, false);
    }

    private void LoadVoucherResources(CASH_MODE RedeemType)
    {
      string _str;

      switch (RedeemType)
      {
        case CASH_MODE.TOTAL_REDEEM:
          _str = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL_TITLE");
          break;

        case CASH_MODE.PARTIAL_REDEEM:
        // Any unexpected redeem type falls back to the partial title instead of leaving the title
        // unset.
        default:
          _str = Resource.String("STR_VOUCHER_CARD_REDEEM_PARTIAL_TITLE");
          break;
      }
      this.AddString("STR_VOUCHER_CARD_REDEEM_TITLE", _str);

      _str = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_USERNAME", _str);

      _str = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      this.AddString("STR_VOUCHER_AUTHORIZED_BY", _str);

      _str = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      this.AddString("STR_VOUCHER_SITE_ID", _str);

      _str = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_ID", _str);

      _str = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      this.AddString("STR_VOUCHER_VOUCHER_ID", _str);

      _str = Resource.String("STR_VOUCHER_CARD_MB_ID") + ":";
      this.AddString("STR_VOUCHER_CARD_MB_ID", _str);

      _str = Resource.String("STR_VOUCHER_CARD_REDEEM_BALANCE_INITIAL") + ":";
      this.AddString("STR_VOUCHER_CARD_REDEEM_BALANCE_INITIAL", _str);

      _str = Resource.String("STR_VOUCHER_CARD_REDEEM_CASH_FROM_CASH_IN") + ":";
      this.AddString("STR_VOUCHER_CARD_REDEEM_CASH_FROM_CASH_IN", _str);

      _str = Resource.String("STR_VOUCHER_CARD_REDEEM_CASH_FROM_WON") + ":";
      this.AddString("STR_VOUCHER_CARD_REDEEM_CASH_FROM_WON", _str);

      // Unlike the other labels, this one gets ": " with a trailing space.
      _str = Resource.String("STR_VOUCHER_CARD_REDEEM_CASH_FROM_TAXES") + ": ";
      this.AddString("STR_VOUCHER_CARD_REDEEM_CASH_FROM_TAXES", _str);

      _str = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL") + ":";
      this.AddString("STR_VOUCHER_CARD_REDEEM_TOTAL", _str);

      _str = Resource.String("STR_VOUCHER_CARD_REDEEM_BALANCE_FINAL") + ":";
      this.AddString("STR_VOUCHER_CARD_REDEEM_BALANCE_FINAL", _str);

      _str = Resource.String("STR_VOUCHER_CLIENT_SIGN") + ":";
      this.AddString("STR_VOUCHER_CLIENT_SIGN", _str);

      _str = Resource.String("STR_VOUCHER_CLIENT_ACCEPT");
      this.AddString("STR_VOUCHER_CLIENT_ACCEPT", _str);

      // Reset to "" so that non-total redeems still define the key, with an empty value.
      _str = "";
      if (RedeemType == CASH_MODE.TOTAL_REDEEM)
      {
        // "Fichas Puntos" "Credits Points"
        _str = WELVOLIA.CommonA.Misc.GetCardPlayerConceptName() + ":";
      }
      this.AddString("STR_VOUCHER_CARD_REDEEM_CARD_DEPOSIT", _str);

      _str = Resource.String("STR_VOUCHER_CARD_REDEEM_AMOUNT_TO_REDEEM");
      // The amount-to-redeem label is added without a colon.
      this.AddString("STR_VOUCHER_CARD_REDEEM_AMOUNT_TO_REDEEM", _str);
    }
  }
}
