/*
 * Builds the bank card sale voucher for a pin pad transaction. The full constructor copies the
 * transaction fields into locals, selects the bank card template and sets each labelled value,
 * blanking several of them for one specific pin pad type. It then adds general data, the charged
 * and total amounts and the chip card fields, and ends with LoadVoucherResources for the amount
 * labels. FormatDate turns the four-character expiration into month/year. AddStringNotNull sets a
 * label and value pair, or blanks both when the value is empty. The nested enum picks company or
 * customer copy wording.
 */
using System;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;
using WELVOLIA.CommonA;
using WELVOLIA.Common.PinPad;

namespace WELVOLIA.Common
{
  internal class VoucherCardAddPinPadTransaction : CommonA.Voucher
  {
    /// <summary>
    /// Set to true by the constructor.
    /// </summary>
    public bool Show { get; set; }
    /// <summary>
    /// Entry mode under which FormatDate reads the expiration month first.
    /// </summary>
    public const string MANUAL_ENTRY_MODE = "MANUAL";

    /// <summary>
    /// Delegates to the full constructor with operation id 0.
    /// </summary>
    public VoucherCardAddPinPadTransaction(CurrencyExchangeResult ExchangeResult, String NationalCurrency, PrintMode Mode, Boolean ShowOnlyComission, PinPadOutput VoucherData, SqlTransaction Trx, VoucherPinPadCopyType CopyType)
      : this(0, ExchangeResult, NationalCurrency, Mode, ShowOnlyComission, VoucherData, Trx, CopyType)
    {
    }

    public VoucherCardAddPinPadTransaction(Int64 OperationId, CurrencyExchangeResult ExchangeResult, String NationalCurrency, PrintMode Mode, Boolean ShowOnlyComission, PinPadOutput VoucherData, SqlTransaction Trx, VoucherPinPadCopyType CopyType)
          : base(OperationId, Mode, CashierVoucherType.VoucherCardHolderSignCard, Trx)
    {
      this.Show = true;
      String _afiliation = VoucherData.PinPadTransaction.MerchantId.ToString();
      String _reference = VoucherData.PinPadTransaction.Reference;
      String _card_number = VoucherData.PinPadTransaction.CardNumber;
      String _card_holder = VoucherData.PinPadTransaction.CardHolder;
      String _bank_name = VoucherData.PinPadTransaction.BankName;
      String _auth_code = VoucherData.PinPadTransaction.AuthCode;
      String _terminal = VoucherData.PinPadTransaction.PinPadId.ToString();
      String _control_number = VoucherData.PinPadTransaction.ControlNumber;
      // FormatDate needs ExpirationDate to hold at least four characters, because it reads two
      // two-character substrings.
      String _expiration_date = FormatDate(VoucherData);
      String _card_type = VoucherData.CardType;
      String _product_type = VoucherData.ProductType;
      String _aid = VoucherData.AID;
      String _tvr = VoucherData.TVR;
      String _tsi = VoucherData.TSI;
      String _apn = VoucherData.APN;
      String _al = VoucherData.AL;
      // Empty string used as the blank value wherever the pin pad type matches the one type tested
      // in the comparisons below.
      String _copy_commercial = "";
      Boolean _show_signature = VoucherData.WithSignature;

      // Load the voucher
      LoadVoucher("VoucherCardAddBankCardTransaction");

      //Banco
      // ADYEN does not send the name
      AddString("HTML_VOUCHER_BANK_HEADER", VoucherData.PinPadTransaction.PinPadType.Equals("ADYEN") ? Resource.String("STR_BANK_TRANSACTION") : VoucherData.PinPadTransaction.PinPadType);

      // Venta
      AddString("HTML_VOUCHER_SALE_HEADER", Resource.String("STR_EXTERNAL_PAYMENT_AND_SALE_VALIDATION_OPERATION_TYPE_SALE"));

      // Copia Empresa o Copia Cliente
      if (CopyType == VoucherPinPadCopyType.COMPANY)
      {
        // Company copies always get the company caption. Customer copies get the customer caption,
        // except for the tested pin pad type, which gets a blank.
        AddString("HTML_STR_CUSTOMER_OR_COMPANY", Resource.String("STR_VOUCHER_PINPAD_COMPANY_COPY"));
      }
      else
      {
        AddString("HTML_STR_CUSTOMER_OR_COMPANY", VoucherData.PinPadTransaction.PinPadType.Equals("ADYEN") ? _copy_commercial : Resource.String("STR_VOUCHER_PINPAD_COSTUMER_COPY"));
      }
      
      //Aprovada
      AddString("HTML_STR_TITLE_APPROVED", Resource.String("STR_TITLE_APPROVED") + ":");

      // The authorization code is shown beside the approved title with no label of its own.
      AddString("HTML_STR_TITLE_CODE", _auth_code);

      //AFILIACIÓN
      // ADYEN does not use it
      AddString("HTML_STR_HEADER_VOUCHER_AFILIATION", VoucherData.PinPadTransaction.PinPadType.Equals("ADYEN") ? _copy_commercial : Resource.String("STR_HEADER_VOUCHER_AFILIATION") + ":");
      // For the tested pin pad type, both the affiliation label and the merchant id value are
      // blanked.
      AddString("HTML_STR_AFILIATION", VoucherData.PinPadTransaction.PinPadType.Equals("ADYEN") ? _copy_commercial : _afiliation);

      //TERMINAL ID
      AddString("HTML_STR_HEADER_VOUCHER_TERMINAL_ID", Resource.String("STR_HEADER_VOUCHER_TERMINAL_ID") + ":");
      // PinPadId and MerchantId are converted with ToString, while the other transaction fields
      // are used as given.
      AddString("HTML_STR_TERMINAL_ID", _terminal);

      // CONTROL NUMBER
      AddString("HTML_STR_HEADER_CONTROL_NUMBER", Resource.String("STR_HEADER_VOUCHER_CONTROL_NUMBER") + ":");
      AddString("HTML_STR_CONTROL_NUMBER", _control_number);

      // REFERENCE
      AddString("HTML_STR_HEADER_VOUCHER_REFERENCE", Resource.String("STR_HEADER_VOUCHER_REFERENCE") + ":");
      AddString("HTML_STR_REFERENCE", _reference);

      //STR_FORMAT_GENERAL_NAME_CARD ENMASCARADO
      AddString("HTML_STR_FORMAT_GENERAL_NAME_CARD", Resource.String("STR_FORMAT_GENERAL_NAME_CARD") + ":");
      AddString("HTML_STR_CARD_NUMBER", _card_number);

      //NOMBRE BANCO
      AddString("HTML_STR_BANK_TRANSACTION_BANK_HOLDER_NAME", Resource.String("STR_BANK_TRANSACTION_BANK_HOLDER_NAME") + ":");
      AddString("HTML_STR_CARD_HOLDER", _card_holder);

      //SR_BANK_TRANSACTION_BANK_NAME
      AddString("STR_FRM_HANDPAYS_006", Resource.String("STR_FRM_HANDPAYS_006") + ":");

      // Each AddStringNotNull call writes a label and value only when the value is non-empty, so
      // an absent field leaves both slots blank rather than a label with no value.
      AddStringNotNull(_bank_name, Resource.String("STR_ACCOUNT_PAYMENT_BANK"), "HTML_STR_BANK_NAME", "HTML_STR_ACCOUNT_PAYMENT_BANK");
      AddStringNotNull(_expiration_date, Resource.String("STR_VOUCHER_VALIDITY"), "HTML_STR_EXPIRATION_DATE", "HTML_STR_FORMAT_EXPIRATION_DATE");
      AddStringNotNull(_card_type, Resource.String("STR_VOUCHER_CARD_TIPO"), "HTML_STR_CARD_TYPE", "HTML_STR_FORMAT_TYPE_CARD");
      AddStringNotNull(_product_type, Resource.String("STR_UC_TICKET_TERMINAL_DATA_TIPO"), "HTML_STR_PRODUCT_NAME", "HTML_STR_FORMAT_PRODUCT_NAME");

      // WithSignature chooses between the electronic signature text and the
      // authorized-by-signature text; the tested pin pad type gets a blank either way.
      if (_show_signature)
      {
        //Signature
        AddString("VOUCHER_SIGNATURE", VoucherData.PinPadTransaction.PinPadType.Equals("ADYEN") ? _copy_commercial : Resource.String("STR_VOUCHER_ELECTRONIC_SIGNATURE"));
      }
      else
      {
        AddString("VOUCHER_SIGNATURE", VoucherData.PinPadTransaction.PinPadType.Equals("ADYEN") ? _copy_commercial : Resource.String("STR_VOUCHER_AUTHORIZED_BY_SIGNATURE"));
      }
      // End load the voucher

      //Datos generales
      LoadVoucherGeneralData(true, false);

      // Handle new format of cashier voucher
      if (ExchangeResult.WasForeingCurrency)
      {
        // Foreign currency: the charged amount is formatted in its own currency code, and the
        // total is the gross amount in the national currency.
        AddString("VOUCHER_IN_AMOUNT", Currency.Format(ExchangeResult.InAmount, ExchangeResult.InCurrencyCode));
        AddString("VOUCHER_TOTAL_AMOUNT", Currency.Format(ExchangeResult.GrossAmount, NationalCurrency));
      }
      else
      {
        // National currency: both the charged and total slots show InAmount, so no gross amount
        // appears.
        AddString("VOUCHER_IN_AMOUNT", ((Currency)ExchangeResult.InAmount).ToString());
        AddString("VOUCHER_TOTAL_AMOUNT", ((Currency)ExchangeResult.InAmount).ToString());
      }
      //Adendas
      AddStringNotNull(_aid, Resource.String("STR_VOUCHER_AID"), "HTML_STR_AID", "HTML_STR_FORMAT_AID");
      AddStringNotNull(_tvr, Resource.String("STR_VOUCHER_TVR"), "HTML_STR_TVR", "HTML_STR_FORMAT_TVR");
      AddStringNotNull(_tsi, Resource.String("STR_VOUCHER_TSI"), "HTML_STR_TSI", "HTML_STR_FORMAT_TSI");
      // APN takes the shared slot when present. Otherwise AL fills it, or both label and value are
      // blanked when AL is empty too.
      if (!String.IsNullOrEmpty(_apn))
      {
        AddString("HTML_STR_FORMAT_APN_O_AL", Resource.String("STR_VOUCHER_APN") + ":");
        AddString("HTML_STR_APN_O_AL", _apn);
      }
      else
      {
        AddStringNotNull(_al, Resource.String("STR_VOUCHER_AL"), "HTML_STR_APN_O_AL", "HTML_STR_FORMAT_APN_O_AL");
      }


      //Recursos
      LoadVoucherResources();
    }

    private String FormatDate(PinPadOutput VoucherData)
    {
      String _month;
      String _year;

      // Manual entry reads the date as month then year, and other modes read it as year then
      // month. For example, "0526" entered manually gives "05/26", and "2605" from any other mode
      // also gives "05/26".
      if (VoucherData.EntryMode == MANUAL_ENTRY_MODE)
      {
        _month = VoucherData.ExpirationDate.Substring(0, 2);
        _year = VoucherData.ExpirationDate.Substring(2, 2);
      }
      else
      {
        _month = VoucherData.ExpirationDate.Substring(2, 2);
        _year = VoucherData.ExpirationDate.Substring(0, 2);
      }
      return string.Format("{0}/{1}", _month, _year);

    }

    /// <summary>
    /// Add String if Property not is Null OR NotEmpty
    /// Need 4 String in the HTML: 
    /// Title: Use in all case.
    /// Property
    /// TitleStr: Use if Property is NotEmpty
    /// PropertyStr: Use if Property is NotEmpty
    /// </summary>
    /// <param name="Property">Property</param>
    /// <param name="Tittle">Title</param>
    /// <param name="PropertyStr">PropertyStr</param>
    /// <param name="TitleStr">TitleStr</param>
    private void AddStringNotNull(String Property, String Tittle, String PropertyStr ,String TitleStr )
    {
      // Both null and "" count as empty.
      if (String.IsNullOrEmpty(Property))
      {
        AddString(TitleStr, "");
        AddString(PropertyStr, "");
      }
      else
      {
        // The colon is appended here, so callers pass the bare title.
        AddString(TitleStr, Tittle + ":");
        AddString(PropertyStr, Property);
      }
    }
    
    /// <summary>
    /// Add Text to LABEL
    /// </summary>
    /// <returns></returns>
    private Boolean LoadVoucherResources()
    {
      String _aux_string;

      _aux_string = GeneralParam.GetString("Cashier.Voucher", "PaymentMethod.BankCard.Title");
      if (String.IsNullOrEmpty(_aux_string))
      {
        _aux_string = Resource.String("STR_VOUCHER_CURRENCY_CARD_EXCHANGE");
      }

      // These four calls label the amount slots filled in the constructor: charged, card price,
      // commission and total. The total slot is labelled with the recharge resource.
      _aux_string = Resource.String("STR_VOUCHER_IN_CHARGED") + ":";
      AddString("STR_VOUCHER_IN_AMOUNT", _aux_string);

      // The card price label comes from Misc.GetCardPlayerConceptName rather than from a resource
      // string.
      _aux_string = WELVOLIA.CommonA.Misc.GetCardPlayerConceptName() + ":";
      AddString("STR_VOUCHER_CARD_PRICE", _aux_string);

      _aux_string = Resource.String("STR_VOUCHER_COMISSION") + ":";
      AddString("STR_VOUCHER_COMISSION", _aux_string);

      _aux_string = Resource.String("STR_VOUCHER_RECHARGE") + ":";
      AddString("STR_VOUCHER_TOTAL_AMOUNT", _aux_string);

      // Always returns true; the constructor ignores the result.
      return true;
    }

    #region VOUCHER PRINT SIGNATURE

    /// <summary>
    /// Chooses the copy caption in the constructor: COMPANY gives the company copy text, and any
    /// other value takes the customer path.
    /// </summary>
    public enum VoucherPinPadCopyType
    {
      COMPANY,
      COSTUMER
    }

    #endregion
  }
  
}
