/*
 * Builds the printed Card2Go block or unblock voucher. The constructor loads the
 * "VoucherC2goBlock" template, adds the general data, and then fills the strings from the block
 * object. Only Action affects the title, and the IsLock and Message properties are not read here.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Text;
  using System.Data.SqlClient;

  public class VoucherC2goBlockChange : Voucher
  {
    public VoucherC2goBlockChange(VoucherC2goBlock BlockVoucher, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      LoadVoucher("VoucherC2goBlock");

      LoadVoucherGeneralData(true);

      LoadVoucherResources(BlockVoucher);
    }

    private void LoadVoucherResources(VoucherC2goBlock BlockVoucher)
    {
      string _name;
      string _value;

      
      //Title
      _name = "STR_VOUCHER_BLOCK_TITLE";
      // Action UNLOCK selects the unblocked text, and every other action value selects the blocked
      // text. The format call has no arguments, so the resource text is used as it is.
      _value = string.Format(Resource.String(BlockVoucher.Action == C2GOLockAction.UNLOCK ? "STR_MOVEMENT_TYPE_UNBLOCKED_C2GO" : "STR_MOVEMENT_TYPE_BLOCKED_C2GO"));
      AddString(_name, _value);

      //Signature
      _name = "VOUCHER_SIGNATURE";
      _value = Resource.String("STR_VOUCHER_AUTHORIZED_BY_SIGNATURE");
      AddString(_name, _value);

      //C2goUserData
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", BlockVoucher.AccountInfo);

      //C2GO data
      _name = "STR_C2GO_ACCOUNT";
      // The account label shows the OpenCloseLoop Name parameter.
      _value = GeneralParam.GetString("OpenCloseLoop", "Name");
      AddString(_name, _value);

      AddString("VOUCHER_C2GO_ACCOUNT", BlockVoucher.C2GOAccount);

      // Show Signature
      SetParameterValue("@SHOW_SIGNATUREBOX", BlockVoucher.ShowSignature);
    }
  }
}
