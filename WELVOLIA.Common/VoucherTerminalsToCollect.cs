/*
 * Four voucher types for a terminal collection. The main voucher carries venue and user, the
 * detail header the terminal count, each detail one terminal's expected and deposit amounts, and
 * the totals voucher the summed amounts. Every constructor loads its own named template and then
 * adds resource labels, mostly ending in a colon, along with the values passed in. The DTO
 * constructors only copy fields from their DTO into the value constructors, so both paths fill the
 * same keys.
 */
using System;
using System.Text;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class VoucherTerminalsToCollectDetail : WELVOLIA.CommonA.Voucher
  {
    public VoucherTerminalsToCollectDetail(String TerminalName, Decimal ExpectedAmount, Decimal DepositAmount)
    {
      // Load Voucher
      LoadVoucher("VoucherTerminalsToCollectDetail");

      // Adds the terminal name, both labels and both amounts; the amounts go through AddCurrency,
      // not AddString.
      LoadVoucherResources(TerminalName, ExpectedAmount, DepositAmount);
    }

    /// <summary>
    /// The template with its two labels filled; TerminalsToCollect fills the terminal name and the
    /// two amounts of each terminal on a copy of this HTML.
    /// </summary>
    public VoucherTerminalsToCollectDetail()
    {
      LoadVoucher("VoucherTerminalsToCollectDetail");

      // Uses the same keys and resources as LoadVoucherResources below, so a change to either
      // label has to be made in both places.
      this.AddString("VOUCHER_TITLE_COLLECT_EXPECTED_AMOUNT", Resource.String("STR_VOUCHER_CASHDESK_CLOSE_DIFFERENCE_EXPECTED") + ":");
      this.AddString("VOUCHER_TITLE_COLLECT_DEPOSIT_AMOUNT", Resource.String("STR_UC_GAMINGHALL_COLLECTION_GRID_COLLECTIONS_DEPOSIT") + ":");
    }

    private void LoadVoucherResources(String TerminalName, Decimal ExpectedAmount, Decimal DepositAmount)
    {
      this.AddString("VOUCHER_TERMINAL_COLLECT_NAME", TerminalName);

      string _aux_text = Resource.String("STR_VOUCHER_CASHDESK_CLOSE_DIFFERENCE_EXPECTED") + ":";
      this.AddString("VOUCHER_TITLE_COLLECT_EXPECTED_AMOUNT", _aux_text);

      _aux_text = Resource.String("STR_UC_GAMINGHALL_COLLECTION_GRID_COLLECTIONS_DEPOSIT") + ":";
      this.AddString("VOUCHER_TITLE_COLLECT_DEPOSIT_AMOUNT", _aux_text);

      // The Decimal amounts are passed to AddCurrency as received; no rounding or sign check
      // happens here.
      this.AddCurrency("VOUCHER_COLLECT_EXPECTED_AMOUNT", ExpectedAmount);
      this.AddCurrency("VOUCHER_COLLECT_DEPOSIT_AMOUNT", DepositAmount);
    }

  } // VoucherTerminalsToCollectDetail


  public class VoucherTerminalsToCollectDetailHeader : WELVOLIA.CommonA.Voucher
  {
    public VoucherTerminalsToCollectDetailHeader(Int32 TerminalCount)
    {
      // Load Voucher
      LoadVoucher("VoucherTerminalsToCollectDetailHeader");

      LoadVoucherResources(TerminalCount);
    }

    /// <summary>
    /// From the data VoucherTerminalsToCollectDetailHeaderFactory fills: the terminal count.
    /// </summary>
    public VoucherTerminalsToCollectDetailHeader(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherTerminalsToCollectDetailHeaderDto VoucherInformation)
      : this(VoucherInformation.TerminalCount)
    {
    }

    private void LoadVoucherResources(Int32 TerminalCount)
    {
      // Example: with TerminalCount 7 the value is the STR_UC_GAMINGHALL_TERMINALS text followed
      // by " (7)", and it is stored under the key STR_VOUCHER_TERMINAL_ID.
      string _aux_text = Resource.String("STR_UC_GAMINGHALL_TERMINALS") + " (" + TerminalCount + ")";
      this.AddString("STR_VOUCHER_TERMINAL_ID", _aux_text);

      // No colon is appended to this column label, unlike most labels in these vouchers.
      _aux_text = Resource.String("STR_FRM_GAMING_HALL_KIOSKS_LASTMOVEMENTS_DATAGRID_AMOUNT");
      this.AddString("STR_LBL_COLLECT", _aux_text);
    }
  } //VoucherTerminalsToCollectDetailHeader

  public class VoucherTerminalsToCollectTotalAmount : WELVOLIA.CommonA.Voucher
  {
    public VoucherTerminalsToCollectTotalAmount(Decimal TotalAmount, Decimal TotalToExpectedAmount, Decimal TotalToDepositAmount)
    {
      // Load Voucher
      LoadVoucher("VoucherTerminalsToCollectTotalAmount");

      LoadVoucherResources(TotalAmount, TotalToExpectedAmount, TotalToDepositAmount);
    }

    /// <summary>
    /// From the data VoucherTerminalsToCollectTotalAmountFactory fills: the three totals.
    /// </summary>
    public VoucherTerminalsToCollectTotalAmount(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherTerminalsToCollectTotalAmountDto VoucherInformation)
      : this(VoucherInformation.TotalAmount, VoucherInformation.TotalToExpectedAmount, VoucherInformation.TotalToDepositAmount)
    {
    }

    private void LoadVoucherResources(Decimal TotalAmount, Decimal TotalToExpectedAmount, Decimal TotalToDepositAmount)
    {
      string _aux_text = Resource.String("STR_VOUCHER_GAMING_HALL_TOTAL_EXPECTED") + ":";
      this.AddString("VOUCHER_TITLE_EXPECTED_AMOUNT", _aux_text);

      _aux_text = Resource.String("STR_VOUCHER_GAMING_HALL_TOTAL_DEPOSIT") + ":";
      this.AddString("VOUCHER_TITLE_DEPOSIT_AMOUNT", _aux_text);

      // The expected and deposit totals each go under the title added just before them.
      this.AddCurrency("VOUCHER_COLLECT_TOTAL_EXPECTED_AMOUNT", TotalToExpectedAmount);
      this.AddCurrency("VOUCHER_COLLECT_TOTAL_DEPOSIT_AMOUNT", TotalToDepositAmount);

      // TotalAmount is added last, under the collect-expected label, as a separate value from the
      // two totals above.
      _aux_text = Resource.String("STR_VOUCHER_GAMING_HALL_COLLECT_EXPECTED") + ":";
      this.AddString("STR_LBL_TOTAL_COLLECT", _aux_text);
      this.AddCurrency("STR_VOUCHER_COLLECT_TOTAL_AMOUNT", TotalAmount);
    }
  } //VoucherTerminalsToCollectTotalAmount

  public class VoucherTerminalsToCollect : WELVOLIA.CommonA.Voucher
  {
    #region CONSTRUCTOR

    /// <summary>
    /// Create a new voucher, expecting terminal collection amount
    /// </summary>
    /// <param name="VoucherType">Voucher Type: View  Print</param>
    /// <param name="UserName">Username</param>
    /// <param name="Mode">Voucher mode</param>
    public VoucherTerminalsToCollect(CashierVoucherType VoucherType, String UserName, String VenueName, PrintMode Mode)
    {
      // No base constructor is named, so the base class's parameterless constructor runs before
      // this call.
      InitializeVoucher(UserName, VenueName);
    }

    /// <summary>
    /// From the data VoucherTerminalsToCollectFactory fills: voucher type, user, venue and mode.
    /// </summary>
    public VoucherTerminalsToCollect(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherTerminalsToCollectDto VoucherInformation)
      : this(VoucherInformation.CashierVoucherType, VoucherInformation.UserName, VoucherInformation.VenueName, VoucherInformation.Mode)
    {
    }

    #endregion //CONSTRUCTOR

    #region PRIVATE

    /// <summary>
    /// Initialize voucher
    /// </summary>
    private void InitializeVoucher(String UserName, String VenueName)
    {
      // The template is loaded first, then the labels and values, then the header and footer, and
      // finally the general data.
      LoadVoucher("VoucherTerminalsToCollect");
      LoadVoucherResources(UserName, VenueName);

      // The header is read with GeneralParam.Value, while the footer uses GetString with an empty
      // default; the second footer argument is always empty.
      LoadHeader(GeneralParam.Value("Cashier.Voucher", "Header"));
      LoadFooter(GeneralParam.GetString("Cashier.Voucher", "Footer", ""), "");

      LoadVoucherGeneralData(true, false);

    } // InitializeVoucher

    /// <summary>
    /// Load all voucher resources
    /// </summary>
    private void LoadVoucherResources(String UserName, String VenueName)
    {
      string _aux_text = "";

      // Venue Name
      _aux_text = Resource.String("STR_GAMING_HALL_VENUE") + ":";
      this.AddString("VOUCHER_HEADER_TITLE_VENUE_NAME", _aux_text);

      _aux_text = Resource.String("STR_FRM_GAMING_HALL_LASTREFILL_DATAGRID_USERNAME") + ":";
      this.AddString("VOUCHER_TITLE_USER_NAME", _aux_text);

      // Venue Values
      this.AddString("VOUCHER_HEADER_VENUE_NAME", VenueName);
      // Venue and user are added as passed in, while their titles come from resources.
      this.AddString("VOUCHER_USER_NAME", UserName);

      _aux_text = Resource.String("STR_VOUCHER_GAMING_HALL_EGM_COLLECT_EXPECTED");
      // ToUpper without arguments uses the current culture, so the title's casing depends on the
      // culture of the running thread.
      _aux_text = _aux_text.ToUpper();
      this.AddString("STR_TERMINAL_COLLECT_TITLE", _aux_text);
    } // LoadVoucherResources


    #endregion //PRIVATE
  }
}
