/*
 * Builds the C2GO block or unblock voucher with the same tags as the activation voucher, except
 * that the title text is chosen by the input's Action.
 */
using System;
using System.Text;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class VoucherC2goBlockChange : WELVOLIA.CommonA.Voucher
  {
    public VoucherC2goBlockChange(VoucherC2goBlock BlockVoucher, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      LoadVoucher("VoucherC2goBlock");

      LoadVoucherGeneralData(true, false);

      LoadVoucherResources(BlockVoucher);
    }

    private void LoadVoucherResources(VoucherC2goBlock BlockVoucher)
    {
      String _tag_name;
      String _tag_value;

      {
        _tag_name = "STR_VOUCHER_BLOCK_TITLE";
        // UNLOCK selects the unblocked-movement text, and any other Action selects the blocked
        // one; IsLock is not consulted. Formatting with an empty argument array leaves plain text
        // unchanged, but it throws FormatException if the resource contains a {0} placeholder.
        _tag_value = String.Format(Resource.String(BlockVoucher.Action == C2GOLockAction.UNLOCK ? "STR_MOVEMENT_TYPE_UNBLOCKED_C2GO" : "STR_MOVEMENT_TYPE_BLOCKED_C2GO")
          , new object[0]);
        AddString(_tag_name, _tag_value);
      }

      {
        _tag_name = "VOUCHER_SIGNATURE";
        _tag_value = Resource.String("STR_VOUCHER_AUTHORIZED_BY_SIGNATURE");
        AddString(_tag_name, _tag_value);
      }

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", BlockVoucher.AccountInfo);

      {
        _tag_name = "STR_C2GO_ACCOUNT";
        _tag_value = GeneralParam.GetString("OpenCloseLoop", "Name");
        AddString(_tag_name, _tag_value);
      }

      AddString("VOUCHER_C2GO_ACCOUNT", BlockVoucher.C2GOAccount);

      SetParameterValue("@SHOW_SIGNATUREBOX", BlockVoucher.ShowSignature);
    }
  }
}
