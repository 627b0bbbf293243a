/*
 * Builds the printed voucher for a safe-keeping deposit or withdrawal. All the work happens in the
 * constructor, which reads a plain input object. It loads the template and fills its placeholders
 * with localized labels, the holder line, the operation title, the amount and the current balance.
 * It then passes session, user and title to the cage general-data loader. Last, it sets the user,
 * amount and machine name as CV_ values.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data.SqlClient;

  public class VoucherSafeKeepingFillInFillOut : Voucher
  {
    /// <summary>
    /// Input carrier only; it holds no logic, and the constructor reads each field once.
    /// </summary>
    public class VoucherSafeKeepingFillInFillOutInputParams 
    {

      public string CageSession;
      public string GuiUser;
      public Int64 HolderId;
      public string HolderName;

      public OperationCode TypeFillInOutOperation;

      public Currency AmountFillInOut;
      public Currency CurrentBalance;

      public Int64 OperationId;
    }

    public VoucherSafeKeepingFillInFillOut(PrintMode Mode, VoucherSafeKeepingFillInFillOutInputParams InputParams, SqlTransaction SQLTransaction)
      : base(Mode,SQLTransaction)
    {
      String _title;
      String[] _input = new String[4];

      LoadVoucher("VoucherSafeKeepingFillInFillOut");

      AddString("STR_VOUCHER_SAFE_KEEPING_TITLE", Resource.String("STR_SAFE_KEEPING_TITLE"));

      // Title for the Actual Balance
      AddString("VOUCHER_SAFE_KEEPING_TITLE_BALANCE", Resource.String("STR_SAFE_KEEPING_ACTUAL_BALANCE"));

      // Only deposit and withdrawal codes set a title; any other code leaves it empty, so both the
      // title placeholder and the third cage-data slot print blank.
      _title = "";
      switch (InputParams.TypeFillInOutOperation)
      {
        case OperationCode.SAFE_KEEPING_DEPOSIT:
          _title = Resource.String("STR_SAFE_KEEPING_FILL_IN");
          break;
        case OperationCode.SAFE_KEEPING_WITHDRAW:
          _title = Resource.String("STR_SAFE_KEEPING_FILL_OUT");
          break;
      }
      // HolderName
      AddString("VOUCHER_SAFEKEEPING_HOLDER_ID_NAME", Resource.String("STR_FORMAT_GENERAL_NAME_ACCOUNT") + ": " + InputParams.HolderId + " - " + InputParams.HolderName);            

      // Title for the FILL IN or FILL OUT voucher
      AddString("VOUCHER_SAFE_KEEPING_TITLE_FILL_IN_OUT", _title);

      AddString("VOUCHER_SAFE_KEEPING_AMOUNT_FILL_IN_OUT", InputParams.AmountFillInOut.ToString());

      // AMOUNT OF ACTUAL BALANCE
      AddString("VOUCHER_SAFE_KEEPING_AMOUNT_BALANCE", InputParams.CurrentBalance.ToString());

      // Slot order is session, GUI user, operation title, and a fourth slot left empty.
      _input[0] = InputParams.CageSession;
      _input[1] = InputParams.GuiUser;
      _input[2] = _title;
      _input[3] = string.Empty;

      LoadVoucherCageGeneralDataFromGUI(_input);

      // User name
      SetValue("CV_USER_NAME", InputParams.GuiUser);

      // Amount
      SetValue("CV_AMOUNT", InputParams.AmountFillInOut);

      // Cashier name
      SetValue("CV_CASHIER_NAME", Environment.MachineName);

    } // VoucherSafeKeepingFillInFillOut
  }
}
