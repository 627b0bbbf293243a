/*
 * Builds the printed voucher for taking back a handpay that was credited to a card. The
 * constructor hands the operation id, mode, operation code and transaction to the Voucher base,
 * loads the "VoucherCardHandpayCancellation" template, and then fills its named values from the
 * DTO's InputParams and a few DTO-level strings. Labels come from Resource.String with a trailing
 * colon, and amounts go in as currency. Nothing is computed here: the initial and final balances
 * are printed as supplied, not derived from the handpay amount.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics
{
  // Cancellation of a handpay paid to the card: terminal, handpay type and level, the amount taken
  // back, and the card balance before and after.
  public class VoucherCardHandpayCancellation : Voucher
  {
    public VoucherCardHandpayCancellation(VoucherCardHandpayCancellationDto VoucherInformation, SqlTransaction SQLTransaction)
      : base(VoucherInformation.OperationId, VoucherInformation.Mode, VoucherInformation.OperationCode, SQLTransaction)
    {
      // The template is loaded before any value is added, in the same order VoucherCardHandpay
      // uses.
      LoadVoucherTemplate("VoucherCardHandpayCancellation");
      LoadVoucherResources(VoucherInformation);
    } // VoucherCardHandpayCancellation

    private void LoadVoucherResources(VoucherCardHandpayCancellationDto VoucherInformation)
    {
      VoucherCardHandpayCancellationInputParams _params;

      _params = VoucherInformation.InputParams;

      // A null account info still yields one empty line, so the multi-line value always has at
      // least one entry.
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", _params.VoucherAccountInfo ?? new String[] { "" });
      AddString("STR_VOUCHER_CARD_HANDPAY_CANCELLATION_TITLE", Resource.String("STR_VOUCHER_CARD_HANDPAY_CANCELLATION_TITLE"));
      AddString("STR_VOUCHER_TERMINAL_NAME", Resource.String("STR_VOUCHER_TERMINAL_NAME") + ":");
      AddString("VOUCHER_TERMINAL_NAME", _params.TerminalName);
      // The provider label is the caller's column name rather than a resource string; when that
      // name is null, the label is just ":".
      AddString("STR_VOUCHER_TERMINAL_PROVIDER", (VoucherInformation.TerminalReportProviderColumnName ?? "") + ":");
      AddString("VOUCHER_TERMINAL_PROVIDER", _params.TerminalProvider);
      AddString("STR_VOUCHER_HANDPAY_TYPE", Resource.String("STR_VOUCHER_HANDPAY_TYPE") + ":");
      // The type text comes from the DTO's resource string, not from InputParams.
      AddString("VOUCHER_HANDPAY_TYPE", VoucherInformation.HandPayTypeResourceString);
      // Label and value both depend on Level > 0. For example, level 2 prints the label and "2",
      // while level 0 leaves both empty, so no dangling label appears.
      AddString("STR_VOUCHER_HANDPAY_LEVEL", _params.Level > 0 ? Resource.String("STR_VOUCHER_HANDPAY_LEVEL") + ":" : "");
      AddString("VOUCHER_HANDPAY_LEVEL", _params.Level > 0 ? _params.Level.ToString() : "");
      AddString("STR_VOUCHER_HANDPAY_AMOUNT", Resource.String("STR_VOUCHER_HANDPAY_AMOUNT") + ":");
      AddCurrency("VOUCHER_HANDPAY_AMOUNT", _params.HandpayAmount);
      AddString("STR_VOUCHER_BALANCE_INITIAL", Resource.String("STR_VOUCHER_BALANCE_INITIAL") + ":");
      AddCurrency("VOUCHER_BALANCE_INITIAL", _params.InitialAmount);
      AddString("STR_VOUCHER_BALANCE_FINAL", Resource.String("STR_VOUCHER_BALANCE_FINAL") + ":");
      AddCurrency("VOUCHER_BALANCE_FINAL", _params.FinalAmount);
    } // LoadVoucherResources
  } // VoucherCardHandpayCancellation
}
