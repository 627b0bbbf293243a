/*
 * Voucher types for a terminal withdraw-money printout: a main voucher with title, labels and
 * general data, a per-terminal detail line, a detail header and a total line. Each constructor
 * loads its named template with LoadVoucher and then fills placeholders through AddString and
 * AddCurrency, using localized text from Resource.String.
 */
namespace WELVOLIA.CommonA
{
  using System;
  using System.Collections.Generic;
  using System.Data.SqlClient;
  using WELVOLIA.Common;
  using WELVOLIA.Common.GamingHall;

  public partial class VoucherTerminalsWithdrawMoney : Voucher
  {
    /// <summary>
    /// Chains to the full constructor with OperationId 0.
    /// </summary>
    public VoucherTerminalsWithdrawMoney(CashierVoucherType VoucherType
                                        , OperationCode OperationCode
                                        , List<GamingHallTerminalWithdrawMoney> TerminalsToWithdrawMoney
                                        , PrintMode Mode
                                        , SqlTransaction SQLTransaction)
      : this(0, VoucherType, OperationCode, TerminalsToWithdrawMoney, Mode, SQLTransaction)
    {
    }

    public VoucherTerminalsWithdrawMoney(long OperationId
                                        , CashierVoucherType VoucherType
                                        , OperationCode OperationCode
                                        , List<GamingHallTerminalWithdrawMoney> TerminalsToWithdrawMoney
                                        , PrintMode Mode
                                        , SqlTransaction SQLTransaction) : base(OperationId, Mode, VoucherType, OperationCode, SQLTransaction)
    {
      // Runs the template load, resource strings and general data in that fixed order inside the
      // constructor.
      InitializeVoucher(TerminalsToWithdrawMoney);
    }


    private void InitializeVoucher(List<GamingHallTerminalWithdrawMoney> TerminalsToWithdrawMoney)
    {
      // The template is loaded before any of its placeholders are filled.
      LoadVoucher("VoucherTerminalsWithdrawMoney");

      LoadVoucherResources(TerminalsToWithdrawMoney);

      LoadVoucherGeneralData(true, false);
    }

    private void LoadVoucherResources(List<GamingHallTerminalWithdrawMoney> TerminalsToWithdrawMoney)
    {
      String _str_tmp;

      // The title is uppercased; the labels below get a trailing colon, and the signature text is
      // used unchanged.
      _str_tmp = Resource.String("STR_TERMINAL_WITHDRAW_MONEY_TITLE");
      _str_tmp = _str_tmp.ToUpper();
      AddString("STR_TERMINAL_WITHDRAW_MONEY_TITLE", _str_tmp);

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

      AddString("STR_VOUCHER_TERMINALS_SIGNATURE", Resource.String("STR_VOUCHER_TERMINALS_SIGNATURE"));
    }
  }

  public partial class VoucherTerminalsWithdrawMoneyDetail : Voucher
  {
    /// <summary>
    /// Uses the base class's parameterless constructor, so no operation, print mode or transaction
    /// is set here.
    /// </summary>
    public VoucherTerminalsWithdrawMoneyDetail(String TerminalName, Decimal TotalToWithdrawMoney)
    {
      LoadVoucher("VoucherTerminalsWithdrawMoneyDetail");
      LoadVoucherResources(TerminalName, TotalToWithdrawMoney);
    }
    private void LoadVoucherResources(String TerminalName, Decimal TotalToWithdrawMoney)
    {
      AddString("VOUCHER_TERMINAL_WITHDRAW_MONEY_NAME", TerminalName);
      // The amount goes through the Currency conversion so AddCurrency formats it as money.
      AddCurrency("VOUCHER_WITHDRAW_MONEY_AMOUNT", (Currency)TotalToWithdrawMoney);
    }
  } //VoucherTerminalsWithdrawMoneyDetail

  public class VoucherTerminalsWithdrawMoneyDetailHeader : Voucher
  {
    public VoucherTerminalsWithdrawMoneyDetailHeader()
    {
      LoadVoucher("VoucherTerminalsWithdrawMoneyDetailHeader");
      LoadVoucherResources();
    }
    private void LoadVoucherResources()
    {
      String _str_tmp;

      // The terminal-ID placeholder is filled with the EGM-ID text here, unlike the main voucher,
      // which uses the terminal-ID resource for the same key.
      _str_tmp = Resource.String("STR_VOUCHER_EGM_ID");
      AddString("STR_VOUCHER_TERMINAL_ID", _str_tmp);

      _str_tmp = Resource.String("STR_LBL_WITHDRAW_MONEY");
      AddString("STR_LBL_WITHDRAW_MONEY", _str_tmp);
    }
  } //VoucherTerminalsWithdrawMoneyDetailHeader

  public partial class VoucherTerminalsWithdrawMoneyTotalAmount : Voucher
  {
    public VoucherTerminalsWithdrawMoneyTotalAmount(Decimal TotalAmount)
    {
      LoadVoucher("VoucherTerminalsWithdrawMoneyTotalAmount");
      LoadVoucherResources(TotalAmount);
    }
    private void LoadVoucherResources(Decimal TotalAmount)
    {
      String _str_tmp;

      // Label gets a trailing colon; the total is converted to Currency like the per-terminal
      // amounts.
      _str_tmp = Resource.String("STR_LBL_TOTAL_WITHDRAW_MONEY") + ":";
      AddString("STR_LBL_TOTAL_WITHDRAW_MONEY", _str_tmp);

      AddCurrency("STR_VOUCHER_WITHDRAW_MONEY_TOTAL_AMOUNT", (Currency)TotalAmount);
    }
  } //VoucherTerminalsWithdrawMoneyTotalAmount
} //WELVOLIA.CommonA
