/*
 * Holds one payment order's holder, bank and amount data and stores it as a row in
 * ACCOUNT_PAYMENT_ORDERS, keyed by operation id. It can also copy the holder names onto the
 * ACCOUNTS row. DB_CreatePaymentOrderDoc reads that row back by the same operation id, so DB_Save
 * has to run first. It then renders a PDF through CashierDocs from a template loaded with
 * TableDocuments, saves the PDF and writes the resulting document id back into the row. Every
 * database step runs on the caller's SqlTransaction, and commit or rollback is left to the caller.
 * Static helpers read the PaymentOrder general parameters, list bank accounts and wrap text into
 * 54-character lines.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using WELVOLIA.Common.ExternalPaymentAndSaleValidation;
using WELVOLIA.CommonA;
using Bralavia.Logger;
using Bralavia.Database;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common
{
  /// <summary>
  /// A mutable carrier with public fields that callers fill before DB_Save;
  /// DB_CreatePaymentOrderDoc builds a fresh instance from the stored row.
  /// </summary>
  public class PaymentOrder
  {
    public long AccountId;
    public String HolderId1;
    public String HolderId2;
    public String HolderId1Type;
    public String HolderId2Type;
    public String HolderName1;
    public String HolderName2;
    public String HolderName3;
    public String HolderName4;
    public DateTime OrderDate;
    public DateTime ApplicationDate;
    public String EffectiveDays;
    public String PaymentType;
    public int BankId;
    public String BankName;
    public String BankCustomerNumber;
    public String BankAccountNumber;
    public Currency AccountBalance;
    /// <summary>
    /// DB_Save stores TotalDevolution, prize and the three taxes from this value;
    /// DB_CreatePaymentOrderDoc reads the return balance back into devolution and sets the tax
    /// percentages from current parameters.
    /// </summary>
    public TYPE_CASH_REDEEM CashRedeem;
    /// <summary>
    /// Stored as its integer value in APO_PAYMENT_SUBTYPE, and read back as CHECK when that column
    /// is NULL.
    /// </summary>
    public CurrencyExchangeSubType CheckType;
    public Currency TotalPayment;
    public Currency CashPayment;
    public Currency CheckPayment;
    public String CheckCode;
    /// <summary>
    /// Stays 0 until DB_CreatePaymentOrderDoc saves the PDF; TableDocuments.Save receives it by
    /// ref, and whatever it leaves there is written to APO_DOCUMENT_ID.
    /// </summary>
    public Int64 DocumentId;
    public String AuthorizedTitle1;
    public String AuthorizedName1;
    public String AuthorizedTitle2;
    public String AuthorizedName2;
    /// <summary>
    /// DB_Save does not write this value; it only travels with the object in memory.
    /// </summary>
    public EnumExternalPaymentAndSaleValidationPaymentMethod PayMethod;

    /// <summary>
    /// Rebuilt on every read from the four name parts, passed as 3, 4, 1, 2 to the BRALAVIA format;
    /// DB_Save stores the result in AC_HOLDER_NAME when the account update is enabled.
    /// </summary>
    public String HolderFullName
    {
        get
        {
          return CardData.FormatFullName(FULL_NAME_TYPE.BRALAVIA, HolderName3, HolderName4, HolderName1, HolderName2);
        }
    }

    /// <summary>
    /// FormatText compares each line's running length against this width; the margin added before
    /// continuation lines is not counted.
    /// </summary>
    private const int TEXTWIDTH = 54;                    // characters per line
    private const int INDENTED  = 21;                    // characters for indentation (21 + 54 = 75 columns per line) 
    /// <summary>
    /// Kept as a literal, so changing INDENTED does not change the prefix that FormatText writes.
    /// </summary>
    private const String MARGIN = "                     "; // 21 spaces for lines with indentation
    public const string DOC_TYPE_SEPARATOR = ",";

    private const String SQL_INSERT_PAYMENT_ORDER = " INSERT INTO   ACCOUNT_PAYMENT_ORDERS  (                APO_OPERATION_ID                       , APO_ACCOUNT_ID                         , APO_DATETIME                           , APO_PLAYER_NAME1                       , APO_PLAYER_NAME2                       , APO_PLAYER_NAME3                       , APO_PLAYER_NAME4                       , APO_PLAYER_DOC_TYPE1                   , APO_PLAYER_DOC_ID1                     , APO_PLAYER_DOC_TYPE2                   , APO_PLAYER_DOC_ID2                     , APO_EFFECTIVE_DAYS                     , APO_APPLICATION_DATE                   , APO_PAYMENT_TYPE                       , APO_BANK_ID                            , APO_BANK_NAME                          , APO_BANK_CUSTOMER_NUMBER               , APO_BANK_ACCOUNT_NUMBER                , APO_ACCOUNT_BALANCE                    , APO_RETURN_BALANCE                     , APO_PRIZE                              , APO_TAX1                               , APO_TAX2                               , APO_TAX3                               , APO_TOTAL_PAYMENT                      , APO_CASH_PAYMENT                       , APO_CHECK_PAYMENT                      , APO_AUTHORIZED_BY_TITLE1               , APO_AUTHORIZED_BY_NAME1                , APO_AUTHORIZED_BY_TITLE2               , APO_AUTHORIZED_BY_NAME2                , APO_DOCUMENT_ID                        , APO_PAYMENT_SUBTYPE                    , APO_CHECK_CODE )               VALUES       (                                     @OperationId                           , @AccountId                             , @Datetime                              , @PlayerName1                           , @PlayerName2                           , @PlayerName3                           , @PlayerName4                           , @PlayerTypeDoc1                        , @PlayerDocId1                          , @PlayerTypeDoc2                        , @PlayerDocId2                          , @EffectiveDays                         , @ApplicationDate                       , @TypePayment                           , @BankId                                , @BankName                              , @BankCustomerNumber                    , @BankAccountNumber                     , @AccountBalance                        , @ReturnBalance                         , @Prize                                 , @Tax1                                  , @Tax2                                  , @Tax3                                  , @TotalPayment                          , @CashPayment                           , @CheckPayment                          , @AuthorizedTitle1                      , @AuthorizedName1                       , @AuthorizedTitle2                      , @AuthorizedName2                       , @DocumentId                            , @pCheckType                            , @CheckCode)               ";

    /// <summary>
    /// An account whose AC_HOLDER_LEVEL is 0 matches no row and keeps its names; DB_Save does not
    /// check the affected count, so this case passes silently.
    /// </summary>
    private const String SQL_UPDATE_HOLDER_ACCOUNT = " UPDATE   ACCOUNTS                          SET   AC_HOLDER_NAME  = @pFullName           , AC_HOLDER_NAME1 = @pHolderName1        , AC_HOLDER_NAME2 = @pHolderName2        , AC_HOLDER_NAME3 = @pHolderName3        , AC_HOLDER_NAME4 = @pHolderName4  WHERE   AC_ACCOUNT_ID   = @pAccountId      AND   AC_HOLDER_LEVEL <> 0            ";

    #region Public Methods

    /// <summary>
    /// Init all attributes to default values
    /// </summary>
    public PaymentOrder()
    {
      // Strings start as "" so DB_Save sends empty text, not a missing value, for fields the
      // caller leaves unset.
      AccountId           = 0;
      HolderId1           = "";
      HolderId2           = "";
      HolderId1Type       = "";
      HolderId2Type       = "";
      HolderName1         = "";
      HolderName2         = "";
      HolderName3         = "";
      HolderName4         = "";
      // Callers must set OrderDate; DB_Save stores it as APO_DATETIME, and GeneratePDFFilename
      // uses its year, month and day.
      OrderDate           = DateTime.MinValue;
      // A date this far ahead is always outside the range IsValidApplicationDate accepts, so an
      // unset application date fails that check.
      ApplicationDate     = DateTime.MaxValue;
      EffectiveDays       = "";
      PaymentType         = "";
      BankId              = 0;
      BankName            = "";
      BankCustomerNumber  = "";
      BankAccountNumber   = "";
      AccountBalance      = 0;
      // Gives CashRedeem an instance so DB_Save can read its amounts and DB_CreatePaymentOrderDoc
      // can assign them.
      CashRedeem          = new TYPE_CASH_REDEEM();
      CheckType           = CurrencyExchangeSubType.CHECK;
      TotalPayment        = 0;
      CashPayment         = 0;
      CheckPayment        = 0;
      CheckCode           = String.Empty;
      DocumentId          = 0;
      // Defaults to Cash when the caller chooses no payment method.
      PayMethod           = EnumExternalPaymentAndSaleValidationPaymentMethod.Cash;
    } // PaymentOrder

    /// <summary>
    /// Validates the application date: checks if the given date 
    /// is between today and one year from today
    /// </summary>
    /// <param name="ApplyDate">The apply date.</param>
    /// <param name="DateFrom">Today's date.</param>
    /// <param name="DateTo">Today's date plus one year.</param>
    /// <returns>
    /// FALSE: if the application date is out of the range 
    /// TRUE: if it is in the range
    /// </returns>
    public static Boolean IsValidApplicationDate(DateTime ApplyDate, out DateTime DateFrom, out DateTime DateTo)
    {
      // DateFrom is today at midnight, taken from WGDB.Now and truncated on the next line, and
      // DateTo is the same midnight one year later. Both ends are inclusive. With "now" at 14:00
      // on day D, any time on D passes, D plus one year at 00:00 passes, and D plus one year at
      // 09:00 fails. AddYears maps February 29 to February 28. Both bounds are returned so the
      // caller can show the allowed range.
      DateFrom = WGDB.Now;
      DateFrom = new DateTime(DateFrom.Year, DateFrom.Month, DateFrom.Day);
      DateTo = DateFrom.AddYears(1);
      return ApplyDate >= DateFrom && ApplyDate <= DateTo;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Returns the value of PaymentOrder.Enabled.
    //
    //  PARAMS:
    //      - INPUT:
    //
    //      - OUTPUT:
    //
    // RETURNS: True if enabled, False if disabled
    public static Boolean IsEnabled ()
    {
      // Off by default: a missing PaymentOrder.Enabled parameter disables payment orders.
      return (GeneralParam.GetBoolean("PaymentOrder", "Enabled", false));
    } // IsEnabled

    //------------------------------------------------------------------------------
    // PURPOSE: Returns the value of IsGenerateDocumentEnabled.
    //
    //  PARAMS:
    //      - INPUT:
    //        - ForceRefresh 
    //
    //      - OUTPUT:
    //
    // RETURNS: True if enabled, False if disabled
    public static Boolean IsGenerateDocumentEnabled(Boolean ForceRefresh)
    {
      // Reads GenerateDocument, defaulting to true, and ANDs it with IsEnabled, so a disabled
      // PaymentOrder always yields false.
      bool _generate_document; 

      _generate_document = GeneralParam.GetBoolean("PaymentOrder", "GenerateDocument", true);
      // When ForceRefresh is set, the value read above is replaced by one from a dictionary newly
      // created by GeneralParamDictionaryFactory.
      if (ForceRefresh)
      {
        _generate_document = GeneralParamDictionaryFactory.Create().GetBoolean("PaymentOrder", "GenerateDocument", true);
      }

      return (PaymentOrder.IsEnabled() && _generate_document);
    } // IsGenerateDocumentEnabled

    /// <summary>
    /// Gives the same result as the ForceRefresh overload with false.
    /// </summary>
    public static Boolean IsGenerateDocumentEnabled()
    {
      return IsEnabled() && GeneralParam.GetBoolean("PaymentOrder", "GenerateDocument", true);
    }

//------------------------------------------------------------------------------
// PURPOSE: Min amount to generate a PaymentOrder.
//
//  PARAMS:
//      - INPUT:
//
//      - OUTPUT:
//
// RETURNS: Currency representing Min

    public static Currency MinAmount ()
    {
      // A missing MinAmount parameter yields 0.
      return GeneralParam.GetCurrency ("PaymentOrder", "MinAmount", 0);
    } // MinAmount


    //------------------------------------------------------------------------------
    // PURPOSE: Save payment order
    //
    //  PARAMS:
    //      - INPUT:
    //            - OperationId
    //            - OrderPayment
    //            - SqlTx
    //
    //      - OUTPUT:
    //
    // RETURNS:
    //      True: Payment order is saved.
    //      False: Payment order not saved (data wrong or error).

    public static Boolean DB_Save (Int64 OperationId,
                                   PaymentOrder OrderPayment,
                                   SqlTransaction SqlTx)
    {
      Boolean _parameter_update_account;
      int _update_account;

      try
      {
        // The insert joins the caller's transaction, so the row only becomes permanent when the
        // caller commits.
        using (SqlCommand _cmd = new SqlCommand (SQL_INSERT_PAYMENT_ORDER, SqlTx.Connection, SqlTx))
        {
          _cmd.Parameters.Add ("@OperationId",       SqlDbType.BigInt).Value          = OperationId;
          _cmd.Parameters.Add ("@AccountId",         SqlDbType.BigInt).Value          = OrderPayment.AccountId;
          _cmd.Parameters.Add ("@Datetime",          SqlDbType.DateTime).Value        = OrderPayment.OrderDate;
          _cmd.Parameters.Add ("@PlayerName1",       SqlDbType.NVarChar, 50).Value    = OrderPayment.HolderName1;
          _cmd.Parameters.Add ("@PlayerName2",       SqlDbType.NVarChar, 50).Value    = OrderPayment.HolderName2;
          _cmd.Parameters.Add ("@PlayerName3",       SqlDbType.NVarChar, 50).Value    = OrderPayment.HolderName3;
          _cmd.Parameters.Add ("@PlayerName4",       SqlDbType.NVarChar, 50).Value    = OrderPayment.HolderName4;
          _cmd.Parameters.Add ("@PlayerTypeDoc1",    SqlDbType.NVarChar, 20).Value    = OrderPayment.HolderId1Type;
          _cmd.Parameters.Add ("@PlayerDocId1",      SqlDbType.NVarChar, 20).Value    = OrderPayment.HolderId1;
          // The second holder ID is optional: a null or empty type and a null ID are stored as "",
          // so DB_CreatePaymentOrderDoc can cast these columns as strings.
          _cmd.Parameters.Add ("@PlayerTypeDoc2",    SqlDbType.NVarChar, 20).Value    = String.IsNullOrEmpty(OrderPayment.HolderId2Type) ? "" : OrderPayment.HolderId2Type;
          _cmd.Parameters.Add ("@PlayerDocId2",      SqlDbType.NVarChar, 20).Value    = OrderPayment.HolderId2 == null ? "" : OrderPayment.HolderId2;
          _cmd.Parameters.Add ("@EffectiveDays",     SqlDbType.NVarChar).Value        = OrderPayment.EffectiveDays;
          _cmd.Parameters.Add ("@ApplicationDate",   SqlDbType.DateTime).Value        = OrderPayment.ApplicationDate;
          _cmd.Parameters.Add ("@TypePayment",       SqlDbType.NVarChar).Value        = OrderPayment.PaymentType;
          _cmd.Parameters.Add ("@BankId",            SqlDbType.Int).Value             = OrderPayment.BankId;
          _cmd.Parameters.Add ("@BankName",          SqlDbType.NVarChar).Value        = OrderPayment.BankName;
          _cmd.Parameters.Add ("@BankCustomerNumber",SqlDbType.NVarChar).Value        = OrderPayment.BankCustomerNumber;
          _cmd.Parameters.Add ("@BankAccountNumber",SqlDbType.NVarChar).Value         = OrderPayment.BankAccountNumber;
          // Currency amounts are sent through their SqlMoney form to match the Money columns.
          _cmd.Parameters.Add ("@AccountBalance",    SqlDbType.Money).Value           = OrderPayment.AccountBalance.SqlMoney;
          _cmd.Parameters.Add ("@ReturnBalance",     SqlDbType.Money).Value           = OrderPayment.CashRedeem.TotalDevolution.SqlMoney; //Formato de pantalla: RETURN: Total a devolver
          _cmd.Parameters.Add ("@Prize",             SqlDbType.Money).Value           = OrderPayment.CashRedeem.prize.SqlMoney;
          _cmd.Parameters.Add ("@Tax1",              SqlDbType.Money).Value           = OrderPayment.CashRedeem.tax1.SqlMoney;
          _cmd.Parameters.Add ("@Tax2",              SqlDbType.Money).Value           = OrderPayment.CashRedeem.tax2.SqlMoney;
          _cmd.Parameters.Add ("@Tax3",              SqlDbType.Money).Value           = OrderPayment.CashRedeem.tax3.SqlMoney;
          // The enum is boxed into an Int parameter and stored as its underlying integer.
          _cmd.Parameters.Add ("@pCheckType",        SqlDbType.Int).Value             = OrderPayment.CheckType;
          _cmd.Parameters.Add ("@TotalPayment",      SqlDbType.Money).Value           = OrderPayment.TotalPayment.SqlMoney;
          _cmd.Parameters.Add ("@CashPayment",       SqlDbType.Money).Value           = OrderPayment.CashPayment.SqlMoney;
          _cmd.Parameters.Add ("@CheckPayment",      SqlDbType.Money).Value           = OrderPayment.CheckPayment.SqlMoney;
          // Authorizer titles and names are optional and become "" when null.
          _cmd.Parameters.Add ("@AuthorizedTitle1",  SqlDbType.NVarChar).Value        = OrderPayment.AuthorizedTitle1 == null ? "" : OrderPayment.AuthorizedTitle1;
          _cmd.Parameters.Add ("@AuthorizedName1",   SqlDbType.NVarChar).Value        = OrderPayment.AuthorizedName1 == null ? "" : OrderPayment.AuthorizedName1;
          _cmd.Parameters.Add ("@AuthorizedTitle2",  SqlDbType.NVarChar).Value        = OrderPayment.AuthorizedTitle2 == null ? "" : OrderPayment.AuthorizedTitle2;
          _cmd.Parameters.Add ("@AuthorizedName2",   SqlDbType.NVarChar).Value        = OrderPayment.AuthorizedName2 == null ? "" : OrderPayment.AuthorizedName2;
          _cmd.Parameters.Add ("@DocumentId",        SqlDbType.BigInt).Value          = OrderPayment.DocumentId;
          _cmd.Parameters.Add ("@CheckCode",         SqlDbType.NVarChar).Value        = OrderPayment.CheckCode;

          // Exactly one row must be inserted; otherwise the method logs the operation and account
          // ids, returns false and skips the account update.
          if (_cmd.ExecuteNonQuery () != 1)
          {
            Log.Error ("DB_SavePaymentOrder. Op= " + OperationId + " Card=" + OrderPayment.AccountId);

            return false;
          }
        }

        // TryParse leaves 0 for a missing or non-numeric value, which disables the update; any
        // non-zero number, for example "1" or "-1", enables it.
        int.TryParse(GeneralParam.Value("PaymentOrder", "UpdateAccount"), out _update_account);
        _parameter_update_account = _update_account != 0;
        if (_parameter_update_account)
        {
          // Copies the order's holder names, plus the formatted full name, onto the account inside
          // the same transaction as the insert.
          using (SqlCommand _cmd = new SqlCommand(SQL_UPDATE_HOLDER_ACCOUNT, SqlTx.Connection, SqlTx))
          {
            _cmd.Parameters.Add("@pFullName", SqlDbType.NVarChar, 200).Value = OrderPayment.HolderFullName;
            _cmd.Parameters.Add("@pHolderName1", SqlDbType.NVarChar, 50).Value = OrderPayment.HolderName1;
            _cmd.Parameters.Add("@pHolderName2", SqlDbType.NVarChar, 50).Value = OrderPayment.HolderName2;
            _cmd.Parameters.Add("@pHolderName3", SqlDbType.NVarChar, 50).Value = OrderPayment.HolderName3;
            _cmd.Parameters.Add("@pHolderName4", SqlDbType.NVarChar, 50).Value = OrderPayment.HolderName4;
            // Besides the BigInt size, this overload sets a source column name, which only matters
            // when the command is used with a data adapter.
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt, 8, "AC_ACCOUNT_ID").Value = OrderPayment.AccountId;

            _cmd.ExecuteNonQuery();
          }
        }

        // Returns true even when the account update touched no row.
        return true;
      }
      catch (Exception _ex)
      {
        // Any exception is logged and turned into false. If the insert already ran, it stays
        // pending in the caller's transaction.
        Log.Exception (_ex);
      }

      return false;
    } // DB_Save

    //------------------------------------------------------------------------------
    // PURPOSE: Creates payment order document and saves it to the database.
    //
    //  PARAMS:
    //      - INPUT:
    //        - OperationId
    //        - SqlTrx
    //
    //      - OUTPUT:
    //
    // RETURNS: 
    //        - True/False
    // DELEGATES:
    //     - CashierDocs.CreateDocumentPaymentOrder TableDocuments.Save
    public static Boolean DB_CreatePaymentOrderDoc (Int64 OperationId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      PaymentOrder _payment_order;
      MemoryStream _mem_stream;
      WELVOLIA.CommonA.DocumentList _doc_list;
      byte[] _file_content;
      string _filename;

      // Operation ids below 1 are rejected before any database access.
      if (OperationId < 1)
      {
        return false;
      }
      _sb = new StringBuilder();
      _payment_order = new PaymentOrder();
      _mem_stream = null;
      _doc_list = null;
      _file_content = null;

      try
      {
        // Reads back the row written by DB_Save for this operation; APO_BANK_ID and APO_CHECK_CODE
        // are not selected.
        _sb.AppendLine("SELECT   APO_DATETIME ");
        _sb.AppendLine("       , APO_ACCOUNT_ID ");
        _sb.AppendLine("       , APO_PLAYER_NAME1 ");
        _sb.AppendLine("       , APO_PLAYER_NAME2 ");
        _sb.AppendLine("       , APO_PLAYER_NAME3 ");
        _sb.AppendLine("       , APO_PLAYER_NAME4 ");
        _sb.AppendLine("       , APO_PLAYER_DOC_TYPE1 ");
        _sb.AppendLine("       , APO_PLAYER_DOC_ID1 ");
        _sb.AppendLine("       , APO_PLAYER_DOC_TYPE2 ");
        _sb.AppendLine("       , APO_PLAYER_DOC_ID2 ");
        _sb.AppendLine("       , APO_CHECK_PAYMENT ");
        _sb.AppendLine("       , APO_EFFECTIVE_DAYS ");
        _sb.AppendLine("       , APO_APPLICATION_DATE ");
        _sb.AppendLine("       , APO_PAYMENT_TYPE ");
        _sb.AppendLine("       , APO_BANK_NAME ");
        _sb.AppendLine("       , APO_BANK_CUSTOMER_NUMBER ");
        _sb.AppendLine("       , APO_BANK_ACCOUNT_NUMBER ");
        _sb.AppendLine("       , APO_ACCOUNT_BALANCE ");
        _sb.AppendLine("       , APO_RETURN_BALANCE ");
        _sb.AppendLine("       , APO_PRIZE ");
        _sb.AppendLine("       , APO_TAX1 ");
        _sb.AppendLine("       , APO_TAX2 ");
        _sb.AppendLine("       , APO_TAX3 ");
        _sb.AppendLine("       , APO_TOTAL_PAYMENT ");
        _sb.AppendLine("       , APO_CASH_PAYMENT ");
        _sb.AppendLine("       , APO_AUTHORIZED_BY_TITLE1 ");
        _sb.AppendLine("       , APO_AUTHORIZED_BY_NAME1 ");
        _sb.AppendLine("       , APO_AUTHORIZED_BY_TITLE2 ");
        _sb.AppendLine("       , APO_AUTHORIZED_BY_NAME2 ");
        _sb.AppendLine("       , APO_DOCUMENT_ID ");
        _sb.AppendLine("       , APO_PAYMENT_SUBTYPE ");
        _sb.AppendLine("  FROM   ACCOUNT_PAYMENT_ORDERS ");
        _sb.AppendLine(" WHERE   APO_OPERATION_ID = @pOperationId ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            // No row means no order was saved for this operation, so no document is created.
            if (!_sql_reader.Read())
            {
              return false;
            }

            // Columns read with a direct cast must be non-null: a DBNull here throws, and the
            // empty catch below turns that into false.
            _payment_order.OrderDate = (DateTime)_sql_reader["APO_DATETIME"];
            _payment_order.AccountId = (Int64)_sql_reader["APO_ACCOUNT_ID"];
            _payment_order.HolderName1 = (string)_sql_reader["APO_PLAYER_NAME1"];
            _payment_order.HolderName2 = (_sql_reader["APO_PLAYER_NAME2"] == DBNull.Value ? "" : (string)_sql_reader["APO_PLAYER_NAME2"]);
            _payment_order.HolderName3 = (_sql_reader["APO_PLAYER_NAME3"] == DBNull.Value ? "" : (string)_sql_reader["APO_PLAYER_NAME3"]);
            _payment_order.HolderName4 = (_sql_reader["APO_PLAYER_NAME4"] == DBNull.Value ? "" : (string)_sql_reader["APO_PLAYER_NAME4"]);
            _payment_order.HolderId1Type = (string)_sql_reader["APO_PLAYER_DOC_TYPE1"];
            _payment_order.HolderId1 = (string)_sql_reader["APO_PLAYER_DOC_ID1"];
            // These columns are read without a null check; DB_Save writes "" instead of null for
            // them.
            _payment_order.HolderId2Type = (string)_sql_reader["APO_PLAYER_DOC_TYPE2"];
            _payment_order.HolderId2 = (string)_sql_reader["APO_PLAYER_DOC_ID2"];
            _payment_order.CheckPayment = (Currency)((decimal)_sql_reader["APO_CHECK_PAYMENT"]);
            _payment_order.EffectiveDays = (string)_sql_reader["APO_EFFECTIVE_DAYS"];
            _payment_order.ApplicationDate = (DateTime)_sql_reader["APO_APPLICATION_DATE"];
            _payment_order.PaymentType = (string)_sql_reader["APO_PAYMENT_TYPE"];
            _payment_order.BankName = (_sql_reader["APO_BANK_NAME"] == DBNull.Value ? "" : (string)_sql_reader["APO_BANK_NAME"]);
            _payment_order.BankCustomerNumber = (_sql_reader["APO_BANK_CUSTOMER_NUMBER"] == DBNull.Value ? "" : (string)_sql_reader["APO_BANK_CUSTOMER_NUMBER"]);
            _payment_order.BankAccountNumber = (_sql_reader["APO_BANK_ACCOUNT_NUMBER"] == DBNull.Value ? "" : (string)_sql_reader["APO_BANK_ACCOUNT_NUMBER"]);

            _payment_order.AccountBalance = (Currency)((decimal)_sql_reader["APO_ACCOUNT_BALANCE"]);
            // The stored return balance goes into devolution, not TotalDevolution, for the
            // document renderer.
            _payment_order.CashRedeem.devolution = (Currency)((decimal)_sql_reader["APO_RETURN_BALANCE"]);
            _payment_order.CashRedeem.prize = (Currency)((decimal)_sql_reader["APO_PRIZE"]);
            // NULL taxes read as 0.
            _payment_order.CashRedeem.tax1 = (Currency)(_sql_reader["APO_TAX1"] == DBNull.Value ? 0.0m : (decimal)_sql_reader["APO_TAX1"]);
            _payment_order.CashRedeem.tax2 = (Currency)(_sql_reader["APO_TAX2"] == DBNull.Value ? 0.0m : (decimal)_sql_reader["APO_TAX2"]);
            _payment_order.CashRedeem.tax3 = (Currency)(_sql_reader["APO_TAX3"] == DBNull.Value ? 0.0m : (decimal)_sql_reader["APO_TAX3"]);

            // The tax rates come from the current Cashier parameters, not from the stored row, and
            // are divided by 100, so a parameter of 16 becomes 0.16.
            _payment_order.CashRedeem.tax1_pct = (Percentage)(GeneralParam.GetDecimal("Cashier", "Tax.OnPrize.1.Pct", 0) / 100);
            _payment_order.CashRedeem.tax2_pct = (Percentage)(GeneralParam.GetDecimal("Cashier", "Tax.OnPrize.2.Pct", 0) / 100);
            _payment_order.CashRedeem.tax3_pct = (Percentage)(GeneralParam.GetDecimal("Cashier", "Tax.OnPrize.3.Pct", 0) / 100);


            _payment_order.TotalPayment = (Currency)((decimal)_sql_reader["APO_TOTAL_PAYMENT"]);
            _payment_order.CashPayment = (Currency)((decimal)_sql_reader["APO_CASH_PAYMENT"]);
            _payment_order.AuthorizedTitle1 = (_sql_reader["APO_AUTHORIZED_BY_TITLE1"] == DBNull.Value ? "" : (string)_sql_reader["APO_AUTHORIZED_BY_TITLE1"]);
            _payment_order.AuthorizedName1 = (_sql_reader["APO_AUTHORIZED_BY_NAME1"] == DBNull.Value ? "" : (string)_sql_reader["APO_AUTHORIZED_BY_NAME1"]);
            _payment_order.AuthorizedTitle2 = (_sql_reader["APO_AUTHORIZED_BY_TITLE2"] == DBNull.Value ? "" : (string)_sql_reader["APO_AUTHORIZED_BY_TITLE2"]);
            _payment_order.AuthorizedName2 = (_sql_reader["APO_AUTHORIZED_BY_NAME2"] == DBNull.Value ? "" : (string)_sql_reader["APO_AUTHORIZED_BY_NAME2"]);

            // A NULL document id becomes 0 before it is passed by ref to TableDocuments.Save.
            _payment_order.DocumentId = (_sql_reader["APO_DOCUMENT_ID"] == DBNull.Value ? 0L : (long)_sql_reader["APO_DOCUMENT_ID"]);
            _payment_order.CheckType = _sql_reader["APO_PAYMENT_SUBTYPE"] == DBNull.Value ? CurrencyExchangeSubType.CHECK : (CurrencyExchangeSubType)_sql_reader["APO_PAYMENT_SUBTYPE"];
          }
        }

        // Loads the stored order templates and uses the first one's content; when none exist,
        // _file_content stays null and is passed on as null.
        TableDocuments.Load(DOCUMENT_TYPE.PDF_CASH_REDEEM_ORDER, out _doc_list, SqlTrx);

        if (_doc_list.Count > 0)
        {
          _file_content = _doc_list[0].Content;
        }

        // Rendering can fail in two ways: a false return, or a true return with no stream. Both
        // are logged with the operation id.
        if (!CashierDocs.CreateDocumentPaymentOrder(_payment_order, _file_content, out _mem_stream))
        {
          Log.Error(String.Format("CashierDocs.CreateDocumentPaymentOrder OpId={0}", OperationId));

          return false;
        }

        if (_mem_stream == null)
        {
          Log.Error(String.Format("DB_CreatePaymentOrderDoc.CreateDocument OpId={0}", OperationId));

          return false;
        }

        // The PDF is stored under a name built from the account id and order date.
        _filename = PaymentOrder.GeneratePDFFilename(_payment_order);

        _doc_list = new WELVOLIA.CommonA.DocumentList();
        _doc_list.Add(new ReadOnlyDocument(_filename, _mem_stream));

        // On success, DocumentId holds the id that the UPDATE below writes into the order row.
        if (!TableDocuments.Save(ref _payment_order.DocumentId, DOCUMENT_TYPE.PDF_CASH_REDEEM, _doc_list, SqlTrx))
        {
          return false;
        }

        // Setting Length to 0 clears the builder so the SELECT text is not sent again.
        _sb.Length = 0;
        _sb.AppendLine("UPDATE   ACCOUNT_PAYMENT_ORDERS ");
        _sb.AppendLine("   SET   APO_DOCUMENT_ID = @pDocumentId ");
        _sb.AppendLine(" WHERE   APO_OPERATION_ID = @pOperationId ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pDocumentId", SqlDbType.BigInt).Value = _payment_order.DocumentId;

          // Exactly one order row must be updated; otherwise the document is saved but the method
          // returns false.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("DB_CreatePaymentOrderDoc.UPDATE OpId=" + OperationId);

            return false;
          }
        }

        return true;
      }
      catch { }
      finally
      {
        // Runs on every exit, including success; CanRead is false once a MemoryStream is closed,
        // so a stream already closed is not closed twice.
        if (null != _mem_stream
            && _mem_stream.CanRead)
        {
          _mem_stream.Close();
        }
      }

      return false;
    } // DB_CreatePaymentOrderDoc

    /// <summary>
    /// Account id, then the order date as year plus two-digit month and day: account 1234 with Year
    /// YYYY, Month 3, Day 5 gives PaymentOrder_1234-YYYY0305.PDF. Orders for the same account on
    /// the same day get the same name.
    /// </summary>
    private static String GeneratePDFFilename(PaymentOrder paymentOrder)
    {
      String _filename;

      _filename = "PaymentOrder_"
                    + paymentOrder.AccountId
                    + "-"
                    + paymentOrder.OrderDate.Year
                    + paymentOrder.OrderDate.Month.ToString("00")
                    + paymentOrder.OrderDate.Day.ToString("00");

      return string.Format("{0}.PDF", _filename);
    } // GeneratePDFFilename

    /// <summary>
    ///  Gets the banks from table
    /// </summary>
    /// <param name="OnlyEnabled">if set to <c>true</c> [only enabled].</param>
    /// <param name="BankAccountInfo">The bank account information.</param>
    /// <param name="Trx">The TRX.</param>
    public static Boolean BanksAccounts(Boolean OnlyEnabled, out DataTable BankAccountInfo, SqlTransaction Trx)
    {
      // BankAccountInfo is always a new DataTable, returned empty or partly filled when the query
      // fails; the method then logs the exception and returns false.
      String _text_where;

      BankAccountInfo = new DataTable();
      try
      {
        _text_where = " SELECT   BA_ACCOUNT_ID" +
                                "\t " +
                                "\t , BA_BANK_NAME " +
                                "\t , BA_DESCRIPTION " +
                                "\t , BA_EFFECTIVE_DAYS " +
                                "\t , BA_CUSTOMER_NUMBER " +
                                "\t , BA_ACCOUNT_NUMBER " +
                                "\t , BA_METHOD_PAYMENT " +
                       "  FROM   BANK_ACCOUNTS ";

        // Without OnlyEnabled, disabled bank accounts are listed too; the tabs in the text are
        // plain SQL whitespace.
        if (OnlyEnabled)
        {
          _text_where += " WHERE BA_ENABLED" + "\t= 1 ";
        }

        using (SqlCommand _cmd = new SqlCommand(_text_where, Trx.Connection, Trx))
        {
          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
          {
            // Fill creates the table's columns from the SELECT list, so callers read them by the
            // BA_ column names.
            _sql_da.Fill(BankAccountInfo);
          } // using _sql_da
        } // using _cmd

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: adds to the original string a salt (ENTER) when the string width exedds the maximum 
    //
    // PARAMS:
    //     - INPUT: string
    //
    //     - OUTPUT: 
    //
    // RETURNS: the string with the salts
    // 

    public static String FormatText (String Text)
    {
      // Splits on single spaces after trimming, so two adjacent spaces give an empty word that
      // adds only a space. A null Text throws on Trim. Words are never split, so a word longer
      // than TEXTWIDTH stays whole on its own line.
      String _txt = "";
      int _current_len = 0;
      String[] vwords = Text.Trim().Split(' ');

      foreach (String word in vwords)
      {
        // A word that brings the line to exactly TEXTWIDTH is added without a trailing space: at
        // length 50, a 4-letter word makes 54.
        if (word.Length + _current_len == TEXTWIDTH)
        {
          _txt = _txt + word;
          _current_len = _current_len + word.Length;
        }
        else
        {
          // A word that still leaves room is added with one trailing space, and that space is
          // counted in the running length.
          if (word.Length + _current_len < TEXTWIDTH)
          {
            _txt = _txt + word + ' ';
            _current_len = _current_len + word.Length + 1;
          }
          else
          {
            // Otherwise a new line starts with the 21-space margin: at length 50, a 5-letter word
            // would make 55, so it moves down and the count restarts at 5. A first word over 54
            // letters makes the result begin with a line break.
            _txt = _txt + Environment.NewLine + MARGIN + word + ' ';
            _current_len = word.Length;
          }
        }

      }

      // The result usually ends with a trailing space, and only continuation lines carry the
      // margin.
      return _txt;
    }
    #endregion 

  } // PaymentOrder
} // namespace WELVOLIA.Common
