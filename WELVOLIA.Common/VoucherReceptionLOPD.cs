/*
 * Builds a reception agreement voucher from the "VoucherReceptionLOPD" template. It fills in the
 * reception title, the account lines and four agreement texts read from the Reception general
 * parameters. The constructor loads the template, stores the account id, fills the resources, then
 * loads the footer and the general data. Unlike the reception voucher, it adds no amounts and no
 * barcode.
 */
using System;
using System.Text;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class VoucherReceptionLOPD : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Convenience overload that delegates with an operation id of 0.
    /// </summary>
    public VoucherReceptionLOPD(String[] VoucherAccountInfo,
                            CashierVoucherType VoucherType,
                            Int64 AccountId,
                            PrintMode Mode,
                            SqlTransaction SQLTransaction)
       : this(0, VoucherAccountInfo, VoucherType, AccountId, Mode, SQLTransaction)
    { }
    public VoucherReceptionLOPD(Int64 OperationId,
                            String[] VoucherAccountInfo,
                            CashierVoucherType VoucherType,
                            Int64 AccountId,
                            PrintMode Mode,
                            SqlTransaction SQLTransaction)
      : base(OperationId, Mode, VoucherType, SQLTransaction)
    {
      this.InitializeVoucher(VoucherAccountInfo, AccountId);
    }

    #region private methods

    private void InitializeVoucher(String[] VoucherAccountInfo, Int64 AccountId)
    {
      // The template is loaded before any value is set on it.
      this.LoadVoucher("VoucherReceptionLOPD");

      this.SetValue("CV_ACCOUNT_ID", AccountId);

      LoadVoucherResources(VoucherAccountInfo);

      // Here the cashier footer parameter is the first LoadFooter argument and the second is
      // empty, the reverse of the reception voucher.
      this.LoadFooter( GeneralParam.GetString("Cashier.Voucher", "Footer"), "");

      this.LoadVoucherGeneralData(true);

    } // InitializeVoucher

    private void LoadVoucherResources(String[] VoucherAccountInfo)
    {
      String _str;
      String _currency_national;

      _currency_national = CurrencyExchange.GetNationalCurrency();

      _str = Resource.String("STR_VOUCHER_RECEPTION_TITLE");
      AddString("STR_VOUCHER_RECEPTION_TITLE", _str);

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      // Each agreement paragraph comes straight from its own general parameter, Agreement.Text1 to
      // Agreement.Text4, one per placeholder.
      SetParameterValue("@VOUCHER_LOPD_DESCRIPTION1", GeneralParam.GetString("Reception", "Agreement.Text1"));
      SetParameterValue("@VOUCHER_LOPD_DESCRIPTION2", GeneralParam.GetString("Reception", "Agreement.Text2"));
      SetParameterValue("@VOUCHER_LOPD_DESCRIPTION3", GeneralParam.GetString("Reception", "Agreement.Text3"));
      SetParameterValue("@VOUCHER_LOPD_DESCRIPTION4", GeneralParam.GetString("Reception", "Agreement.Text4"));
    } // LoadVoucherResources

    #endregion

  }
}
