/*
 * Builds the safe-keeping fill-in or fill-out voucher from a set of input parameters. The
 * constructor loads the template and adds the title and balance labels. It picks the operation
 * text from the operation code, then adds the holder line, the operation amount and the current
 * balance. Finally it loads the cage general data and stores the user, amount and machine name as
 * voucher values.
 */
using System;
using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Generate the VoucherSafeKeepingFillInFillOut
  /// </summary>
  public class VoucherSafeKeepingFillInFillOut : WELVOLIA.CommonA.Voucher
  {
    //------------------------------------------------------------------------------
    /// <summary>
    /// Input parameters of the VoucherSafeKeepingFillInFillOut
    /// </summary>
    public class VoucherSafeKeepingFillInFillOutInputParams
    {
      /// <summary>
      /// Caller-filled values, read once by the constructor. CageSession and GuiUser feed the cage
      /// general data, and GuiUser is also stored as CV_USER_NAME.
      /// </summary>
      public String CageSession;
      public String GuiUser;
      public Int64 HolderId;
      public String HolderName;
      /// <summary>
      /// Only FILLIN_GRANT and FILLOUT_GRANT select an operation text. Any other code leaves the
      /// text empty.
      /// </summary>
      public WELVOLIA.Common.OperationCode TypeFillInOutOperation;
      public Currency AmountFillInOut;
      public Currency CurrentBalance;

      public Int64 OperationId;
    }

    //------------------------------------------------------------------------------
    /// <summary>
    /// VoucherSafeKeepingFillInFillOut
    /// </summary>
    public VoucherSafeKeepingFillInFillOut(PrintMode Mode, VoucherSafeKeepingFillInFillOutInputParams InputParams, System.Data.SqlClient.SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      String[] _arr_cage_info;
      String _operation_txt;

      // Four slots for LoadVoucherCageGeneralDataFromGUI: session, user, operation text and an
      // empty fourth entry.
      _arr_cage_info = new String[4];
      _operation_txt = "";
      this.LoadVoucher("VoucherSafeKeepingFillInFillOut");

      this.AddString("STR_VOUCHER_SAFE_KEEPING_TITLE", Resource.String("STR_SAFE_KEEPING_TITLE"));
      this.AddString("VOUCHER_SAFE_KEEPING_TITLE_BALANCE", Resource.String("STR_SAFE_KEEPING_ACTUAL_BALANCE"));

      // Example: FILLOUT_GRANT selects the STR_SAFE_KEEPING_FILL_OUT resource. That text is used
      // both as the voucher title and as the third cage-info entry.
      switch (InputParams.TypeFillInOutOperation)
      {
        case OperationCode.FILLIN_GRANT:
          _operation_txt = Resource.String("STR_SAFE_KEEPING_FILL_IN");
          break;
        case OperationCode.FILLOUT_GRANT:
          _operation_txt = Resource.String("STR_SAFE_KEEPING_FILL_OUT");
          break;
      }

      // The holder line reads as the account label, a colon, the holder id, " - " and the holder
      // name.
      this.AddString("VOUCHER_SAFEKEEPING_HOLDER_ID_NAME", Resource.String("STR_FORMAT_GENERAL_NAME_ACCOUNT") + ": " + InputParams.HolderId + " - " + InputParams.HolderName);
      this.AddString("VOUCHER_SAFE_KEEPING_TITLE_FILL_IN_OUT", _operation_txt);
      // Amounts are written as text through Currency.ToString here. CV_AMOUNT below stores the
      // Currency value itself.
      this.AddString("VOUCHER_SAFE_KEEPING_AMOUNT_FILL_IN_OUT", InputParams.AmountFillInOut.ToString());
      this.AddString("VOUCHER_SAFE_KEEPING_AMOUNT_BALANCE", InputParams.CurrentBalance.ToString());

      _arr_cage_info[0] = InputParams.CageSession;
      _arr_cage_info[1] = InputParams.GuiUser ;
      _arr_cage_info[2] = _operation_txt;
      _arr_cage_info[3] = "";
      LoadVoucherCageGeneralDataFromGUI(_arr_cage_info);

      this.SetValue("CV_USER_NAME", InputParams.GuiUser);
      this.SetValue("CV_AMOUNT", InputParams.AmountFillInOut);
      // The cashier name recorded is the name of the machine running this code.
      this.SetValue("CV_CASHIER_NAME", Environment.MachineName);
    }

  } // VoucherSafeKeepingFillInFillOut
}
