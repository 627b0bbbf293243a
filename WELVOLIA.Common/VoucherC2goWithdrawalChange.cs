/*
 * Builds the C2GO withdrawal voucher the same way as the deposit voucher, but with the
 * VoucherC2goWithdrawal voucher name and decrease tags in place of the increment tags.
 */
using System;
using System.Text;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class VoucherC2goWithdrawalChange : WELVOLIA.CommonA.Voucher
  {
    public VoucherC2goWithdrawalChange(VoucherC2goWithdrawal VoucherC2goWithdrawal, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      LoadVoucher("VoucherC2goWithdrawal");

      LoadVoucherGeneralData(true, false);

      LoadVoucherResources(VoucherC2goWithdrawal);
    }

    /// <summary>
    /// The parameter shares its name with its type, so VoucherC2goWithdrawal.Amount and the other
    /// member accesses below read the passed instance.
    /// </summary>
    private void LoadVoucherResources(VoucherC2goWithdrawal VoucherC2goWithdrawal)
    {
      {
        String _tag_name = "STR_VOUCHER_WITHDRAWAL_TITLE";
        String _tag_value = String.Format(Resource.String(_tag_name), GeneralParam.GetString("OpenCloseLoop", "Name"));
        AddString(_tag_name, _tag_value);
      }

      {
        String _tag_name = "VOUCHER_SIGNATURE";
        String _tag_value = Resource.String("STR_VOUCHER_AUTHORIZED_BY_SIGNATURE");
        AddString(_tag_name, _tag_value);
      }

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherC2goWithdrawal.AccountInfo);

      {
        String _tag_name = "STR_DECREASE";
        String _tag_value = Resource.String("STR_DECREASE_AMOUNT") + ":";
        AddString(_tag_name, _tag_value);
      }

      // Only Amount is printed, as a Currency string under VOUCHER_DECREASE; the initial and final
      // amounts are not shown.
      var v = (Currency)VoucherC2goWithdrawal.Amount;
      AddString("VOUCHER_DECREASE", v.ToString());

      SetParameterValue("@SHOW_SIGNATUREBOX", VoucherC2goWithdrawal.ShowSignature);
    }
  }
}
