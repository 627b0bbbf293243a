/*
 * Reads one handpay by id inside the caller's SQL transaction and returns it as a HandpayDto
 * wrapped in a ResponseDto. GetHandpayFromHandpayId checks the transaction and builds one SELECT
 * over HANDPAYS left-joined to ACCOUNTS. It runs that SELECT on the transaction's connection and
 * hands the first row to ReadHandpay, which maps the columns by position. The logger given to the
 * constructor receives the message when the query throws. Nothing is written to the database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Handpays.Application.BusinessLayer.Handpays.Dtos;
using Bralavia.Logger;

namespace Bralavia.Handpays.Application.BusinessLayer.Handpays
{
  // HandpaysBusinessLogic: reads handpays (HANDPAYS, with the account's holder name) for the voucher
  // and redeem code.
  public class HandpaysBusinessLogic
  {
    /// <summary>
    /// Used only when a read throws, and gets the same message that goes into the response.
    /// </summary>
    private readonly ILogger m_logger;

    public HandpaysBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // HandpaysBusinessLogic

    // The handpay HandpayId. Success with a null DataOut when no row has that id; no success when
    // the read fails.
    public ResponseDto<HandpayDto> GetHandpayFromHandpayId(Int64 HandpayId, IDbTransaction Trx)
    {
      ResponseDto<HandpayDto> _response;
      StringBuilder _sb;
      SqlTransaction _sql_trx;

      _response = new ResponseDto<HandpayDto>();
      // Starts as a failure with an empty message, so the early return and the catch both hand
      // back Success false; only a completed read sets it to true.
      _response.Success = false;
      _response.Message = String.Empty;

      // A null or non-SQL transaction gives null here instead of throwing, so the caller gets a
      // failure message and no query runs.
      _sql_trx = Trx as SqlTransaction;

      if (_sql_trx == null)
      {
        _response.Message = "GetHandpayFromHandpayId: no open SQL transaction";

        return _response;
      }

      try
      {
        _sb = new StringBuilder();
        // This column order is the contract with ReadHandpay, which reads by ordinal: adding,
        // removing or moving a column here means shifting every index there.
        _sb.AppendLine("SELECT   HP_ID                                       ");
        _sb.AppendLine("       , HP_TERMINAL_ID                              ");
        _sb.AppendLine("       , HP_TE_NAME                                  ");
        _sb.AppendLine("       , HP_TE_PROVIDER_ID                           ");
        _sb.AppendLine("       , HP_AMOUNT                                   ");
        _sb.AppendLine("       , HP_ORIGINAL_AMOUNT                          ");
        _sb.AppendLine("       , HP_TYPE                                     ");
        _sb.AppendLine("       , HP_DATETIME                                 ");
        _sb.AppendLine("       , HP_SITE_JACKPOT_NAME                        ");
        _sb.AppendLine("       , HP_SITE_JACKPOT_AWARDED_ON_TERMINAL_ID      ");
        _sb.AppendLine("       , HP_LEVEL                                    ");
        _sb.AppendLine("       , HP_PROGRESSIVE_ID                           ");
        _sb.AppendLine("       , HP_STATUS                                   ");
        _sb.AppendLine("       , HP_PREVIOUS_STATUS                          ");
        _sb.AppendLine("       , HP_TAX_BASE_AMOUNT                          ");
        _sb.AppendLine("       , HP_TAX_AMOUNT                               ");
        _sb.AppendLine("       , HP_TAX_PCT                                  ");
        _sb.AppendLine("       , HP_TAX_APPLY_TYPE                           ");
        // Takes the partial pay in cents from the XML long poll data. ISNULL makes it 0 when the
        // XML or the attribute is missing, so ReadHandpay reads it without a NULL check; for
        // example, 12345 cents becomes 123.45.
        _sb.AppendLine("       , ISNULL(HP_LONG_POLL_1B_DATA.value('(/WCP_MsgEGMHandpays/Handpays/Handpay/@PartialPayCents)[1]', 'BigInt'), 0) ");
        _sb.AppendLine("       , ISNULL(HP_AMT0, HP_AMOUNT)                  ");
        _sb.AppendLine("       , ISNULL(HP_CUR0, '')                         ");
        _sb.AppendLine("       , HP_AMT1                                     ");
        _sb.AppendLine("       , HP_CUR1                                     ");
        _sb.AppendLine("       , HP_ACCOUNT_ID                               ");
        _sb.AppendLine("       , AC_HOLDER_NAME                              ");
        _sb.AppendLine("  FROM   HANDPAYS                                    ");
        // The LEFT JOIN keeps handpays whose account id is NULL or matches no account;
        // AC_HOLDER_NAME is then NULL and ends up as an empty name.
        _sb.AppendLine("  LEFT   JOIN ACCOUNTS ON AC_ACCOUNT_ID = HP_ACCOUNT_ID ");
        _sb.AppendLine(" WHERE   HP_ID = @pHandpayId                         ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _sql_trx.Connection, _sql_trx))
        {
          _cmd.Parameters.Add("@pHandpayId", SqlDbType.BigInt).Value = HandpayId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // Only the first row is mapped; any further rows are ignored.
            if (_reader.Read())
            {
              _response.DataOut = ReadHandpay(_reader);
            }
          }
        }

        _response.Success = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        // The message names the id: for id 42 it reads "GetHandpayFromHandpayId: handpay 42 could
        // not be read".
        _response.Message = String.Format("GetHandpayFromHandpayId: handpay {0} could not be read", HandpayId);
        m_logger.WriteLine(_response.Message);
      }

      return _response;
    } // GetHandpayFromHandpayId

    // A NULL number is read as 0 (an id as -1), a NULL text as an empty string
    private static HandpayDto ReadHandpay(SqlDataReader Reader)
    {
      HandpayDto _handpay;

      _handpay = new HandpayDto();
      // HP_ID is read without a NULL check because the WHERE clause matched it to the given id.
      _handpay.Id = Reader.GetInt64(0);
      _handpay.TerminalId = Reader.IsDBNull(1) ? -1 : Reader.GetInt32(1);
      _handpay.TeName = Reader.IsDBNull(2) ? String.Empty : Reader.GetString(2);
      _handpay.TeProviderId = Reader.IsDBNull(3) ? String.Empty : Reader.GetString(3);
      _handpay.Amount = Reader.IsDBNull(4) ? 0 : Reader.GetDecimal(4);
      _handpay.OriginalAmount = Reader.IsDBNull(5) ? 0 : Reader.GetDecimal(5);
      _handpay.Type = Reader.IsDBNull(6) ? 0 : Reader.GetInt32(6);
      // Besides the rule above, a NULL datetime becomes DateTime.MinValue and a NULL tax type
      // becomes ENUM_TAX_TYPE.NO_TAX.
      _handpay.Datetime = Reader.IsDBNull(7) ? DateTime.MinValue : Reader.GetDateTime(7);
      _handpay.SiteJackpotName = Reader.IsDBNull(8) ? String.Empty : Reader.GetString(8);
      _handpay.SiteJackpotAwardedOnTerminalId = Reader.IsDBNull(9) ? -1 : Reader.GetInt32(9);
      // Level, like the ids, takes -1 on NULL rather than 0.
      _handpay.Level = Reader.IsDBNull(10) ? -1 : Reader.GetInt32(10);
      _handpay.ProgressiveId = Reader.IsDBNull(11) ? -1 : Reader.GetInt64(11);
      _handpay.Status = Reader.IsDBNull(12) ? 0 : Reader.GetInt32(12);
      _handpay.PreviousStatus = Reader.IsDBNull(13) ? 0 : Reader.GetInt32(13);
      _handpay.TaxBaseAmount = Reader.IsDBNull(14) ? 0 : Reader.GetDecimal(14);
      _handpay.TaxAmount = Reader.IsDBNull(15) ? 0 : Reader.GetDecimal(15);
      _handpay.TaxPct = Reader.IsDBNull(16) ? 0 : Reader.GetDecimal(16);
      _handpay.TaxType = Reader.IsDBNull(17) ? ENUM_TAX_TYPE.NO_TAX : (ENUM_TAX_TYPE)Reader.GetInt32(17);
      // The partial payment comes in cents from the machine's long poll data
      _handpay.PartialPay = (Decimal)Reader.GetInt64(18) / 100;
      _handpay.Amt0 = Reader.IsDBNull(19) ? 0 : Reader.GetDecimal(19);
      _handpay.Cur0 = Reader.IsDBNull(20) ? String.Empty : Reader.GetString(20);
      _handpay.Amt1 = Reader.IsDBNull(21) ? 0 : Reader.GetDecimal(21);
      _handpay.Cur1 = Reader.IsDBNull(22) ? String.Empty : Reader.GetString(22);
      // AccountId is the one field left null on NULL. AccountName is empty in that case, and also
      // when the account's holder name is NULL.
      _handpay.AccountId = Reader.IsDBNull(23) ? (Int64?)null : Reader.GetInt64(23);
      _handpay.AccountName = Reader.IsDBNull(24) ? String.Empty : Reader.GetString(24);

      return _handpay;
    } // ReadHandpay
  } // HandpaysBusinessLogic
}
