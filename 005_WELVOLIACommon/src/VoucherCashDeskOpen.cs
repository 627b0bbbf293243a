/*
 * Builds the voucher printed when a cash desk is opened or receives a fill-in movement. Both
 * constructors forward to the base, then load the template, set the title and field labels, and
 * load general data, in that order. The title depends on the movement type and on whether the
 * current cashier user is the gaming-table system user.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Base for cash desk open voucher
  /// </summary>
  public class VoucherCashDeskOpen : Voucher
  {
    public VoucherCashDeskOpen(CASHIER_MOVEMENT MovementType, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      InitializeVoucher(MovementType);
    }

    public VoucherCashDeskOpen(CASHIER_MOVEMENT MovementType, CashierVoucherType VoucherType, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(Mode, VoucherType, SQLTransaction)
    {
      InitializeVoucher(MovementType);
    }

    private void InitializeVoucher(CASHIER_MOVEMENT MovementType)
    {

      LoadVoucher("VoucherCashDeskOpen");

      LoadVoucherResources(MovementType);

      LoadVoucherGeneralData();

    } //InitializeVoucher

    private void LoadVoucherResources(CASHIER_MOVEMENT MovementType)
    {
      String _str_aux = "";
      int _sys_filler_id;
      String _sys_filler_name;

      // If the system user lookup fails, the id becomes 0, so the FILLER_IN check below matches
      // only a user id of 0.
      if (!Cashier.GetSystemUser(GU_USER_TYPE.SYS_GAMING_TABLE, SqlTrx, out _sys_filler_id, out _sys_filler_name))
      {
        _sys_filler_id = 0;
        _sys_filler_name = string.Empty;
      }

      // A FILLER_IN by the gaming-table system user gets the gaming-table fill-in title, and any
      // other FILLER_IN gets the cash-desk fill-in title. All other movement types get the open
      // title.
      if (MovementType == CASHIER_MOVEMENT.FILLER_IN)
      {
        if (CommonCashierInformation.UserId == _sys_filler_id)
        {
          _str_aux = Resource.String("STR_VOUCHER_GAMING_TABLE_FILL_IN_TITLE");
        }
        else
        {
          _str_aux = Resource.String("STR_VOUCHER_CASH_DESK_FILL_IN_TITLE");
        }
      }
      else
      {
        _str_aux = Resource.String("STR_VOUCHER_CASH_DESK_OPEN_TITLE");
      }
      // Whichever title is chosen always fills the same placeholder.
      this.AddString("STR_VOUCHER_CASH_DESK_OPEN_TITLE", _str_aux);

      // Each label below gets a trailing colon before it is added.
      _str_aux = Resource.String("STR_VOUCHER_SITE_ID") +  ":";
      this.AddString("STR_VOUCHER_SITE_ID", _str_aux);

      _str_aux = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_USERNAME", _str_aux);

      _str_aux = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      this.AddString("STR_VOUCHER_AUTHORIZED_BY", _str_aux);

      _str_aux = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_ID", _str_aux);

      _str_aux = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      this.AddString("STR_VOUCHER_VOUCHER_ID", _str_aux);
    } // LoadVoucherResources

  } //VoucherCashDeskOpen
}
