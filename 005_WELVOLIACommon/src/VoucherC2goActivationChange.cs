/*
 * Builds the printed Card2Go activation voucher. The constructor loads the "VoucherC2goActivation"
 * template, adds the general data, and then fills the template's named strings from the activation
 * object. The order matters because the resource strings are added to the template that was just
 * loaded.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Text;
  using System.Data.SqlClient;

  public class VoucherC2goActivationChange : Voucher
  {
    public VoucherC2goActivationChange(VoucherC2goActivation ActivateVoucher, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      LoadVoucher("VoucherC2goActivation");

      LoadVoucherGeneralData(true);

      LoadVoucherResources(ActivateVoucher);
    }

    private void LoadVoucherResources(VoucherC2goActivation ActivateVoucher)
    {
      string _name;
      string _value;

      //Title
      _name = "STR_VOUCHER_ACTIVATION_TITLE";
      // The resource text acts as a format pattern, and the OpenCloseLoop Name parameter is
      // inserted into its placeholder.
      _value = string.Format(Resource.String(_name), GeneralParam.GetString("OpenCloseLoop", "Name"));
      AddString(_name, _value);

      //Signature
      _name = "VOUCHER_SIGNATURE";
      _value = Resource.String("STR_VOUCHER_AUTHORIZED_BY_SIGNATURE");
      AddString(_name, _value);

      //C2goUserData
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", ActivateVoucher.AccountInfo);

      //CardClub data
      _name = "STR_C2GO_ACCOUNT";
      // The same program name fills the account label, so the title and the label always show the
      // same text.
      _value = GeneralParam.GetString("OpenCloseLoop", "Name");
      AddString(_name, _value);

      AddString("VOUCHER_C2GO_ACCOUNT", ActivateVoucher.C2GOAccount);

      // Show Signature
      SetParameterValue("@SHOW_SIGNATUREBOX", ActivateVoucher.ShowSignature);
    }
  }
}
