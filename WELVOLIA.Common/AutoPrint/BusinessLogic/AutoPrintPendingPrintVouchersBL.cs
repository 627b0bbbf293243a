/*
 * Thin business layer over AutoPrintPendingPrintVouchersDAO for pending-print voucher rows; each
 * method passes its arguments unchanged to the DAO and returns its result.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using WELVOLIA.Common.AutoPrint.DAO;
using WELVOLIA.Common.AutoPrint.Entities;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.AutoPrint.BusinessLogic
{
    public class AutoPrintPendingPrintVouchersBL
    {
        #region Members

        private AutoPrintPendingPrintVouchersDAO m_pending_print_vouchers_dao;

        #endregion

        #region Properties
        /// <summary>
        /// Created on first use and kept for this object's lifetime.
        /// </summary>
        private AutoPrintPendingPrintVouchersDAO PendingPrintVouchersDAO
        {
            get
            {
                if (m_pending_print_vouchers_dao == null)
                {
                    m_pending_print_vouchers_dao = new AutoPrintPendingPrintVouchersDAO();
                }
                return m_pending_print_vouchers_dao;
            }
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// The caller's transaction is passed through, so these reads and writes commit or roll
        /// back with the caller's work; none of these methods commits.
        /// </summary>
        public Boolean GetVouchersToPrint(AutoPrintConfig.VoucherType Type, SqlTransaction SqlTrx, out List<ePendingPrintVoucher> ListPrintVouchers)
        {
            return PendingPrintVouchersDAO.GetVouchersToPrint(Type, SqlTrx, out ListPrintVouchers);
        }

        public Boolean DeleteVouchersToPrint(Int64 VoucherId, AutoPrintConfig.VoucherType Type, SqlTransaction SqlTrx)
        {
            return PendingPrintVouchersDAO.DeleteVouchersToPrint(VoucherId, Type, SqlTrx);
        }

        public Boolean InsertVouchersToPrint(Int64 VoucherId, AutoPrintConfig.VoucherType Type, SqlTransaction SqlTrx)
        {
            return PendingPrintVouchersDAO.InsertVouchersToPrint(VoucherId, Type, SqlTrx);
        }
        #endregion
    }
}
