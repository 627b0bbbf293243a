// CountR: a redemption kiosk (COUNTR row: CR_COUNTR_ID, CR_NAME, CR_ENABLED, CR_BANK_ID, CR_AREA_ID,
// the columns GamingHallKiosksBL/CountRBusinessLogic name) and the cashier terminal it is bound to
// (CASHIER_TERMINALS.CT_COUNTR_ID); its currency is the one of the terminal of that cashier terminal
// (TERMINALS.TE_ISO_CODE), the national currency when it has none, as Cashier does for terminals; the code
// the kiosk protocol names it by, whether it may create tickets and its payment range (CR_CODE,
// CR_CREATE_TICKET, CR_MIN_PAYMENT, CR_MAX_PAYMENT: a maximum of 0 is no maximum).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.CountR
{
  public class CountR
  {
    #region Properties

    public Int32 Id { get; set; }
    public String Name { get; set; }
    public Boolean Enabled { get; set; }
    public Int32? BankId { get; set; }
    public Int32 AreaId { get; set; }
    public String IsoCode { get; set; }
    public Int32 Code { get; set; }
    public Boolean CreateTicket { get; set; }
    public Decimal MinPayment { get; set; }
    public Decimal MaxPayment { get; set; }

    #endregion

    #region Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: The kiosk of an id (Cage_gui passes TerminalCashierID - COUNTR_ID_OFFSET);
    //          false when there is none.
    //
    public static Boolean DB_GetCountR(Int32 CountRId, out CountR CountR, SqlTransaction SqlTrx)
    {
      return DB_Read(" WHERE   CR_COUNTR_ID = @pId ", CountRId, out CountR, SqlTrx);
    } // DB_GetCountR

    //------------------------------------------------------------------------------
    // PURPOSE: The kiosk of the code the kiosk sends; false when there is none.
    //
    public static Boolean DB_GetCountRByCode(Int32 CountRCode, out CountR CountR, SqlTransaction SqlTrx)
    {
      return DB_Read(" WHERE   CR_CODE = @pId ", CountRCode, out CountR, SqlTrx);
    } // DB_GetCountRByCode

    //------------------------------------------------------------------------------
    // PURPOSE: The cashier terminal bound to a kiosk; null when there is none.
    //
    public Int32? GetAssociatedCashierTerminalId(Int32 CountRId, SqlTransaction SqlTrx)
    {
      Object _obj;

      try
      {
        using (SqlCommand _cmd = new SqlCommand("SELECT TOP 1 CT_CASHIER_ID FROM CASHIER_TERMINALS WHERE CT_COUNTR_ID = @pCountRId", SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pCountRId", SqlDbType.Int).Value = CountRId;
          _obj = _cmd.ExecuteScalar();
        }

        if (_obj != null && _obj != DBNull.Value)
        {
          return Convert.ToInt32(_obj);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    } // GetAssociatedCashierTerminalId

    #endregion

    #region Private Methods

    private static Boolean DB_Read(String Where, Int32 Id, out CountR CountR, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      CountR = null;

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   CR_COUNTR_ID                        ");
      _sb.AppendLine("        , CR_NAME                             ");
      _sb.AppendLine("        , CR_ENABLED                          ");
      _sb.AppendLine("        , CR_BANK_ID                          ");
      _sb.AppendLine("        , ISNULL(CR_AREA_ID, 0)               ");
      _sb.AppendLine("        , (SELECT   TOP 1 TE_ISO_CODE                                    ");
      _sb.AppendLine("             FROM   CASHIER_TERMINALS                                    ");
      _sb.AppendLine("       INNER JOIN   TERMINALS ON TE_TERMINAL_ID = CT_TERMINAL_ID         ");
      _sb.AppendLine("            WHERE   CT_COUNTR_ID = CR_COUNTR_ID)                         ");
      _sb.AppendLine("        , ISNULL(CR_CODE, 0)                  ");
      _sb.AppendLine("        , ISNULL(CR_CREATE_TICKET, 0)         ");
      _sb.AppendLine("        , ISNULL(CR_MIN_PAYMENT, 0)           ");
      _sb.AppendLine("        , ISNULL(CR_MAX_PAYMENT, 0)           ");
      _sb.AppendLine("   FROM   COUNTR                              ");
      _sb.AppendLine(Where);

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pId", SqlDbType.Int).Value = Id;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return false;
            }

            CountR = new CountR();
            CountR.Id = Convert.ToInt32(_reader[0]);
            CountR.Name = _reader.IsDBNull(1) ? String.Empty : _reader.GetString(1);
            CountR.Enabled = !_reader.IsDBNull(2) && Convert.ToBoolean(_reader[2]);
            CountR.BankId = _reader.IsDBNull(3) ? (Int32?)null : Convert.ToInt32(_reader[3]);
            CountR.AreaId = Convert.ToInt32(_reader[4]);
            CountR.IsoCode = _reader.IsDBNull(5) ? CurrencyExchange.GetNationalCurrency() : _reader.GetString(5);
            CountR.Code = Convert.ToInt32(_reader[6]);
            CountR.CreateTicket = Convert.ToBoolean(_reader[7]);
            CountR.MinPayment = Convert.ToDecimal(_reader[8]);
            CountR.MaxPayment = Convert.ToDecimal(_reader[9]);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_Read

    #endregion
  } // CountR
}
