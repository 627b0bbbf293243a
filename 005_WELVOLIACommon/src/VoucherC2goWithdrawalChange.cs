/*
 * Builds the printed Card2Go withdrawal voucher. The constructor loads the "VoucherC2goWithdrawal"
 * template, adds the general data, and then fills the title, signature, account lines and decrease
 * amount. Only Amount is printed, and InitialAmount and FinalAmount are not read here.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Text;
  using System.Data.SqlClient;

  public class VoucherC2goWithdrawalChange : Voucher
  {
    public VoucherC2goWithdrawalChange(VoucherC2goWithdrawal VoucherC2goWithdrawal, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      LoadVoucher("VoucherC2goWithdrawal");

      LoadVoucherGeneralData(true);

      LoadVoucherResources(VoucherC2goWithdrawal);
    }

    private void LoadVoucherResources(VoucherC2goWithdrawal VoucherC2goWithdrawal)
    {
      string _name;
      string _value;
      Currency _amount;

      //Title
      _name = "STR_VOUCHER_WITHDRAWAL_TITLE";
      _value = string.Format(Resource.String(_name), GeneralParam.GetString("OpenCloseLoop", "Name"));
      AddString(_name, _value);

      //Signature
      _name = "VOUCHER_SIGNATURE";
      _value = Resource.String("STR_VOUCHER_AUTHORIZED_BY_SIGNATURE");
      AddString(_name, _value);

      //C2goUserData
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherC2goWithdrawal.AccountInfo);

      //Decrease
      _name = "STR_DECREASE";
      // A colon is added after the label text because the amount is printed beside it.
      _value = Resource.String("STR_DECREASE_AMOUNT") + ":";
      AddString(_name, _value);

      // The decimal is assigned to a Currency value, so its ToString formatting sets the printed
      // text instead of the plain decimal format.
      _amount = VoucherC2goWithdrawal.Amount;
      AddString("VOUCHER_DECREASE", _amount.ToString());

      // Show Signature
      SetParameterValue("@SHOW_SIGNATUREBOX", VoucherC2goWithdrawal.ShowSignature);
    }
  }
}
