// ExternalValidationOperationData: one operation to register with the external validation
// provider (EXTERNAL_VALIDATION_OPERATION), with its account holder's name.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  /// <summary>
  /// Holds one EXTERNAL_VALIDATION_OPERATION row joined to its account. LoadFromDB fills it and
  /// ToRequest copies it into the provider request, so a new field needs a SELECT column, an
  /// ordinal read and a copy in ToRequest.
  /// </summary>
  public class ExternalValidationOperationData
  {
    #region Properties

    public Int64 EvoId { get; set; }
    public Int64 OperationId { get; set; }
    public Int64 AccountId { get; set; }
    public String AccountName { get; set; }
    public Decimal NetAmount { get; set; }
    public Decimal GrossAmount { get; set; }
    public TipoOperacion OperationType { get; set; }
    public TipoLineaNegocio BusinessLineType { get; set; }
    public Int32 SiteId { get; set; }
    public String AuthorizationCode { get; set; }
    public Int32 Status { get; set; }
    public DateTime CreatedDate { get; set; }
    public Decimal NetAmountSplitA { get; set; }
    public Decimal NetAmountSplitB { get; set; }
    /// <summary>
    /// Nullable because EVO_BANKCHECK_AMOUNT is the only amount selected without ISNULL, which
    /// keeps a missing check amount apart from a zero one.
    /// </summary>
    public Decimal? BankCheckAmount { get; set; }
    public String BankCheckNumber { get; set; }
    public TipoInstrumento PaymentMethod { get; set; }

    #endregion

    #region Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: Reads the operation of an id; false when there is none or the read fails.
    //
    public Boolean LoadFromDB(Int64 EvoId, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // The reads below go by ordinal, so each column's position here must match its index;
      // inserting a column shifts every index after it.
      _sb.AppendLine(" SELECT   EVO_ID                                   ");
      _sb.AppendLine("        , EVO_OPERATION_ID                         ");
      _sb.AppendLine("        , EVO_ACCOUNT_ID                           ");
      // The LEFT JOIN yields NULL when the account row is missing; ISNULL turns that into '' so
      // GetString(3) does not throw.
      _sb.AppendLine("        , ISNULL(AC_HOLDER_NAME, '')               ");
      _sb.AppendLine("        , ISNULL(EVO_NET_AMOUNT, 0)                ");
      _sb.AppendLine("        , ISNULL(EVO_GROSS_AMOUNT, 0)              ");
      _sb.AppendLine("        , ISNULL(EVO_OPERATION_TYPE, 0)            ");
      _sb.AppendLine("        , ISNULL(EVO_BUSINESS_LINE_TYPE, 0)        ");
      _sb.AppendLine("        , ISNULL(EVO_SITE_ID, 0)                   ");
      _sb.AppendLine("        , ISNULL(EVO_AUTHORIZATION_CODE, '')       ");
      _sb.AppendLine("        , ISNULL(EVO_STATUS, 0)                    ");
      // Not wrapped in ISNULL; a NULL date is mapped to DateTime.MinValue when read.
      _sb.AppendLine("        , EVO_CREATED_DATE                         ");
      _sb.AppendLine("        , ISNULL(EVO_NET_AMOUNT_SPLIT_A, 0)        ");
      _sb.AppendLine("        , ISNULL(EVO_NET_AMOUNT_SPLIT_B, 0)        ");
      _sb.AppendLine("        , EVO_BANKCHECK_AMOUNT                     ");
      _sb.AppendLine("        , ISNULL(EVO_BANKCHECK_NUMBER, '')         ");
      _sb.AppendLine("        , ISNULL(EVO_PAYMENT_METHOD, 0)            ");
      _sb.AppendLine("   FROM   EXTERNAL_VALIDATION_OPERATION            ");
      _sb.AppendLine("   LEFT   JOIN ACCOUNTS ON AC_ACCOUNT_ID = EVO_ACCOUNT_ID ");
      _sb.AppendLine("  WHERE   EVO_ID = @pEvoId                         ");

      try
      {
        // Runs on the caller's connection and transaction. A null Trx throws inside the try, is
        // logged and gives false.
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pEvoId", SqlDbType.BigInt).Value = EvoId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // No row for the id returns false without logging, and no property is changed.
            if (!_reader.Read())
            {
              return false;
            }

            // Properties are assigned one by one, so a conversion failing partway leaves the
            // earlier ones overwritten when the catch returns false.
            this.EvoId = Convert.ToInt64(_reader[0]);
            // These ids are not wrapped in ISNULL in the query, so NULL is checked here and
            // becomes 0.
            this.OperationId = _reader.IsDBNull(1) ? 0 : Convert.ToInt64(_reader[1]);
            this.AccountId = _reader.IsDBNull(2) ? 0 : Convert.ToInt64(_reader[2]);
            this.AccountName = _reader.GetString(3);
            this.NetAmount = Convert.ToDecimal(_reader[4]);
            this.GrossAmount = Convert.ToDecimal(_reader[5]);
            // An int cast to an enum is not checked against its members, so an unknown stored
            // number is kept as it is.
            this.OperationType = (TipoOperacion)Convert.ToInt32(_reader[6]);
            this.BusinessLineType = (TipoLineaNegocio)Convert.ToInt32(_reader[7]);
            this.SiteId = Convert.ToInt32(_reader[8]);
            this.AuthorizationCode = _reader.GetString(9);
            this.Status = Convert.ToInt32(_reader[10]);
            this.CreatedDate = _reader.IsDBNull(11) ? DateTime.MinValue : _reader.GetDateTime(11);
            this.NetAmountSplitA = Convert.ToDecimal(_reader[12]);
            this.NetAmountSplitB = Convert.ToDecimal(_reader[13]);
            // The (Decimal?) cast gives both branches of the conditional the same type, so NULL
            // stays null rather than becoming 0.
            this.BankCheckAmount = _reader.IsDBNull(14) ? (Decimal?)null : Convert.ToDecimal(_reader[14]);
            this.BankCheckNumber = _reader.GetString(15);
            this.PaymentMethod = (TipoInstrumento)Convert.ToInt32(_reader[16]);

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        // The exception is logged and swallowed; the caller sees false, just as for a missing row.
        Log.Exception(_ex);
      }

      return false;
    } // LoadFromDB

    //------------------------------------------------------------------------------
    // PURPOSE: The request that registers this operation with the provider.
    //
    public ExpedClientRequest ToRequest()
    {
      ExpedClientRequest _request;

      _request = new ExpedClientRequest();
      _request.OperationId = this.OperationId;
      _request.AccountId = this.AccountId;
      _request.AccountName = this.AccountName;
      _request.NetAmount = this.NetAmount;
      _request.OperationType = this.OperationType;
      _request.BusinessLineType = this.BusinessLineType;
      _request.SiteId = this.SiteId;
      _request.AuthorizationCode = this.AuthorizationCode;
      // The operation date sent is the row's creation date, which is DateTime.MinValue when the
      // column was NULL.
      _request.OperationDate = this.CreatedDate;
      _request.CheckNumber = this.BankCheckNumber;
      _request.CheckAmount = this.BankCheckAmount;
      // TransactionId carries EvoId, the row's own id, not OperationId, which is sent separately.
      _request.TransactionId = this.EvoId;
      _request.PaymentMethod = this.PaymentMethod;
      _request.NetAmountSplitA = this.NetAmountSplitA;
      _request.NetAmountSplitB = this.NetAmountSplitB;

      return _request;
    } // ToRequest

    #endregion
  } // ExternalValidationOperationData
}
