/*
 * Finds a cashier terminal by name in CASHIER_TERMINALS, adding it first if the name is new,
 * inside the caller's transaction, and returns its cashier id and linked terminal id.
 * ReadTerminalId runs one SQL batch that inserts when needed and then selects, so a new row's id
 * comes back in the same round trip. An empty name, a name with no row read back and a SQL error
 * all yield a response whose two ids are 0.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.CashierTerminal.Application.BusinessLayer.Cashier.Dtos;
using Bralavia.Enums;
using Bralavia.Logger;

namespace Bralavia.CashierTerminal.Application.BusinessLayer.Cashier
{
  // The cashier terminals (CASHIER_TERMINALS) the sessions are opened on.
  public class CashierBusinessLogic
  {
    private readonly ILogger m_logger;

    public CashierBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CashierBusinessLogic

    // Reads the cashier terminal of the given name; a name not yet known is added (with the bank given, if any).
    // TerminalIdResponse is 0 when it can't be read or added.
    public ReadTerminalIdResponseDto ReadTerminalId(String TerminalName, GU_USER_TYPE UserType, Int32? BankId, SqlTransaction Trx)
    {
      ReadTerminalIdResponseDto _response;
      StringBuilder _sb;

      _response = new ReadTerminalIdResponseDto();

      if (String.IsNullOrEmpty(TerminalName))
      {
        Log.Error(String.Format("ReadTerminalId: no terminal name given. UserType: {0}", UserType));

        return _response;
      }

      try
      {
        _sb = new StringBuilder();
        // An existing name is left as it is, so a BankId given for a name already in the table is
        // not stored.
        _sb.AppendLine(" IF NOT EXISTS (SELECT 1 FROM CASHIER_TERMINALS WHERE CT_NAME = @pName) ");
        _sb.AppendLine("   INSERT INTO   CASHIER_TERMINALS (CT_NAME, CT_BANK_ID)                ");
        _sb.AppendLine("        VALUES   (@pName, @pBankId)                                     ");
        _sb.AppendLine(" SELECT   CT_CASHIER_ID                                                 ");
        _sb.AppendLine("        , ISNULL(CT_TERMINAL_ID, 0)                                     ");
        _sb.AppendLine("   FROM   CASHIER_TERMINALS                                             ");
        _sb.AppendLine("  WHERE   CT_NAME = @pName                                              ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = TerminalName;
          // A null BankId inserts NULL for the bank.
          _cmd.Parameters.Add("@pBankId", SqlDbType.Int).Value = BankId.HasValue ? (Object)BankId.Value : DBNull.Value;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // When no row comes back, both ids keep their default of 0.
            if (_reader.Read())
            {
              // GetInt32 needs both columns to be int; the ISNULL in the query makes a missing
              // terminal link read as 0 instead of throwing on DBNull.
              _response.TerminalIdResponse = _reader.GetInt32(0);
              _response.TerminalIdOut = _reader.GetInt32(1);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        // Both ids are reset so that a response filled only in part is not returned after an
        // error.
        _response.TerminalIdResponse = 0;
        _response.TerminalIdOut = 0;
      }

      return _response;
    } // ReadTerminalId
  } // CashierBusinessLogic
}
