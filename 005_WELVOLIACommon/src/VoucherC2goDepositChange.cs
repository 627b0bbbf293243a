/*
 * Builds the printed Card2Go deposit voucher. The constructor loads the "VoucherC2goDeposit"
 * template, adds the general data, and then fills the title, signature, account lines and
 * increment amount. Only Amount is printed, and InitialAmount and FinalAmount are not read here.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Text;
  using System.Data.SqlClient;

  public class VoucherC2goDepositChange : Voucher
  {
    public VoucherC2goDepositChange(VoucherC2goDeposit DepositVoucher, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      LoadVoucher("VoucherC2goDeposit");

      LoadVoucherGeneralData(true);

      LoadVoucherResources(DepositVoucher);
    }

    private void LoadVoucherResources(VoucherC2goDeposit DepositVoucher)
    {
      string _name;
      string _value;
      Currency _amount;

      //Title
      _name = "STR_VOUCHER_DEPOSIT_TITLE";
      _value = string.Format(Resource.String(_name), GeneralParam.GetString("OpenCloseLoop", "Name"));
      AddString(_name, _value);

      //Signature
      _name = "VOUCHER_SIGNATURE";
      _value = Resource.String("STR_VOUCHER_AUTHORIZED_BY_SIGNATURE");
      AddString(_name, _value);

      //C2goUserData
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", DepositVoucher.AccountInfo);

      //Increment
      _name = "STR_INCREMENT";
      // A colon is added after the label text because the amount is printed beside it.
      _value = Resource.String("STR_C2GO_INCREMENT_AMOUNT") + ":";
      AddString(_name, _value);

      // The decimal is assigned to a Currency value, so its ToString formatting sets the printed
      // text instead of the plain decimal format.
      _amount = DepositVoucher.Amount;
      AddString("VOUCHER_INCREMENT", _amount.ToString());

      // Show Signature
      SetParameterValue("@SHOW_SIGNATUREBOX", DepositVoucher.ShowSignature);
    }
  }
}
