/*
 * Builds the C2GO deposit voucher. After loading the VoucherC2goDeposit voucher and its general
 * data, it sets the title, the signature label, the account info lines, the increment label and
 * amount, and the signature-box parameter.
 */
using System;
using System.Text;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class VoucherC2goDepositChange : WELVOLIA.CommonA.Voucher
  {
    public VoucherC2goDepositChange(VoucherC2goDeposit DepositVoucher, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      LoadVoucher("VoucherC2goDeposit");

      LoadVoucherGeneralData(true, false);

      LoadVoucherResources(DepositVoucher);
    }

    private void LoadVoucherResources(VoucherC2goDeposit DepositVoucher)
    {

      {
        String _tag_name = "STR_VOUCHER_DEPOSIT_TITLE";
        String _tag_value = String.Format(Resource.String(_tag_name), GeneralParam.GetString("OpenCloseLoop", "Name"));
        AddString(_tag_name, _tag_value);
      }

      {
        String _tag_name = "VOUCHER_SIGNATURE";
        String _tag_value = Resource.String("STR_VOUCHER_AUTHORIZED_BY_SIGNATURE");
        AddString(_tag_name, _tag_value);
      }

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", DepositVoucher.AccountInfo);

      {
        String _tag_name = "STR_INCREMENT";
        // A colon is appended to the label resource, so 'Increment' becomes 'Increment:'.
        String _tag_value = Resource.String("STR_C2GO_INCREMENT_AMOUNT") + ":";
        AddString(_tag_name, _tag_value);
      }
      // Only Amount is printed, converted to Currency and formatted by its ToString; InitialAmount
      // and FinalAmount are not used here.
      var v = (Currency)DepositVoucher.Amount;
      AddString("VOUCHER_INCREMENT", v.ToString());

      SetParameterValue("@SHOW_SIGNATUREBOX", DepositVoucher.ShowSignature);
    }
  }
}
