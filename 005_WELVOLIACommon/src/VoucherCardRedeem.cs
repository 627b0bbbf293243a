/*
 * Builds the printable voucher for a card redeem on top of the Voucher base class. The constructor
 * hands the print mode and transaction to the base, loads the "VoucherCardRedeem" template, fills
 * its labels, then loads general data, in that order. LoadVoucherResources reads each label from
 * Resource and stores it under a template key. The redeem type changes only two things: the title
 * text, and whether the card-deposit line gets a label or an empty string.
 */
namespace WELVOLIA.Common
{
  using System;
  using WELVOLIA.Common;
  using System.Data.SqlClient;

  public class VoucherCardRedeem : Voucher
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Constructor
    //    - PrintMode, SQLTransaction
    //
    //  PARAMS:
    //      - INPUT:
    //          - PrintMode
    //          - RedeemType: Total or partial
    //          - SqlTransaction
    //      - OUTPUT:
    //          - None
    // RETURNS: None
    //
    // NOTES:
    public VoucherCardRedeem(CASH_MODE RedeemType, 
                             PrintMode Mode, 
                             SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      // RedeemType is used only by LoadVoucherResources. Nothing else in this class keeps it.
      LoadVoucher("VoucherCardRedeem");
      LoadVoucherResources(RedeemType);
      LoadVoucherGeneralData(true);
    } // VoucherCardRedeem

    //------------------------------------------------------------------------------
    // PURPOSE: Loads all resources included in the voucher
    //
    //  PARAMS:
    //      - RedeemType: Total or partial
    //
    private void LoadVoucherResources(CASH_MODE RedeemType)
    {
      String _resource;
      _resource = "";

      // Any mode other than TOTAL_REDEEM gets the partial title, not only an explicit partial
      // mode.
      if (RedeemType == CASH_MODE.TOTAL_REDEEM)
      {
        _resource = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL_TITLE");
      }
      else
      {
        _resource = Resource.String("STR_VOUCHER_CARD_REDEEM_PARTIAL_TITLE");
      }

      // The title is stored under a generic key that is not its resource name, so one template
      // slot serves both titles. Most labels after this get a ":" suffix and keep their resource
      // name as the key.
      AddString("STR_VOUCHER_CARD_REDEEM_TITLE", _resource);

      _resource = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _resource);

      _resource = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _resource);

      _resource = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _resource);

      _resource = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _resource);

      _resource = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_MB_ID") + ":";
      AddString("STR_VOUCHER_CARD_MB_ID", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_REDEEM_BALANCE_INITIAL") + ":";
      AddString("STR_VOUCHER_CARD_REDEEM_BALANCE_INITIAL", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_REDEEM_CASH_FROM_CASH_IN") + ":";
      AddString("STR_VOUCHER_CARD_REDEEM_CASH_FROM_CASH_IN", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_REDEEM_CASH_FROM_WON") + ":";
      AddString("STR_VOUCHER_CARD_REDEEM_CASH_FROM_WON", _resource);

      // This label gets ": " with a trailing space. Every other suffixed label gets only ":".
      _resource = Resource.String("STR_VOUCHER_CARD_REDEEM_CASH_FROM_TAXES") + ": ";
      AddString("STR_VOUCHER_CARD_REDEEM_CASH_FROM_TAXES", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL") + ":";
      AddString("STR_VOUCHER_CARD_REDEEM_TOTAL", _resource);

      _resource = Resource.String("STR_VOUCHER_CARD_REDEEM_BALANCE_FINAL") + ":";
      AddString("STR_VOUCHER_CARD_REDEEM_BALANCE_FINAL", _resource);

      _resource = Resource.String("STR_VOUCHER_CLIENT_SIGN") + ":";
      AddString("STR_VOUCHER_CLIENT_SIGN", _resource);

      // The client-accept text is added without a colon.
      _resource = Resource.String("STR_VOUCHER_CLIENT_ACCEPT");
      AddString("STR_VOUCHER_CLIENT_ACCEPT", _resource);

      // The reset matters because _resource still holds the client-accept text. Without it, a
      // partial redeem would print that text as the deposit label. With it, the deposit key is
      // still added, but as an empty string.
      _resource = "";
      if (RedeemType == CASH_MODE.TOTAL_REDEEM)
      {
        // On a total redeem the label comes from Misc.GetCardPlayerConceptName rather than
        // Resource. For example, a concept name "Card" becomes "Card:".
        _resource = Misc.GetCardPlayerConceptName() + ":";
      }
      AddString("STR_VOUCHER_CARD_REDEEM_CARD_DEPOSIT", _resource);

      // The amount-to-redeem label is added without a colon.
      _resource = Resource.String("STR_VOUCHER_CARD_REDEEM_AMOUNT_TO_REDEEM");
      AddString("STR_VOUCHER_CARD_REDEEM_AMOUNT_TO_REDEEM", _resource);
    } // LoadVoucherResources

  } // VoucherCardRedeem

}
