/*
 * Builds the voucher for a transfer of credit between two accounts. The short constructor passes
 * operation id 0 to the full one, which loads the VoucherCardTransferPoints template and then
 * fills it. It adds the company A header and footer from the split settings, general data, labels,
 * and the source and target balances. The points template is reused, so credit label texts go into
 * placeholders named for points.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.CommonA.CommonConstants;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class VoucherCardCreditTransfer : WELVOLIA.CommonA.Voucher
  {

    public VoucherCardCreditTransfer(
        Int64 SourceAccountId,
        Int64 TargetAccountId,
        Accounts.TransferCreditAmounts Amounts,
        PrintMode Mode,
        SqlTransaction Trx)
      : this(0, SourceAccountId, TargetAccountId, Amounts, Mode, Trx)
    {
    }

    public VoucherCardCreditTransfer(
        Int64 OperationId,
        Int64 SourceAccountId,
        Int64 TargetAccountId,
        Accounts.TransferCreditAmounts Amounts,
        PrintMode Mode,
        SqlTransaction Trx)
      : base(OperationId, Mode, Trx)
    {

      LoadVoucher("VoucherCardTransferPoints");
      LoadVoucherResources(SourceAccountId, TargetAccountId, Amounts);
    }

    private void LoadVoucherResources(Int64 SourceAccountId, Int64 TargetAccountId, Accounts.TransferCreditAmounts Amounts)
    {

      TYPE_SPLITS _splits;
      String _str_empty = String.Empty;


      // Splits
      if (!Split.ReadSplitParameters(out _splits))
      {
        return;
      }

      LoadHeader(_splits.company_a.header);
      LoadFooter(_splits.company_a.footer, _splits.company_a.footer_cashin);

      LoadVoucherGeneralData(true, false);

      _str_empty = Resource.String("STR_VOUCHER_TRANSFER_CREDIT_TITLE");
      AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_TITLE", _str_empty);

      // Origen y destino
      _str_empty = Resource.String("STR_VOUCHER_TRANSFER_POINTS_ORIGIN");
      AddString("STR_VOUCHER_TRANSFER_POINTS_ORIGIN", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_TRANSFER_POINTS_DESTINY");
      AddString("STR_VOUCHER_TRANSFER_POINTS_DESTINY", _str_empty);

      // Card id slots are filled with empty strings; only the account ids are shown for origin and
      // destination.
      AddString("STR_VOUCHER_CARD_CARD_ID", string.Empty);

      _str_empty = Resource.String("STR_VOUCHER_CARD_ACCOUNT_ID") + ":";
      AddString("STR_VOUCHER_CARD_ACCOUNT_ID", _str_empty);

      // Each label resource named for credit is stored under the matching POINTS placeholder, for
      // example the credit initial-balance text into
      // STR_VOUCHER_CARD_TRANSFER_POINTS_BALANCE_INITIAL.
      _str_empty = Resource.String("STR_VOUCHER_CARD_TRANSFER_CREDIT_BALANCE_INITIAL") + ":";
      AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_BALANCE_INITIAL", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_CARD_TRANSFER_CREDIT_TRANSFERED") + ":";
      AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_TRANSFERED", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_CARD_TRANSFER_CREDIT_BALANCE_FINAL") + ":";
      AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_BALANCE_FINAL", _str_empty);

      // Total
      _str_empty = Resource.String("STR_VOUCHER_CARD_TRANSFER_CREDIT_TO_ADD") + ":";
      AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_TO_ADD", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_CARD_TRANSFER_CREDIT_TOTAL_AMOUNT") + ":";
      AddString("STR_VOUCHER_CARD_TRANSFER_POINTS_TOTAL_AMOUNT", _str_empty);

      // Card Account Ids
      AddString("VOUCHER_TRANSFER_POINTS_CARD_ID_ORIGIN", string.Empty);
      AddString("VOUCHER_TRANSFER_POINTS_ACCOUNT_ID_ORIGIN", SourceAccountId.ToString());

      // Source figures go into the ORIGIN slots; the target figures below use the same slot names
      // without ORIGIN.
      AddCurrency("VOUCHER_CARD_TRANSFER_POINTS_ORIGIN_BALANCE_INITIAL", Amounts.SourceInitialRedeemableBalance);
      AddCurrency("VOUCHER_CARD_TRANSFER_POINTS_ORIGIN_TO_ADD", Amounts.SourceTransferredAmount);
      AddCurrency("VOUCHER_CARD_TRANSFER_POINTS_ORIGIN_BALANCE_FINAL", Amounts.SourceFinalRedeemableBalance);

      AddString("VOUCHER_TRANSFER_POINTS_CARD_ID_DESTINY", string.Empty);
      AddString("VOUCHER_TRANSFER_POINTS_ACCOUNT_ID_DESTINY", TargetAccountId.ToString());

      AddCurrency("VOUCHER_CARD_TRANSFER_POINTS_BALANCE_INITIAL", Amounts.TargetInitialRedeemableBalance);
      AddCurrency("VOUCHER_CARD_TRANSFER_POINTS_TO_ADD", Amounts.TargetTransferredAmount);
      AddCurrency("VOUCHER_CARD_TRANSFER_POINTS_BALANCE_FINAL", Amounts.TargetFinalRedeemableBalance);

      // The printed total is the amount credited to the target account, taken from
      // TargetTransferredAmount rather than from the source's transferred amount.
      AddCurrency("VOUCHER_CARD_TRANSFER_POINTS_TOTAL_AMOUNT", Amounts.TargetTransferredAmount);
    }
  }
}
