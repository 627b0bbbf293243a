/*
 * Holds the amounts of one play-session cash-out (bill-in, taxes, refund, prize, payout) and
 * writes them as a single row of PLAY_SESSION_CASHOUT. Save runs inside the caller's open
 * transaction, so committing or rolling back the row is left to the caller. Properties map to
 * columns one to one, though some names differ: ServiceChargeTax goes to PSC_RCS_TAX, TotalToPay
 * to PSC_TOTAL_PAY and TeoricalTax to PSC_THEORICAL_TAX.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.MexicoRoute
{
  public class PlaySessionCashOut
  {
    public Int64    PlaySessionId { get; set; }
    /// <summary>
    /// A value of 0 means no ticket; Save stores it as NULL rather than 0.
    /// </summary>
    public Int64    TicketId { get; set; }
    public Double   BillInGross { get; set; }
    public Double   CashInTax { get; set; }
    public Double   Refund { get; set; }
    public Double   Prize { get; set; }
    public Double   CashOut { get; set; }
    public Double   FederalTax { get; set; }
    public Double   StateTax { get; set; }
    public Double   MunicipalTax { get; set; }
    /// <summary>
    /// Written to the PSC_RCS_TAX column.
    /// </summary>
    public Double   ServiceChargeTax { get; set; }
    public Double   TotalToPay { get; set; }
    /// <summary>
    /// Written to PSC_THEORICAL_TAX.
    /// </summary>
    public Double   TeoricalTax { get; set; }

    /// <summary>
    /// Inserts this object as one row using Trx's connection. Returns true only when the insert
    /// reports at least one affected row. Nothing is committed here.
    /// </summary>
    public Boolean Save (SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();

        // Columns and parameters are listed in the same order, so adding a field means adding it
        // to both lists and binding a parameter below.
        _sb.AppendLine(" INSERT INTO   PLAY_SESSION_CASHOUT     ");
        _sb.AppendLine("             ( PSC_PLAY_SESSION_ID      ");
        _sb.AppendLine("             , PSC_TICKET_ID            ");
        _sb.AppendLine("             , PSC_BILLIN_GROSS         ");
        _sb.AppendLine("             , PSC_CASHIN_TAX						");
        _sb.AppendLine("             , PSC_REFUND								");
        _sb.AppendLine("             , PSC_PRIZE								");
        _sb.AppendLine("             , PSC_CASHOUT              ");
        _sb.AppendLine("             , PSC_FEDERAL_TAX					");
        _sb.AppendLine("             , PSC_STATE_TAX						");
        _sb.AppendLine("             , PSC_MUNICIPAL_TAX				");
        _sb.AppendLine("             , PSC_RCS_TAX							");
        _sb.AppendLine("             , PSC_TOTAL_PAY						");
        _sb.AppendLine("             , PSC_THEORICAL_TAX				");
        _sb.AppendLine("             )                          ");
        _sb.AppendLine("      VALUES (  @pPlaySession           ");
        _sb.AppendLine("              , @pTicketId              ");
        _sb.AppendLine("              , @pBillInGross           ");
        _sb.AppendLine("              , @pCashInTax             ");
        _sb.AppendLine("              , @pRefund                ");
        _sb.AppendLine("              , @pPrize                 ");
        _sb.AppendLine("              , @pCashOut               ");
        _sb.AppendLine("              , @pFederalTax            ");
        _sb.AppendLine("              , @pStateTax              ");
        _sb.AppendLine("              , @pMunicipalTax          ");
        _sb.AppendLine("              , @pRcsTax                ");
        _sb.AppendLine("              , @pTotalpay              ");
        _sb.AppendLine("              , @pTheoricalTax          ");
        _sb.AppendLine("             )                          ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pPlaySession", SqlDbType.BigInt).Value = this.PlaySessionId;
          // The cast to Object lets both branches of the conditional share one type, so a zero id
          // becomes DBNull and any other id is stored as given.
          _sql_cmd.Parameters.Add("@pTicketId", SqlDbType.BigInt).Value = this.TicketId == 0 ? DBNull.Value : (Object)this.TicketId;
          // The Double amounts are sent as SQL Money, which keeps four decimal places.
          _sql_cmd.Parameters.Add("@pBillInGross", SqlDbType.Money).Value = this.BillInGross;
          _sql_cmd.Parameters.Add("@pCashInTax", SqlDbType.Money).Value = this.CashInTax;
          _sql_cmd.Parameters.Add("@pRefund", SqlDbType.Money).Value = this.Refund;
          _sql_cmd.Parameters.Add("@pPrize", SqlDbType.Money).Value = this.Prize;
          _sql_cmd.Parameters.Add("@pCashOut", SqlDbType.Money).Value = this.CashOut;
          _sql_cmd.Parameters.Add("@pFederalTax", SqlDbType.Money).Value = this.FederalTax;
          _sql_cmd.Parameters.Add("@pStateTax", SqlDbType.Money).Value = this.StateTax;
          _sql_cmd.Parameters.Add("@pMunicipalTax", SqlDbType.Money).Value = this.MunicipalTax;
          _sql_cmd.Parameters.Add("@pRcsTax", SqlDbType.Money).Value = this.ServiceChargeTax;
          _sql_cmd.Parameters.Add("@pTotalpay", SqlDbType.Money).Value = this.TotalToPay;
          _sql_cmd.Parameters.Add("@pTheoricalTax",SqlDbType.Money).Value = this.TeoricalTax;
          
          if (_sql_cmd.ExecuteNonQuery() > 0)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        // Any failure, including a null Trx or a constraint violation, is logged and the method
        // returns false instead of throwing.
        Log.Exception(_ex);
      }
      return false;
    }
  }
}
