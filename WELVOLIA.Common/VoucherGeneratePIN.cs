/*
 * Builds a PIN change voucher. The shorter constructor forwards to the full one with operation id
 * 0. The full one loads the "Voucher.PIN.Change" template, stores the account id, then adds the
 * general data, the account info lines, a label and the new PIN text.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class VoucherGeneratePIN: WELVOLIA.CommonA.Voucher
  {
    public VoucherGeneratePIN
      (String[] VoucherAccountInfo,
       Int64 AccountId,
       TYPE_SPLITS SplitInformation, 
       String NewPin,
       PrintMode Mode,
       SqlTransaction SQLTransaction)
       : this(0, VoucherAccountInfo, AccountId, SplitInformation, NewPin, Mode, SQLTransaction)
    {
    }

    public VoucherGeneratePIN
      (Int64 OperationId, 
       String[] VoucherAccountInfo,
       Int64 AccountId,
       TYPE_SPLITS SplitInformation, 
       String NewPin,
       PrintMode Mode,
       SqlTransaction SQLTransaction)
      : base(OperationId, Mode, SQLTransaction)
    {
      this.LoadVoucher("Voucher.PIN.Change");

      // The account id is stored with SetValue rather than added as a printed string.
      SetValue("CV_ACCOUNT_ID", AccountId);

      this.LoadVoucherGeneralData(true, false);

      this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      this.AddString("VOUCHER_CARD_CHANGE_PIN_INFO", Resource.String("STR_VOUCHER_CARD_CHANGE_PIN_NEW_PIN"));

      this.AddString("VOUCHER_CARD_CHANGE_PIN_NEW_PIN", NewPin);
    }
  }
}
