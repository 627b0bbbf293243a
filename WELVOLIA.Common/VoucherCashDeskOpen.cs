//------------------------------------------------------------------------------
// 
//   MODULE NAME: VoucherCashDeskOpen.cs
// 
//   DESCRIPTION: Class to create a cashier voucher of type "Cash Desk Open".
// 
// CREATION DATE: 03-AUG-2007
// 
//------------------------------------------------------------------------------

using System;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Enums;


namespace WELVOLIA.Common
{
  public partial class VoucherCashDeskOpen : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Delegates with OperationId 0.
    /// </summary>
    public VoucherCashDeskOpen(CASHIER_MOVEMENT MovementType, PrintMode Mode, SqlTransaction SQLTransaction)
      : this(0, MovementType, Mode, SQLTransaction)
    { }

    /// <summary>
    /// Calls the base constructor without a CashierVoucherType argument, unlike the two
    /// constructors below that take one.
    /// </summary>
    public VoucherCashDeskOpen(Int64 OperationId, CASHIER_MOVEMENT MovementType, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, SQLTransaction)
    {
      InitializeVoucher(MovementType);
    }

    /// <summary>
    /// Delegates with OperationId 0 and passes the given voucher type on to the base constructor.
    /// </summary>
    public VoucherCashDeskOpen(CASHIER_MOVEMENT MovementType, CashierVoucherType VoucherType, PrintMode Mode, SqlTransaction SQLTransaction)
      : this(0, MovementType, VoucherType, Mode, SQLTransaction)
    {
      InitializeVoucher(MovementType);
    }

    public VoucherCashDeskOpen(Int64 OperationId, CASHIER_MOVEMENT MovementType, CashierVoucherType VoucherType, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, VoucherType, SQLTransaction)
    {
      InitializeVoucher(MovementType);
    }

    //Initialize Voucher
    private void InitializeVoucher(CASHIER_MOVEMENT MovementType)
    {
      // Load Voucher Skeleton
      LoadVoucher("VoucherCashDeskOpen");

      // Load Resource
      LoadVoucherResources(MovementType);

      // Load General Payment Data
      LoadVoucherGeneralData(true, false);
    }


    //LoadVoucherResources: Load the resources
    private void LoadVoucherResources(CASHIER_MOVEMENT MovementType)
    {

      String _str_value;

      _str_value = "";
      // Only FILLER_IN changes the title; every other movement type gets the cash desk open title.
      switch (MovementType)
      {
        case CASHIER_MOVEMENT.FILLER_IN:
          // A fill-in by the gaming table system user gets the gaming table fill-in title instead
          // of the cash desk one.
          if (IsUserGamingTable())
          {
            _str_value = Resource.String("STR_VOUCHER_GAMING_TABLE_FILL_IN_TITLE");
          }
          else
          {
            _str_value = Resource.String("STR_VOUCHER_CASH_DESK_FILL_IN_TITLE");
          }
          break;

        default:
          _str_value = Resource.String("STR_VOUCHER_CASH_DESK_OPEN_TITLE");
          break;
      }
      // Whichever title was chosen goes into the same STR_VOUCHER_CASH_DESK_OPEN_TITLE
      // placeholder.
      this.AddString("STR_VOUCHER_CASH_DESK_OPEN_TITLE", _str_value);

      // Each label below is its resource string with a colon appended.
      _str_value = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      this.AddString("STR_VOUCHER_SITE_ID", _str_value);

      _str_value = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_USERNAME", _str_value);

      _str_value = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      this.AddString("STR_VOUCHER_AUTHORIZED_BY", _str_value);

      _str_value = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_ID", _str_value);

      _str_value = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      this.AddString("STR_VOUCHER_VOUCHER_ID", _str_value);

    } //LoadVoucherResources


    //------------------------------------------------------------------------------
    // PURPOSE: Check if loged user is a gaming table.
    //
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT: 
    //
    // RETURNS:
    //      - Boolean: True: is a gaming table, False: is not a gaming table
    //
    private Boolean IsUserGamingTable()
    {
      // Finds the system user of type SYS_GAMING_TABLE within this voucher's transaction and
      // compares its id with the current cashier user id.
      Int32 _user_id;
      String _user_name;

      // Set Cashier Terminal Resources
      if (!Cashier.GetSystemUser(GU_USER_TYPE.SYS_GAMING_TABLE, this.SqlTrx, out _user_id, out _user_name))
      {
        // When the lookup fails, the comparison is made against id 0.
        _user_id = 0;
        _user_name = String.Empty;
      }

      // Is system user
      return (CommonCashierInformation.UserId == _user_id);
    } // IsUserGamingTable
 
 
  } // VoucherCashDeskOpen
}
