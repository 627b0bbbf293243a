/*
 * Redeems account credit at the cashier inside a transaction owned by the caller, and records the
 * major-prize and withholding data that large prizes need. The public DB_CardCreditRedeem
 * overloads all lead to one worker method. That worker locks the account, computes the cash split,
 * applies anti-money-laundering checks and writes the balance change. It then creates or reuses an
 * operation, fills the account and cashier movement tables supplied to it, and builds vouchers.
 * The overload that creates those tables saves them afterwards, first repairing zero-amount tax
 * rows through UpdateTaxesValues. Every method reports failure by logging and returning false;
 * none commits or rolls back, so the caller decides the transaction's outcome.
 */
using System.Data.SqlClient;
using System.Text;
using System.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using WELVOLIA.Common.TITO;
using WELVOLIA.Common.CashDeskDrawGeneration;
using WELVOLIA.Common.ExternalPaymentAndSaleValidation;
using WELVOLIA.Common.TerminalDraw;



namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds only static methods and no fields, so each call depends solely on its arguments and on
  /// the rows it reads through the given transaction.
  /// </summary>
  public class AccountsRedeem
  {
    #region "Major prizes"


    /// <summary>
    /// Inserts the major-prize row for the jackpot tax types, using the shared SQL from
    /// GetMajorPrizeSql and the parameters from AddSqlParameters. Unlike DB_SaveMajorPrize, it does
    /// not queue document generation, create a withholding document or update the account holder.
    /// It returns true only when exactly one row was inserted; a parameter failure, any other row
    /// count or any exception gives false.
    /// </summary>
    public static Boolean DB_SaveMajorPrizeJackpot(Int64 OperationId,
                                                   WithholdData Withhold,
                                                   TYPE_CASH_REDEEM CashRedeem,
                                                   SqlTransaction SqlTx)
    
    {
      SqlCommand _sql_cmd;
      string _sql_txt;

      try
      {
        // The SQL text and the parameters added by AddSqlParameters must use the same placeholder
        // names; changing one without the other makes the insert fail when it executes.
        _sql_txt = GetMajorPrizeSql();

        using (_sql_cmd = new SqlCommand(_sql_txt, SqlTx.Connection, SqlTx))
        {
          // The command's own transaction is passed along, so the general-param reads inside
          // AddSqlParameters run on the same connection and transaction as the insert.
          if (!AddSqlParameters(OperationId, Withhold, CashRedeem, _sql_cmd.Transaction, ref _sql_cmd))
          {

            Log.Error("DB_SaveMajorPrizeJackpot: Adding parameters. Op= " + OperationId.ToString() + " Card=" + Withhold.AccountId.ToString());

            return false;
          }

          // The INSERT writes a single row, so any other affected count is treated as failure.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("DB_SaveMajorPrizeJackpot. Op= " + OperationId.ToString() + " Card=" + Withhold.AccountId.ToString());
            return false;
          }

          return true;

        } // using(_sql_cmd)


      }
      catch (Exception ex)
      {
        // Exceptions are logged and swallowed here; the caller sees only the false returned below.
        Log.Exception(ex);
      }

      return false;

    } // DB_SaveMajorPrizeJackpot



    /// <summary>
    /// Records a major prize for an operation in up to four steps: insert the ACCOUNT_MAJOR_PRIZES
    /// row, queue the operation in major_prizes_to_generate, create the withholding document at
    /// once when the print mode is IMMEDIATE, and optionally copy the holder's identity onto the
    /// account. Each step must succeed before the next one runs. The first failure returns false
    /// without undoing earlier writes, which stay in SqlTx until the caller rolls back.
    /// </summary>
    public static Boolean DB_SaveMajorPrize(Int64 OperationId,
                                            WithholdData Withhold, 
                                            TYPE_CASH_REDEEM CashRedeem,
                                            SqlTransaction SqlTx)
    {
      SqlCommand _sql_cmd;
      String _sql_txt;
      String _business_name;
      String _business_id1;
      String _business_id2;
      String _representative_name;
      String _representative_id1;
      String _representative_id2;
      Int32 _max_authorization_allowed;

      try
      {
        // The business and representative fields come from general params in the withholding
        // document group, read through SqlTx so they see the same data as the insert.
        _business_name = Misc.ReadGeneralParams("Witholding.Document", "Business.Name", SqlTx);
        _business_id1 = Misc.ReadGeneralParams("Witholding.Document", "Business.ID1", SqlTx);
        _business_id2 = Misc.ReadGeneralParams("Witholding.Document", "Business.ID2", SqlTx);

        _representative_name = Misc.ReadGeneralParams("Witholding.Document", "Representative.Name", SqlTx);
        _representative_id1 = Misc.ReadGeneralParams("Witholding.Document", "Representative.ID1", SqlTx);
        _representative_id2 = Misc.ReadGeneralParams("Witholding.Document", "Representative.ID2", SqlTx);

        // Same statement as GetMajorPrizeSql; AMP_DATETIME takes the database server clock through
        // GETDATE() rather than a client-supplied parameter.
        _sql_txt = " INSERT INTO ACCOUNT_MAJOR_PRIZES"
                  + "            ( AMP_OPERATION_ID"
                  + "            , AMP_ACCOUNT_ID "
                  + "            , AMP_DATETIME" //  DATETIME
                  + "            , AMP_PRIZE" //MONEY
                  + "            , AMP_WITHOLDING_TAX1 "
                  + "            , AMP_WITHOLDING_TAX2 "
                  + "            , AMP_WITHOLDING_TAX3 "
                  + "            , AMP_PLAYER_NAME " //NVARCHAR (150)
                  + "            , AMP_PLAYER_ID1 " //NVARCHAR (20)
                  + "            , AMP_PLAYER_ID2 " //NVARCHAR (20)
                  + "            , AMP_BUSINESS_NAME" //NVARCHAR (150)
                  + "            , AMP_BUSINESS_ID1" //NVARCHAR (20)
                  + "            , AMP_BUSINESS_ID2" //NVARCHAR (20)
                  + "            , AMP_REPRESENTATIVE_NAME" //NVARCHAR (150) 
                  + "            , AMP_REPRESENTATIVE_ID1" //NVARCHAR (20)
                  + "            , AMP_REPRESENTATIVE_ID2" //NVARCHAR (20) 
                  + "            , AMP_PLAYER_NAME1 " 
                  + "            , AMP_PLAYER_NAME2 " 
                  + "            , AMP_PLAYER_NAME3 " 
                  + "            , AMP_PLAYER_GENDER " 
                  + "            , AMP_PLAYER_BIRTH_DATE "
                  + "            , AMP_GENERATED_DOCUMENT" //BIT
                  + ") VALUES ( "
                  + "            @pOperationId"
                  + "            , @pAccountId "
                  + "            , GETDATE()" //  DATETIME
                  + "            , @pPrizeAmount" //  MONEY
                  + "            , @pWitholdingTax1 " // MONEY  
                  + "            , @pWitholdingTax2 " // MONEY      
                  + "            , @pWitholdingTax3 " // MONEY    
                  + "            , @pPlayerName" //NVARCHAR (150)
                  + "            , @pHolderId1" //NVARCHAR (20)
                  + "            , @pHolderId2" //NVARCHAR (20)
                  + "            , @pBusinessName" //NVARCHAR (150)
                  + "            , @pBusinessId1" //NVARCHAR (20)
                  + "            , @pBusinessId2" //NVARCHAR (20)
                  + "            , @pRepresentativeName" //NVARCHAR (150) 
                  + "            , @pRepresentativeId1" //NVARCHAR (20)
                  + "            , @pRepresentativeId2" //NVARCHAR (20) 
                  + "            , @pPlayerName1" // NVARCHAR (50)
                  + "            , @pPlayerName2" // NVARCHAR (50)  
                  + "            , @pPlayerName3" // NVARCHAR (50)
                  + "            , @pGender"  //  INT
                  + "            , @pBirth"  // DATETIME
                  + "            , @pGenerateDocument" //BIT
                  + ")";


        using (_sql_cmd = new SqlCommand(_sql_txt, SqlTx.Connection, SqlTx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Withhold.AccountId;
          _sql_cmd.Parameters.Add("@pPrizeAmount", SqlDbType.Money).Value = CashRedeem.prize.SqlMoney;
          _sql_cmd.Parameters.Add("@pWitholdingTax1", SqlDbType.Money).Value = CashRedeem.tax1.SqlMoney;       // MONEY      
          _sql_cmd.Parameters.Add("@pWitholdingTax2", SqlDbType.Money).Value = CashRedeem.tax2.SqlMoney;  // MONEY      
          _sql_cmd.Parameters.Add("@pWitholdingTax3", SqlDbType.Money).Value = CashRedeem.tax3.SqlMoney;  // MONEY      
          // The single-field player name is always stored as an empty string; the holder's name
          // goes into the three separate name columns below.
          _sql_cmd.Parameters.Add("@pPlayerName", SqlDbType.NVarChar, 150).Value = "";
          _sql_cmd.Parameters.Add("@pHolderId1", SqlDbType.NVarChar, 20).Value = Withhold.HolderId1;
          _sql_cmd.Parameters.Add("@pHolderId2", SqlDbType.NVarChar, 20).Value = Withhold.HolderId2;
          _sql_cmd.Parameters.Add("@pBusinessName", SqlDbType.NVarChar, 150).Value = _business_name;
          _sql_cmd.Parameters.Add("@pBusinessId1", SqlDbType.NVarChar, 20).Value = _business_id1;
          _sql_cmd.Parameters.Add("@pBusinessId2", SqlDbType.NVarChar, 20).Value = _business_id2;
          _sql_cmd.Parameters.Add("@pRepresentativeName", SqlDbType.NVarChar, 150).Value = _representative_name;
          _sql_cmd.Parameters.Add("@pRepresentativeId1", SqlDbType.NVarChar, 20).Value = _representative_id1;
          _sql_cmd.Parameters.Add("@pRepresentativeId2", SqlDbType.NVarChar, 20).Value = _representative_id2;
          _sql_cmd.Parameters.Add("@pPlayerName1", SqlDbType.NVarChar, 50).Value = Withhold.HolderName1;
          _sql_cmd.Parameters.Add("@pPlayerName2", SqlDbType.NVarChar, 50).Value = Withhold.HolderName2;
          _sql_cmd.Parameters.Add("@pPlayerName3", SqlDbType.NVarChar, 50).Value = Withhold.HolderName3;
          _sql_cmd.Parameters.Add("@pGender", SqlDbType.Int).Value = Withhold.HolderGender;
          _sql_cmd.Parameters.Add("@pBirth", SqlDbType.DateTime).Value = Withhold.HolderBirthDate;
          // The document flag stored with the row comes from the withholding configuration at
          // insert time, independent of whether the immediate document step below runs.
          _sql_cmd.Parameters.Add("@pGenerateDocument", SqlDbType.Bit).Value = Witholding.GenerateWitholdingDocument();

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("DB_SaveMajorPrize. Op= " + OperationId.ToString() + " Card=" + Withhold.AccountId.ToString());
            return false;
          }
        } // using(_sql_cmd)

        // Queues the operation for document generation only after the prize row exists; if this
        // fails, the method returns false with the prize row still written in the transaction.
        if (!DB_SaveMajorPrizeToGenerate(OperationId, SqlTx))
        {

          return false;
        }

        // In IMMEDIATE print mode the document is created now, and an empty result list counts as
        // failure; other modes skip this step.
        if (Witholding.WitholdingDocumentModeGenerate() == Witholding.WITHHOLDING_PRINT_MODE.IMMEDIATE
          && Witholding.DB_CreateWitholdingDoc(OperationId, SqlTx).Count == 0)
        {
          return false;
        }

        // A missing or non-numeric UpdateAccount value leaves the variable at 0 after TryParse;
        // like an explicit 0, this skips the account update.
        Int32.TryParse(GeneralParam.Value("Witholding.Document", "UpdateAccount"), out _max_authorization_allowed);
        // If Holder level not verified or "UpdateAccount" = 0 => continue
        if (Withhold.HolderLevel == 0 || _max_authorization_allowed == 0)
        {
          // With holder level 0 or the update disabled, the prize is recorded and queued, but the
          // account's holder data stays unchanged.
          return true;
        }

        // The UPDATE overwrites the holder's name parts, main ID, gender, birth date and user
        // type. Each document number is encrypted with EncryptDocumentNumber, using the ID type
        // already stored on the account for that slot. For ID1 and ID2, a NULL parameter makes the
        // CASE keep the existing column value.
        _sql_txt = "  SELECT   AC_HOLDER_NAME = @pOldName                  "
                 + "    FROM   ACCOUNTS                                    "
                 + "   WHERE   AC_ACCOUNT_ID = @pAccountId;                "

                 + " UPDATE   ACCOUNTS                                     "
                 + "    SET   AC_HOLDER_NAME         = @pNewName           "
                 + "        , AC_HOLDER_NAME1        = @pHolderName1       "
                 + "        , AC_HOLDER_NAME2        = @pHolderName2       "
                 + "        , AC_HOLDER_NAME3        = @pHolderName3       "
                 + "        , AC_HOLDER_ID           = [dbo].[EncryptDocumentNumber](@pAccountId, (SELECT TOP 1 AC_HOLDER_ID_TYPE FROM ACCOUNTS WHERE AC_ACCOUNT_ID = @pAccountId), @pHolderId )  "
                 + "        , AC_HOLDER_ID1          = CASE WHEN @pHolderId1 IS NULL THEN AC_HOLDER_ID1 ELSE [dbo].[EncryptDocumentNumber](@pAccountId, (SELECT TOP 1 AC_HOLDER_ID1_TYPE FROM ACCOUNTS WHERE AC_ACCOUNT_ID = @pAccountId), @pHolderId1 ) END       " 
                 + "        , AC_HOLDER_ID2          = CASE WHEN @pHolderId2 IS NULL THEN AC_HOLDER_ID2 ELSE [dbo].[EncryptDocumentNumber](@pAccountId, (SELECT TOP 1 AC_HOLDER_ID2_TYPE FROM ACCOUNTS WHERE AC_ACCOUNT_ID = @pAccountId), @pHolderId2 ) END       "  
                 + "        , AC_HOLDER_DOCUMENT_ID1 = @pHolderDocId1     "
                 + "        , AC_HOLDER_DOCUMENT_ID2 = @pHolderDocId2     "
                 + "        , AC_HOLDER_GENDER       = @pGender            "
                 + "        , AC_HOLDER_BIRTH_DATE   = @pBirth             "
                 + "        , AC_USER_TYPE           = @pUserType          "
                 + "  WHERE   AC_ACCOUNT_ID          = @pAccountId         ";
                 

        using (_sql_cmd = new SqlCommand(_sql_txt, SqlTx.Connection, SqlTx))
        {
          _sql_cmd.Parameters.Add("@pNewName", SqlDbType.NVarChar, 200).Value = Withhold.AccountHolderName;
          _sql_cmd.Parameters.Add("@pHolderName1", SqlDbType.NVarChar, 50).Value = Withhold.HolderName1;
          _sql_cmd.Parameters.Add("@pHolderName2", SqlDbType.NVarChar, 50).Value = Withhold.HolderName2;
          _sql_cmd.Parameters.Add("@pHolderName3", SqlDbType.NVarChar, 50).Value = Withhold.HolderName3;
          _sql_cmd.Parameters.Add("@pHolderId", SqlDbType.NVarChar, 50).Value = Withhold.HolderId;
          // When IsGenericRFC reports true for HolderId1, both ID parameters are sent as DBNull,
          // so the CASE expressions keep the account's current ID1 and ID2. Otherwise both new
          // values are encrypted and stored.
          if (!ValidateFormat.IsGenericRFC(Withhold.HolderId1))
          {
            _sql_cmd.Parameters.Add("@pHolderId1", SqlDbType.NVarChar, 50).Value = Withhold.HolderId1;
            _sql_cmd.Parameters.Add("@pHolderId2", SqlDbType.NVarChar, 50).Value = Withhold.HolderId2;
          }
          else
          {
            _sql_cmd.Parameters.Add("@pHolderId1", SqlDbType.NVarChar, 50).Value = DBNull.Value;
            _sql_cmd.Parameters.Add("@pHolderId2", SqlDbType.NVarChar, 50).Value = DBNull.Value;
          }
          _sql_cmd.Parameters.Add("@pHolderDocId1", SqlDbType.BigInt).Value = Withhold.HolderDocumentId1;
          _sql_cmd.Parameters.Add("@pHolderDocId2", SqlDbType.BigInt).Value = Withhold.HolderDocumentId2;
          _sql_cmd.Parameters.Add("@pGender", SqlDbType.Int).Value = Withhold.HolderGender;
          _sql_cmd.Parameters.Add("@pBirth", SqlDbType.DateTime).Value = Withhold.HolderBirthDate;
          // Every account updated here becomes a personal user type, whatever its type was before.
          _sql_cmd.Parameters.Add("@pUserType", SqlDbType.Int).Value = ACCOUNT_USER_TYPE.PERSONAL;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt, 8, "AC_ACCOUNT_ID").Value = Withhold.AccountId;

          // Declared as an output parameter; its value is not read after the command runs.
          _sql_cmd.Parameters.Add("@pOldName", SqlDbType.NVarChar, 50).Direction = ParameterDirection.Output;

          // ExecuteNonQuery counts the rows changed by the UPDATE, so exactly one account must
          // match AccountId for success.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("DB_UpdateWithold. Card not updated.");

            return false;
          }
        } // using(_sql_cmd)

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      
      return false;

    } // DB_SaveMajorPrize

    /// <summary>
    /// Shared INSERT text for the jackpot path. Its placeholders are exactly the set
    /// AddSqlParameters fills, and the statement in DB_SaveMajorPrize repeats the same columns and
    /// placeholders.
    /// </summary>
    static private String GetMajorPrizeSql()
    {
      return  " INSERT INTO ACCOUNT_MAJOR_PRIZES"
                 + "            ( AMP_OPERATION_ID"
                 + "            , AMP_ACCOUNT_ID "
                 + "            , AMP_DATETIME" //  DATETIME
                 + "            , AMP_PRIZE" //MONEY
                 + "            , AMP_WITHOLDING_TAX1 "
                 + "            , AMP_WITHOLDING_TAX2 "
                 + "            , AMP_WITHOLDING_TAX3 "
                 + "            , AMP_PLAYER_NAME " //NVARCHAR (150)
                 + "            , AMP_PLAYER_ID1 " //NVARCHAR (20)
                 + "            , AMP_PLAYER_ID2 " //NVARCHAR (20)
                 + "            , AMP_BUSINESS_NAME" //NVARCHAR (150)
                 + "            , AMP_BUSINESS_ID1" //NVARCHAR (20)
                 + "            , AMP_BUSINESS_ID2" //NVARCHAR (20)
                 + "            , AMP_REPRESENTATIVE_NAME" //NVARCHAR (150) 
                 + "            , AMP_REPRESENTATIVE_ID1" //NVARCHAR (20)
                 + "            , AMP_REPRESENTATIVE_ID2" //NVARCHAR (20) 
                 + "            , AMP_PLAYER_NAME1 " 
                 + "            , AMP_PLAYER_NAME2 " 
                 + "            , AMP_PLAYER_NAME3 " 
                 + "            , AMP_PLAYER_GENDER " 
                 + "            , AMP_PLAYER_BIRTH_DATE "
                 + "            , AMP_GENERATED_DOCUMENT" //BIT
                 + ") VALUES ( "
                 + "            @pOperationId"
                 + "            , @pAccountId "
                 + "            , GETDATE()" //  DATETIME
                 + "            , @pPrizeAmount" //  MONEY
                 + "            , @pWitholdingTax1 " // MONEY  
                 + "            , @pWitholdingTax2 " // MONEY      
                 + "            , @pWitholdingTax3 " // MONEY    
                 + "            , @pPlayerName" //NVARCHAR (150)
                 + "            , @pHolderId1" //NVARCHAR (20)
                 + "            , @pHolderId2" //NVARCHAR (20)
                 + "            , @pBusinessName" //NVARCHAR (150)
                 + "            , @pBusinessId1" //NVARCHAR (20)
                 + "            , @pBusinessId2" //NVARCHAR (20)
                 + "            , @pRepresentativeName" //NVARCHAR (150) 
                 + "            , @pRepresentativeId1" //NVARCHAR (20)
                 + "            , @pRepresentativeId2" //NVARCHAR (20) 
                 + "            , @pPlayerName1" // NVARCHAR (50)
                 + "            , @pPlayerName2" // NVARCHAR (50)  
                 + "            , @pPlayerName3" // NVARCHAR (50)
                 + "            , @pGender"  //  INT
                 + "            , @pBirth"  // DATETIME
                 + "            , @pGenerateDocument" //BIT
                 + ")";
    }
    /// <summary>
    /// Adds to SqlCmd every placeholder used by GetMajorPrizeSql, reading the business and
    /// representative data from general params through SqlTx. It returns false only if a read or a
    /// parameter add throws; the command may then hold a partial parameter set, and the caller
    /// returns false without executing it.
    /// </summary>
    static private Boolean AddSqlParameters(Int64 OperationId, WithholdData Withhold, TYPE_CASH_REDEEM CashRedeem, SqlTransaction SqlTx, ref SqlCommand SqlCmd)
    { 
      String _business_name;
      String _business_id1;
      String _business_id2;
      String _representative_name;
      String _representative_id1;
      String _representative_id2;

      try
      {
        // These six reads match those in DB_SaveMajorPrize, so a major prize row gets the same
        // company data whichever path writes it.
        _business_name = Misc.ReadGeneralParams("Witholding.Document", "Business.Name", SqlTx);
        _business_id1 = Misc.ReadGeneralParams("Witholding.Document", "Business.ID1", SqlTx);
        _business_id2 = Misc.ReadGeneralParams("Witholding.Document", "Business.ID2", SqlTx);

        _representative_name = Misc.ReadGeneralParams("Witholding.Document", "Representative.Name", SqlTx);
        _representative_id1 = Misc.ReadGeneralParams("Witholding.Document", "Representative.ID1", SqlTx);
        _representative_id2 = Misc.ReadGeneralParams("Witholding.Document", "Representative.ID2", SqlTx);

        SqlCmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
        SqlCmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Withhold.AccountId;
        SqlCmd.Parameters.Add("@pPrizeAmount", SqlDbType.Money).Value = CashRedeem.prize.SqlMoney;
        SqlCmd.Parameters.Add("@pWitholdingTax1", SqlDbType.Money).Value = CashRedeem.tax1.SqlMoney;       // MONEY      
        SqlCmd.Parameters.Add("@pWitholdingTax2", SqlDbType.Money).Value = CashRedeem.tax2.SqlMoney;  // MONEY      
        SqlCmd.Parameters.Add("@pWitholdingTax3", SqlDbType.Money).Value = CashRedeem.tax3.SqlMoney;  // MONEY      
        SqlCmd.Parameters.Add("@pPlayerName", SqlDbType.NVarChar, 150).Value = "";
        SqlCmd.Parameters.Add("@pHolderId1", SqlDbType.NVarChar, 20).Value = Withhold.HolderId1;
        SqlCmd.Parameters.Add("@pHolderId2", SqlDbType.NVarChar, 20).Value = Withhold.HolderId2;
        SqlCmd.Parameters.Add("@pBusinessName", SqlDbType.NVarChar, 150).Value = _business_name;
        SqlCmd.Parameters.Add("@pBusinessId1", SqlDbType.NVarChar, 20).Value = _business_id1;
        SqlCmd.Parameters.Add("@pBusinessId2", SqlDbType.NVarChar, 20).Value = _business_id2;
        SqlCmd.Parameters.Add("@pRepresentativeName", SqlDbType.NVarChar, 150).Value = _representative_name;
        SqlCmd.Parameters.Add("@pRepresentativeId1", SqlDbType.NVarChar, 20).Value = _representative_id1;
        SqlCmd.Parameters.Add("@pRepresentativeId2", SqlDbType.NVarChar, 20).Value = _representative_id2;
        SqlCmd.Parameters.Add("@pPlayerName1", SqlDbType.NVarChar, 50).Value = Withhold.HolderName1;
        SqlCmd.Parameters.Add("@pPlayerName2", SqlDbType.NVarChar, 50).Value = Withhold.HolderName2;
        SqlCmd.Parameters.Add("@pPlayerName3", SqlDbType.NVarChar, 50).Value = Withhold.HolderName3;
        SqlCmd.Parameters.Add("@pGender", SqlDbType.Int).Value = Withhold.HolderGender;
        SqlCmd.Parameters.Add("@pBirth", SqlDbType.DateTime).Value = Withhold.HolderBirthDate;
        SqlCmd.Parameters.Add("@pGenerateDocument", SqlDbType.Bit).Value = Witholding.GenerateWitholdingDocument();

        return true; 
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // AddSqlParameters


    /// <summary>
    /// Adds the operation to major_prizes_to_generate unless it is already there. For a duplicate,
    /// the IF NOT EXISTS guard skips the insert, so the affected count is not 1 and the method logs
    /// and returns false; a given operation can be queued with success only once.
    /// </summary>
    static private Boolean DB_SaveMajorPrizeToGenerate(Int64 OperationId,
                                         SqlTransaction SqlTx)
    {
      SqlCommand _sql_cmd;
      string _sql_txt;

      try
      {
        _sql_txt = " IF NOT EXISTS (SELECT mpg_operation_id "
                     + "              FROM major_prizes_to_generate "
                     + "             WHERE mpg_operation_id = @pOperationId) "
                     + " BEGIN "
                     + " INSERT INTO major_prizes_to_generate(mpg_operation_id) VALUES(@pOperationId) "
                     + " END ";


        using (_sql_cmd = new SqlCommand(_sql_txt, SqlTx.Connection, SqlTx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("DB_SaveMajorPrizeToGenerate. Op= " + OperationId.ToString());
            return false;
          }

          return true;

        } // using(_sql_cmd)


      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;

    } // DB_SaveMajorPrizeToGenerate

    #endregion

    /// <summary>
    /// Overload for callers without a tax type. It forwards to the next overload with TAX_DEFAULT,
    /// no hand-pay tax amount and no hand-pay id, so that overload creates the movement tables and
    /// saves them.
    /// </summary>
    public static Boolean DB_CardCreditRedeem(Int64 AccountId, WithholdData Withhold,
                                             PaymentOrder PayOrder, Currency AmountToSubstract, CASH_MODE CashMode, List<VoucherValidationNumber> ValidationNumbers,
                                             CreditRedeemSourceOperationType OperationType, CardData SourceCardData,
                                             OperationCode OpCode,
                                             SqlTransaction SqlTrx, Boolean IsApplyTaxes,
                                             CashierSessionInfo SessionInfo,
                                             out Currency TotalTaxes,
                                             out ArrayList VoucherList,
                                             out Boolean WitholdingNeeded,
                                             out String ErrorMessage,
                                             ref Int64 OperationId,
                                             WELVOLIA.Common.ExternalPaymentAndSaleValidation.ExternalValidationInputParameters ExpedInputParams = null,
                                             WELVOLIA.Common.ExternalPaymentAndSaleValidation.ExternalValidationOutputParameters ExpedOutputParams = null)
    {
      return DB_CardCreditRedeem(AccountId, Withhold
                                    , PayOrder, AmountToSubstract, CashMode, ValidationNumbers, OperationType, SourceCardData, OpCode, SqlTrx, IsApplyTaxes, SessionInfo
                                    , out TotalTaxes, out VoucherList, out WitholdingNeeded, out ErrorMessage, ref OperationId
                                    , CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_DEFAULT
                                    , ExpedInputParams, ExpedOutputParams);
    } // DB_CardCreditRedeem

    /// <summary>
    /// Runs a redeem whose account and cashier movements are collected in tables created here for
    /// SessionInfo, then saves both tables in SqlTrx. The worker overload does all the balance and
    /// database work; this method only persists the movements it produced. Before saving, it checks
    /// rows of two tax movement types for zero amounts and repairs them through UpdateTaxesValues.
    /// It returns true only when the worker succeeded and both saves succeeded.
    /// </summary>
    public static Boolean DB_CardCreditRedeem(Int64 AccountId, WithholdData Withhold,
                                          PaymentOrder PayOrder, Currency AmountToSubstract, CASH_MODE CashMode, List<VoucherValidationNumber> ValidationNumbers,
                                          CreditRedeemSourceOperationType OperationType, CardData SourceCardData,
                                          OperationCode OpCode,
                                          SqlTransaction SqlTrx, Boolean IsApplyTaxes,
                                          CashierSessionInfo SessionInfo,
                                          out Currency TotalTaxes,
                                          out ArrayList VoucherList,
                                          out Boolean WitholdingNeeded,
                                          out String ErrorMessage,
                                          ref Int64 OperationId,
                                          CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType,
                                          WELVOLIA.Common.ExternalPaymentAndSaleValidation.ExternalValidationInputParameters ExpedInputParams = null,
                                          WELVOLIA.Common.ExternalPaymentAndSaleValidation.ExternalValidationOutputParameters ExpedOutputParams = null,
                                          Decimal HPTaxAmount = 0m,
                                          Int64 HandPayId = -1L)
    {

      AccountMovementsTable _account_movements;
      CashierMovementsTable _cashier_movements;
      Boolean RedeemSuccess;

      ErrorMessage = String.Empty;

      // Both tables receive the cashier session; the worker reads it back through
      // CashierMovements.CashierSessionInfo when it inserts a new operation.
      _account_movements = new AccountMovementsTable(SessionInfo);
      _cashier_movements = new CashierMovementsTable(SessionInfo);

      if (DB_CardCreditRedeem(AccountId, Withhold, PayOrder, AmountToSubstract, CashMode, ValidationNumbers, OperationType, SourceCardData,
                               OpCode, SqlTrx, IsApplyTaxes, _account_movements, _cashier_movements,
                               out TotalTaxes, out VoucherList,
                               out WitholdingNeeded, out RedeemSuccess, out ErrorMessage, ref OperationId, TaxType,
                               ExpedInputParams, ExpedOutputParams, HPTaxAmount, HandPayId))
      {
        // Save AccountMovements Table

        try
        {
          // The worker sets RedeemSuccess only on its early exit where nothing changes. On the
          // full redeem path it stays false, so this branch is the one that persists the
          // movements.
          if (!RedeemSuccess)
          {
            try
            {
              DataTable _account_movements_table = _account_movements.getTable();
              Boolean _cant_save = false;

              // Account movement rows of types 4 and 13, and cashier movement rows of types 6 and
              // 14, are scanned. Any row whose values at item positions 5 and 6 are both zero
              // marks the tables for repair.
              String _filter = "(AM_TYPE = 4 OR AM_TYPE = 13)";
              DataRow[] _rows = _account_movements_table.Select(_filter);

              for (int _idx = 0; _idx < _rows.Length; _idx++)
              {
                if ((System.Decimal)_rows[_idx].ItemArray[5] == 0 && (System.Decimal)_rows[_idx].ItemArray[6] == 0)
                {
                  _cant_save = true;
                }
              }

              DataTable _cashier_movements_table = new DataTable();
              _cashier_movements_table = _cashier_movements.getTable();

              _filter = "";
              _rows = null;
              _filter = "(CM_TYPE = 6 OR CM_TYPE = 14)";
              _rows = _cashier_movements_table.Select(_filter);

              for (int _idx = 0; _idx < _rows.Length; _idx++)
              {
                if ((System.Decimal)_rows[_idx].ItemArray[5] == 0 && (System.Decimal)_rows[_idx].ItemArray[6] == 0)
                {
                  _cant_save = true;
                }
              }

              // Repair runs only when at least one such zero row was found; UpdateTaxesValues then
              // copies the cashier amounts into the account rows.
              if (_cant_save)
              {
                Log.Message("DB_CardCreditRedeem - ACCOUNT MOVEMENTS inconsistencies have been found, the value of taxes has been corrected");
                UpdateTaxesValues(ref _account_movements, ref _cashier_movements);
              }
            }
            catch (Exception _ex)
            {
              // The check is best effort: if it throws, the exception is logged and the movements
              // are still saved as they are.
              Log.Exception(_ex);
            }

            // Account movements are saved before cashier movements. If either save fails, the
            // method returns false, while the balance changes the worker already wrote remain in
            // SqlTrx until the caller rolls back.
            if (!_account_movements.Save(SqlTrx))
            {
              Log.Error("DB_CardCreditRedeem: Could not save account movements");

              return false;
            }

            // Save CashierMovements Table
            if (!_cashier_movements.Save(SqlTrx))
            {
              Log.Error("DB_CardCreditRedeem: Could not save cashier movements");

              return false;
            }

            ErrorMessage = String.Empty;
            RedeemSuccess = true;

            return true;
          }
        }
        catch (System.Exception _ex)
        {
          Log.Exception(_ex);
        }
      }

      Log.Error("DB_CardCreditRedeem: Operation not completed");

      return false;
    } // DB_CardCreditRedeem

    /// <summary>
    /// Overload for callers that supply their own movement tables. It forwards with TAX_DEFAULT and
    /// the default hand-pay values, and leaves saving those tables to the caller.
    /// </summary>
    public static Boolean DB_CardCreditRedeem(Int64 AccountId, WithholdData Withhold,
                                               PaymentOrder PayOrder, Currency AmountToSubstract, CASH_MODE CashMode, List<VoucherValidationNumber> ValidationNumbers,
                                               CreditRedeemSourceOperationType OperationType, CardData SourceCardData,
                                               OperationCode OpCode,
                                               SqlTransaction SqlTrx, Boolean IsApplyTaxes,
                                               AccountMovementsTable AccountMovements, 
                                               CashierMovementsTable CashierMovements,
                                               out Currency TotalTaxes, out ArrayList VoucherList, out Boolean WitholdingNeeded, out Boolean RedeemSuccess, out String ErrorMessage,
                                               ref Int64 OperationId,
                                               WELVOLIA.Common.ExternalPaymentAndSaleValidation.ExternalValidationInputParameters ExpedInputParams = null,                                               
                                               WELVOLIA.Common.ExternalPaymentAndSaleValidation.ExternalValidationOutputParameters ExpedOutputParams = null)
    {
      return DB_CardCreditRedeem(AccountId, Withhold
                       , PayOrder, AmountToSubstract, CashMode, ValidationNumbers, OperationType,
                       SourceCardData, OpCode, SqlTrx, IsApplyTaxes, AccountMovements, CashierMovements
                                    , out TotalTaxes, out VoucherList, out WitholdingNeeded, out RedeemSuccess, out ErrorMessage
                                    , ref OperationId
                                    , CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_DEFAULT
                                    , ExpedInputParams, ExpedOutputParams);
    }


    /// <summary>
    /// Worker that performs the redeem in SqlTrx. It locks the account, loads card data, and
    /// computes the cash, devolution and cancellation split with CashAmount. It then checks
    /// anti-money-laundering limits, applies the balance change and updates account columns. It
    /// creates an operation when OperationId is 0 and validates check payments. Finally it appends
    /// account and cashier movements in a fixed order while tracking a running balance, builds
    /// vouchers and records major prizes. Movements are only added to the tables passed in, never
    /// saved here.
    /// </summary>
    public static Boolean DB_CardCreditRedeem(Int64 AccountId, WithholdData Withhold,
                                           PaymentOrder PayOrder, Currency AmountToSubstract, CASH_MODE CashMode, List<VoucherValidationNumber> ValidationNumbers,
                                           CreditRedeemSourceOperationType OperationType, CardData SourceCardData,
                                           OperationCode OpCode,
                                           SqlTransaction SqlTrx, Boolean IsApplyTaxes,
                                           AccountMovementsTable AccountMovements,
                                           CashierMovementsTable CashierMovements,
                                           out Currency TotalTaxes, out ArrayList VoucherList, out Boolean WitholdingNeeded, out Boolean RedeemSuccess, out String ErrorMessage,
                                           ref Int64 OperationId,
                                           CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType,
                                           WELVOLIA.Common.ExternalPaymentAndSaleValidation.ExternalValidationInputParameters ExpedInputParams = null,
                                           WELVOLIA.Common.ExternalPaymentAndSaleValidation.ExternalValidationOutputParameters ExpedOutputParams = null,
                                           Decimal HPTaxAmount = 0m,
                                           Int64 HandPayId = -1L)
    {
      MultiPromos.AccountBalance _total_initial_balance;
      MultiPromos.AccountBalance _balance_to_add;
      MultiPromos.AccountBalance _updated_balance;
      MultiPromos.AccountBalance _final_initial_balance;
      MultiPromos.AccountBalance _current_initial_balance;

      Decimal _current_points;
      MultiPromos.PromoBalance _pr;
      MultiPromos.PromoBalance _final_promo_balance;

      CardData _card;
      String _str_sql;
      String _error_message;
      Int64 _playsession_id;

      Boolean[] _split_tax_moves;
      DataTable _banks_accounts_table;
      TYPE_CASH_REDEEM _devolution;
      TYPE_CASH_REDEEM _cancellation;
      TYPE_CASH_REDEEM _CashRedeem;
      TYPE_SPLITS _splits;
      CashAmount _cash_amount;
      Currency _max_devolution;

      ArrayList _promo_vouchers;

      Boolean _is_chips_operation;

      Boolean _antimoneylaundering_enabled;
      Boolean _antimoneylaundering_allowed;
      ENUM_ANTI_MONEY_LAUNDERING_LEVEL _antimoneylaundering_level;
      Decimal _accessible_provision;

      // The out values are set before the try block, so every return path, including the exception
      // path, leaves them assigned.
      _cash_amount = new CashAmount();
      VoucherList = new ArrayList();
      WitholdingNeeded = false;
      RedeemSuccess = false;
      ErrorMessage = String.Empty;

      PrizeComputationMode _prize_computation_mode;

      TotalTaxes = (Currency)0;

      // A chips purchase with cashout changes several steps below: it forces the chips tax type,
      // uses the caller's card data, adjusts custody and the balance check, and skips some account
      // updates.
      _is_chips_operation = (OperationType == CreditRedeemSourceOperationType.CHIPS_PURCHASE_WITH_CASHOUT);

      // Read once; later only KeepCountingForever is tested, when the new maximum devolution is
      // computed.
      _prize_computation_mode = (PrizeComputationMode)GeneralParam.GetInt32("Cashier", "PrizeComputationMode");
      
      try
      {

        if (OperationType == CreditRedeemSourceOperationType.CHIPS_PURCHASE_WITH_CASHOUT)
        {
          // A chips purchase always uses the chips tax type, overriding the TaxType the caller
          // passed.
          TaxType = CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_CHIPS;
        }

        // Tax rates for the chosen type. The three entries are read later to compute cashier tax
        // movements, and may be zeroed in place when taxes are waived.
        TaxParameters _taxes = TaxParameters.Read(TaxType);

        // SECURITY-ACCESS to Account and Card data, exclusively.
        // Avoid i.e. cashless deposits during the redeem.
        if (!MultiPromos.Trx_UpdateAccountBalance(AccountId, MultiPromos.AccountBalance.Zero, out _current_initial_balance, out _current_points, out _playsession_id, SqlTrx))
        {
          Log.Error("DB_CardCreditRedeem: Could not lock account: " + AccountId);

          return false;
        }

        // Hand pays and chips purchases use the caller's card data as given; other types reload
        // the card inside the transaction after the lock.
        if (OperationType == CreditRedeemSourceOperationType.PAY_HANDPAY || _is_chips_operation)
        {
          _card = SourceCardData;
        }
        else
        {
          _card = new CardData();
          if (!CardData.DB_CardGetAllData(AccountId, _card, SqlTrx))
          {
            Log.Error("DB_CardCreditRedeem: Could not get card data. Accout_Id = " + AccountId);

            return false;
          }
        }

        // Si el reedeem es por premio con o sin recarga
        if (OpCode == OperationCode.PRIZE_PAYOUT || OpCode == OperationCode.PRIZE_PAYOUT_AND_RECHARGE || OpCode == OperationCode.PROMOTION_WITH_TAXES)
        {
          // Prize payouts and taxed promotions clear the card's cancellable operations and totals
          // in memory, so the cash computation finds nothing to cancel or return. These operation
          // codes also skip the play-session check below.
          _card.Cancellable.Operations.Clear();
          _card.Cancellable.TotalBalance = MultiPromos.AccountBalance.Zero;
          _card.Cancellable.TotalOperationAmount = 0;
          _card.Cancellable.TotalCashInTaxAmount = 0;
        }
        else
        {
          // Check expired card - no playing
          if (!_card.IsVirtualCard && _playsession_id != 0)
          {
            Log.Warning(String.Format("DB_CardCreditRedeem: Virtual account = {0} Or player is in play session = {1}", _card.AccountId, _playsession_id));
            return false;
          }
        }

        // Read Split configuration
        if (!Split.ReadSplitParameters(out _splits))
        {
          // A failed split read ends the redeem before any balance change has been made.
          return false;
        } 

        if (_is_chips_operation)
        {
          // BONUSES cannot be redeemed in chips purchase.
          if (!WELVOLIA.Common.TITO.Utils.IsTitoMode() || WELVOLIA.Common.TITO.Utils.IsMico2())
          {
            // For chips purchases outside TITO mode, or when IsMico2 is true, the card's own
            // balance replaces the balance returned by the lock.
            _current_initial_balance = _card.AccountBalance;
          }
        }

        // Pairs the balance with the points read at lock time; this is the input to both cash
        // computations below.
        _pr = new MultiPromos.PromoBalance(_current_initial_balance, _current_points);

        // Delete terminal draw pending recharges
        if (!_is_chips_operation && Misc.IsTerminalDrawEnabled())
        {
          // Pending terminal-draw recharges of the account are deleted before the redeem is
          // computed; chips purchases leave them in place.
          if (!WELVOLIA.Common.TerminalDraw.TerminalDraw.DB_DeleteTerminalDrawRechargeByAccountId(_card.AccountId,
                                                                                             WELVOLIA.Common.TerminalDraw.TerminalDraw.StatusTerminalDraw.PENDING,
                                                                                             SqlTrx))
          {
            Log.Error("DB_CardCreditRedeem: Error in DB_DeleteTerminalDrawRechargeByAccountId()");

            return false;
          }
        }

        // Ordinary redeems use CalculateCashAmount, which takes IsApplyTaxes and the tax type.
        // Prize payouts and taxed promotions use the variant with redeemable taxes, which takes
        // the operation code instead. Both produce the final promo balance and the redeem,
        // devolution and cancellation breakdowns used below; if either fails, the method returns
        // false.
        if (OpCode != OperationCode.PROMOTION_WITH_TAXES && OpCode != OperationCode.PRIZE_PAYOUT && OpCode != OperationCode.PRIZE_PAYOUT_AND_RECHARGE)
        {
          // 1. Calculate biggest cashable amount available for devolution
          // 2. Correct if desired amount is less than the max
          if (!_cash_amount.CalculateCashAmount(CashMode, _splits, _pr, AmountToSubstract, _is_chips_operation, IsApplyTaxes, false, _card,
                                                 TaxType, out _final_promo_balance,
                                                 out _CashRedeem, out _devolution, out _cancellation))
          {
            return false;
          }
        }
        else
        {
          if (!_cash_amount.CalculateCashAmountWithRedeemableTaxes(CashMode, _splits, _pr, AmountToSubstract, _is_chips_operation, false, _card,
            OpCode, out _final_promo_balance, out _CashRedeem, out _devolution, out _cancellation))
          {
            return false;
          }
        }

        // Target balance after the redeem; the balance delta and the later consistency check are
        // both measured against it.
        _final_initial_balance = _final_promo_balance.Balance;

        TotalTaxes = _CashRedeem.TotalTaxes;

        // Under this setting, the hand-pay tax amount passed by the caller replaces both the
        // computed total taxes and tax1.
        if (Misc.IsEveriTaxesEnabled())
        {
          TotalTaxes = (Currency)HPTaxAmount;
          _CashRedeem.tax1 = (Currency)HPTaxAmount;
        }

        // When the balance would not change and nothing is paid, the method reports success
        // without touching the account, creating an operation or adding any movement.
        if (_final_initial_balance.TotalBalance == _current_initial_balance.TotalBalance
         && (decimal)_CashRedeem.TotalPaid == 0)
        {
          RedeemSuccess = true;

          return true;
        }

        // The limits are checked against the amount AmountByExternalControl derives from the
        // redeem; a failed check ends the method before any balance change.
        if (!Accounts.CheckAntiMoneyLaunderingFilters(AccountId
                                                , ENUM_CREDITS_DIRECTION.Redeem
                                                , Accounts.AmountByExternalControl(_CashRedeem)
                                                , SqlTrx
                                                , out _antimoneylaundering_level
                                                , out _antimoneylaundering_enabled
                                                , out _antimoneylaundering_allowed))
        {
          return false;
        }

        // The Identification, Report and MaxAllowed levels continue only when the filter allowed
        // the operation, by jumping to the None case; otherwise they log and fail. An unknown
        // level fails. None and the two warning levels continue directly.
        switch (_antimoneylaundering_level)
        {
          case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.Identification:
            if (_antimoneylaundering_allowed)
            {
              goto case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.None;
            }
            Log.Error("DB_CardCreditRedeem: Account " + AccountId.ToString() + ". Identificacion: Must identify in CashDesk.");
            return false;

          case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.Report:
            if (_antimoneylaundering_allowed)
            {
              goto case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.None;
            }
            Log.Error("DB_CardCreditRedeem: Account " + AccountId.ToString() + ". Report: Must identify in CashDesk.");

            return false;

          case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.MaxAllowed:
            if (_antimoneylaundering_allowed)
            {
              goto case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.None;
            }
            Log.Error("DB_CardCreditRedeem: Account " + AccountId.ToString() + ". MaxAllowed: Must identify in CashDesk.");

            return false;

          default:
            Log.Error("DB_CardCreditRedeem: Account " + AccountId.ToString() + ". Anti MoneyLaundering level unknown: " + _antimoneylaundering_level.ToString() + ".");

            return false;

          case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.None:
          case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.IdentificationWarning:
          case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.ReportWarning:

            // Starting point for the balance delta; it is reduced below when lost promotions are
            // cancelled.
            _total_initial_balance = new MultiPromos.AccountBalance(_current_initial_balance);

            // When balance or points are lost, each row of lost_promotions must be cancelled, and
            // the balance and points they release may not exceed the lost amounts computed
            // earlier. Either mismatch ends the method with false.
            if (_devolution.lost_balance.Balance.TotalBalance > 0 || _devolution.lost_balance.Points > 0)
            {
              MultiPromos.PromoBalance _unused;

              if (AccountPromotion.Trx_PromotionApplySystemAction(AccountPromotion.Trx_CancelByPlayerPromotion
                                                                , _devolution.lost_promotions
                                                                , false
                                                                , out _unused
                                                                , SqlTrx) != _devolution.lost_promotions.Rows.Count)
              {
                return false;
              }

              if (_unused.Balance.TotalBalance > _devolution.lost_balance.Balance.TotalBalance
               || _unused.Points > _devolution.lost_balance.Points)
              {
                return false;
              }

              // The released promotion balance is taken out of the starting point before the delta
              // is computed.
              _total_initial_balance = _current_initial_balance - _unused.Balance;
            }

            // Custody in the starting point is capped at the devolution custody before the delta
            // is taken. For example, with 40 in custody, a devolution custody of 25 and a final
            // custody of 0, the delta removes 25 rather than 40.
            _total_initial_balance.CustodyProvision = Math.Min(_total_initial_balance.CustodyProvision, (decimal)_devolution.DevolutionCustody);
            // Negative components of this delta are amounts taken out of the account, and positive
            // ones are amounts added.
            _balance_to_add = _final_initial_balance - _total_initial_balance;

            if (CashMode == CASH_MODE.TOTAL_REDEEM)
            {
              // When cash mode is TOTAL REDEEM, all profit will be lost.
              _balance_to_add.Reserved = -_current_initial_balance.Reserved;
            }
            else
            {
              // In "Partial redeem" substract the maximum possible from the reserved
              _accessible_provision = _current_initial_balance.TotalRedeemable + _balance_to_add.TotalRedeemable;

              if (_accessible_provision < _current_initial_balance.Reserved)
              {
                _balance_to_add.Reserved = _accessible_provision - _current_initial_balance.Reserved;
              }
            }

            // For chips purchases outside TITO mode, custody is reduced further by
            // CalculateDevolutionCustody. It is applied to the redeemable amount being removed
            // (the delta negated), bounded by the card's cancellable custody and its maximum
            // devolution for chips.
            if (_is_chips_operation && !WELVOLIA.Common.TITO.Utils.IsTitoMode())
            {
              DevolutionPrizeParts _parts_app = new DevolutionPrizeParts(OperationType == CreditRedeemSourceOperationType.CHIPS_PURCHASE_WITH_CASHOUT);
              _parts_app.MaxDevolutionCustody = (Currency)_card.Cancellable.TotalBalance.CustodyProvision;
              _balance_to_add.CustodyProvision -= _parts_app.CalculateDevolutionCustody(
                                  (Currency)(-_balance_to_add.Redeemable),
                                      _card.MaxDevolutionForChips,
                                    OperationType == CreditRedeemSourceOperationType.CHIPS_PURCHASE_WITH_CASHOUT);
            }

            // Applies the whole delta in one update and returns the balance now stored for the
            // account.
            if (!MultiPromos.Trx_UpdateAccountBalance(AccountId, _balance_to_add, out _updated_balance, SqlTrx))
            {
              return false;
            }

            // The stored balance must equal the target. A mismatch is tolerated only for chips
            // purchases outside TITO mode, or when IsMico2 is true.
            if (_final_initial_balance != _updated_balance)
            {
              if (!_is_chips_operation || (WELVOLIA.Common.TITO.Utils.IsTitoMode() && !WELVOLIA.Common.TITO.Utils.IsMico2()))
              { return false; }
            }

            // Ternima el deposito del jugador
            if (_CashRedeem.is_deposit)
            {
              // A deposit redeem sets the account's deposit and card-paid fields to zero; exactly
              // one account row must change.
              _str_sql = "UPDATE   ACCOUNTS "
                       + "   SET   AC_DEPOSIT    = 0 "
                       + "       , AC_CARD_PAID  = 0 "
                       + " WHERE   AC_ACCOUNT_ID = @pAccountId ";

              using (SqlCommand _sql_cmd = new SqlCommand(_str_sql, SqlTrx.Connection, SqlTrx))
              {
                _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = _card.AccountId;

                if (_sql_cmd.ExecuteNonQuery() != 1)
                {
                  return false;
                }
              }
            }

            // Actualización de la cantidad máxima reembolsable
            if (_final_promo_balance.Balance.TotalRedeemable == 0 && OpCode != OperationCode.PROMOTION_WITH_TAXES && OpCode != OperationCode.PRIZE_PAYOUT && OpCode != OperationCode.PRIZE_PAYOUT_AND_RECHARGE)
            {
              _max_devolution = (Currency)0;
            }
            else
            {
              _max_devolution = (Currency)Math.Max(0m, (Decimal)_card.MaxDevolution - (Decimal)_devolution.TotalDevolution);
            }

            if (_prize_computation_mode == PrizeComputationMode.KeepCountingForever)
            {
              _max_devolution = (Currency)Math.Max(0m, (Decimal)_card.MaxDevolution - (Decimal)_devolution.TotalDevolution);
            }

            // AC_INITIAL_CASH_IN and the last-activity time are written except for chips purchases
            // outside TITO mode. The cancellable operation link is cleared only for ordinary
            // redeems, so prize payouts leave it as it was.
            if (!_is_chips_operation || WELVOLIA.Common.TITO.Utils.IsTitoMode())
            {
              _str_sql = "UPDATE   ACCOUNTS "
                       + "   SET   AC_INITIAL_CASH_IN          = @pNewMaxDevolution ";

              if (OpCode != OperationCode.PROMOTION_WITH_TAXES && OpCode != OperationCode.PRIZE_PAYOUT && OpCode != OperationCode.PRIZE_PAYOUT_AND_RECHARGE)
              {
                _str_sql += "       , AC_CANCELLABLE_OPERATION_ID = NULL";
              }

              _str_sql += "       , AC_LAST_ACTIVITY            = GETDATE() ";

              _str_sql += " WHERE   AC_ACCOUNT_ID             = @pAccountId ";

              using (SqlCommand _sql_cmd = new SqlCommand(_str_sql, SqlTrx.Connection, SqlTrx))
              {
                _sql_cmd.Parameters.Add("@pNewMaxDevolution", SqlDbType.Money).Value = _max_devolution.SqlMoney;
                _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = _card.AccountId;

                if (_sql_cmd.ExecuteNonQuery() != 1)
                {
                  return false;
                }
              }
            }

            // With a check payment, check plus cash must equal the total. Outside TITO mode, the
            // total must also equal the amount paid by this redeem.
            if (PayOrder.CheckPayment > 0)
            {
              if (PayOrder.TotalPayment != PayOrder.CheckPayment + PayOrder.CashPayment)
              {
                return false;
              }

              if (!WELVOLIA.Common.TITO.Utils.IsTitoMode())
              {
                if (PayOrder.TotalPayment != _CashRedeem.TotalPaid)
                {
                  return false;
                }
              }
            }

            // A nonzero OperationId from the caller is reused. With 0, a new operation is inserted
            // and returned through the ref parameter; it is recorded as the C2GO code for
            // gaming-table cash outs and as CASH_OUT otherwise.
            if (OperationId == 0)
            {
              // Create a common Operation for GiftRedeem and CreditRedeem
              if (!Operations.DB_InsertOperation((OperationCode)(OpCode == OperationCode.C2GO_CASH_OUT_INTERNAL || OpCode == OperationCode.C2GO_CASH_OUT_EXTERNAL ? (Int32)OpCode : (Int32)OperationCode.CASH_OUT), 
                                                 AccountId,
                                                 CashierMovements.CashierSessionInfo.CashierSessionId, 0, 0, _CashRedeem.TotalPaid, (Currency)0, 0, 0, String.Empty,
                                                 out OperationId, out _error_message, SqlTrx, ExpedInputParams, ExpedOutputParams))
              {
                ErrorMessage = _error_message;
                Log.Error("DB_CardCreditRedeem. Error llamando a DB_InsertOperation. CardId: " + _card.AccountId);

                return false;
              }
            }

            // Whether withholding is needed is decided from the prize amount alone.
            if (!Witholding.CheckWitholding(_CashRedeem.prize, out WitholdingNeeded, out _split_tax_moves))
            {
              return false;
            }

            // A partial redeem that needs withholding must come with Withhold data, unless it is a
            // chips purchase.
            if (WitholdingNeeded && CashMode == CASH_MODE.PARTIAL_REDEEM
                                 && !_is_chips_operation
                                 && Withhold == null)
            {
              Log.Error("DB_CardCreditRedeem. Can't do a partial redeem if Withold is needed. CardId: " + _card.AccountId);

              return false;
            }

            // The check-payment path requires payment orders to be enabled, an amount at or above
            // the minimum and readable bank accounts. When documents are generated, it also needs
            // a bank account row matching BankId, whose columns fill the order's document data.
            if (PayOrder.CheckPayment > 0)
            {
              if (!PaymentOrder.IsEnabled())
              {
                return false;
              }

              if (PayOrder.CheckPayment < PaymentOrder.MinAmount())
              {
                return false;
              }

              if (!PaymentOrder.BanksAccounts(true, out _banks_accounts_table, SqlTrx))
              {
                return false;
              }

              if (PaymentOrder.IsGenerateDocumentEnabled())
              {
                // Get it from Bank Account (for Document Data)
                DataRow[] _rows = _banks_accounts_table.Select("BA_ACCOUNT_ID = " + PayOrder.BankId);

                if (_rows.Length == 0)
                {
                  return false;
                }

                PayOrder.BankName = (String)_rows[0][1];       // BA_DESCRIPTION
                PayOrder.EffectiveDays = (String)_rows[0][3]; // BA_AVAILABLE_DAYS
                PayOrder.BankCustomerNumber = (String)_rows[0][4];
                PayOrder.BankAccountNumber = (String)_rows[0][5];
                PayOrder.PaymentType = (String)_rows[0][6];
              }

              // The order records the balance from the card data read before this redeem's balance
              // update.
              PayOrder.AccountBalance = (Currency)_card.AccountBalance.TotalBalance;
              // For Documentation
              PayOrder.CashRedeem = _CashRedeem;

              //Save in Table PAYMENT_ORDER
              if (!PaymentOrder.DB_Save(OperationId, PayOrder, SqlTrx))
              {
                Log.Error("DB_CardCreditRedeem.Save Payment Order OpId=" + OperationId + "CardId=" + _card.AccountId);

                return false;
              }

              // Mobil Bank Operation. Save Payment Order Doc, if must
              if (PaymentOrder.IsGenerateDocumentEnabled())
              {
                if (!PaymentOrder.DB_CreatePaymentOrderDoc(OperationId, SqlTrx))
                {
                  Log.Error("DB_CardCreditRedeem.Save Payment Order OpId=" + OperationId + "CardId=" + _card.AccountId);

                  return false;
                }
              }
            }

            // Restore redeemable cost of promotions not redeemable
            if (!AccountPromotion.Trx_SetRedeemableCostOfPromotionNRE(_card.AccountId
                                                                    , _devolution.lost_promotions
                                                                    , (Decimal)_CashRedeem.TotalRedeemed
                                                                    , _final_initial_balance.TotalRedeemable
                                                                    , SqlTrx))
            {
              return false;
            }

            MovementType _account_mov;

            // Running balance: each movement below uses it as its before value, and most subtract
            // their amount, so one movement's after value becomes the next movement's before
            // value.
            Currency _ini_balance = _card.CurrentBalance;

            if (_is_chips_operation)
            {
              // For chips purchases outside TITO mode, or with reception enabled, the card is
              // reloaded after the balance update. The redeemable amount read at lock time is then
              // added back in memory, so the running balance starts from the reloaded balance plus
              // that amount.
              if (!WELVOLIA.Common.TITO.Utils.IsTitoMode() || Misc.IsReceptionEnabled())
              {
                Currency _total_redeemable = (Currency)_current_initial_balance.Redeemable;
                _card = new CardData();
                if (!CardData.DB_CardGetAllData(AccountId, _card, SqlTrx))
                {
                  return false;
                }

                _card.AccountBalance.Redeemable += (Decimal)_total_redeemable;
                _card.CurrentBalance += _total_redeemable;

                _ini_balance = _card.CurrentBalance;
              }
            }

            if (PayOrder.CheckPayment > 0)
            {
              // The check payment gets its own cashier movement, ahead of the cash-out movements.
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.CHECK_PAYMENT, PayOrder.CheckPayment, _card.AccountId, _card.TrackData);
            }

            // Redeemable amount from Gaming Table.
            if (OpCode == OperationCode.C2GO_CASH_OUT_INTERNAL || OpCode == OperationCode.C2GO_CASH_OUT_EXTERNAL)
            {
              // A gaming-table cash out records the amount after taxes when taxes apply, and the
              // gross prize otherwise.
              if (IsApplyTaxes)
              {
                CashierMovements.Add(OperationId, (OpCode == OperationCode.C2GO_CASH_OUT_INTERNAL ? CASHIER_MOVEMENT.CASH_OUT_INTERNAL : CASHIER_MOVEMENT.CASH_OUT_EXTERNAL), _CashRedeem.TotalRedeemAfterTaxes, _card.AccountId, _card.TrackData);
              }
              else
              {
                CashierMovements.Add(OperationId, (OpCode == OperationCode.C2GO_CASH_OUT_INTERNAL ? CASHIER_MOVEMENT.CASH_OUT_INTERNAL : CASHIER_MOVEMENT.CASH_OUT_EXTERNAL), _CashRedeem.prize, _card.AccountId, _card.TrackData);
              }
            }

            // CASH_OUT records the amount after taxes, unless taxes are not applied and the waiver
            // is enabled; then it records the full redeemed amount.
            if (IsApplyTaxes || !Tax.EnableTitoTaxWaiver(true))
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.CASH_OUT, _CashRedeem.TotalRedeemAfterTaxes, _card.AccountId, _card.TrackData);
            }
            else
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.CASH_OUT, _CashRedeem.TotalRedeemed, _card.AccountId, _card.TrackData);
            }

            // Gaming Table
            if (OpCode == OperationCode.C2GO_CASH_OUT_INTERNAL || OpCode == OperationCode.C2GO_CASH_OUT_EXTERNAL)
            {
              // Create Account Movement for Initial Redeemable amounts (redeem + service charge + taxes)
              if (_CashRedeem.TotalRedeemAfterTaxes > 0)
              {
                // This account movement leaves the running balance unchanged, since its before and
                // after values are both the current running balance.
                AccountMovements.Add(OperationId, _card.AccountId, (OpCode == OperationCode.C2GO_CASH_OUT_INTERNAL ? MovementType.CashOutInternalGamingTable : MovementType.CashOutExternalGamingTable), _ini_balance, _CashRedeem.TotalRedeemAfterTaxes, _CashRedeem.TotalTaxes, _ini_balance);
              }
            }

            // Cancellation account movement
            if (_devolution.TotalDevolution > 0)
            {
              // Cancellation
              if (_devolution.cancellation > 0)
              {
                // Cancellation comes first, then devolution, each lowering the running balance;
                // 500 with a cancellation of 20 and a devolution of 100 ends at 380.
                AccountMovements.Add(OperationId, _card.AccountId, MovementType.Cancellation, _ini_balance, _devolution.cancellation, 0, _ini_balance - _devolution.cancellation);

                _ini_balance -= _devolution.cancellation;
              }

              // Devolutions
              if (_devolution.devolution > 0)
              {
                AccountMovements.Add(OperationId, _card.AccountId, MovementType.Devolution, _ini_balance, _devolution.devolution, 0, _ini_balance - _devolution.devolution);

                _ini_balance -= _devolution.devolution;
              }
            }

            // Cancellation cashier movement
            if (_devolution.cancellation > 0)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.CANCEL_SPLIT1, _devolution.cancellation, _card.AccountId, _card.TrackData);
            }
            
            // Because && binds tighter than ||, this reads as: a cancellation with a company B
            // cancellation share, or pending terminal-draw recharges with that share.
            if (_devolution.cancellation > 0 && _splits.company_b.cancellation_pct > 0 || Misc.Common_CheckPendingTerminalDrawsRecharges(_card.AccountId) && _splits.company_b.cancellation_pct >0)
            {
              // The split-2 cashier movement takes its amount from the cancellation breakdown, not
              // from the devolution one.
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.CANCEL_SPLIT2, _cancellation.cancellation, _card.AccountId, _card.TrackData);

              // The promotion-cancel movements are added only when the lost promo redeemable, less
              // any pending terminal-draw recharges, covers the cancellation. For example, 60 lost
              // with 15 pending leaves 45, which is enough for a cancellation of 40 but not for
              // 50.
              Currency _CancelAmount = (Currency)_CashRedeem.lost_balance.Balance.PromoRedeemable;
                        
              if (Misc.Common_CheckPendingTerminalDrawsRecharges(AccountId))
              {
                _CancelAmount = (Currency)(_CashRedeem.lost_balance.Balance.PromoRedeemable - (Decimal)Misc.Common_GetPendingAmountTerminalDrawsRecharges(AccountId));
              }

              if (_CancelAmount >= _cancellation.cancellation)
              {
                AccountMovements.Add(OperationId, _card.AccountId, MovementType.CancelPromotionRedeemable
                                                                 , _ini_balance
                                                                 , _cancellation.cancellation, 0, _ini_balance - _cancellation.cancellation);
                CashierMovements.Add(OperationId, CASHIER_MOVEMENT.CANCEL_PROMOTION_REDEEMABLE, _cancellation.cancellation, _card.AccountId, _card.TrackData);

                _ini_balance -= _cancellation.cancellation;
              }
            }

            // Devolutions cashier movements
            if (_devolution.devolution > 0)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.DEV_SPLIT1, _devolution.devolution, _card.AccountId, _card.TrackData);

              // Devolution split 2 is recorded only when company B has a devolution share, using
              // the devolution amount from the cancellation breakdown.
              if (_splits.company_b.devolution_pct > 0)
              {
                CashierMovements.Add(OperationId, CASHIER_MOVEMENT.DEV_SPLIT2, _cancellation.devolution, _card.AccountId, _card.TrackData);
              }
            }

            if (_CashRedeem.prize > 0)
            {
              // The prize movement lowers the running balance by the prize and raises it by the
              // total taxes, then each tax is subtracted below, so the net change is minus the
              // prize. For example, 380 with a prize of 300 and taxes of 20 + 10 goes to 110, then
              // 90, then 80.
              AccountMovements.Add(OperationId, _card.AccountId, MovementType.CashOut, _ini_balance, _CashRedeem.prize, _CashRedeem.TotalTaxes, _ini_balance - _CashRedeem.prize + _CashRedeem.TotalTaxes);

              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PRIZES, _CashRedeem.prize, _card.AccountId, _card.TrackData);
              _ini_balance = _ini_balance - _CashRedeem.prize + _CashRedeem.TotalTaxes;

              // For prize payouts and taxed promotions, the federal-tax account movement is always
              // added, even when tax1 is zero; other operations add their type-specific movement
              // only for a positive tax1.
              if (OpCode == OperationCode.PROMOTION_WITH_TAXES || OpCode == OperationCode.PRIZE_PAYOUT || OpCode == OperationCode.PRIZE_PAYOUT_AND_RECHARGE)
              {
                AccountMovements.Add(OperationId, _card.AccountId, MovementType.PromotionRedeemableFederalTax, _ini_balance, _CashRedeem.tax1, 0, _ini_balance - _CashRedeem.tax1);
              }
              else if (_CashRedeem.tax1 > 0)
              {
                _account_mov = Tax.GetAccountMovement(TaxType, Tax.NumberType.Tax1);
                AccountMovements.Add(OperationId, _card.AccountId, _account_mov, _ini_balance, _CashRedeem.tax1, 0, _ini_balance - _CashRedeem.tax1);
              }

              // When taxes are not applied and the waiver is enabled, the rates are zeroed in
              // place, so the cashier taxes recomputed below come out as zero.
              if (!IsApplyTaxes && Tax.EnableTitoTaxWaiver(true))
              {
                _taxes[0].TaxPct = (Percentage)0m;
                _taxes[1].TaxPct = (Percentage)0m;
                _taxes[2].TaxPct = (Percentage)0m;
              }

              // With the waiver enabled, cashier tax movements are recomputed from the rate and
              // the prize rather than taken from the redeem breakdown. Inside this block the
              // condition comes down to IsApplyTaxes or CashierTaxOnPrizeMode.
              if (Tax.EnableTitoTaxWaiver(true))
              {
                if (IsApplyTaxes || !Tax.EnableTitoTaxWaiver(true) || DevolutionPrizeParts.CashierTaxOnPrizeMode())
                {
                  // The prize is rounded to cents before multiplying, and the product is rounded
                  // again, away from zero. With a rate that converts to 0.1 and a prize of
                  // 1234.565, the prize becomes 1234.57 and the tax 123.457 rounds to 123.46.
                  Decimal _cashier_tax1_amount = (Decimal)_taxes[0].TaxPct * Math.Round((Decimal)_CashRedeem.prize, 2, MidpointRounding.AwayFromZero);
                  _cashier_tax1_amount = Math.Round(_cashier_tax1_amount, 2, MidpointRounding.AwayFromZero);

                  // Zero passes this test, so a movement is added even when the computed tax is 0.
                  if (_cashier_tax1_amount >= 0)
                  {
                    CASHIER_MOVEMENT _tax_rd_cashier_mov = Tax.GetCashierMovement(TaxType, Tax.NumberType.Tax1);
                    CashierMovements.Add(OperationId, _tax_rd_cashier_mov,
                    _cashier_tax1_amount, _card.AccountId, _card.TrackData);
                  }
                }
              }
              else if (OpCode == OperationCode.PROMOTION_WITH_TAXES || OpCode == OperationCode.PRIZE_PAYOUT || OpCode == OperationCode.PRIZE_PAYOUT_AND_RECHARGE)
              {
                CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PROMOTION_REDEEMABLE_FEDERAL_TAX, _CashRedeem.tax1, _card.AccountId, _card.TrackData);
              } 
              else
              {
                CASHIER_MOVEMENT _tax_rd_cashier_mov = Tax.GetCashierMovement(TaxType, Tax.NumberType.Tax1);
                CashierMovements.Add(OperationId, _tax_rd_cashier_mov, _CashRedeem.tax1, _card.AccountId, _card.TrackData);
              }
              // The tax is subtracted from the running balance whichever branch recorded it,
              // matching the total taxes added back by the prize movement.
              _ini_balance -= _CashRedeem.tax1;

              if (OpCode == OperationCode.PROMOTION_WITH_TAXES || OpCode == OperationCode.PRIZE_PAYOUT || OpCode == OperationCode.PRIZE_PAYOUT_AND_RECHARGE)
              {
                AccountMovements.Add(OperationId, _card.AccountId, MovementType.PromotionRedeemableStateTax, _ini_balance, _CashRedeem.tax2, 0, _ini_balance - _CashRedeem.tax2);
              }
              else if (_CashRedeem.tax2 > 0)
              {
                _account_mov = Tax.GetAccountMovement(TaxType, Tax.NumberType.Tax2);
                AccountMovements.Add(OperationId, _card.AccountId, _account_mov, _ini_balance, _CashRedeem.tax2, 0, _ini_balance - _CashRedeem.tax2);
              }

              if (Tax.EnableTitoTaxWaiver(true))
              {
                if (IsApplyTaxes || !Tax.EnableTitoTaxWaiver(true) || DevolutionPrizeParts.CashierTaxOnPrizeMode())
                {
                  // Unlike tax1, this multiplies the unrounded prize as a Currency product and
                  // then rounds the result to cents.
                  Decimal _Tax1 = (Decimal)((Currency)(Decimal)_taxes[1].TaxPct * _CashRedeem.prize);
                  _Tax1 = Math.Round(_Tax1, 2, MidpointRounding.AwayFromZero);

                  if (_Tax1 >= 0)
                  {
                    CASHIER_MOVEMENT _tax_rd_cashier_mov = Tax.GetCashierMovement(TaxType, Tax.NumberType.Tax2);
                    CashierMovements.Add(OperationId, _tax_rd_cashier_mov, _Tax1, _card.AccountId, _card.TrackData);
                  }
                }
              }
              else if (OpCode == OperationCode.PROMOTION_WITH_TAXES || OpCode == OperationCode.PRIZE_PAYOUT || OpCode == OperationCode.PRIZE_PAYOUT_AND_RECHARGE)
              {
                CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PROMOTION_REDEEMABLE_STATE_TAX, _CashRedeem.tax2, _card.AccountId, _card.TrackData);
              }
              else
              {
                CASHIER_MOVEMENT _tax_rd_cashier_mov = Tax.GetCashierMovement(TaxType, Tax.NumberType.Tax2);
                CashierMovements.Add(OperationId, _tax_rd_cashier_mov, _CashRedeem.tax2, _card.AccountId, _card.TrackData);
              }
              _ini_balance -= _CashRedeem.tax2;

              if (OpCode == OperationCode.PROMOTION_WITH_TAXES || OpCode == OperationCode.PRIZE_PAYOUT || OpCode == OperationCode.PRIZE_PAYOUT_AND_RECHARGE)
              {
                AccountMovements.Add(OperationId, _card.AccountId, MovementType.PromotionRedeemableCouncilTax, _ini_balance, _CashRedeem.tax3, 0, _ini_balance - _CashRedeem.tax3);
              }
              else if (_CashRedeem.tax3 > 0)
              {
                _account_mov = Tax.GetAccountMovement(TaxType, Tax.NumberType.Tax3);
                AccountMovements.Add(OperationId, _card.AccountId, _account_mov, _ini_balance, _CashRedeem.tax3, 0, _ini_balance - _CashRedeem.tax3);
              }

              if (Tax.EnableTitoTaxWaiver(true))
              {
                if (IsApplyTaxes || !Tax.EnableTitoTaxWaiver(true) || DevolutionPrizeParts.CashierTaxOnPrizeMode())
                {
                  Decimal _Tax2 = (Decimal)((Currency)(Decimal)_taxes[2].TaxPct * _CashRedeem.prize);
                  _Tax2 = Math.Round(_Tax2, 2, MidpointRounding.AwayFromZero);

                  if (_Tax2 >= 0)
                  {
                    CASHIER_MOVEMENT _tax_rd_cashier_mov = Tax.GetCashierMovement(TaxType, Tax.NumberType.Tax3);
                    CashierMovements.Add(OperationId, _tax_rd_cashier_mov, _Tax2, _card.AccountId, _card.TrackData);
                  }
                }
              }
              else if (OpCode == OperationCode.PROMOTION_WITH_TAXES || OpCode == OperationCode.PRIZE_PAYOUT || OpCode == OperationCode.PRIZE_PAYOUT_AND_RECHARGE)
              {
                CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PROMOTION_REDEEMABLE_COUNCIL_TAX, _CashRedeem.tax3, _card.AccountId, _card.TrackData);
              }
              else if (_CashRedeem.tax3 > 0)
              {
                CASHIER_MOVEMENT _tax_rd_cashier_mov = Tax.GetCashierMovement(TaxType, Tax.NumberType.Tax3);
                CashierMovements.Add(OperationId, _tax_rd_cashier_mov, _CashRedeem.tax3, _card.AccountId, _card.TrackData);
              }
              _ini_balance -= _CashRedeem.tax3;

              // Tax custody
              if (_CashRedeem.tax_return > 0)
              {
                // The tax return is recorded as both subtracted and added, so the running balance
                // is unchanged.
                AccountMovements.Add(OperationId, _card.AccountId, MovementType.TaxReturningOnPrizeCoupon, _ini_balance, _CashRedeem.tax_return, _CashRedeem.tax_return, _ini_balance);
                CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_RETURNING_ON_PRIZE_COUPON, _CashRedeem.tax_return, _card.AccountId, _card.TrackData);
                _ini_balance = _ini_balance - _CashRedeem.tax_return + _CashRedeem.tax_return;
              }
            }

            // Tax custody
            if (_CashRedeem.DevolutionCustody > 0)
            {
              // Returned custody is recorded with equal sub and add amounts, leaving the running
              // balance unchanged; this runs even when no prize was paid.
              AccountMovements.Add(OperationId, _card.AccountId, MovementType.TaxReturnCustody, _ini_balance, _CashRedeem.DevolutionCustody, _CashRedeem.DevolutionCustody, _ini_balance);
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_RETURNING_CUSTODY, _CashRedeem.DevolutionCustody, _card.AccountId, _card.TrackData);
              _ini_balance = _ini_balance - _CashRedeem.DevolutionCustody + _CashRedeem.DevolutionCustody;
            }

            if (_CashRedeem.decimal_rounding != 0)
            {
              // Any nonzero rounding, negative values included, produces both movements with equal
              // sub and add amounts.
              AccountMovements.Add(OperationId, _card.AccountId, MovementType.DecimalRounding,
                        _ini_balance,
                        _CashRedeem.decimal_rounding,
                        _CashRedeem.decimal_rounding,
                        _ini_balance);
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.DECIMAL_ROUNDING, _CashRedeem.decimal_rounding, _card.AccountId, _card.TrackData);
              _ini_balance = _ini_balance - _CashRedeem.decimal_rounding + _CashRedeem.decimal_rounding;
            }

            if (_CashRedeem.service_charge > 0)
            {
              Currency _split2_pct;
              Currency _split2_amount;

              // The split-2 share of the service charge is computed once and passed to the cashier
              // movement as its last argument.
              Accounts.CalculateSplit2Tax(_CashRedeem.service_charge, out _split2_pct, out _split2_amount);

              AccountMovements.Add(OperationId, _card.AccountId, MovementType.ServiceCharge, _ini_balance, _CashRedeem.service_charge, _CashRedeem.service_charge, _ini_balance);

              if (!_is_chips_operation)
              {
                CASHIER_MOVEMENT _tmp_cashier_mov;

                _tmp_cashier_mov = CASHIER_MOVEMENT.SERVICE_CHARGE_ON_COMPANY_A;
                // Any value other than B, compared in upper case, attributes the charge to company
                // A; a missing value defaults to B. Cashier and gaming-table charges read separate
                // params.
                if (GeneralParam.GetString("Cashier.ServiceCharge", "AttributedToCompany", "B").ToUpper() == "B")
                {
                  _tmp_cashier_mov = CASHIER_MOVEMENT.SERVICE_CHARGE;
                }

                CashierMovements.Add(OperationId, _tmp_cashier_mov, _CashRedeem.service_charge, _card.AccountId, _card.TrackData, "", "", 0, 0, 0, _split2_amount);
              }
              else
              {
                CASHIER_MOVEMENT _tmp_cashier_mov;

                _tmp_cashier_mov = CASHIER_MOVEMENT.SERVICE_CHARGE_GAMING_TABLE_ON_COMPANY_A;
                if (GeneralParam.GetString("GamingTables.ServiceCharge", "AttributedToCompany", "B").ToUpper() == "B")
                {
                  _tmp_cashier_mov = CASHIER_MOVEMENT.SERVICE_CHARGE_GAMING_TABLE;
                }

                CashierMovements.Add(OperationId, _tmp_cashier_mov, _CashRedeem.service_charge, _card.AccountId, _card.TrackData, "", "", 0, 0, 0, _split2_amount);
              }

              _ini_balance = _ini_balance - _CashRedeem.service_charge + _CashRedeem.service_charge;
            }

            _promo_vouchers = null;
            if (_CashRedeem.lost_balance.Balance.TotalBalance > 0 || _CashRedeem.lost_balance.Points > 0)
            {
              // Lost Balance
              if (_CashRedeem.lost_balance.Balance.TotalNotRedeemable > 0
                  && OpCode != OperationCode.PRIZE_PAYOUT
                  && OpCode != OperationCode.PRIZE_PAYOUT_AND_RECHARGE
                  && OpCode != OperationCode.PROMOTION_WITH_TAXES)
              {
                AccountMovements.Add(OperationId, _card.AccountId, MovementType.CancelNotRedeemable, _ini_balance, _CashRedeem.lost_balance.Balance.TotalNotRedeemable, 0, _ini_balance - _CashRedeem.lost_balance.Balance.TotalNotRedeemable);
                CashierMovements.Add(OperationId, CASHIER_MOVEMENT.CANCEL_NOT_REDEEMABLE, _CashRedeem.lost_balance.Balance.TotalNotRedeemable, _card.AccountId, _card.TrackData);

                _ini_balance = (Currency)((Decimal)_ini_balance - _CashRedeem.lost_balance.Balance.TotalNotRedeemable);
              }

              // Lost Points
              if (_CashRedeem.lost_balance.Points > 0)
              {
                // The points movement uses the points read at lock time as its before value, kept
                // apart from the money running balance.
                AccountMovements.Add(OperationId, _card.AccountId, MovementType.CancelPromotionPoint, _current_points, _CashRedeem.lost_balance.Points, 0, _current_points - _CashRedeem.lost_balance.Points);
                CashierMovements.Add(OperationId, CASHIER_MOVEMENT.CANCEL_PROMOTION_POINT, _CashRedeem.lost_balance.Points, _card.AccountId, _card.TrackData);
              }

              if (_devolution.lost_promotions != null && _devolution.lost_promotions.Rows.Count > 0)
              {
                Int32 _promo_voucher_enabled;

                // A missing or non-numeric param disables promotion vouchers. A value of 1 passes
                // true to PromoLost, and values above 1 pass false.
                if (!Int32.TryParse(Misc.ReadGeneralParams("Cashier.Voucher", "VoucherOnPromotionCancelled"), out _promo_voucher_enabled))
                {
                  _promo_voucher_enabled = 0;
                }

                if (_promo_voucher_enabled > 0)
                {
                  if (!VoucherBuilder.PromoLost(_card.VoucherAccountInfo()
                                              , _card.AccountId
                                              , _splits
                                              , _promo_voucher_enabled == 1
                                              , _devolution.lost_promotions
                                              , false
                                              , OperationId
                                              , PrintMode.Print
                                              , SqlTrx
                                              , out _promo_vouchers))
                  {
                    return false;
                  }
                }
              }
            }

            if (_CashRedeem.is_deposit && _CashRedeem.card_deposit > 0)
            {
              // The deposit-out account movement has equal before and after values. Its cashier
              // type depends on whether the card player goes to company B.
              AccountMovements.Add(OperationId, _card.AccountId, MovementType.DepositOut, _ini_balance, _CashRedeem.card_deposit, 0, _ini_balance);
              CashierMovements.Add(OperationId, Misc.IsCardPlayerToCompanyB() ? CASHIER_MOVEMENT.TYPE_DEPOSIT_OUT_COMPANY_B : CASHIER_MOVEMENT.DEPOSIT_OUT, _CashRedeem.card_deposit, _card.AccountId, _card.TrackData);
            }

            // Add NotPlayedRecharge to CashierMovements(MSS) - Only Cashier
            if (_cancellation.not_played_recharge > 0 && !_is_chips_operation)
            {
              // This is the only cashier movement add in the method whose result is checked; if it
              // fails, the redeem returns false.
              if (!CashierMovements.Add(OperationId,
                                        CASHIER_MOVEMENT.NOT_PLAYED_RECHARGE_REFUNDED,
                                        _cancellation.not_played_recharge,
                                        AccountId,
                                        _card.TrackData))
              {
                return false;
              }
            }

            // For chips purchases, the vouchers show the redeemable amount read at lock time;
            // otherwise they show the card's current balance, which may come from the reload
            // above.
            Currency _available_balance = _is_chips_operation ? (Currency)_current_initial_balance.Redeemable : _card.CurrentBalance;

            // Add Redeem Vouchers
            if (Misc.IsEveriTaxesEnabled())
            {
              // Under the same setting that replaced the taxes with HPTaxAmount, the voucher
              // builder receives the redeem breakdown in place of the devolution one.
              _devolution = _CashRedeem;
            }

            // VoucherList is replaced by the builder's result, and any promotion-loss vouchers
            // built earlier are appended after it.
            VoucherList = VoucherBuilder.CashOut(_card.VoucherAccountInfo(), _card.AccountId, _available_balance, _splits, _devolution, _cancellation
                                              , OperationId
                                              , PrintMode.Print
                                              , ValidationNumbers
                                              , PayOrder
                                              , OpCode
                                              , SqlTrx
                                              , _is_chips_operation
                                              , IsApplyTaxes
                                              , OperationType == CreditRedeemSourceOperationType.DEFAULT
                                              , TaxType
                                              , HandPayId);

            // Add the missing vouchers to the list
            if (_promo_vouchers != null)
            {
              foreach (Voucher _item in _promo_vouchers)
              {
                VoucherList.Add(_item);
              }
            }

            // Generates MajorPrize.
            if (WitholdingNeeded && !DB_SaveMajorPrize(OperationId, Withhold, _CashRedeem, SqlTrx))
            {
              Log.Error("DB_CardCreditRedeem.DB_SaveMajorPrize OpId=" + OperationId + "CardId=" + _card.AccountId);

              return false;
            }

            // For either jackpot tax type, a major-prize row is also written, and WithholdData is
            // built from the card data when the caller passed none.
            if (TaxType.Equals(CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_W2G) || TaxType.Equals(CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_1042S))
            {
              if (Withhold == null)
              {
                Withhold = new WithholdData(_card);
              }

              if (!DB_SaveMajorPrizeJackpot(OperationId, Withhold, _CashRedeem, SqlTrx))
              {
                Log.Error("DB_CardCreditRedeem.DB_SaveMajorPrizeJackpot OpId=" + OperationId + "CardId=" + _card.AccountId);

                return false;
              }
            }

            // On success, all movements remain in the caller's tables, unsaved, and OperationId
            // holds the operation used.
            return true;
        } // Switch
      }
      catch (System.Exception _ex)
      {
        // An exception ends the redeem with false; writes already made stay in SqlTrx until the
        // caller rolls back.
        Log.Exception(_ex);
      }

      return false;
    } // DB_CardCreditRedeem

    /// <summary>
    /// Repairs account movement rows of types 4 and 13 whose sub plus add is zero, using cashier
    /// movement rows of types 6 and 14. Cashier amounts are copied with sub and add swapped: a
    /// cashier row with sub 0 and add 25 gives the account row sub 25 and add 0. When several
    /// cashier rows share a type, the last one's values are used, and every account row of that
    /// type is overwritten. Errors are logged as messages.
    /// </summary>
    private static void UpdateTaxesValues(ref AccountMovementsTable AccountMovements, ref CashierMovementsTable CashierMovements)
    {
      decimal _cm_tax_sub = 0;
      decimal _cm_tax_add = 0;
      decimal _cm_tax1p_sub = 0;
      decimal _cm_tax1p_add = 0;

      DataRow[] _dr_cm_taxes = null;
      DataRow[] _dr_cm_taxes1p = null;
      DataTable _dt = null;

      try
      {
        string _query = "(AM_TYPE = '4' AND (AM_SUB_AMOUNT + AM_ADD_AMOUNT) = 0) OR (AM_TYPE = '13' AND (AM_SUB_AMOUNT + AM_ADD_AMOUNT) = 0) ";

        // Nothing is changed unless at least one account row with a zero sum exists.
        if (AccountMovements.getTable().Select(_query).Length > 0)
        {
          Log.Message("Wrong taxes values were found in AccountMovements datatable");
          _dr_cm_taxes = CashierMovements.getTable().Select("CM_TYPE = '6'");

          // When no cashier row of a type exists, its values stay at 0, and account rows of the
          // matching type are set to zero.
          if (_dr_cm_taxes.Length > 0)
          {
            foreach (DataRow _dr in _dr_cm_taxes)
            {
              _cm_tax_sub = (decimal)_dr["CM_SUB_AMOUNT"];
              _cm_tax_add = (decimal)_dr["CM_ADD_AMOUNT"];
            }
          }
          _dr_cm_taxes1p = CashierMovements.getTable().Select("CM_TYPE = '14'");

          if (_dr_cm_taxes1p.Length > 0)
          {
            foreach (DataRow _dr1p in _dr_cm_taxes1p)
            {
              _cm_tax1p_sub = (decimal)_dr1p["CM_SUB_AMOUNT"];
              _cm_tax1p_add = (decimal)_dr1p["CM_ADD_AMOUNT"];
            }
          }
          _dt = AccountMovements.getTable();

          foreach (DataRow dr1 in _dt.Rows)
          {
            if ((int)dr1["AM_TYPE"] == 4)
            {
              dr1["AM_SUB_AMOUNT"] = _cm_tax_add;
              dr1["AM_ADD_AMOUNT"] = _cm_tax_sub;
            }
            if ((int)dr1["AM_TYPE"] == 13)
            {
              dr1["AM_SUB_AMOUNT"] = _cm_tax1p_add;
              dr1["AM_ADD_AMOUNT"] = _cm_tax1p_sub;
            }
          }
          // The edited table is handed back through setTable before the success message is logged.
          AccountMovements.setTable(_dt);
          Log.Message("Taxes values were updated");
        }
      }
      catch(Exception _ex)
      {
        Log.Message("Error in updating Taxes Values - " + _ex.ToString());
      }
      finally
      {
        // The finally block only resets locals; the movement tables keep whatever was written
        // before any error.
        _dt = null;
        _dr_cm_taxes = null;
        _dr_cm_taxes1p = null;

        _cm_tax_add = 0;
        _cm_tax_sub = 0;
        _cm_tax1p_add = 0;
        _cm_tax1p_sub = 0;
      }
    }
  } // AccountsRedeem
}
