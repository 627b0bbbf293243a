// VoucherHandpayAuthorized (part): the voucher built from the DTO that VoucherHandpayAuthorizedFactory fills, as the
// handpay authorization (Handpays) makes it, with the local payment system's voucher id where it printed it.
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public partial class VoucherHandpayAuthorized
  {
    /// <summary>
    /// From the data VoucherHandpayAuthorizedFactory fills (operation, code and the voucher's values; the
    /// account read again for its voucher info). A voucher the local payment system made
    /// (VoucherWorkmode.PrintInDataThread) keeps its id.
    /// </summary>
    public VoucherHandpayAuthorized(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherHandpayAuthorizedDto VoucherInformation, SqlTransaction SQLTransaction)
      : this(VoucherInformation.OperationId, ToInputParams(VoucherInformation.InputParams, SQLTransaction), VoucherInformation.OperationCode, SQLTransaction)
    {
      if (VoucherWorkmode.PrintInDataThread.Equals(VoucherInformation.WorkMode) && VoucherInformation.VoucherId > 0)
      {
        VoucherId = VoucherInformation.VoucherId;
      }
    } // VoucherHandpayAuthorized

    private static VoucherHandpayAuthorizedInputParams ToInputParams(Bralavia.Vouchers.Application.VoucherHandpayAuthorizedInputParams Input, SqlTransaction SQLTransaction)
    {
      VoucherHandpayAuthorizedInputParams _params;

      _params = new VoucherHandpayAuthorizedInputParams();
      _params.TerminalName = Input.TerminalName;
      _params.TerminalProvider = Input.TerminalProvider;
      _params.TypeName = Input.TypeName;
      _params.TotalRedeemed = Input.TotalRedeemed;
      _params.Taxes = Input.Taxes;
      _params.TotalToPay = Input.TotalToPay;
      _params.Mode = (PrintMode)(Int32)Input.Mode;
      _params.BarCodeNumber = Input.BarCodeNumber;
      _params.PrintBarCodeNumber = Input.PrintBarCodeNumber;
      _params.TaxAmount = Input.TaxAmount;
      _params.TaxBaseAmount = Input.TaxBaseAmount;
      _params.TaxPct = Input.TaxPct;
      _params.TerminalId = Input.TerminalId;
      _params.SessionPlayedAmount = Input.SessionPlayedAmount;
      _params.DenominacionStr = Input.DenominacionStr;
      _params.DenominacionValue = Input.DenominacionValue;
      _params.Id = Input.Id;
      _params.CountryId = Input.CountryId;
      _params.TaxType = Input.TaxType;
      _params.CardData = new CardData();
      CardData.DB_CardGetAllData(Input.CardData.AccountId, _params.CardData, SQLTransaction);

      return _params;
    } // ToInputParams
  } // VoucherHandpayAuthorized
}
