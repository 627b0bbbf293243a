/*
 * Builds the voucher for a cashier concept operation and saves it. One constructor uses the
 * "VoucherSpecials" template. The other uses "VoucherSpecialsPaymentTicket" and also sets the
 * ticket validation number. Both then call LoadVoucherSpecials, which picks the sequence, stores
 * the amount, chooses the footer, fills the title, amount, currency type, direction text and
 * comment, and finally saves the voucher under the operation id.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using WELVOLIA.Common.TITO;
using Bralavia.Constants.Legacy;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common
{
  public class VoucherSpecials : WELVOLIA.CommonA.Voucher
  {
    #region Constructor

    /// <summary>
    /// Generate the Specials Voucher
    /// </summary>
    public VoucherSpecials(Int64 OperationId, CageConceptInformation CageConcept, CashierConceptOperationResult Result, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, CageConcept.VoucherType, SQLTransaction)
    {
      // The template is loaded before LoadVoucherSpecials writes values into it.
      LoadVoucher("VoucherSpecials");
      LoadVoucherSpecials(OperationId, CageConcept, Result, Mode, SQLTransaction);
    }

    /// <summary>
    /// Generate the Specials Voucher
    /// </summary>
    public VoucherSpecials(Int64 OperationId, CageConceptInformation CageConcept, CashierConceptOperationResult Result, PrintMode Mode, Int64 TicketId, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, CageConcept.VoucherType, SQLTransaction)
    {
      LoadVoucher("VoucherSpecialsPaymentTicket");

      // The ticket id is passed through ValidationNumberManager.Decrypt before the validation
      // number variable is set, and this happens before the shared loading step.
      VoucherValidationNumber.SetTicketValidationNumberVariable(this, ValidationNumberManager.Decrypt(TicketId));

      LoadVoucherSpecials(OperationId, CageConcept, Result, Mode, SQLTransaction);
    }

    #endregion

    /// <summary>
    /// Load Voucher Specials
    /// </summary>
    private void LoadVoucherSpecials(Int64 OperationId, CageConceptInformation CageConcept, CashierConceptOperationResult Result, PrintMode Mode, SqlTransaction SQLTransaction)
    {
      // The sequence comes from the concept rather than a fixed id.
      VoucherSequenceId = CageConcept.SequenceId;

      SetValue("CV_M01_DEV", Result.Amount);
 
      // A configured Concept.In.Footer or Concept.Out.Footer replaces @VOUCHER_FOOTER after the
      // general data is loaded with false. When the action has no footer configured, the general
      // data is loaded with true and nothing is replaced.
      if (CageConcept.CashierAction == Bralavia.Constants.Legacy.CageMeters.CageSourceTargetCashierAction.CashIn && !String.IsNullOrEmpty(GeneralParam.Value("Cashier.Voucher", "Concept.In.Footer")))
      {
        this.LoadVoucherGeneralData(false);
        SetParameterValue("@VOUCHER_FOOTER", GeneralParam.Value("Cashier.Voucher", "Concept.In.Footer"));
      }
      else if (CageConcept.CashierAction == Bralavia.Constants.Legacy.CageMeters.CageSourceTargetCashierAction.CashOut && !String.IsNullOrEmpty(GeneralParam.Value("Cashier.Voucher", "Concept.Out.Footer")))
      {
        this.LoadVoucherGeneralData(false);
        SetParameterValue("@VOUCHER_FOOTER", GeneralParam.Value("Cashier.Voucher", "Concept.Out.Footer"));
      }
      else
      {
        this.LoadVoucherGeneralData(true);
      }

      String _concepts_a;
      // Any action other than CashIn, including CashOut, gets the "out" text.
      if (CageConcept.CashierAction == Bralavia.Constants.Legacy.CageMeters.CageSourceTargetCashierAction.CashIn)
      {
        _concepts_a = Resource.String("STR_VOUCHER_CONCEPTS_IN");
      }
      else
      {
        _concepts_a = Resource.String("STR_VOUCHER_CONCEPTS_OUT");
      }
      
      String _iso_current;
      // For chip types, the "chips" resource label takes the place of the ISO code.
      if (FeatureChips.IsChipsType(Result.CurrencyType))
      {
        _iso_current = Resource.String("STR_VOUCHER_OTHER_OPERATIONS_IN_CHIPS");
      }
      else
      {
        _iso_current = Result.IsoCode;
      }
      String _national_currenncy;
      String _chip_description;
      _chip_description = FeatureChips.GetChipTypeDescription(Result.CurrencyType, Result.IsoCode);

      AddString("STR_VOUCHER_CONCEPTS_IN_CURRENCY_TYPE", _chip_description);

      // Payment-ticket operations show the payment ticket name as the title. Others show the
      // concept name.
      AddString("STR_VOUCHER_TITLE", (Result.isPaymentByTicket ? WELVOLIA.CommonA.PaymentTicket.GetPaymentTicketName() : CageConcept.Name));
      _national_currenncy = CurrencyExchange.GetNationalCurrency();
      // Only an exact match with the national code uses plain Currency formatting. Any other code,
      // or the chips label, goes through Currency.Format with that text.
      if (_iso_current == _national_currenncy)
      {
        AddString("VOUCHER_AMOUNT", ((Currency)Result.Amount).ToString());
      }
      else
      {
        AddString("VOUCHER_AMOUNT", Currency.Format(Result.Amount, _iso_current));
      }
     
      AddString("STR_VOUCHER_CONCEPTS_IN", _concepts_a);

      // The comment is HTML-encoded and followed by a blank spacer row. A null or empty comment
      // clears the placeholder.
      if (!String.IsNullOrEmpty(Result.Comment))
      {
        SetParameterValue("@VOUCHER_COMMENT", "<tr><td>" + HttpUtility.HtmlEncode(Result.Comment) + "</td></tr><tr><td>&nbsp;</td></tr>");
      }
      else
      {
        SetParameterValue("@VOUCHER_COMMENT", "");
      }

      // Saving is the last step, so every value and parameter above is included. It uses the
      // caller's transaction.
      Save(OperationId, SQLTransaction);
    }
  }
}
