/*
 * Builds the C2GO activation voucher. The constructor loads the VoucherC2goActivation voucher and
 * its general data, then fills the title, the signature label, the account info lines, the C2GO
 * account name and account, and the signature-box parameter from the ActivateVoucher input.
 */
using System;
using System.Text;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class VoucherC2goActivationChange : WELVOLIA.CommonA.Voucher
  {
    public VoucherC2goActivationChange(VoucherC2goActivation ActivateVoucher, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      LoadVoucher("VoucherC2goActivation");

      LoadVoucherGeneralData(true, false);

      LoadVoucherResources(ActivateVoucher);
    }

    private void LoadVoucherResources(VoucherC2goActivation ActivateVoucher)
    {
      String _tag_name;
      String _tag_value;

      {
        _tag_name = "STR_VOUCHER_ACTIVATION_TITLE";
        // The title resource is a format string that receives the configured OpenCloseLoop name;
        // the extra argument is ignored when the resource has no placeholder.
        _tag_value = String.Format(Resource.String(_tag_name), GeneralParam.GetString("OpenCloseLoop", "Name"));
        AddString(_tag_name, _tag_value);
      }

      {
        _tag_name = "VOUCHER_SIGNATURE";
        _tag_value = Resource.String("STR_VOUCHER_AUTHORIZED_BY_SIGNATURE");
        AddString(_tag_name, _tag_value);
      }

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", ActivateVoucher.AccountInfo);

      {
        _tag_name = "STR_C2GO_ACCOUNT";
        _tag_value = GeneralParam.GetString("OpenCloseLoop", "Name");
        AddString(_tag_name, _tag_value);
      }

      AddString("VOUCHER_C2GO_ACCOUNT", ActivateVoucher.C2GOAccount);

      SetParameterValue("@SHOW_SIGNATUREBOX", ActivateVoucher.ShowSignature);
    }
  }
}
