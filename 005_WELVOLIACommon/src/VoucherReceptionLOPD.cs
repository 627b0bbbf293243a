/*
 * Builds a reception voucher that prints the account information and four agreement texts taken
 * from the Reception general parameters. The constructor only calls InitializeVoucher, which loads
 * the template, sets the account, fills the texts, adds the footer and loads the general data, in
 * that order.
 */
namespace WELVOLIA.Common
{
    using System;
    using System.Data;
    using System.Text;
    using System.Data.SqlTypes;
    using System.Data.SqlClient;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Web;
    
    public class VoucherReceptionLOPD : Voucher
    {
        #region " Constructor "

        public VoucherReceptionLOPD(String[] VoucherAccountInfo, // Voucher data
                                         CashierVoucherType VoucherType,
                                         Int64 AccountId,
                                         PrintMode Mode,                  // Printing mode: Header weights, information fields
                                         SqlTransaction SQLTransaction)   // DB Transaction
            : base(Mode, VoucherType, SQLTransaction)
        {

            InitializeVoucher(VoucherAccountInfo, AccountId);

        } // VoucherReceptionLOPD

        #endregion

        #region " Private "

        private void InitializeVoucher(String[] VoucherAccountInfo, // Voucher data
                                                       Int64 AccountId)
        {
            // The template is loaded before the account id and the texts are set.
            LoadVoucher("VoucherReceptionLOPD");

            // Account Id
            SetValue("CV_ACCOUNT_ID", AccountId);

            LoadVoucherResources(VoucherAccountInfo);
            // Here the configured footer goes in the first argument and the second is empty, the
            // reverse of VoucherReception.
            LoadFooter(GeneralParam.GetString("Cashier.Voucher","Footer"), string.Empty);

            LoadVoucherGeneralData(true);

        } // InitializeVoucher

        private void LoadVoucherResources(String[] VoucherAccountInfo)
        {
            String _aux_string = "";
            String _national_currency;

            _national_currency = CurrencyExchange.GetNationalCurrency();

            // Title: BALANCEAMENTO/COMANDA 102030
            _aux_string = Resource.String("STR_VOUCHER_RECEPTION_TITLE");
            AddString("STR_VOUCHER_RECEPTION_TITLE", _aux_string);

            // Player Information
            AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

            // The four agreement texts come from the Reception parameters Agreement.Text1 to
            // Agreement.Text4 and are set as they are, without HTML encoding.
            SetParameterValue("@VOUCHER_LOPD_DESCRIPTION1", GeneralParam.GetString("Reception","Agreement.Text1"));
            SetParameterValue("@VOUCHER_LOPD_DESCRIPTION2", GeneralParam.GetString("Reception", "Agreement.Text2"));
            SetParameterValue("@VOUCHER_LOPD_DESCRIPTION3", GeneralParam.GetString("Reception", "Agreement.Text3"));
            SetParameterValue("@VOUCHER_LOPD_DESCRIPTION4", GeneralParam.GetString("Reception", "Agreement.Text4"));

        } // LoadVoucherResources

        #endregion

    }
}
