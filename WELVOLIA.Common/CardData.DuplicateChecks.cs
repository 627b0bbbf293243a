//------------------------------------------------------------------------------
// MODULE NAME:   CardData.cs
// DESCRIPTION:   Class WELVOLIA.Common.CardData
//------------------------------------------------------------------------------

using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using WELVOLIA.Common.CardDataBusiness.Dto;
using Bralavia.Constants;
using Bralavia.Constants.Legacy;
using Bralavia.CommonExtended;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class CardData : ICloneable
  {
    #region "Public Methods"

    /// <summary>
    /// Looks up the card linked to the account as a player card, using the caller's transaction,
    /// and returns true only when that card's track data passes Misc.IsCardC2Go. Database errors
    /// are logged and reported as false.
    /// </summary>
    public static Boolean GetTrackDataC2Go(Int64 AccountId, out String TrackData, SqlTransaction _sqlTran)
    {

      // TrackData is cleared first so it holds an empty string when no card is found or the query
      // throws. When a card is found but is not C2Go, it keeps that card's trimmed track data even
      // though the method returns false.
      TrackData = String.Empty;
      String _sql_txt;
      Object _obj;

      try
      {
        _sql_txt = "";
        _sql_txt += "  SELECT   CA_TRACKDATA                   ";
        _sql_txt += "    FROM   CARDS                          ";
        _sql_txt += "   WHERE   CA_LINKED_ID   = @pAccountId   ";
        _sql_txt += "     AND   CA_LINKED_TYPE = @pLinkedType  ";

        // The command runs on the connection of the transaction the caller passes in, so the
        // caller must keep that transaction open for the duration of the call.
        using (SqlCommand _cmd = new SqlCommand(_sql_txt, _sqlTran.Connection, _sqlTran))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pLinkedType", SqlDbType.Int).Value = WCP_CardTypes.CARD_TYPE_PLAYER;

          // ExecuteScalar returns the first column of the first row, so if several player cards
          // are linked to the account, only one of them is examined.
          _obj = _cmd.ExecuteScalar();

          // A missing row, a database NULL and an empty value are all treated as "no card" before
          // any trimming is done.
          if (_obj == null || _obj == DBNull.Value || (_obj.ToString() == String.Empty))
          {

            return false;
          }
          TrackData = _obj.ToString().Trim();
        } // using

        // The C2Go test is made on the trimmed value, which is the same string handed back in
        // TrackData.
        if (Misc.IsCardC2Go(TrackData))
        {

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached when the card is not C2Go or when an exception was logged.
      return false;
    } // GetTrackDataC2Go

    public static String FormatFullName(FULL_NAME_TYPE FullNameType, String Name, String LastName1, String LastName2)
    {
      // The three-name form delegates to the full overload with an empty middle name, so both
      // forms share one formatting path.
      return FormatFullName(FullNameType, Name, string.Empty, LastName1, LastName2);
    }

    public static String FormatFullName(FULL_NAME_TYPE FullNameType, String Name, string MiddleName, String LastName1, String LastName2)
    {
      // The order in which the name parts are arranged for the given FullNameType is decided by
      // SharedFunctions. It uses the dictionary of general parameters supplied by
      // GeneralParamService.
      return SharedFunctions.FormatFullName(FullNameType, Name, MiddleName, LastName1, LastName2, Bralavia.CommonExtended.GeneralParamService.GetDictionary());
    } // FormatFullName
    public static Boolean IsValidBirthdate(DateTime BirthDate, out Int32 LegalAge)
    {
      // The minimum age comes from the general parameter Cashier/LegalAge and defaults to 0 when
      // it is not set. It is handed back through LegalAge so callers can show the limit that was
      // applied.
      LegalAge = GeneralParam.GetInt32("Cashier", "LegalAge", 0);
      // The boundary is inclusive. For example, with LegalAge 18, a computed age of 18 passes and
      // 17 fails.
      return WELVOLIA.CommonA.Misc.CalculateAge(BirthDate) >= LegalAge;
    }

    public static Boolean IsValidWeddingdate(DateTime BirthDate, DateTime WeddingDate)
    {
      Int32 Age;

      // A 29 February birthday is moved back to 28 February. Without this, building that day in a
      // wedding year that is not a leap year would make the DateTime constructor throw.
      if (BirthDate.Day == 29 && BirthDate.Month == 2)
      {
        BirthDate = BirthDate.AddDays(-1);
      }
      // This is the difference in calendar years. It is one too high when the birthday has not yet
      // come round in the wedding year, and the next step corrects for that.
      Age = WeddingDate.Year - BirthDate.Year;

      // Last day
      if (new DateTime(WeddingDate.Year, BirthDate.Month, BirthDate.Day) > WeddingDate)
      {
        // For example, birth 10 June 2000 and wedding 1 March 2013 give 13 years. The 10 June 2013
        // anniversary is after the wedding, so the age becomes 12 and the date is rejected.
        Age--;
      }

      // The threshold of 13 is inclusive: someone wed on their thirteenth birthday passes.
      return Age >= 13;
    }

    /// <summary>
    /// Returns the id of another live account holding the same document number and document type,
    /// or 0 if there is none. It also returns 0 when the query fails.
    /// </summary>
    public static Int64 CheckIdAlreadyExists(String DocumentId, Int64 AccountId, ACCOUNT_HOLDER_ID_TYPE IdType)
    {
      // An empty or null document skips the database entirely and reports no match.
      if (String.IsNullOrEmpty(DocumentId))
      {
        return 0;
      }

      try
      {
        String _sql_str;

        // The document is encrypted in SQL with the account id as a key argument, so the stored
        // AC_HOLDER_ID can be compared directly. Virtual cashier, virtual terminal, deleted and
        // merged accounts are ignored. MAX picks the highest matching id when there are several.
        _sql_str = " SELECT   ISNULL (MAX (AC_ACCOUNT_ID) ,0)                                    "
                 + "   FROM   ACCOUNTS WITH(INDEX(IX_AC_HOLDER_ID))   "
                 + "  WHERE   AC_HOLDER_ID = dbo.EncryptDocumentNumber(@pAccountId, @pHolderIdType, @pDocumentId)               "
                 + "    AND   AC_HOLDER_ID_TYPE = @pHolderIdType        "
                 + "    AND   AC_ACCOUNT_ID <> @pAccountId              "
                 + "    AND   AC_TYPE NOT IN (@pVirtualCashier, @pVirtualTerminal, @pAccountDeleted, @pAccountMerged) ";
        Int64 _bingo_client_id;
        // The lookup opens its own DB_TRX instead of joining a caller's transaction.
        using (DB_TRX _sql_tx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql_str, _sql_tx.SqlTransaction.Connection, _sql_tx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.NVarChar, 50).Value = DocumentId;
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _sql_cmd.Parameters.Add("@pHolderIdType", SqlDbType.Int).Value = IdType;

            _sql_cmd.Parameters.Add("@pVirtualCashier", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_CASHIER;
            _sql_cmd.Parameters.Add("@pVirtualTerminal", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_TERMINAL;
            _sql_cmd.Parameters.Add("@pAccountDeleted", SqlDbType.Int).Value = AccountType.ACCOUNT_DELETED;
            _sql_cmd.Parameters.Add("@pAccountMerged", SqlDbType.Int).Value = AccountType.ACCOUNT_MERGED;

            // ISNULL(MAX(...),0) always yields exactly one non-null BIGINT, so the direct cast to
            // Int64 is safe even when nothing matches.
            _bingo_client_id = (Int64)_sql_cmd.ExecuteScalar();
          }
        }

        return _bingo_client_id;

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // Only reached after an exception has been logged, so a failure looks the same as "no
      // duplicate".
      return 0;
    } // CheckIdAlreadyExists


    /// <summary>
    /// Counts SSN detail rows stored under the SSN id type and returns true when at least one
    /// exists. When AccountId is given, rows belonging to that account's own customer are excluded.
    /// </summary>
    public static Boolean CheckSSNAlreadyExists(String SSN, Nullable<Int64> AccountId)
    {
      StringBuilder _sql_str;

      _sql_str = new StringBuilder();

      // An empty SSN, or the literal "0", is treated as "not supplied" and never reported as a
      // duplicate.
      if (string.IsNullOrEmpty(SSN) || SSN == "0")
      {
        return false;
      }
      try
      {
        // Two different queries are built here. The parameter list added later must match the
        // branch taken, which is why @pAccountId is added only under the same condition.
        if (AccountId.HasValue)
        {
          _sql_str.AppendLine("  DECLARE @CustomerId AS BIGINT                       ");
          // The account id is resolved to its customer id through FU_CustomerAccounts. Records of
          // that customer, and deleted records, are then left out of the count.
          _sql_str.AppendLine("  Select @CustomerId = CustomerId FROM FU_CustomerAccounts(null, @pAccountId, 1) ");
          _sql_str.AppendLine("  SELECT   COUNT(*)                                   ");
          _sql_str.AppendLine("    FROM   CUSTOMER_RECORD_DETAILS                    ");
          _sql_str.AppendLine("   WHERE   CURD_RECORD_ID in (                        ");
          _sql_str.AppendLine("          SELECT   CUR_RECORD_ID                      ");
          _sql_str.AppendLine("            FROM   CUSTOMER_RECORDS                   ");
          _sql_str.AppendLine("           WHERE   CUR_CUSTOMER_ID  <>   @CustomerId  ");
          _sql_str.AppendLine("     AND   CUR_DELETED = 0 )                          ");
          _sql_str.AppendLine("     AND   CURD_DATA = @pSSN                          ");
          _sql_str.AppendLine("     AND   CURD_TYPE = @pCurdType                     ");
        }
        else
        {
          // Without an account there is no customer to exclude. Every SSN detail row is counted,
          // including those of deleted records.
          _sql_str.AppendLine("  SELECT   COUNT(*)                                  ");
          _sql_str.AppendLine("    FROM   CUSTOMER_RECORD_DETAILS                   ");
          _sql_str.AppendLine("   WHERE   CURD_DATA = @pSSN                         ");
          _sql_str.AppendLine("     AND   CURD_TYPE = @pCurdType                    ");
        }

        Int64 _bingo_client_id;

        using (DB_TRX _sql_tx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql_str.ToString(), _sql_tx.SqlTransaction.Connection, _sql_tx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pSSN", SqlDbType.NVarChar, 50).Value = SSN;
            _sql_cmd.Parameters.Add("@pCurdType", SqlDbType.Int).Value = ACCOUNT_HOLDER_ID_TYPE.SSN;
            if (AccountId.HasValue)
            {
              _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId.Value;
            }

            // COUNT(*) comes back as an int, so it is unboxed as int and then widened into the
            // Int64 variable.
            _bingo_client_id = (int)_sql_cmd.ExecuteScalar();
          }
        }

        // Any count of one or more means the SSN is already held elsewhere.
        return (_bingo_client_id > 0);

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // Reached only after a logged exception, so errors read as "not found".
      return false;
    }// CheckSSNAlreadyExists

    /// <summary>
    /// Returns a response object rather than a bool. Exists and ExistingAccountId describe a match
    /// held by another customer, and Success is set only when the lookup completed.
    /// </summary>
    public static CheckSSNAlreadyExistsResponseDto CheckSSNAlreadyExists(Nullable<Int64> accountId, String ssn)
    {

      CheckSSNAlreadyExistsResponseDto _response;
      StringBuilder _sb;
      string _controlSSN;
      // The response starts with its default values. Callers therefore get it unchanged, without
      // Success set, when the SSN is empty or "0" or when the query fails.
      _response = new CheckSSNAlreadyExistsResponseDto();

      _sb = new StringBuilder();

      if (string.IsNullOrEmpty(ssn) || ssn == "0")
      {
        return _response;
      }
      try
      {
        // The temp table is dropped first if it already exists on the session. Without this, a
        // second run on the same connection would fail at CREATE TABLE.
        _sb.AppendLine("IF OBJECT_ID('tempdb.dbo.#SSN') IS NOT NULL");
        _sb.AppendLine("                          BEGIN");
        _sb.AppendLine("                              DROP TABLE #SSN;");
        _sb.AppendLine("                          END;");
        _sb.AppendLine();
        _sb.AppendLine("                      CREATE TABLE #SSN");
        _sb.AppendLine("                      (");
        _sb.AppendLine("                          cur_customer_id BIGINT,");
        _sb.AppendLine("                          SSN NVARCHAR(MAX)");
        _sb.AppendLine("                      );");
        _sb.AppendLine();
        _sb.AppendLine("                      INSERT INTO #SSN");

        // The temp table is filled with every non-deleted record's SSN detail, so the comparison
        // with @pSSN can be made on readable values.
        _controlSSN = "                                  SELECT CR.cur_customer_id, ";

        // When SSN encryption is enabled, stored values are decrypted per customer in SQL.
        // Otherwise the stored data is copied as it is. Either way, the plain ssn parameter is
        // compared against readable text.
        if (CommonA.Misc.IsSSNEncryptedEnabled())
        {
          _controlSSN += " SSN = dbo.DecryptDocumentNumber(CR.cur_customer_id, @pCurdType, CRD.curd_data) ";
        }
        else
        {
          _controlSSN += " SSN = CRD.curd_data ";
        }

        _sb.Append(_controlSSN);
        _sb.AppendLine(" FROM   dbo.customer_record_details AS CRD");
        _sb.AppendLine("                                         INNER JOIN dbo.customer_records AS CR ON CRD.curd_record_id = CR.cur_record_id");
        _sb.AppendLine("                                                                                  AND CR.cur_deleted = 0");
        _sb.AppendLine("                                  WHERE  CRD.curd_type = @pCurdType;");
        _sb.AppendLine();
        // Only the customer ids whose SSN equals the input are returned.
        _sb.AppendLine("                      SELECT cur_customer_id");
        _sb.AppendLine("                      FROM   #SSN AS S");
        _sb.AppendLine("                      WHERE  S.SSN = @pSSN;");
        _sb.Append("                      ");

        using (DB_TRX _sql_tx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_tx.SqlTransaction.Connection, _sql_tx.SqlTransaction))
          {
            // The parameter is declared as NVARCHAR(MAX) (size -1) to match the SSN column of the
            // temp table.
            _sql_cmd.Parameters.Add("@pSSN", SqlDbType.NVarChar, -1).Value = ssn;
            // The SSN id type is sent as its number, so it compares directly with curd_type.
            _sql_cmd.Parameters.Add("@pCurdType", SqlDbType.Int).Value = ACCOUNT_HOLDER_ID_TYPE.SSN;

            using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
            {
              DataTable _dt = new DataTable();
              _da.Fill(_dt);

              // Every matching row is visited. When several other customers share the SSN,
              // ExistingAccountId ends up with the last one read.
              for (int i = 0; i < _dt.Rows.Count; i++)
              {
                // A row is skipped when its customer id equals the given accountId, compared as
                // text. This means the account's own SSN is not reported as a duplicate. A null or
                // non-positive accountId skips nothing.
                if (accountId.HasValue && accountId > 0 && _dt.Rows[i]["CUR_CUSTOMER_ID"].ToString() == accountId.ToString())
                {
                  continue;
                }

                _response.ExistingAccountId = long.Parse(_dt.Rows[i]["CUR_CUSTOMER_ID"].ToString());
                _response.Exists = true;
              }
            }
          }
        }
        // Success signals that the lookup ran. Exists stays false when no other customer holds the
        // SSN.
        _response.Success = true;
        return _response;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
        // The exception is logged and the partly filled response is returned without Success set.
        return _response;
      }
    }



    /// <summary>
    /// Finds account ids whose first name, first surname and birth date match those supplied. It
    /// returns true and fills Dt only when at least one row is found.
    /// </summary>
    public static Boolean GetAccountIDsFromPersonalData(String Name, String LastName, DateTime? BirthDate, out DataTable Dt)
    {
      Dt = new DataTable();
      StringBuilder _sb;

      _sb = new StringBuilder();
      System.Collections.Generic.List<String> _sql_where_clauses;

      _sql_where_clauses = new System.Collections.Generic.List<String>();

      // Each supplied value adds one equality clause. An empty string or a null birth date leaves
      // that field out of the filter.
      if (!String.IsNullOrEmpty(Name))
      {
        _sql_where_clauses.Add("   ac_holder_name3 = @pName");
      }

      if (!String.IsNullOrEmpty(LastName))
      {
        _sql_where_clauses.Add("   ac_holder_name1 = @pLastName");
      }

      if (BirthDate != null)
      {
        _sql_where_clauses.Add("   ac_holder_birth_date = @birthDate");
      }

      // At least two of the three criteria are required. For example, a name plus a birth date is
      // searched, but a name alone returns false without querying.
      if (_sql_where_clauses.Count < 2)
      {
        return false;
      }

      try
      {
        _sb.AppendLine("  SELECT   ac_account_id                          ");
        _sb.AppendLine("    FROM   accounts WITH(INDEX(IX_AC_HOLDER_ID))  ");

        if (_sql_where_clauses.Count > 0)
        {
          // The clauses are joined with AND on separate lines, so every supplied field must match.
          _sb.AppendLine(@"  WHERE " + String.Join(Environment.NewLine + " AND ", _sql_where_clauses.ToArray()));
        }

        using (DB_TRX _sql_tx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_tx.SqlTransaction.Connection, _sql_tx.SqlTransaction))
          {
            // Parameters are added under the same conditions as their clauses, so every
            // placeholder in the text has a value.
            if (!String.IsNullOrEmpty(Name))
            {
              _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = Name;
            }

            if (!String.IsNullOrEmpty(LastName))
            {
              _sql_cmd.Parameters.Add("@pLastName", SqlDbType.NVarChar).Value = LastName;
            }

            if (BirthDate != null)
            {
              // The nullable DateTime is bound as a SQL date, so only the day part takes part in
              // the comparison.
              _sql_cmd.Parameters.Add("@birthDate", SqlDbType.Date).Value = BirthDate;
            }

            using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
            {
              _da.Fill(Dt);
            }
          }
        }

        // Dt is returned even when empty. The bool tells callers whether any account matched.
        if (Dt.Rows.Count > 0)
        {
          return true;
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetAccountIDsFromPersonalData
    /// <summary>
    /// Collects the distinct ids that match a document, drawn from both customer record details and
    /// account holder ids. It returns true when any are found.
    /// </summary>
    public static Boolean GetCustomerIDsFromDocument(Int32 IdType, String DocumentId, out DataTable Dt)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      Dt = new DataTable();

      // An empty document yields an empty table and false, with no query.
      if (String.IsNullOrEmpty(DocumentId))
      {
        return false;
      }

      try
      {
        // DISTINCT over the UNION ALL removes ids that appear in both sources, so each id is
        // listed once.
        _sb.AppendLine("SELECT DISTINCT ac_account_id                                                                               ");
        _sb.AppendLine("           FROM  (                                                                                          ");
        _sb.AppendLine("                  SELECT   cur_customer_id AS ac_account_id                                                 ");
        _sb.AppendLine("                    FROM   customer_record_details                                                          ");
        _sb.AppendLine("                    JOIN   customer_records                                                                 ");
        _sb.AppendLine("                      ON  (cur_record_id = curd_record_id)                                                  ");
        // In this branch the detail rows are compared against the decrypted form of the document
        // number, with the default key argument.
        _sb.AppendLine("                   WHERE   curd_data = dbo.DecryptDocumentNumber(DEFAULT, @pHolderIdType, @pDocumentId)     ");
        // Detail rows are matched with a type offset by 6000 from the holder id type. For example,
        // id type 3 looks for curd_type 6003.
        _sb.AppendLine("                     AND   curd_type = 6000 + @pHolderIdType                                                ");
        _sb.AppendLine("                     AND   CUR_DELETED = 0                                                                  ");
        _sb.AppendLine("               UNION ALL                                                                                    ");
        _sb.AppendLine("                  SELECT   ac_account_id                                                                    ");
        _sb.AppendLine("                    FROM   accounts WITH(INDEX(IX_AC_HOLDER_ID))                                            ");
        _sb.AppendLine("                   WHERE   ac_holder_id_type = @pHolderIdType                                               ");
        // Account rows are matched on the same id type and on the encrypted document number, so
        // both sources are searched from one plain-text input.
        _sb.AppendLine("                     AND   ac_holder_id = dbo.EncryptDocumentNumber(DEFAULT, @pHolderIdType, @pDocumentId)  ");
        _sb.AppendLine("                 ) AS t                                                                                     ");

        using (DB_TRX _sql_tx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_tx.SqlTransaction.Connection, _sql_tx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.NVarChar, 50).Value = DocumentId;
            _sql_cmd.Parameters.Add("@pHolderIdType", SqlDbType.Int).Value = IdType;

            using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
            {
              _da.Fill(Dt);
            }
          }
        }

        // Dt keeps whatever was filled. The bool just reports whether there was at least one id.
        if (Dt.Rows.Count > 0)
        {
          return true;
        }

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GetCustomerIDsFromDocument

    /// <summary>
    /// Returns every account id, other than AccountId, whose encrypted holder id and type match the
    /// document. Unlike CheckIdAlreadyExists, no account types are excluded here.
    /// </summary>
    public static Int64[] GetDuplicateDocumentAccountsIds(String DocumentId, Int64 AccountId, ACCOUNT_HOLDER_ID_TYPE IdType)
    {
      System.Collections.Generic.List<Int64> _ids;
      string _sqlText;

      _ids = new System.Collections.Generic.List<long>();

      // An empty document gives an empty array rather than null.
      if (String.IsNullOrEmpty(DocumentId))
      {
        return _ids.ToArray();
      }

      try
      {
        // Encryption uses the default key argument, and the caller's account is excluded by id.
        _sqlText = " SELECT   AC_ACCOUNT_ID  "
                 + "   FROM   ACCOUNTS WITH(INDEX(IX_AC_HOLDER_ID))   "
                 + "  WHERE   AC_HOLDER_ID = dbo.EncryptDocumentNumber(DEFAULT, @pHolderIdType, @pDocumentId)               "
                 + "    AND   AC_HOLDER_ID_TYPE = @pHolderIdType        "
                 + "    AND   AC_ACCOUNT_ID <> @pAccountId          ";
        using (DB_TRX _sql_tx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sqlText, _sql_tx.SqlTransaction.Connection, _sql_tx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.NVarChar, 50).Value = DocumentId;
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _sql_cmd.Parameters.Add("@pHolderIdType", SqlDbType.Int).Value = IdType;

            // Each row's first column is read as Int64, in the order the server returns them.
            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                _ids.Add(_sql_reader.GetInt64(0));
              }
            }
          }
        }

        return _ids.ToArray();

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      // After a logged exception, whatever ids were read before the failure are returned.
      return _ids.ToArray();
    } // GetDuplicateDocumentAccountsIds

    /// <summary>
    /// Lists the ids of all accounts whose email validation status is anything other than 23.
    /// </summary>
    public static List<long> GetAccountIDsWithNotValidatedEmails()
    {
      List<long> _ids = new List<long>();
      string _sql = @" SELECT AC_ACCOUNT_ID                        
                        FROM   ACCOUNTS WITH(INDEX(IX_AC_HOLDER_ID))
                        WHERE  AC_HOLDER_EMAIL_VALIDATION_STATUS <> 23 ";

      try
      {
        using (DB_TRX _sql_tx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql, _sql_tx.SqlTransaction.Connection, _sql_tx.SqlTransaction))
          {
            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                _ids.Add(Convert.ToInt64(_sql_reader["AC_ACCOUNT_ID"]));
              } // while
            } // using SqlDataReader
          } // using SqlCommand
        } // using DB_TRX
      } // try
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        // Unlike the other lookups here, errors are logged and then rethrown, so callers never
        // receive a partial list.
        throw;
      }
      return _ids;
    } // GetAccountIDsWithNotValidatedEmails

    public static Int64 CheckDuplicateAccounts(CardData CardData, out String Message, out Boolean Allow, Boolean _bSave = false)
    {
      // The check runs inside a DB_TRX created here, and the result is returned before that
      // transaction is disposed.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return CheckDuplicateAccounts(CardData, out Message, out Allow, _db_trx.SqlTransaction, _bSave);
      }
    }

    /// <summary>
    /// Builds a query from whichever holder fields are configured as unique and finds the highest
    /// id of another live account matching all of them. Through Message and Allow, it reports
    /// whether saving may go on, based on the Account/AllowDuplicate setting and on whether that
    /// account is blocked.
    /// </summary>
    public static Int64 CheckDuplicateAccounts(CardData CardData, out String Message, out Boolean Allow, SqlTransaction SqlTrx, Boolean _bSave = false, Boolean IsPopUp = true)
    {
      StringBuilder _sql_str;
      StringBuilder _dosc_diff;
      Int64 _ac_acc_duplicated;
      Object _obj;
      Boolean _blocked;
      AccountBlockReason? _block_reason;
      Boolean _read_only;

      // Each unique field adds an AND clause, one parameter and one "-label: value" line to
      // _dosc_diff. Those lines are shown to the user in the duplicate message.
      _read_only = false;
      _sql_str = new StringBuilder();
      _dosc_diff = new StringBuilder();

      _ac_acc_duplicated = 0;

      try
      {
        using (SqlCommand _sql_command = new SqlCommand(string.Empty, SqlTrx.Connection, SqlTrx))
        {
          _sql_str.AppendLine(" SELECT ISNULL (MAX (AC_ACCOUNT_ID) ,0) ");
          _sql_str.AppendLine(" FROM   ACCOUNTS ");
          _sql_str.AppendLine(" WHERE AC_ACCOUNT_ID <> @pAccountId ");

          // @pAccountId is always the first parameter. Later, a parameter count above 1 means at
          // least one unique field was added.
          _sql_command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = CardData.AccountId;

          if (IsUniqueField("Name3"))
          {
            _sql_str.AppendLine(" AND AC_HOLDER_NAME3 = @pHolderName3 ");

            _sql_command.Parameters.Add("@pHolderName3", SqlDbType.NVarChar, 50).Value = CardData.PlayerTracking.HolderName3;
            _dosc_diff.AppendLine("-" + Resource.String("STR_FRM_ACCOUNT_USER_EDIT_NAME") + ": " + CardData.PlayerTracking.HolderName3);
          }

          if (IsUniqueField("Name4"))
          {
            _sql_str.AppendLine(" AND AC_HOLDER_NAME4 = @pHolderName4 ");

            _sql_command.Parameters.Add("@pHolderName4", SqlDbType.NVarChar, 50).Value = CardData.PlayerTracking.HolderName4;
            _dosc_diff.AppendLine("-" + Resource.String("STR_FRM_PLAYER_EDIT_NAME4") + ": " + CardData.PlayerTracking.HolderName4);
          }

          if (IsUniqueField("Name1"))
          {
            _sql_str.AppendLine(" AND AC_HOLDER_NAME1 = @pHolderName1 ");

            _sql_command.Parameters.Add("@pHolderName1", SqlDbType.NVarChar, 50).Value = CardData.PlayerTracking.HolderName1;
            _dosc_diff.AppendLine("-" + Resource.String("STR_FRM_PLAYER_EDIT_LAST_NAME1") + ": " + CardData.PlayerTracking.HolderName1);
          }

          if (IsUniqueField("Name2"))
          {
            _sql_str.AppendLine(" AND AC_HOLDER_NAME2 = @pHolderName2 ");

            _sql_command.Parameters.Add("@pHolderName2", SqlDbType.NVarChar, 50).Value = CardData.PlayerTracking.HolderName2;
            _dosc_diff.AppendLine("-" + Resource.String("STR_FRM_PLAYER_EDIT_LAST_NAME2") + ": " + CardData.PlayerTracking.HolderName2);
          }

          if (IsUniqueField("BirthDate"))
          {
            _sql_str.AppendLine(" AND AC_HOLDER_BIRTH_DATE = @pHolderBirthDate ");

            // An unset birth date (DateTime.MinValue) is sent as a database NULL rather than as
            // the minimum date.
            if (CardData.PlayerTracking.HolderBirthDate == DateTime.MinValue)
            {
              _sql_command.Parameters.Add("@pHolderBirthDate", SqlDbType.DateTime).Value = DBNull.Value;
            }
            else
            {
              _sql_command.Parameters.Add("@pHolderBirthDate", SqlDbType.DateTime).Value = CardData.PlayerTracking.HolderBirthDate;
            }

            // The message line still shows the birth date as stored on the card, even when it is
            // unset.
            _dosc_diff.AppendLine("-" + Resource.String("STR_FRM_PLAYER_EDIT_BIRTH_DATE") + ": " + CardData.PlayerTracking.HolderBirthDate.ToShortDateString());
          }

          if (IsUniqueField("Gender"))
          {
            _sql_str.AppendLine(" AND AC_HOLDER_GENDER = @pHolderGender ");

            _sql_command.Parameters.Add("@pHolderGender", SqlDbType.Int).Value = CardData.PlayerTracking.HolderGender;
            _dosc_diff.Append("-" + Resource.String("STR_UC_PLAYER_TRACK_GENDER") + ": ");

            // Gender
            if (CardData.PlayerTracking.HolderGender == 1)
            {
              _dosc_diff.AppendLine(Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_MALE"));
            }
            else
            {
              _dosc_diff.AppendLine(Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_FEMALE"));
            }
          }

          if (IsUniqueField("Document"))
          {
            // The document must match both its encrypted number and its type to count as the same.
            _sql_str.AppendLine(" AND (AC_HOLDER_ID = dbo.EncryptDocumentNumber(DEFAULT, @pHolderIdType, @pHolderId) AND AC_HOLDER_ID_TYPE = @pHolderIdType) ");

            _sql_command.Parameters.Add("@pHolderId", SqlDbType.NVarChar, 50).Value = CardData.PlayerTracking.HolderId;
            _sql_command.Parameters.Add("@pHolderIdType", SqlDbType.Int).Value = CardData.PlayerTracking.HolderIdType;
            _dosc_diff.AppendLine("-" + Resource.String("STR_FRM_PLAYER_EDIT_DOCUMENT") + ": " + CardData.PlayerTracking.HolderId);
          }

          if (IsUniqueField("Phone1"))
          {
            _sql_str.AppendLine(" AND AC_HOLDER_PHONE_NUMBER_01 = @pHolderPhone1 ");

            _sql_command.Parameters.Add("@pHolderPhone1", SqlDbType.NVarChar, 20).Value = CardData.PlayerTracking.HolderPhone01;
            _dosc_diff.AppendLine("-" + Resource.String("STR_UC_PLAYER_TRACK_PHONE_01") + ": " + CardData.PlayerTracking.HolderPhone01);
          }

          // Virtual cashier, virtual terminal, deleted and merged accounts are never treated as
          // duplicates.
          _sql_str.AppendLine(" AND AC_TYPE NOT IN (@pVirtualCashier, @pVirtualTerminal, @pAccountDeleted, @pAccountMerged) ");

          // With only @pAccountId present, no field is configured as unique, so no query runs and
          // the result stays 0.
          if (_sql_command.Parameters.Count > 1)
          {
            _sql_command.CommandText = _sql_str.ToString();
            _sql_command.Parameters.Add("@pVirtualCashier", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_CASHIER;
            _sql_command.Parameters.Add("@pVirtualTerminal", SqlDbType.Int).Value = AccountType.ACCOUNT_VIRTUAL_TERMINAL;
            _sql_command.Parameters.Add("@pAccountDeleted", SqlDbType.Int).Value = AccountType.ACCOUNT_DELETED;
            _sql_command.Parameters.Add("@pAccountMerged", SqlDbType.Int).Value = AccountType.ACCOUNT_MERGED;

            // The scalar comes from ISNULL(MAX(...),0), so 0 also means that no other account
            // matched.
            _obj = _sql_command.ExecuteScalar();

            if (_obj == null || _obj == DBNull.Value)
            {
              _ac_acc_duplicated = 0;
            }
            else
            {
              _ac_acc_duplicated = (Int64)_obj;
            }
          }
          // Check if the duplicated account is blocked
          DB_GetAccountBlockData(_ac_acc_duplicated, out _blocked, out _block_reason, SqlTrx);
        }
        // No duplicate means an empty message and Allow true. This happens before the block state
        // matters.
        if (_ac_acc_duplicated == 0)
        {
          Message = "";
          Allow = true;

          return _ac_acc_duplicated;
        }
        // The match is read-only only when that account is blocked with the reason
        // GAMINGHALL_CHANGES.
        if (_blocked && ((_block_reason != null) && (_block_reason == AccountBlockReason.GAMINGHALL_CHANGES)))
        {
          _read_only = true;
        }

        // When duplicates are allowed, the user gets a confirmation text listing the matching
        // fields, and Allow stays true.
        if (GeneralParam.GetBoolean("Account", "AllowDuplicate"))
        {
          if (_read_only)
          {
            Message = Resource.String("STR_DUPLICATE_ACCOUNTS_CONFIRMATION_READ_ONLY", _ac_acc_duplicated, _dosc_diff.ToString());
          }
          else
          {
            Message = Resource.String("STR_DUPLICATE_ACCOUNTS_CONFIRMATION", _ac_acc_duplicated, _dosc_diff.ToString());
          }

          // The resource text carries a literal backslash-r backslash-n, and it is turned into a
          // real line break here.
          Message = Message.Replace("\\r\\n", "\r\n");
          Allow = true;
        }
        else
        {
          // When duplicates are not allowed, the read-only warning omits the field list. IsPopUp
          // picks between two resource texts for it.
          if (_read_only)
          {
            if (IsPopUp)
            {
              Message = Resource.String("STR_DUPLICATE_ACCOUNTS_WARNING_READ_ONLY", _ac_acc_duplicated);
            }
            else
            {
              Message = Resource.String("STR_DUPLICATE_ACCOUNTS_WARNING_READ_ONLY_OLD", _ac_acc_duplicated);
            }
          }
          else
          {
            // The standard warning names the duplicate id and lists the matching fields, and Allow
            // becomes false.
            Message = Resource.String("STR_DUPLICATE_ACCOUNTS_WARNING", _ac_acc_duplicated, _dosc_diff.ToString());
          }

          Message = Message.Replace("\\r\\n", "\r\n");
          Allow = false;
        }

        return _ac_acc_duplicated;

      }
      catch (Exception ex)
      {
        // On an exception, a generic read error is shown and Allow is set to true. The id returned
        // is whatever was found before the failure, which may be 0.
        Message = Resource.String("STR_APP_GEN_ERROR_DATABASE_ERROR_READING");
        Allow = true;
        Log.Exception(ex);
      }

      return _ac_acc_duplicated;
    } // CheckDuplicateAccounts

    #endregion

  }
}
