/*
 * Builds a cash desk withdrawal voucher. Each constructor passes the operation id, print mode, SQL
 * transaction and, where given, the cashier voucher type to the Voucher base, then runs the same
 * initialization. Initialization loads the voucher by name, adds the header, title and label
 * strings, and finally loads general data. The title depends on whether the current cashier is the
 * system gaming-table user, and a cashier close overrides it.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using WELVOLIA.Common;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using WELVOLIA.CommonA;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  public class VoucherCashDeskWithdrawCard : WELVOLIA.CommonA.Voucher
  {
    #region Constructor

    /// <summary>
    /// Constructor for Cash Desk Withdrawal Voucher
    /// </summary>
    /// <param name="MovementType">Cashier movement type</param>
    /// <param name="Mode">Print mode</param>
    /// <param name="SQLTransaction">SQL Transaction </param>
    public VoucherCashDeskWithdrawCard(CASHIER_MOVEMENT MovementType, PrintMode Mode, SqlTransaction SQLTransaction)
      : this(0, MovementType, Mode, SQLTransaction)
    {
    }

    /// <summary>
    /// The overloads without an operation id call this one with OperationId 0.
    /// </summary>
    public VoucherCashDeskWithdrawCard(Int64 OperationId, CASHIER_MOVEMENT MovementType, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, SQLTransaction)
    {
      InitializeVoucher(MovementType);
    }

    public VoucherCashDeskWithdrawCard(CASHIER_MOVEMENT MovementType, PrintMode Mode, SqlTransaction SQLTransaction, CashierVoucherType CashierVoucherType)
      : this(0, MovementType, Mode, SQLTransaction, CashierVoucherType)
    {
    }

    public VoucherCashDeskWithdrawCard(Int64 OperationId, CASHIER_MOVEMENT MovementType, PrintMode Mode, SqlTransaction SQLTransaction, CashierVoucherType CashierVoucherType)
      : base(OperationId, Mode, CashierVoucherType, SQLTransaction)
    {
      InitializeVoucher(MovementType);
    }

    #endregion // Constructor

    #region Private Functions

    /// <summary>
    /// Initialize voucher
    /// </summary>
    private void InitializeVoucher(CASHIER_MOVEMENT MovementType)
    {
      // Resources are added after the voucher is loaded by name. General data is loaded last and
      // still runs when LoadVoucherResources returns early.
      LoadVoucher("VoucherCashDeskWithdrawCard");
      LoadVoucherResources(MovementType);
      LoadVoucherGeneralData(true, false);
    }

    /// <summary>
    /// Load Voucher Resources, like Header and Footer
    /// </summary>
    private void LoadVoucherResources(CASHIER_MOVEMENT MovementType)
    {
      String _str_movement_name;

      String _str_tmp;
      Int32 _sys_gamingtable_user_id;
      String _sys_gaming_table_user_name;

      // If the system user lookup fails, the id falls back to 0, so the title check below compares
      // the cashier's UserId with 0.
      if (!Cashier.GetSystemUser(GU_USER_TYPE.SYS_GAMING_TABLE, SqlTrx, out _sys_gamingtable_user_id, out _sys_gaming_table_user_name))
      {
        _sys_gamingtable_user_id = 0;
        _sys_gaming_table_user_name = String.Empty;
      }

      TYPE_SPLITS _splits;
      // If the split parameters cannot be read, the method returns before the header, title or any
      // label string is added.
      if (!Split.ReadSplitParameters(out _splits))
      {
        return;
      }
      LoadHeader(_splits.company_a.header);

      // For example, when the cashier is the gaming-table system user, the title is the gaming
      // table fill-out text. Any other user gets the cash desk fill-out text.
      if (CommonCashierInformation.UserId == _sys_gamingtable_user_id)
      {
        _str_movement_name = Resource.String("STR_VOUCHER_GAMING_TABLE_FILL_OUT_TITLE");
      }
      else
      {
        _str_movement_name = Resource.String("STR_VOUCHER_CASH_DESK_FILL_OUT_TITLE");
      }

      // A cashier close replaces either title chosen above.
      if (MovementType == CASHIER_MOVEMENT.CLOSE_CASHIER)
      {
        _str_movement_name = Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_TITLE");
      }

      // Add String value to voucher 
      this.AddString("STR_VOUCHER_CASH_DESK_WITHDRAW_TITLE", _str_movement_name);

      // Each label is its resource text with a colon appended, stored under the same key.
      _str_tmp = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _str_tmp);

      _str_tmp = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _str_tmp);

      _str_tmp = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _str_tmp);
      
      _str_tmp = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _str_tmp);
      
      _str_tmp = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _str_tmp);
    }

    #endregion // Private Functions
  }
}
