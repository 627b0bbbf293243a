/*
 * Thin business layer over AutoPrintCashOutReportDAO. Each call runs the DAO statement inside the
 * caller's SqlTransaction and passes its Boolean back unchanged, so commit or rollback stays with
 * the caller.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using WELVOLIA.Common.AutoPrint.DAO;
using WELVOLIA.Common.AutoPrint.Entities;

namespace WELVOLIA.Common.AutoPrint.BusinessLogic
{
  // Records each generated cash out receipt in the auto print report and marks it printed.
  public class AutoPrintCashOutReportBL
  {
    private AutoPrintCashOutReportDAO m_cash_out_report_dao;

    /// <summary>
    /// Created on first use and then reused for the life of this BL instance, so both methods share
    /// one DAO object.
    /// </summary>
    private AutoPrintCashOutReportDAO CashOutReportDAO
    {
      get
      {
        if (m_cash_out_report_dao == null)
        {
          m_cash_out_report_dao = new AutoPrintCashOutReportDAO();
        }

        return m_cash_out_report_dao;
      }
    }

    /// <summary>
    /// Insert the report row before calling UpdatePrintStatus. The update finds the row by
    /// VoucherId, and with no matching row it returns false.
    /// </summary>
    public Boolean InsertCashOutReport(eCashOutReceiptData CashData, Int64 VoucherId, Int64 PlaySessionId, AutoPrintConfig.AutoPrintStatus Status, SqlTransaction SqlTrx)
    {
      return CashOutReportDAO.InsertCashOutReport(CashData, VoucherId, PlaySessionId, Status, SqlTrx);
    } // InsertCashOutReport

    public Boolean UpdatePrintStatus(Int64 VoucherId, AutoPrintConfig.AutoPrintStatus Status, SqlTransaction SqlTrx)
    {
      return CashOutReportDAO.UpdatePrintStatus(VoucherId, Status, SqlTrx);
    } // UpdatePrintStatus
  } // AutoPrintCashOutReportBL
}
