/*
 * Builds the cash-out voucher for the company B split. The constructor accepts only the two listed
 * movement types. For those it loads the "Voucher.B.CashOut" template with company B's header,
 * footer and title, picks the voucher sequence and sets the CV_ values for base, three taxes and
 * devolution. It then fills the general data, account info, concept and the two printed amounts.
 * Any other movement type is logged and the constructor returns early.
 */
using System;
using WELVOLIA.Common;
using System.Data.SqlClient;




namespace WELVOLIA.Common
{
  /// <summary>
  /// Cash-out slip for the second company's split; the CASH_OUT movement type and the card deposit
  /// (CHIP_SALE_CARD_COMPANY_B, which the cash-out builder passes) produce a voucher body.
  /// </summary>
  public class VoucherCashOutCompanyB : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Convenience overload that forwards every argument unchanged with an operation id of 0.
    /// </summary>
    public VoucherCashOutCompanyB(String[] VoucherAccountInfo,
                                  TYPE_SPLITS SplitInformation,
                                  TYPE_CASH_REDEEM CompanyB,
                                  Bralavia.Enums.CASHIER_MOVEMENT MovementType,
                                  OperationCode OperationCode,
                                  PrintMode Mode,
                                  SqlTransaction SQLTransaction)
      : this(0, VoucherAccountInfo, SplitInformation, CompanyB, MovementType, OperationCode, Mode, SQLTransaction)
    {
    }
    public VoucherCashOutCompanyB(Int64 OperationId,
                                  String[] VoucherAccountInfo,
                                  TYPE_SPLITS SplitInformation,
                                  TYPE_CASH_REDEEM CompanyB,
                                  Bralavia.Enums.CASHIER_MOVEMENT MovementType,
                                  OperationCode OperationCode,
                                  PrintMode Mode,
                                  SqlTransaction SQLTransaction)
      : base(OperationId, Mode, OperationCode, SQLTransaction)
    {
      String _concept_name;
      Currency _amount;

      switch (MovementType)
      {
        // Both movement types share one body; every other value falls to the default branch.
        case Bralavia.Enums.CASHIER_MOVEMENT.CASH_OUT:
        case Bralavia.Enums.CASHIER_MOVEMENT.CHIP_SALE_CARD_COMPANY_B:

          //No se imprime la retencion 
          LoadVoucher("Voucher.B.CashOut");

          LoadHeader(SplitInformation.company_b.header);
          LoadFooter(SplitInformation.company_b.footer, SplitInformation.company_b.footer_cancel);

          AddString("VOUCHER_SPLIT_NAME", SplitInformation.company_b.cash_out_voucher_title);
          VoucherSequenceId = SequenceId.VouchersStandard;
          // The standard sequence is the default, and the professional gambling sequence replaces
          // it only when that voucher mode is active.
          if (WELVOLIA.CommonA.Misc.IsVoucherModeJalvofen())
          {
            VoucherSequenceId = SequenceId.VoucherProfessionalGambling;
          }
          SetValue("CV_TYPE", 25);
          _concept_name = WELVOLIA.CommonA.Misc.GetCardPlayerConceptName();
          // The single amount shown is the card deposit, while the total line below is paid minus
          // devolution; e.g. paid 100 with devolution 30 prints a total of 70.
          _amount = CompanyB.card_deposit;
          SetValue("CV_M01_BASE", CompanyB.card_deposit);
          SetValue("CV_M01_TAX1", CompanyB.tax1);
          SetValue("CV_M01_TAX2", CompanyB.tax2);
          SetValue("CV_M01_TAX3", CompanyB.tax3);
          SetValue("CV_M01_DEV", CompanyB.TotalDevolution);
          break;

        default:
          Bralavia.Logger.Log.Error("VoucherCashOutCompanyB. MovementType not valid: " + MovementType.ToString());
          // Returning here skips LoadVoucherGeneralData and every AddString and AddCurrency call
          // below, so only the base constructor's setup remains on the voucher.
          return;

      } // switch (MovementType)

      LoadVoucherGeneralData(true, false);

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      AddString("VOUCHER_CONCEPT", _concept_name);
      AddCurrency("VOUCHER_CARD_CASH_OUT_AMOUNT", _amount);
      // Worked example: TotalPaid 250 and TotalDevolution 0 print 250, the same figure that
      // CV_M01_DEV leaves at 0.
      AddCurrency("VOUCHER_CARD_CASH_OUT_TOTAL_AMOUNT", CompanyB.TotalPaid - CompanyB.TotalDevolution);

    } // VoucherCashOutCompanyB

  } // VoucherCashOutCompanyB
}
