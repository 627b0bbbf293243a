/*
 * Builds the printed cancellation voucher for a company B ticket payout, filling a voucher
 * template from the company B split settings and the cancelled operation's balance. The short
 * constructor passes operation id 0 to the full one. The full constructor picks the template and
 * sequence from the movement type. It then adds general data, the account lines, the total, its
 * tax breakdown and, when found, the sequence of the voucher being cancelled. Any other movement
 * type is logged, and the constructor returns before any template is loaded.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data.SqlClient;
  using Bralavia.Enums;
  using WELVOLIA.CommonA;

  public class VoucherCancel : WELVOLIA.CommonA.Voucher
  {
    public VoucherCancel(
        String[] VoucherAccountInfo,
        TYPE_SPLITS SplitInformation,
        TYPE_CASH_REDEEM CompanyB,
        CancellableOperation CancellableOperation,
        CASHIER_MOVEMENT MovementType,
        OperationCode OperationCode,
        PrintMode Mode,
        SqlTransaction SQLTransaction)
      : this(0 // Operation Id
            , VoucherAccountInfo
            , SplitInformation
            , CompanyB
            , CancellableOperation
            , MovementType
            , OperationCode
            , Mode
            , SQLTransaction)
    {

    }

    public VoucherCancel(
        Int64 OperationId,
        String[] VoucherAccountInfo,
        TYPE_SPLITS SplitInformation,
        TYPE_CASH_REDEEM CompanyB,
        CancellableOperation CancellableOperation,
        CASHIER_MOVEMENT MovementType,
        OperationCode OperationCode,
        PrintMode Mode,
        SqlTransaction SQLTransaction)

        : base(OperationId, Mode, OperationCode, SQLTransaction)
    {

      // TITO_TICKET_FILLER_OUT_COMPANY_B is the only movement type handled; every other value goes
      // to the default branch.
      switch (MovementType)
      {
        case CASHIER_MOVEMENT.TITO_TICKET_FILLER_OUT_COMPANY_B:
          {
            // Looks up the sequence id of the cancelled operation through the same transaction. It
            // is written to the voucher near the end only when the lookup returns a positive id.
            CancelledSequenceId = GetSecuenceId_B(CancellableOperation.OperationId, SQLTransaction);

            LoadVoucher("Voucher.B.Cancel");
            LoadHeader(SplitInformation.company_b.header);
            LoadFooter(SplitInformation.company_b.footer, SplitInformation.company_b.footer_cancel);

            AddString("VOUCHER_SPLIT_NAME", SplitInformation.company_b.cash_out_voucher_title);
            AddString("VOUCHER_CONCEPT", SplitInformation.company_b.name);
            this.VoucherSequenceId = SequenceId.VoucherCreditCard;
            // Jalvofen voucher mode overrides the credit card sequence set just above, so this
            // check has to stay after that assignment.
            if (WELVOLIA.CommonA.Misc.IsVoucherModeJalvofen())
            {
              this.VoucherSequenceId = SequenceId.JalvofenVoucherSorteoDeNumeroCancel;
            }
            this.SetValue("CV_TYPE", 4);
          }
          break;

        default:
          Bralavia.Logger.Log.Error("VoucherCancel. MovementType not valid: " + MovementType.ToString());

          return;
      }

      LoadVoucherGeneralData(true, false);

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      Currency TotalAmt;
      Currency BaseAmt;
      Currency TaxAmt;

      // Total 
      TotalAmt = CancellableOperation.Balance.PromoRedeemable;
      // The total is the cancelled operation's promo-redeemable balance, printed as an amount and
      // in words; the cashed line also passes the split's total_in_letters setting.
      AddCurrency("VOUCHER_CARD_CASH_OUT_TOTAL_AMOUNT", TotalAmt);
      AddCurrency("VOUCHER_CARD_CASH_OUT_TOTAL_CASHED_AMOUNT", TotalAmt, SplitInformation.company_b.total_in_letters);
      AddCurrencyInLetters("VOUCHER_CARD_CASH_OUT_LETTERS_TOTAL_AMOUNT", TotalAmt);

      // Tax 
      BaseAmt = (Currency)Math.Round(TotalAmt / (1 + SplitInformation.company_b.tax_pct / 100), 2, MidpointRounding.AwayFromZero);
      TaxAmt = (Currency)Math.Round((BaseAmt * SplitInformation.company_b.tax_pct) / 100, 2, MidpointRounding.AwayFromZero);
      BaseAmt = TotalAmt - TaxAmt;

      this.SetValue("CV_M01_BASE", BaseAmt);
      this.SetValue("CV_M01_TAX1", TaxAmt);

      if (CancelledSequenceId > 0)
      {
        this.SetValue("CV_M01_CANCELLED_SEQUENCE", CancelledSequenceId);
      }

      return;

    }



  } // VoucherCancel

}
