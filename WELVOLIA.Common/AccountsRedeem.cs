/*
 * Turns an account's credit into a cash-out inside a SqlTransaction the caller supplies. The full
 * DB_CardCreditRedeem locks the account, works out the split of prize, taxes and lost balances
 * through CashAmount, and runs anti-money-laundering checks. It then applies the balance delta,
 * creates the operation and adds account and cashier movement rows to in-memory tables. After that
 * it builds vouchers and, when withholding applies, stores major-prize records through
 * DB_SaveMajorPrize or DB_SaveMajorPrizeJackpot. The other public overloads forward to it with
 * default tax types or movement tables. No method here commits or rolls back; a false return
 * leaves any earlier writes inside the caller's transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.CommonExtended;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Enums;
using Bralavia.Handpays.Application.BusinessLayer.Handpays.Dtos;
using Bralavia.Logger;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Factories;
using WELVOLIA.Common.ExternalPaymentAndSaleValidation;
using DataRow = System.Data.DataRow;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds only static members, so it keeps no state between calls; every database write goes
  /// through the connection and transaction passed in.
  /// </summary>
  public class AccountsRedeem
  {
    public static Boolean DB_SaveMajorPrizeJackpot(Int64 OperationId, WithholdData Withhold, TYPE_CASH_REDEEM CashRedeem, Int64 DocumentId, SqlTransaction SqlTx)
    {
      try
      {
        // Declared outside the using block because it is passed by ref to AddSqlParameters. C#
        // does not allow a variable declared inside a using header to be passed by ref, because
        // such variables are read-only.
        SqlCommand _cmd;

        using (_cmd = new SqlCommand(AccountsRedeem.GetMajorPrizeSql(), SqlTx.Connection, SqlTx))
        {
          // The command's own transaction is passed on, so the general-parameter reads inside
          // AddSqlParameters run in the same transaction as this insert.
          if (!AddSqlParameters(OperationId, Withhold, CashRedeem, DocumentId, _cmd.Transaction, ref _cmd))
          {
            Log.Error("DB_SaveMajorPrizeJackpot: Adding parameters. Op= " + OperationId.ToString()
                      + " Card=" + Withhold.AccountId.ToString());

            return false;
          }

          // A plain INSERT ... VALUES reports exactly one affected row. Any other count is logged
          // with the operation and account and treated as failure.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("DB_SaveMajorPrizeJackpot. Op= " + OperationId.ToString()
                        + " Card=" + Withhold.AccountId.ToString());

            return false;
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        // The exception is logged and swallowed. The caller only ever sees false and has no
        // exception to tell a parameter error from a database error.
        Log.Exception(_ex);
      }

      return false;
    } // DB_SaveMajorPrizeJackpot

    //------------------------------------------------------------------------------
    // PURPOSE : Save the afip data.
    //
    //  PARAMS:
    //      - INPUT:
    //              - OperationId
    //              - Withhold
    //              - CashRedeem
    //              - SqlTx
    //
    //      - OUTPUT:
    //
    // RETURNS :True if insert succeded, false if something is wrong.
    // NOTES  :  
    // 
    public static Boolean DB_SaveMajorPrize(Int64 OperationId, WithholdData Withhold, TYPE_CASH_REDEEM CashRedeem, SqlTransaction SqlTx)
    {
      // Runs in this order: it reads the business and representative settings, inserts the
      // major-prize row and queues the operation in major_prizes_to_generate. In IMMEDIATE print
      // mode it also creates the withholding document. It may then copy the withholding identity
      // data into ACCOUNTS. Each step returns false on failure without undoing the earlier ones,
      // which stay in SqlTx for the caller to keep or roll back.
      String _business_name;
      String _business_id1;
      String _business_id2;
      String _representative_name;
      String _representative_id1;
      String _representative_id2;
      Int32 _update_account;

      try
      {
        // The six Witholding.Document settings are read through SqlTx, so they join the caller's
        // transaction. They describe the issuing business and its representative and are copied
        // onto every major-prize row this method writes.
        _business_name = WELVOLIA.CommonA.Misc.ReadGeneralParams("Witholding.Document", "Business.Name", SqlTx);
        _business_id1 = WELVOLIA.CommonA.Misc.ReadGeneralParams("Witholding.Document", "Business.ID1", SqlTx);
        _business_id2 = WELVOLIA.CommonA.Misc.ReadGeneralParams("Witholding.Document", "Business.ID2", SqlTx);
        _representative_name = WELVOLIA.CommonA.Misc.ReadGeneralParams("Witholding.Document", "Representative.Name", SqlTx);
        _representative_id1 = WELVOLIA.CommonA.Misc.ReadGeneralParams("Witholding.Document", "Representative.ID1", SqlTx);
        _representative_id2 = WELVOLIA.CommonA.Misc.ReadGeneralParams("Witholding.Document", "Representative.ID2", SqlTx);

        using (SqlCommand _cmd = new SqlCommand(
          " INSERT INTO ACCOUNT_MAJOR_PRIZES" +
              "( AMP_OPERATION_ID" +
              ", AMP_ACCOUNT_ID" +
              ", AMP_DATETIME" +
              ", AMP_PRIZE" +
              ", AMP_WITHOLDING_TAX1" + // se almacena la retención del premio, para mantener la compatibilidad con el action ejecutado en el AFIP que mantenimos.
              ", AMP_WITHOLDING_TAX2" + // se almacena la retención del premio, para mantener la compatibilidad con el action ejecutado en el AFIP que mantenimos.
              ", AMP_WITHOLDING_TAX3" + // se almacena la retención del premio, para mantener la compatibilidad con el action ejecutado en el AFIP que mantenimos.
              ", AMP_PLAYER_NAME " +
              ", AMP_PLAYER_ID1 " +
              ", AMP_PLAYER_ID2 " +
              ", AMP_BUSINESS_NAME " +
              ", AMP_BUSINESS_ID1 " +
              ", AMP_BUSINESS_ID2 " +
              ", AMP_REPRESENTATIVE_NAME " +
              ", AMP_REPRESENTATIVE_ID1 " +
              ", AMP_REPRESENTATIVE_ID2 " +
              ", AMP_PLAYER_NAME1 " +
              ", AMP_PLAYER_NAME2 " +
              ", AMP_PLAYER_NAME3 " +
              ", AMP_PLAYER_ISNATIONAL " +
              ", AMP_PLAYER_ZIP " +
              ", AMP_PLAYER_FISCALID " +
              ", AMP_PLAYER_GENDER " +
              ", AMP_PLAYER_BIRTH_DATE " +
              ", AMP_GENERATED_DOCUMENT" +
              ") VALUES" +
              "( @pOperationId" +
              ", @pAccountId" +
              ", GETDATE()" +
              ", @pPrizeAmount" +
              ", @pWitholdingTax1 " +
              ", @pWitholdingTax2 " +
              ", @pWitholdingTax3 " +
              ", @pPlayerName " +
              ", @pHolderId1 " +
              ", @pHolderId2 " +
              ", @pBusinessName " +
              ", @pBusinessId1 " +
              ", @pBusinessId2 " +
              ", @pRepresentativeName " +
              ", @pRepresentativeId1 " +
              ", @pRepresentativeId2 " +
              ", @pPlayerName1 " +
              ", @pPlayerName2 " +
              ", @pPlayerName3 " +
              ", @pIsNational " +
              ", @pZip " +
              ", @pFiscalID " +
              ", @pGender " +
              ", @pBirth " +
              ", @pGenerateDocument" +
              ")", SqlTx.Connection, SqlTx))
        {
          // The ids go in as BigInt. Money values use Currency.SqlMoney so the Money column
          // receives the Currency value directly.
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Withhold.AccountId;
          _cmd.Parameters.Add("@pPrizeAmount", SqlDbType.Money).Value = CashRedeem.prize.SqlMoney;
          _cmd.Parameters.Add("@pWitholdingTax1", SqlDbType.Money).Value = CashRedeem.tax1.SqlMoney;
          _cmd.Parameters.Add("@pWitholdingTax2", SqlDbType.Money).Value = CashRedeem.tax2.SqlMoney;
          _cmd.Parameters.Add("@pWitholdingTax3", SqlDbType.Money).Value = CashRedeem.tax3.SqlMoney;
          // AMP_PLAYER_NAME is always written as an empty string. The holder's name is stored only
          // in its three parts through @pPlayerName1 to @pPlayerName3.
          _cmd.Parameters.Add("@pPlayerName", SqlDbType.NVarChar, 150).Value = "";
          _cmd.Parameters.Add("@pHolderId1", SqlDbType.NVarChar, 20).Value = Withhold.HolderId1;
          _cmd.Parameters.Add("@pHolderId2", SqlDbType.NVarChar, 20).Value = Withhold.HolderId2;
          _cmd.Parameters.Add("@pBusinessName", SqlDbType.NVarChar, 150).Value = _business_name;
          _cmd.Parameters.Add("@pBusinessId1", SqlDbType.NVarChar, 20).Value = _business_id1;
          _cmd.Parameters.Add("@pBusinessId2", SqlDbType.NVarChar, 20).Value = _business_id2;
          _cmd.Parameters.Add("@pRepresentativeName", SqlDbType.NVarChar, 150).Value = _representative_name;
          _cmd.Parameters.Add("@pRepresentativeId1", SqlDbType.NVarChar, 20).Value = _representative_id1;
          _cmd.Parameters.Add("@pRepresentativeId2", SqlDbType.NVarChar, 20).Value = _representative_id2;
          _cmd.Parameters.Add("@pPlayerName1", SqlDbType.NVarChar, 50).Value = Withhold.HolderName1;
          _cmd.Parameters.Add("@pPlayerName2", SqlDbType.NVarChar, 50).Value = Withhold.HolderName2;
          _cmd.Parameters.Add("@pPlayerName3", SqlDbType.NVarChar, 50).Value = Withhold.HolderName3;
          _cmd.Parameters.Add("@pIsNational", SqlDbType.Int).Value = Withhold.AmpPlayerIsNational;
          // A null zip or fiscal id becomes an empty string. ADO.NET treats a parameter whose
          // Value is a CLR null as not supplied, which would make the insert fail.
          _cmd.Parameters.Add("@pZip", SqlDbType.NVarChar, 50).Value = Withhold.AmpPlayerZip == null ? "" : Withhold.AmpPlayerZip;
          _cmd.Parameters.Add("@pFiscalID", SqlDbType.NVarChar, 50).Value = Withhold.AmpPlayerFiscalID == null ? "" : Withhold.AmpPlayerFiscalID;
          _cmd.Parameters.Add("@pGender", SqlDbType.Int).Value = Withhold.HolderGender;
          _cmd.Parameters.Add("@pBirth", SqlDbType.DateTime).Value = Withhold.HolderBirthDate;
          // Whether the row is marked as having a generated document comes from the Witholding
          // configuration here. The jackpot path instead derives this flag from whether a document
          // id was passed.
          _cmd.Parameters.Add("@pGenerateDocument", SqlDbType.Bit).Value = Witholding.GenerateWitholdingDocument();

          // AFIP
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("DB_SaveMajorPrize. Op= " + OperationId.ToString()
                        + " Card=" + Withhold.AccountId.ToString());

            return false;
          }
        }

        // Adds the operation to the major_prizes_to_generate queue. A false result stops the
        // method after the major-prize row has already been inserted in the same transaction.
        if (!DB_SaveMajorPrizeToGenerate(OperationId, SqlTx))
        {
          return false;
        }

        // In IMMEDIATE mode the document is created now, and a result with no entries counts as
        // failure. In other modes this method leaves the queued operation as it is.
        if (Witholding.WitholdingDocumentModeGenerate() == Witholding.WITHHOLDING_PRINT_MODE.IMMEDIATE)
        {
          if (Witholding.DB_CreateWitholdingDoc(OperationId, SqlTx).Count <= 0)
          {
            return false;
          }
        }

        // If the setting is missing or not an integer, TryParse leaves _update_account at 0, which
        // switches the account update below off.
        Int32.TryParse(GeneralParam.Value("Witholding.Document", "UpdateAccount"), out _update_account);

        // Either a holder level of 0 or an UpdateAccount setting of 0 ends with success after the
        // insert and queueing, without touching ACCOUNTS.
        if (Withhold.HolderLevel == 0 || _update_account == 0)
        {
          return true;
        }

        // Rewrites the holder's identity on the account row. The zip clause is added only when a
        // zip is present and must stay paired with the conditional @pZip parameter further down;
        // otherwise the statement would refer to an undeclared variable. The id columns are run
        // through dbo.EncryptDocumentNumber using the account's current id type. The CASE keeps
        // the stored ID1 or ID2 when its parameter is NULL.
        using (SqlCommand _cmd = new SqlCommand(
              " SELECT   AC_HOLDER_NAME = @pOldName" +
              "   FROM   ACCOUNTS" +
              "  WHERE   AC_ACCOUNT_ID = @pAccountId;" +
              " UPDATE   ACCOUNTS" +
              "    SET   AC_HOLDER_NAME         = @pNewName" +
              "        , AC_HOLDER_NAME1        = @pHolderName1" +
              "        , AC_HOLDER_NAME2        = @pHolderName2" +
              "        , AC_HOLDER_NAME3        = @pHolderName3" +
              (string.IsNullOrEmpty(Withhold.AmpPlayerZip) ? "" : "        , AC_HOLDER_ZIP          = @pZip") +
              "        , AC_HOLDER_ID           = [dbo].[EncryptDocumentNumber](@pAccountId, (SELECT TOP 1 AC_HOLDER_ID_TYPE FROM ACCOUNTS WHERE AC_ACCOUNT_ID = @pAccountId), @pHolderId ) " +
              "        , AC_HOLDER_ID1          = CASE WHEN @pHolderId1 IS NULL THEN AC_HOLDER_ID1 ELSE [dbo].[EncryptDocumentNumber](@pAccountId, (SELECT TOP 1 AC_HOLDER_ID1_TYPE FROM ACCOUNTS WHERE AC_ACCOUNT_ID = @pAccountId), @pHolderId1 ) END " +
              "        , AC_HOLDER_ID2          = CASE WHEN @pHolderId2 IS NULL THEN AC_HOLDER_ID2 ELSE [dbo].[EncryptDocumentNumber](@pAccountId, (SELECT TOP 1 AC_HOLDER_ID2_TYPE FROM ACCOUNTS WHERE AC_ACCOUNT_ID = @pAccountId), @pHolderId2 ) END " +
              "        , AC_HOLDER_DOCUMENT_ID1 = @pHolderDocId1" +
              "        , AC_HOLDER_DOCUMENT_ID2 = @pHolderDocId2" +
              "        , AC_HOLDER_GENDER       = @pGender" +
              "        , AC_HOLDER_BIRTH_DATE   = @pBirth" +
              "        , AC_USER_TYPE           = @pUserType " +
              "  WHERE   AC_ACCOUNT_ID          = @pAccountId", SqlTx.Connection, SqlTx))
        {
          _cmd.Parameters.Add("@pNewName", SqlDbType.NVarChar, 200).Value = Withhold.AccountHolderName;
          _cmd.Parameters.Add("@pHolderName1", SqlDbType.NVarChar, 50).Value = Withhold.HolderName1;
          _cmd.Parameters.Add("@pHolderName2", SqlDbType.NVarChar, 50).Value = Withhold.HolderName2;
          _cmd.Parameters.Add("@pHolderName3", SqlDbType.NVarChar, 50).Value = Withhold.HolderName3;
          if (!string.IsNullOrEmpty(Withhold.AmpPlayerZip))
          {
            _cmd.Parameters.Add("@pZip", SqlDbType.NVarChar, 50).Value = Withhold.AmpPlayerZip;
          }
          _cmd.Parameters.Add("@pHolderId", SqlDbType.NVarChar, 50).Value = Withhold.HolderId;
          // When HolderId1 passes ValidateFormat.IsGenericRFC, both secondary ids are sent as
          // DBNull. The CASE expressions then keep the values already stored rather than writing
          // the generic one. Other ids are sent as they are and encrypted by the statement.
          if (!ValidateFormat.IsGenericRFC(Withhold.HolderId1))
          {
          _cmd.Parameters.Add("@pHolderId1", SqlDbType.NVarChar, 50).Value = Withhold.HolderId1;
          _cmd.Parameters.Add("@pHolderId2", SqlDbType.NVarChar, 50).Value = Withhold.HolderId2;
          }
          else
          {
            _cmd.Parameters.Add("@pHolderId1", SqlDbType.NVarChar, 50).Value = DBNull.Value;
            _cmd.Parameters.Add("@pHolderId2", SqlDbType.NVarChar, 50).Value = DBNull.Value;
          }
          _cmd.Parameters.Add("@pHolderDocId1", SqlDbType.BigInt).Value = Withhold.HolderDocumentId1;
          _cmd.Parameters.Add("@pHolderDocId2", SqlDbType.BigInt).Value = Withhold.HolderDocumentId2;
          _cmd.Parameters.Add("@pGender", SqlDbType.Int).Value = Withhold.HolderGender;
          _cmd.Parameters.Add("@pBirth", SqlDbType.DateTime).Value = Withhold.HolderBirthDate;
          // A successful withholding update always sets the account's user type to PERSONAL,
          // whatever it was before.
          _cmd.Parameters.Add("@pUserType", SqlDbType.Int).Value = ACCOUNT_USER_TYPE.PERSONAL;

          // This one parameter serves the WHERE clause, the leading SELECT and the three id-type
          // subqueries, so all of them refer to the same account.
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt, 8, "AC_ACCOUNT_ID").Value = Withhold.AccountId;

          // Declared as an output parameter, so the caller does not supply a value for it.
          _cmd.Parameters.Add("@pOldName", SqlDbType.NVarChar, 50).Direction = ParameterDirection.Output;

          // SqlClient counts only rows changed by INSERT, UPDATE or DELETE, so the leading SELECT
          // adds nothing. A count of 1 means the single account row was updated; 0 means no
          // account matched Withhold.AccountId.
          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("DB_UpdateWithold. Card not updated.");
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    private static string GetMajorPrizeSql ()
    {

      string  _sql;
          _sql = " INSERT INTO ACCOUNT_MAJOR_PRIZES" +
              "( AMP_OPERATION_ID" +
              ", AMP_ACCOUNT_ID" +
              ", AMP_DATETIME" +
              ", AMP_PRIZE" +
              ", AMP_WITHOLDING_TAX1" + // se almacena la retención del premio, para mantener la compatibilidad con el action ejecutado en el AFIP que mantenimos.
              ", AMP_WITHOLDING_TAX2" + // se almacena la retención del premio, para mantener la compatibilidad con el action ejecutado en el AFIP que mantenimos.
              ", AMP_WITHOLDING_TAX3" + // se almacena la retención del premio, para mantener la compatibilidad con el action ejecutado en el AFIP que mantenimos.
              ", AMP_PLAYER_NAME " +
              ", AMP_PLAYER_ID1 " +
              ", AMP_PLAYER_ID2 " +
              ", AMP_BUSINESS_NAME " +
              ", AMP_BUSINESS_ID1 " +
              ", AMP_BUSINESS_ID2 " +
              ", AMP_REPRESENTATIVE_NAME " +
              ", AMP_REPRESENTATIVE_ID1 " +
              ", AMP_REPRESENTATIVE_ID2 " +
              ", AMP_PLAYER_NAME1 " +
              ", AMP_PLAYER_NAME2 " +
              ", AMP_PLAYER_NAME3 " +
              ", AMP_PLAYER_ISNATIONAL " +
              ", AMP_PLAYER_ZIP " +
              ", AMP_PLAYER_FISCALID " +
              ", AMP_PLAYER_GENDER " +
              ", AMP_PLAYER_BIRTH_DATE " +
              ", AMP_GENERATED_DOCUMENT" +
              ", AMP_DOCUMENT_ID1" +
              ") VALUES" +
              "( @pOperationId" +
              ", @pAccountId" +
              ", GETDATE()" +
              ", @pPrizeAmount" +
              ", @pWitholdingTax1 " +
              ", @pWitholdingTax2 " +
              ", @pWitholdingTax3 " +
              ", @pPlayerName " +
              ", @pHolderId1 " +
              ", @pHolderId2 " +
              ", @pBusinessName " +
              ", @pBusinessId1 " +
              ", @pBusinessId2 " +
              ", @pRepresentativeName " +
              ", @pRepresentativeId1 " +
              ", @pRepresentativeId2 " +
              ", @pPlayerName1 " +
              ", @pPlayerName2 " +
              ", @pPlayerName3 " +
              ", @pIsNational " +
              ", @pZip " +
              ", @pFiscalID " +
              ", @pGender " +
              ", @pBirth " +
              ", @pGenerateDocument" +
              ", @pDocumentId" +
              ")";

      return _sql;

    } // GetMajorPrizeSql


    /// <summary>
    /// Reads the six Witholding.Document settings through SqlTx and adds the values for
    /// GetMajorPrizeSql's placeholders to SqlCmd. SqlCmd is only added to, never replaced, so the
    /// ref changes nothing for the caller beyond the added parameters. A failure while reading or
    /// adding is logged, and the method returns false.
    /// </summary>
    private static Boolean AddSqlParameters(Int64 OperationId, WithholdData Withhold, TYPE_CASH_REDEEM CashRedeem, Int64 DocumentId, SqlTransaction SqlTx, ref SqlCommand SqlCmd)
    {
      
      String _business_name;
      String _business_id1;
      String _business_id2;
      String _representative_name;
      String _representative_id1;
      String _representative_id2;

      try
      {
        _business_name = WELVOLIA.CommonA.Misc.ReadGeneralParams("Witholding.Document", "Business.Name", SqlTx);
        _business_id1 = WELVOLIA.CommonA.Misc.ReadGeneralParams("Witholding.Document", "Business.ID1", SqlTx);
        _business_id2 = WELVOLIA.CommonA.Misc.ReadGeneralParams("Witholding.Document", "Business.ID2", SqlTx);
        _representative_name = WELVOLIA.CommonA.Misc.ReadGeneralParams("Witholding.Document", "Representative.Name", SqlTx);
        _representative_id1 = WELVOLIA.CommonA.Misc.ReadGeneralParams("Witholding.Document", "Representative.ID1", SqlTx);
        _representative_id2 = WELVOLIA.CommonA.Misc.ReadGeneralParams("Witholding.Document", "Representative.ID2", SqlTx);

        SqlCmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
        SqlCmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Withhold.AccountId;
        SqlCmd.Parameters.Add("@pPrizeAmount", SqlDbType.Money).Value = CashRedeem.prize.SqlMoney;
        SqlCmd.Parameters.Add("@pWitholdingTax1", SqlDbType.Money).Value = CashRedeem.tax1.SqlMoney;
        SqlCmd.Parameters.Add("@pWitholdingTax2", SqlDbType.Money).Value = CashRedeem.tax2.SqlMoney;
        SqlCmd.Parameters.Add("@pWitholdingTax3", SqlDbType.Money).Value = CashRedeem.tax3.SqlMoney;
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
        SqlCmd.Parameters.Add("@pIsNational", SqlDbType.Int).Value = Withhold.AmpPlayerIsNational;
        SqlCmd.Parameters.Add("@pZip", SqlDbType.NVarChar, 50).Value = Withhold.AmpPlayerZip;
        SqlCmd.Parameters.Add("@pFiscalId", SqlDbType.NVarChar, 50).Value = Withhold.AmpPlayerFiscalID;
        SqlCmd.Parameters.Add("@pGender", SqlDbType.Int).Value = Withhold.HolderGender;
        SqlCmd.Parameters.Add("@pBirth", SqlDbType.DateTime).Value = Withhold.HolderBirthDate;
        // The document flag follows the id. For example, DocumentId 0 stores false with id 0, and
        // DocumentId 57 stores true with id 57.
        SqlCmd.Parameters.Add("@pGenerateDocument", SqlDbType.Bit).Value = DocumentId > 0;
        SqlCmd.Parameters.Add("@pDocumentId", SqlDbType.BigInt).Value = DocumentId;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;

    } // AddSqlParameters


    //------------------------------------------------------------------------------
    // PURPOSE : Save the afip data.
    //
    //  PARAMS:
    //      - INPUT:
    //              - OperationId
    //              - SqlTx
    //
    //      - OUTPUT:
    //
    // RETURNS :True if insert succeded, false if something is wrong.
    // NOTES  :  
    // 
    private static Boolean DB_SaveMajorPrizeToGenerate(Int64 OperationId, SqlTransaction SqlTx)
    {
      // Queues an operation for major-prize document generation. The IF NOT EXISTS guard means a
      // second call for the same operation id does not insert a second row. Success requires
      // ExecuteNonQuery to report exactly one affected row. Exceptions are logged and turned into
      // false.
      try
      {
        using (SqlCommand _cmd = new SqlCommand(
              " IF NOT EXISTS (SELECT mpg_operation_id FROM major_prizes_to_generate " +
              " WHERE mpg_operation_id = @pOperationId) " +
              " BEGIN " +
              " INSERT INTO major_prizes_to_generate(mpg_operation_id) VALUES(@pOperationId) " +
              " END ", SqlTx.Connection, SqlTx))
        {
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("DB_SaveMajorPrizeToGenerate. Op= " + OperationId.ToString()
                        );

            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_SaveMajorPrizeToGenerate


    //------------------------------------------------------------------------------
    // PURPOSE : Credit Redeem for Card
    // 
    //                    NOTES                       |  GAMING  |  GAMINGHALL
    //  ------------------------------------------------------------------------
    //  - AC_INITIAL_CASH_IN                           |          |      X
    //  - AC_CANCELLABLE_OPERATION_ID                  |          |      X
    //  - AC_LAST_ACTIVITY                             |          |      X
    //  -------------------------------------------------------------------------
    //
    //  PARAMS:
    //      - INPUT:
    //      - OUTPUT:
    // RETURNS:
    //      - True: Update process OK.
    //      - False: Update process failed.
    //
    // NOTES:
    //


    /// <summary>
    /// Debit Account
    /// </summary>
    /// <param name="AccountId">Account Identifier</param>        
    /// <param name="Withhold">Witholding data</param>
    /// <param name="PayOrder">Payment order</param>
    /// <param name="AmountToSubstract">Ammount of Account</param>
    /// <param name="ValidationNumbers">List Validation numbers</param>
    /// <param name="OperationType">Operation type</param>
    /// <param name="SourceCardData">Source card data</param>
    /// <param name="OpCode">Operation code</param>
    /// <param name="SqlTrx">SqlTransaction</param>
    /// <param name="IsApplyTaxes">Apply Taxes</param>
    /// <param name="SessionInfo">CashierSessionInfo</param>
    /// <param name="TotalTaxes">out parameter</param>
    /// <param name="VoucherList">out parameter</param>
    /// <param name="WitholdingNeeded">out parameter</param>
    /// <param name="ErrorMessage">out parameter</param>
    /// <param name="OperationId">out parameter</param>
    /// <param name="HPTaxAmount">Handpay tax</param>
    /// <returns></returns>
        
    public static Boolean DB_CardCreditRedeem(Int64 AccountId
                                            , WithholdData Withhold
                                            , PaymentOrder PayOrder
                                            , Currency AmountToSubstract
                                            , CASH_MODE CashMode
                                            , List<VoucherValidationNumber> ValidationNumbers
                                            , CreditRedeemSourceOperationType OperationType
                                            , CardData SourceCardData
                                            , OperationCode OpCode
                                            , SqlTransaction SqlTrx
                                            , Boolean IsApplyTaxes
                                            , CashierSessionInfo SessionInfo
                                            , out Currency TotalTaxes
                                            , out ArrayList VoucherList
                                            , out Boolean WitholdingNeeded
                                            , out String ErrorMessage
                                            , ref Int64 OperationId
                                            , ExternalValidationInputParameters ExpedInputParams = null
                                            , ExternalValidationOutputParameters ExpedOutputParams = null
                                            , decimal HPTaxAmount = 0
                                            , long HandPayId = -1
                                            , bool isInternalRequest = false
                                            , bool IsPaymentByTicket = true)
    {
      // Forwards to the TaxType overload with ENUM_TAX_TYPE.NONE. IsPaymentByTicket is passed
      // through by name; its default here is true, while the TaxType overload defaults
      // isPaymentByTicket to false. Callers that switch overloads can therefore change whether an
      // operation is inserted and whether FROM_CARD and tax movements are written.
      return DB_CardCreditRedeem(AccountId
                               , Withhold
                               , PayOrder
                               , AmountToSubstract
                               , CashMode
                               , ValidationNumbers
                               , OperationType
                               , SourceCardData
                               , OpCode
                               , SqlTrx
                               , IsApplyTaxes
                               , SessionInfo
                               , out TotalTaxes
                               , out VoucherList
                               , out WitholdingNeeded
                               , out ErrorMessage
                               , ref OperationId
                               , ENUM_TAX_TYPE.NONE
                               , ExpedInputParams
                               , ExpedOutputParams
                               , HPTaxAmount
                               , HandPayId
                               , isInternalRequest: isInternalRequest
                               , isPaymentByTicket: IsPaymentByTicket);
    } // DB_CardCreditRedeem

    /// <summary>
    /// Debit Account
    /// </summary>
    /// <param name="AccountId">Account Identifier</param>        
    /// <param name="Withhold">Witholding data</param>
    /// <param name="PayOrder">Payment order</param>
    /// <param name="AmountToSubstract">Ammount of Account</param>
    /// <param name="ValidationNumbers">List Validation numbers</param>
    /// <param name="OperationType">Operation type</param>
    /// <param name="SourceCardData">Source card data</param>
    /// <param name="OpCode">Operation code</param>
    /// <param name="SqlTrx">SqlTransaction</param>
    /// <param name="IsApplyTaxes">Apply Taxes</param>
    /// <param name="SessionInfo">CashierSessionInfo</param>
    /// <param name="TotalTaxes">out parameter</param>
    /// <param name="VoucherList">out parameter</param>
    /// <param name="WitholdingNeeded">out parameter</param>
    /// <param name="ErrorMessage">out parameter</param>
    /// <param name="OperationId">out parameter</param>
    /// <param name="TaxType">Tax Type</param>
    /// <param name="HPTaxAmount">Handpay tax</param>
    /// <returns></returns>
    public static Boolean DB_CardCreditRedeem(Int64 AccountId
                                            , WithholdData Withhold
                                            , PaymentOrder PayOrder
                                            , Currency AmountToSubstract
                                            , CASH_MODE CashMode
                                            , List<VoucherValidationNumber> ValidationNumbers
                                            , CreditRedeemSourceOperationType OperationType
                                            , CardData SourceCardData
                                            , OperationCode OpCode
                                            , SqlTransaction SqlTrx
                                            , Boolean IsApplyTaxes
                                            , CashierSessionInfo SessionInfo
                                            , out Currency TotalTaxes
                                            , out ArrayList VoucherList
                                            , out Boolean WitholdingNeeded
                                            , out String ErrorMessage
                                            , ref Int64 OperationId
                                            , ENUM_TAX_TYPE TaxType
                                            , ExternalValidationInputParameters ExpedInputParams = null
                                            , ExternalValidationOutputParameters ExpedOutputParams = null
                                            , decimal HPTaxAmount = 0
                                            , long HandPayId = -1
                                            , bool isInternalRequest = false
                                            , bool isPaymentByTicket = false
                                            , long validationNumberTITO = 0
                                            , long ticketId = 0
                                            , bool TicketIsInGrossAmount = true
                                            , long voucherIdLps = 0)
    {
      // Creates its own account and cashier movement tables from SessionInfo, runs the full redeem
      // into them, and post-processes them. It saves them itself, so callers of this overload
      // never see the tables. ErrorMessage is reset first and then filled again by the inner call.
      AccountMovementsTable _account_movements;
      CashierMovementsTable _cashier_movements;

      _account_movements = new AccountMovementsTable(SessionInfo);
      _cashier_movements = new CashierMovementsTable(SessionInfo);
      ErrorMessage = string.Empty;

      // The inner call fills the two local tables and reports through RedeemSuccessTmp whether it
      // took the early no-change return, which sets that flag to true.
      if (DB_CardCreditRedeem(AccountId
                               , Withhold
                               , PayOrder
                               , AmountToSubstract
                               , CashMode
                               , ValidationNumbers
                               , OperationType
                               , SourceCardData
                               , OpCode
                               , SqlTrx
                               , IsApplyTaxes
                               , _account_movements
                               , _cashier_movements
                               , out TotalTaxes
                               , out VoucherList
                               , out WitholdingNeeded
                               , out Boolean RedeemSuccessTmp
                               , out ErrorMessage
                               , ref OperationId
                               , TaxType
                               , ExpedInputParams
                               , ExpedOutputParams
                               , HPTaxAmount
                               , HandPayId
                               , isInternalRequest
                               , isPaymentByTicket
                               , validationNumberTITO
                               , ticketId
                               , TicketIsInGrossAmount
                               , voucherIdLps))
      {
        try
        {
          // The tax correction and the save run only when RedeemSuccessTmp is false. When the
          // inner call set it to true, control skips this block and reaches the final error log
          // and false return.
          if (!RedeemSuccessTmp)
          {
            try
            {
              // The movement-consistency check applies only when both prize tax percentages in the
              // Cashier group are above zero. When either is 0 or negative, the movements are
              // saved as they were built.
              if (GeneralParam.GetDecimal("Cashier", "Tax.OnPrize.1.Pct") > 0 && GeneralParam.GetDecimal("Cashier", "Tax.OnPrize.2.Pct") > 0)
              {
                DataTable AccountMovements_Table = _account_movements.getTable();
                bool invalidMovementsFound = false;

                // Account movements of type 4 or 13 are checked. A row counts as inconsistent when
                // the values at positions 5 and 6 of its ItemArray are both zero. These positions
                // depend on the column order of the table getTable returns; if that order changes,
                // the check reads the wrong fields or fails its decimal cast.
                string filterAccount = "(AM_TYPE = 4 OR AM_TYPE = 13)";
                DataRow[] rowsAccount = AccountMovements_Table.Select(filterAccount);

                for (int i = 0; i < rowsAccount.Length; i++)
                {
                  if ((decimal)rowsAccount[i].ItemArray[5] == 0 && (decimal)rowsAccount[i].ItemArray[6] == 0)
                  {
                    invalidMovementsFound = true;
                    break;
                  }
                }

                DataTable CashierMovements_Table = new DataTable();
                filterAccount = "";
                rowsAccount = null;
                CashierMovements_Table = _cashier_movements.getTable();


                // The cashier side uses types 6 and 14 with the same positional test.
                // invalidMovementsFound is not reset, so an inconsistency found in either table
                // triggers the correction.
                filterAccount = "(CM_TYPE = 6 OR CM_TYPE = 14)";
                rowsAccount = CashierMovements_Table.Select(filterAccount);

                for (int i = 0; i < rowsAccount.Length; i++)
                {
                  if ((decimal)rowsAccount[i].ItemArray[5] == 0 && (decimal)rowsAccount[i].ItemArray[6] == 0)
                  {
                    invalidMovementsFound = true;
                    break;
                  }
                }

                if (invalidMovementsFound)
                {
                  Log.Message("DB_CardCreditRedeem - ACCOUNT MOVEMENTS inconsistencies have been found, the value of taxes has been corrected");
                  // UpdateTaxesValues rewrites the tax rows of the account table in place, using
                  // amounts taken from the cashier table. The cashier rows themselves are not
                  // changed.
                  UpdateTaxesValues(ref _account_movements, ref _cashier_movements);
                }
              }
            }
            catch (Exception requestEx)
            {
              // A failure in the consistency check is logged and swallowed, so the redeem still
              // goes on to save the movements without the correction.
              Log.Exception(requestEx);
            }

            // Both tables are saved in SqlTrx only when the local payment system thread is
            // connected. Otherwise this method neither saves them nor fails: it still sets an
            // empty ErrorMessage and returns true, and the local tables are discarded.
            if (LocalPaymentSystem.LpsThreadConnected)
            {
              if (!_account_movements.Save(SqlTrx))
              {
                Log.Error("DB_CardCreditRedeem: Could not save account movements");
                return false;
              }

              if (!_cashier_movements.Save(SqlTrx))
              {
                Log.Error("DB_CardCreditRedeem: Could not save cashier movements");
                return false;
              }
            }

            ErrorMessage = string.Empty;
            RedeemSuccessTmp = true;

            return true;
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
      }

      Log.Error("DB_CardCreditRedeem: Operation not completed");

      return false;
    } // DB_CardCreditRedeem

    /// <summary>
    /// Debit Account
    /// </summary>
    /// <param name="AccountId">Account Identifier</param>        
    /// <param name="Withhold">Witholding data</param>
    /// <param name="PayOrder">Payment order</param>
    /// <param name="AmountToSubstract">Ammount of Account</param>
    /// <param name="ValidationNumbers">List Validation numbers</param>
    /// <param name="OperationType">Operation type</param>
    /// <param name="SourceCardData">Source card data</param>
    /// <param name="OpCode">Operation code</param>
    /// <param name="SqlTrx">SqlTransaction</param>
    /// <param name="IsApplyTaxes">Apply Taxes</param>
    /// <param name="AccountMovements">AccountMovementsTable</param>
    /// <param name="CashierMovements">CashierMovementsTable</param>
    /// <param name="TotalTaxes">out parameter</param>
    /// <param name="VoucherList">out parameter</param>
    /// <param name="WitholdingNeeded">out parameter</param>
    /// <param name="ErrorMessage">out parameter</param>
    /// <param name="OperationId">out parameter</param>
    /// <returns></returns>      
    public static Boolean DB_CardCreditRedeem(Int64 AccountId
                                            , WithholdData Withhold
                                            , PaymentOrder PayOrder
                                            , Currency AmountToSubstract
                                            , CASH_MODE CashMode
                                            , List<VoucherValidationNumber> ValidationNumbers
                                            , CreditRedeemSourceOperationType OperationType
                                            , CardData SourceCardData
                                            , OperationCode OpCode
                                            , SqlTransaction SqlTrx
                                            , Boolean IsApplyTaxes
                                            , AccountMovementsTable AccountMovements
                                            , CashierMovementsTable CashierMovements
                                            , out Currency TotalTaxes
                                            , out ArrayList VoucherList
                                            , out Boolean WitholdingNeeded
                                            , out Boolean RedeemSuccess
                                            , out String ErrorMessage
                                            , ref Int64 OperationId
                                            , ExternalValidationInputParameters ExpedInputParams = null
                                            , ExternalValidationOutputParameters ExpedOutputParams = null)
    {
      // Forwards to the full overload with ENUM_TAX_TYPE.NONE and default values for the handpay
      // and ticket options. The full method only adds rows to AccountMovements and
      // CashierMovements; saving them is left to whoever called this overload.
      return DB_CardCreditRedeem(AccountId, Withhold, PayOrder, AmountToSubstract, CashMode, ValidationNumbers, OperationType, SourceCardData, OpCode, SqlTrx, IsApplyTaxes, AccountMovements, CashierMovements, out TotalTaxes, out VoucherList, out WitholdingNeeded, out RedeemSuccess, out ErrorMessage, ref OperationId, ENUM_TAX_TYPE.NONE, ExpedInputParams, ExpedOutputParams);
    }// DB_CardCreditRedeem

    /// <summary>
    /// Debit Account
    /// </summary>
    /// <param name="AccountId">Account Identifier</param>
    /// <param name="Withhold">Witholding data</param>
    /// <param name="PayOrder">Payment order</param>
    /// <param name="AmountToSubstract">Ammount of Account</param>
    /// <param name="ValidationNumbers">List Validation numbers</param>
    /// <param name="OperationType">Operation type</param>
    /// <param name="SourceCardData">Source card data</param>
    /// <param name="OpCode">Operation code</param>
    /// <param name="SqlTrx">SqlTransaction</param>
    /// <param name="IsApplyTaxes">Apply Taxes</param>
    /// <param name="AccountMovements">AccountMovementsTable</param>
    /// <param name="CashierMovements">CashierMovementsTable</param>
    /// <param name="TotalTaxes">out parameter</param>
    /// <param name="VoucherList">out parameter</param>
    /// <param name="WitholdingNeeded">out parameter</param>
    /// <param name="ErrorMessage">out parameter</param>
    /// <param name="OperationId">out parameter</param>
    /// <param name="TaxType">TaxType</param>
    /// <param name="HPTaxAmount">Handpay tax</param>
    /// <returns></returns>      
    public static Boolean DB_CardCreditRedeem(Int64 AccountId
                                            , WithholdData Withhold
                                            , PaymentOrder PayOrder
                                            , Currency AmountToSubstract
                                            , CASH_MODE CashMode
                                            , List<VoucherValidationNumber> ValidationNumbers
                                            , CreditRedeemSourceOperationType OperationType
                                            , CardData SourceCardData
                                            , OperationCode OpCode
                                            , SqlTransaction SqlTrx
                                            , Boolean IsApplyTaxes
                                            , AccountMovementsTable AccountMovements
                                            , CashierMovementsTable CashierMovements
                                            , out Currency TotalTaxes
                                            , out ArrayList VoucherList
                                            , out Boolean WitholdingNeeded
                                            , out Boolean RedeemSuccess
                                            , out String ErrorMessage
                                            , ref Int64 OperationId
                                            , ENUM_TAX_TYPE TaxType
                                            , ExternalValidationInputParameters ExpedInputParams = null
                                            , ExternalValidationOutputParameters ExpedOutputParams = null
                                            , decimal HPTaxAmount = 0
                                            , long HandPayId = -1
                                            , bool isInternalRequest = false
                                            , bool isPaymentByTicket = false
                                            , long validationNumberTITO = 0
                                            , long ticketId = 0
                                            , bool TicketIsInGrossAmount = true
                                            , long  voucherIdLps = 0
                                            )
    {
      String _sql_str;
      ArrayList _list;
      Currency _total_cash_out;
      TYPE_CASH_REDEEM _cash_redeem_ab;
      TYPE_CASH_REDEEM _lost;
      TYPE_CASH_REDEEM _tax_witholt;
      TypeSplitsDto _split_data;
      MultiPromos.AccountBalance _initial_balance;
      MultiPromos.AccountBalance _new_balance;
      MultiPromos.AccountBalance _balance_mismatches;
      MultiPromos.AccountBalance _promo_money_balances;
      MultiPromos.AccountBalance _updated_balance;
      MultiPromos.PromoBalance _balance_after_cancellation;
      MultiPromos.PromoBalance _final_balance;
      Decimal _real_balance;
      CardData _card_data;
      Int64 _playing_terminal_id;
      ENUM_ANTI_MONEY_LAUNDERING_LEVEL _aml;
      Boolean _aml_reported;
      Boolean _aml_identify;
      Currency _max_devolution;
      TaxParameters _tax_parameters;
      // Set below only when taxes are not applied and a handpay id other than -1 is given. It is
      // separate from the isInternalRequest parameter, which only controls whether tax1 is
      // overwritten under the tax flag checked further down.
      Boolean _internal_request = false;
      CashAmount _ca = new CashAmount();
      VoucherList = new ArrayList();
      WitholdingNeeded = false;
      RedeemSuccess = false;
      Boolean[] _rows;
      // Computed once from the original OperationType. The many chips-sale branches below
      // therefore all agree, even after TaxType is overridden for chips sales.
      Boolean _is_chips_sale = (OperationType == CreditRedeemSourceOperationType.CHIPS_SALE);

      ErrorMessage = String.Empty;
      _total_cash_out = 0;
      TotalTaxes = 0;

      PrizeComputationMode _prize_mode;

      // The integer setting is cast straight to the enum. WithBucketLogic enables the
      // account_movements_by_time bookkeeping, and KeepDevolution changes how AC_INITIAL_CASH_IN
      // is recomputed.
      _prize_mode = (PrizeComputationMode)GeneralParam.GetInt32("Cashier", "PrizeComputationMode");

      Decimal _amountToSubstract;

      // A decimal copy of the requested amount, used only by the bucket-logic insert. The Currency
      // value itself goes to the cash amount calculation.
      _amountToSubstract = (Decimal)AmountToSubstract;

      try
      {
        String _nationalCurrency = CurrencyExchange.GetNationalCurrency();

        // With dual-currency floors, movements carry the session's ISO code and fall back to the
        // national currency when the session has none. Otherwise the code is null, and the
        // FROM_CARD and tax movements get a null currency.
        if (CashierInfo.IsFloorDualCurrencyEnabled())
        {
          _nationalCurrency = CashierMovements.CashierSessionInfo != null && !String.IsNullOrEmpty(CashierMovements.CashierSessionInfo.CurrentIsoCode) ? CashierMovements.CashierSessionInfo.CurrentIsoCode : CurrencyExchange.GetNationalCurrency();
        }
        else
        {
          _nationalCurrency = null;
        }
        // A chips sale always uses GAMING_TABLE taxes, whatever TaxType the caller passed. The
        // override happens before the tax parameters are read, so they match.
        if (OperationType == CreditRedeemSourceOperationType.CHIPS_SALE)
        {
          TaxType = ENUM_TAX_TYPE.GAMING_TABLE;
        }

        // When source card data is supplied, the tax parameters are read for the player's related
        // country. Otherwise the tax type's default parameters are used.
        if (SourceCardData != null)
        {
          _tax_parameters = TaxParameters.Read(TaxType, SourceCardData.GetRelatedPlayerCountry);
        }
        else
        {
          _tax_parameters = TaxParameters.Read(TaxType);
        }

        // Lock Account
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(AccountId, MultiPromos.AccountBalance.Zero, out _initial_balance, out _real_balance, out _playing_terminal_id, out Decimal _lastValueFunCredits, SqlTrx))
        {
          // Applying a zero delta returns the current balances without changing them, and it also
          // returns the real balance, the fun-credit value and the playing terminal id. These feed
          // the lost-points and lost-fun-credits movements and the in-session check. Any failure
          // here ends the redeem before anything is written.
          Log.Error("DB_CardCreditRedeem: Could not lock account: " + AccountId);

          return false;
        }

        if (OperationType == CreditRedeemSourceOperationType.REDEEM || _is_chips_sale)
        {
          // REDEEM and chips sales use the card data the caller passed in. Every other operation
          // type reloads the full card data from the database within the transaction.
          _card_data = SourceCardData;
        }
        else
        {
          _card_data = new CardData();

          if (!CardData.DB_CardGetAllData(AccountId, _card_data, SqlTrx))
          {
            Log.Error("DB_CardCreditRedeem: Could not get card data. Accout_Id = " + AccountId);

            return false;
          }
        }

        //This Operations does not use cancellable so it should not use cancellable
        if (OpCode == OperationCode.LOTTERY_GAMING_VOUCHER || OpCode == OperationCode.NO_SALE_RECEIPT || OpCode == OperationCode.CHARITY_WITHDRAWAL)
        {
          // These three operation codes do not cancel previous operations, so the card's
          // cancellable list and totals are cleared in memory. The cash calculation then sees
          // nothing to cancel. The same three codes recur below to pick the cash calculation path,
          // the devolution rules and the charity tax movements.
          _card_data.Cancellable.Operations.Clear();
          _card_data.Cancellable.TotalBalance = MultiPromos.AccountBalance.Zero;
          _card_data.Cancellable.TotalOperationAmount = 0;
          _card_data.Cancellable.TotalCashInTaxAmount = 0;
        }
        else if (GeneralParam.GetInt32("TITO", "Handpays.WhenInSessionDenyAnyOperation") != 0 && !_card_data.IsVirtualCard && _playing_terminal_id != 0)
        {
          // With the Handpays.WhenInSessionDenyAnyOperation setting on, a non-virtual card whose
          // lock step reported a nonzero playing terminal cannot be redeemed. The method returns
          // false before anything is written.
          Log.Warning(string.Format("DB_CardCreditRedeem: Virtual account = {0} Or player is in play session = {1}", _card_data.AccountId, _playing_terminal_id));

          return false;
        }

        // The company A/B split parameters are read fresh for every redeem. A failed read returns
        // false without a log entry or an ErrorMessage.
        Bralavia.Taxes.Application.Controllers.Interfaces.ISplitController _splitController = new Bralavia.Taxes.Application.Controllers.SplitController(Log.GetLogger());

        var _response = _splitController.SplitBusinessLogic.ReadSplitParameters();

        if (!_response.Success)
        {
          return false;
        }

        _split_data = _response.DataOut;

        if (_is_chips_sale)
        {
          if (!WELVOLIA.Common.TITO.Utils.IsTitoMode() || WELVOLIA.Common.TITO.Utils.IsMico2())
          {
            _initial_balance = _card_data.AccountBalance;
          }
        }

        // The cash calculation starts from this combination of the locked balance and the real
        // balance. The name reflects that cancellations are applied inside the calculation, not
        // before it.
        _balance_after_cancellation = new MultiPromos.PromoBalance(_initial_balance, _real_balance);

        if (!_is_chips_sale && WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled())
        {
          // Pending terminal-draw recharges for the account are deleted before the amounts are
          // computed. A failure stops the redeem.
          if (!WELVOLIA.CommonA.TerminalDraw.TerminalDraw.DB_DeleteTerminalDrawRechargeByAccountId(_card_data.AccountId
                                                                    , TerminalDraw.TerminalDraw.StatusTerminalDraw.AddDrawNumbersInAccount
                                                                    , SqlTrx))
          {
            Log.Error("DB_CardCreditRedeem: Error in DB_DeleteTerminalDrawRechargeByAccountId()");

            return false;
          }
        }

        // Normal operations go through CalculateCashAmount, which applies taxes and validation
        // numbers. The three special codes use CalculateCashAmountWithRedeemableTaxes instead.
        // Both produce the final balance, the redeem breakdown (_cash_redeem_ab), the lost amounts
        // and the company B withholding parts used by every movement below.
        if (OpCode != OperationCode.CHARITY_WITHDRAWAL && OpCode != OperationCode.LOTTERY_GAMING_VOUCHER && OpCode != OperationCode.NO_SALE_RECEIPT)
        {                  
          if(!IsApplyTaxes && HandPayId != -1)
          {
            _internal_request = true;
          }
          if (!_ca.CalculateCashAmount(CashMode
                                        , _split_data
                                        , _balance_after_cancellation
                                        , AmountToSubstract
                                        , _is_chips_sale
                                        , IsApplyTaxes
                                        , _internal_request
                                        , _card_data                                        
                                        , TaxType
                                        , out _final_balance
                                        , out _cash_redeem_ab
                                        , out _lost
                                        , out _tax_witholt
                                        , ValidationNumbers
                                        , _card_data.GetRelatedPlayerCountry
                                        , SqlTrx
                                        , false
                                        , OpCode))
          {
            // Only this path fills ErrorMessage. The message is built from the total redeemable
            // before the redeem and the amount requested. For example, asking for 500 with 300
            // redeemable leads to an insufficient-balance style message from the helper.
            _ca.CalculateCashAmount_GetErrorMessage(_balance_after_cancellation.Balance.TotalRedeemable, AmountToSubstract, _card_data, out ErrorMessage);

            return false;
          }
        }
        else
        {
          if (!IsApplyTaxes && HandPayId != -1)
          {
            _internal_request = true;
          }
          if (!_ca.CalculateCashAmountWithRedeemableTaxes(CashMode
                                                                        , _split_data
                                                                        , _balance_after_cancellation
                                                                        , AmountToSubstract
                                                                        , _is_chips_sale
                                                                        , _internal_request
                                                                        , _card_data
                                                                        , OpCode
                                                                        , out _final_balance
                                                                        , out _cash_redeem_ab
                                                                        , out _lost
                                                                        , out _tax_witholt))
          {
            // A failure in the special-code path returns false and leaves ErrorMessage empty.
            return false;
          }
        }

        // _new_balance is the balance the account must end with. The delta applied at 1125 is
        // derived from it, and the result is checked against it.
        _new_balance = _final_balance.Balance;
        TotalTaxes = _cash_redeem_ab.TotalTaxes;
        // With this tax flag enabled, the reported TotalTaxes becomes the handpay tax amount the
        // caller passed. Unless the request is internal, tax1 in the breakdown is also replaced,
        // so vouchers and the major-prize record show the same figure.
        if (WELVOLIA.CommonA.Misc.IsEveriTaxesEnabled())
        {
          TotalTaxes = (Currency)HPTaxAmount;
          if (!isInternalRequest)
          {
            _cash_redeem_ab.tax1 = (Currency)HPTaxAmount;
          }
        }

        // Without a local payment system, or for an LPS operation on its data thread, a redeem
        // that changes nothing succeeds at once. This applies when the total balance is unchanged
        // and nothing is paid. RedeemSuccess is set to true and no operation, movement or voucher
        // is created.
        if (!LocalPaymentSystem.Installed || (OpCode == OperationCode.LPS_OPERATION && LocalPaymentSystem.IsExploitDataThread))
        {
          if (_new_balance.TotalBalance == _initial_balance.TotalBalance
            && _cash_redeem_ab.TotalPaid == 0)
          {
            RedeemSuccess = true;

            return true;
          }
        }

        // Checks the amount leaving the card against the anti-money-laundering thresholds. The
        // amount comes from Accounts.AmountByExternalControl applied to the breakdown. A failing
        // check returns false with no ErrorMessage.
        if (!Accounts.CheckAntiMoneyLaunderingFilters(AccountId
                                                     , ENUM_CREDITS_DIRECTION.FROM_CARD_TO_EXTERNAL
                                                     , Accounts.AmountByExternalControl(_cash_redeem_ab)
                                                     , SqlTrx
                                                     , out _aml
                                                     , out _aml_reported
                                                     , out _aml_identify))
        {
          return false;
        }

        // IDENTIFY, REPORT and MAX_REACHED pass only when the holder is already identified. NONE,
        // INFORMATION and REQUEST always pass. Any level not listed is logged and rejected; the
        // default label sitting in the middle does not change which case each value reaches.
        switch (_aml)
        {
          case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.IDENTIFY:
            if (_aml_identify)
            {
              break;
            }
            else
            {
              Log.Error("DB_CardCreditRedeem: Account " + AccountId.ToString() + ". Identificacion: Must identify in CashDesk.");

              return false;
            }
          case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.REPORT:
            if (_aml_identify)
            {
              break;
            }
            else
            {
              Log.Error("DB_CardCreditRedeem: Account " + AccountId.ToString() + ". Report: Must identify in CashDesk.");

              return false;
            }
          case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.MAX_REACHED:
            if (_aml_identify)
            {
              break;
            }
            else
            {
              Log.Error("DB_CardCreditRedeem: Account " + AccountId.ToString() + ". MaxAllowed: Must identify in CashDesk.");

              return false;
            }
          default:
            Log.Error("DB_CardCreditRedeem: Account " + AccountId.ToString() + ". Anti MoneyLaundering level unknown: " + _aml.ToString() + ".");

            return false;
          case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.NONE:
          case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.INFORMATION:
          case ENUM_ANTI_MONEY_LAUNDERING_LEVEL.REQUEST:
            break; //  Ok.
        }

        // _promo_money_balances starts as a copy of the initial balance. When the breakdown has
        // lost balance, points or fun credits, every lost promotion must be cancelled, and the
        // cancelled amounts may not exceed the expected losses in any of the three measures.
        // Otherwise the redeem fails. The amount actually cancelled is then subtracted from the
        // copy.
        _promo_money_balances = new MultiPromos.AccountBalance(_initial_balance);
        if (_lost.lost_balance.Balance.TotalBalance > 0 || _lost.lost_balance.Points > 0 || _lost.lost_balance.FunCredits > 0)
        {
          MultiPromos.PromoBalance _should_be_lost_promo_money_balance;
          
          if (AccountPromotion.Trx_PromotionApplySystemAction(new AccountPromotion.PromotionAction(AccountPromotion.Trx_CancelByPlayerPromotion)
                                                          , _lost.lost_promotions
                                                          , false
                                                          , out _should_be_lost_promo_money_balance
                                                          , SqlTrx) != _lost.lost_promotions.Rows.Count
              || _should_be_lost_promo_money_balance.Balance.TotalBalance > _lost.lost_balance.Balance.TotalBalance
              || _should_be_lost_promo_money_balance.Points > _lost.lost_balance.Points
              || _should_be_lost_promo_money_balance.FunCredits > _lost.lost_balance.FunCredits)
          {
            return false;
          }

          _promo_money_balances -= _should_be_lost_promo_money_balance.Balance;
        }
        // Custody provision is capped at the custody that the devolution releases. For example, 40
        // held and 25 released leaves 25.
        _promo_money_balances.CustodyProvision = Math.Min(_promo_money_balances.CustodyProvision, (Decimal)_lost.DevolutionCustody);

        // The delta passed to the balance update. With nothing lost, an initial redeemable of 100
        // and a new redeemable of 0, the delta is -100.
        _balance_mismatches = _new_balance - _promo_money_balances;

        if (CashMode == CASH_MODE.TOTAL_REDEEM)
        {
          // A total redeem clears all reserved credit.
          _balance_mismatches.Reserved = -_initial_balance.Reserved;
        }
        else
        {
          // A partial redeem lowers the reserved amount only when the new redeemable would drop
          // below it. For example, with 100 redeemable, 30 reserved and a delta of -80, the new
          // redeemable is 20, so the reserved delta is -10 and 20 stays reserved.
          Decimal _new_redeemable = _initial_balance.TotalRedeemable + _balance_mismatches.TotalRedeemable;
          if (_new_redeemable < _initial_balance.Reserved)
          {
            _balance_mismatches.Reserved = _new_redeemable - _initial_balance.Reserved;
          }
        }

        if (_is_chips_sale && !WELVOLIA.Common.TITO.Utils.IsTitoMode())
        {
          DevolutionPrizeParts _devolution_prize = new DevolutionPrizeParts(OperationType == CreditRedeemSourceOperationType.CHIPS_SALE);
          _devolution_prize.MaxDevolutionCustody = _card_data.Cancellable.TotalBalance.CustodyProvision;

          // In non-TITO chips sales, the custody released for the chips bought is taken out of the
          // provision. The redeemable delta is negated to give the positive amount sold, and the
          // card's cancellable custody and chip devolution limit cap the result.
          _balance_mismatches.CustodyProvision -= _devolution_prize.CalculateDevolutionCustody(_balance_mismatches.Redeemable * -1, _card_data.MaxDevolutionForChips, OperationType == CreditRedeemSourceOperationType.CHIPS_SALE);
        }

        // The delta is applied to the locked account row. _updated_balance is the stored result.
        if (!WELVOLIA.CommonA.MultiPromos.Trx_UpdateAccountBalance(AccountId, _balance_mismatches, out _updated_balance, SqlTrx))
        {
          return false;
        }

        if (_new_balance != _updated_balance)
        {
          // A stored balance that differs from the computed one aborts the redeem. The only
          // exception is a chips sale outside TITO or in Mico2, which started from the card's
          // cached balance at 930.
          if (!_is_chips_sale || (WELVOLIA.Common.TITO.Utils.IsTitoMode() && !WELVOLIA.Common.TITO.Utils.IsMico2()))
          {
            return false;
          }
        }

        // When the card deposit is refunded, both the deposit and the card-paid flag on the
        // account are reset. The update must touch exactly one row.
        if (_cash_redeem_ab.is_deposit)
        {
          _sql_str = "UPDATE   ACCOUNTS " +
                     "   SET   AC_DEPOSIT    = 0 " +
                     "       , AC_CARD_PAID  = 0 " +
                     " WHERE   AC_ACCOUNT_ID = @pAccountId ";

          using (SqlCommand _cmd = new SqlCommand(_sql_str, SqlTrx.Connection, SqlTrx))
          {
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = _card_data.AccountId;

            if (_cmd.ExecuteNonQuery() != 1)
            {
              return false;
            }
          }
        }

        // With no redeemable credit left, the allowed devolution resets to 0, except for the three
        // special codes. Otherwise it is the card's limit minus what this redeem returned, floored
        // at 0. For example, a limit of 500 minus 200 gives 300, and a limit of 500 minus 600
        // gives 0.
        if (_new_balance.TotalRedeemable == 0 && OpCode != OperationCode.CHARITY_WITHDRAWAL && OpCode != OperationCode.LOTTERY_GAMING_VOUCHER && OpCode != OperationCode.NO_SALE_RECEIPT)
        {
          _max_devolution = 0;
        }
        else
        {
          _max_devolution = (Currency)Math.Max(0, (Decimal)_card_data.MaxDevolution - _lost.TotalDevolution);
        }

        // KeepDevolution always uses the subtraction, even when the redeemable balance reached
        // zero.
        if(_prize_mode == PrizeComputationMode.KeepDevolution)
        {
          _max_devolution = (Currency)Math.Max(0, (Decimal)_card_data.MaxDevolution - _lost.TotalDevolution);
        }

        // AC_INITIAL_CASH_IN is rewritten for every operation except non-TITO chips sales. The
        // cancellable operation link is cleared only for codes that use cancellation, matching the
        // clearing done in memory at 905.
        if (!_is_chips_sale || WELVOLIA.Common.TITO.Utils.IsTitoMode())
        {
          _sql_str = "UPDATE ACCOUNTS SET AC_INITIAL_CASH_IN          = @pNewMaxDevolution, ";

          if(OpCode != OperationCode.CHARITY_WITHDRAWAL && OpCode != OperationCode.LOTTERY_GAMING_VOUCHER && OpCode != OperationCode.NO_SALE_RECEIPT)
          {
            _sql_str += "    AC_CANCELLABLE_OPERATION_ID = NULL, ";
          }
          
          _sql_str += "    AC_LAST_ACTIVITY            = GETDATE() ";
          _sql_str += "WHERE AC_ACCOUNT_ID             = @pAccountId ";

          using (SqlCommand _cmd = new SqlCommand(_sql_str, SqlTrx.Connection, SqlTrx))
          {
            _cmd.Parameters.Add("@pNewMaxDevolution", SqlDbType.Money).Value = _max_devolution.SqlMoney;
            _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = _card_data.AccountId;

            if (_cmd.ExecuteNonQuery() != 1)
            {
              return false;
            }
          }
        }

        if ((Decimal)PayOrder.CheckPayment > 0)
        {
          // A check payment must add up. For example, a total of 1000 with a check of 700 needs
          // 300 in cash; 200 in cash fails.
          if ((Decimal)PayOrder.TotalPayment != (Decimal)PayOrder.CheckPayment + (Decimal)PayOrder.CashPayment)
          {
            return false;
          }

          // Outside TITO mode, the payment order total must also equal what the redeem pays.
          // Lottery vouchers and CASH_OUT are exempt from this.
          if (!WELVOLIA.Common.TITO.Utils.IsTitoMode()
            && (Decimal)PayOrder.TotalPayment != (Decimal)_cash_redeem_ab.TotalPaid
            && OpCode != OperationCode.LOTTERY_GAMING_VOUCHER
            && OpCode != OperationCode.CASH_OUT)
          {
            return false;
          }
        }

        // An operation is created only when the caller did not pay by ticket and passed
        // OperationId 0. Otherwise the caller's id is used for every movement, voucher and record
        // below.
        if (!isPaymentByTicket && OperationId == 0)
        {
          // The chips purchase codes and CARD_REPLACEMENT keep their own code. Every other
          // operation is recorded as CASH_OUT.
          OperationCode _operationCode = (int)OpCode == (int)OperationCode.CHIPS_PURCHASE_TOTAL_EXCHANGE ||
                                         (int)OpCode == (int)OperationCode.CHIPS_PURCHASE_WITH_CASH_IN  ||
                           (int)OpCode == (int)OperationCode.CARD_REPLACEMENT
                                       ? OpCode
                                       : OperationCode.CASH_OUT;

          // Reads the cashier session from the movement table, so callers must supply a table
          // whose CashierSessionInfo is set.
          var operationsController = OperationsBusiness.CommonOperationsFactory.Create(CashierMovements.CashierSessionInfo.CashierSessionId);

          var insertOperationRequest = operationsController.Create(
                                                      _operationCode,
                                                      AccountId,
                                                      CashierMovements.CashierSessionInfo.CashierSessionId,
                                                      0,
                                                      0,
                                                      (Currency)_cash_redeem_ab.TotalPaid,
                                                      0,
                                                      0,
                                                      0,
                                                      string.Empty,
                                                      ExpedInputParams,
                                                      ExpedOutputParams
                                                      );

          var _controller = OperationsBusiness.InsertOperationFactory.GetOperationsController(Log.GetLogger());

          ResponseDto<long> response = _controller.OperationsBusinessLogic.InsertOperation(insertOperationRequest, SqlTrx);

          // OperationId is assigned before the success check, so on failure the ref parameter
          // already holds whatever the response returned.
          OperationId = response.DataOut;

          if (!response.Success)
          {
            ErrorMessage = response.Message;

            Log.Error("DB_CardCreditRedeem. Error llamando a DB_InsertOperation. CardId: " + _card_data.AccountId);

            return false;
          }
        }

        // In bucket mode, total and partial redeems add a time-stamped account_movements_by_time
        // row for the requested amount. A failed insert is only logged and does not stop the
        // redeem.
        if (_prize_mode == PrizeComputationMode.WithBucketLogic)
        {
          if (CashMode == CASH_MODE.TOTAL_REDEEM || CashMode == CASH_MODE.PARTIAL_REDEEM)
          {
            PrizeComputationMode4_InsertRedeemMovement(AccountId, SqlTrx, _amountToSubstract, CashierMovements, OpCode, OperationId);
          }
        }

        // Whether withholding applies is decided from the prize alone. WitholdingNeeded is an out
        // parameter, so the caller sees it even when a later step fails.
        if (!Witholding.CheckWitholding(_cash_redeem_ab.prize, out WitholdingNeeded, out _rows))
        {
          return false;
        }

        // A partial redeem that needs withholding cannot go ahead without withholding data. Chips
        // sales and lottery vouchers are exempt.
        if (WitholdingNeeded && CashMode == CASH_MODE.PARTIAL_REDEEM && !_is_chips_sale && Withhold == null && OpCode != OperationCode.LOTTERY_GAMING_VOUCHER)
        {
          Log.Error("DB_CardCreditRedeem. Can't do a partial redeem if Withold is needed. CardId: " + _card_data.AccountId);

          return false;
        }

        if ((Decimal)PayOrder.CheckPayment > 0) //Payment by Check
        {
          // Check payments need payment orders to be enabled or the external validation mode to be
          // InEnabled. The amount must also reach PaymentOrder.MinAmount().
          if (!PaymentOrder.IsEnabled() && ExternalPaymentAndSaleValidationCommon.ExpedMode != EnumExternalPaymentAndSaleValidationMode.InEnabled)
          {
            return false;
          }

          if ((Decimal)PayOrder.CheckPayment < (Decimal)PaymentOrder.MinAmount())
          {
            return false;
          }

          DataTable accounts;

          if (!PaymentOrder.BanksAccounts(true, out accounts, SqlTrx))
          {
            return false;
          }

          if (PaymentOrder.IsGenerateDocumentEnabled())
          {
            // The bank row is found by concatenating BankId into a DataTable.Select expression.
            // The bank name, effective days, customer number, account number and payment type are
            // then read by column position 1, 3, 4, 5 and 6.
            DataRow[] dr = accounts.Select("BA_ACCOUNT_ID = " + PayOrder.BankId);

            if (dr.Length == 0)
            {
              return false;
            }
            PayOrder.BankName = (String)dr[0][1];

            PayOrder.EffectiveDays = (String)dr[0][3];
            PayOrder.BankCustomerNumber = (String)dr[0][4];
            PayOrder.BankAccountNumber = (String)dr[0][5];
            PayOrder.PaymentType = (String)dr[0][6];
          }
          // The payment order records the card's balance before the redeem and the full breakdown
          // before it is saved under the operation id.
          PayOrder.AccountBalance = _card_data.AccountBalance.TotalBalance;
          PayOrder.CashRedeem = _cash_redeem_ab;

          
          if (!PaymentOrder.DB_Save(OperationId, PayOrder, SqlTrx))
          {
            Log.Error("DB_CardCreditRedeem.Save Payment Order OpId=" + OperationId + "CardId=" + _card_data.AccountId);
            return false;
          }

          if (PaymentOrder.IsGenerateDocumentEnabled())
          {
            if (!PaymentOrder.DB_CreatePaymentOrderDoc(OperationId, SqlTrx))
            {
              Log.Error("DB_CardCreditRedeem.Save Payment Order OpId=" + OperationId + "CardId=" + _card_data.AccountId);
              return false;
            } // if
          } // if       
        } // if

        // Sets the redeemable cost of the lost promotions from the amount converted from
        // non-redeemable to redeemable and the new total redeemable.
        if (!AccountPromotion.Trx_SetRedeemableCostOfPromotionNRE(_card_data.AccountId
                                                                , _lost.lost_promotions
                                                                , (Decimal)_cash_redeem_ab.TotalRedeemed    //NRtoR
                                                                , _new_balance.TotalRedeemable              //SUMA REDEEM
                                                                , SqlTrx))
        {
          return false;
        }

        // In this route the cashier movements come from the pending play-session payments.
        // Vouchers, major-prize records and every movement in the else block below are then
        // skipped for this call.
        if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled())
        {
          DataTable _sessionRedeem;
          if (!MexicoRoute.PlaySessionCashOutUpdate.GetPendingSessionsPaymentMovs(SqlTrx, ValidationNumbers, out _sessionRedeem))
          {
            Log.Error("GetPendingSessionsPaymentMovs: Could not get play session cash out data.");

            return false;
          }

          if (!MexicoRoute.PlaySessionCashOutUpdate.CreatePaymentMovements(OperationCode.CASH_OUT, _sessionRedeem, OperationId, SqlTrx, CashierMovements.CashierSessionInfo))
          {
            Log.Error("CreatePaymentMovements: Could not create session cash out payment movements.");

            return false;
          }
        }
        else
        {
          Currency _card_new_redeemable;

          // _card_new_redeemable is a running balance. Each account movement below records it as
          // the before value, records the value after its own amount, and then moves the running
          // balance on. The order of the blocks is therefore the order the balances appear in.
          _card_new_redeemable = _card_data.CurrentBalance;

          if (_is_chips_sale)
          {
            // Fixed Bug WIG-461: Wrong balance in voucher for chips sale when card has credits
            if (!WELVOLIA.Common.TITO.Utils.IsTitoMode() || WELVOLIA.CommonA.Misc.IsReceptionEnabled())
            {
              // For chips sales outside TITO, or with reception enabled, the card is reloaded
              // after the update. The pre-redeem redeemable amount is then added back, so the
              // running balance and the voucher start from the balance before the chips were
              // bought.
              Currency _amount_to_add = _initial_balance.Redeemable;

              _card_data = new CardData();

              if (!CardData.DB_CardGetAllData(AccountId, _card_data, SqlTrx))
              {
                return false;
              }

              _card_data.AccountBalance.Redeemable += _amount_to_add;
              _card_data.CurrentBalance += _amount_to_add;
              _card_new_redeemable = _card_data.CurrentBalance;
            }
          }

          if ((Decimal)PayOrder.CheckPayment > 0) //Payment by Check
          {
            // The cashier movement for the check part depends on the check subtype: bank checks
            // get their own movement type and any other check gets the plain check type.
            if (PayOrder.CheckType == CurrencyExchangeSubType.BANK_CHECK)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PAYMENT_ORDER_BANK_CHECK, (Decimal)PayOrder.CheckPayment, _card_data.AccountId, _card_data.TrackData);
            }
            else //if it is just a check
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PAYMENT_ORDER_CHECK, (Decimal)PayOrder.CheckPayment, _card_data.AccountId, _card_data.TrackData);
            }
          }

          if (OpCode == OperationCode.CHIPS_PURCHASE_TOTAL_EXCHANGE || OpCode == OperationCode.CHIPS_PURCHASE_WITH_CASH_IN)
          {
            // Chips purchases record the after-tax amount when taxes are applied and the gross
            // prize when they are not.
            if (IsApplyTaxes)
            {
              CashierMovements.Add(OperationId, OpCode == OperationCode.CHIPS_PURCHASE_TOTAL_EXCHANGE ? CASHIER_MOVEMENT.CHIPS_PURCHASE_TOTAL_EXCHANGE : CASHIER_MOVEMENT.CHIPS_PURCHASE_WITH_CASH_IN,
                                          (Decimal)_cash_redeem_ab.TotalRedeemAfterTaxes,
                                          _card_data.AccountId,
                                          _card_data.TrackData);
            }
            else
            {
              CashierMovements.Add(OperationId, OpCode == OperationCode.CHIPS_PURCHASE_TOTAL_EXCHANGE ? CASHIER_MOVEMENT.CHIPS_PURCHASE_TOTAL_EXCHANGE : CASHIER_MOVEMENT.CHIPS_PURCHASE_WITH_CASH_IN,
                                          (Decimal)_cash_redeem_ab.prize,
                                          _card_data.AccountId,
                                          _card_data.TrackData);
            }
          }

          // The FROM_CARD movement is skipped for ticket payments and card replacement. It carries
          // the after-tax amount, or the amount before taxes when taxes are waived and not
          // applied, and it uses the currency chosen at 856.
          if (!isPaymentByTicket && (int)OpCode != (int)OperationCode.CARD_REPLACEMENT)
          {
            Bralavia.Taxes.Application.Controllers.Interfaces.ITaxController _taxController = new Bralavia.Taxes.Application.Controllers.TaxController(Log.GetLogger());

            if (IsApplyTaxes || !_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true))
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.FROM_CARD, (Decimal)_cash_redeem_ab.TotalRedeemAfterTaxes, _card_data.AccountId, _card_data.TrackData, null, _nationalCurrency);
            }
            else
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.FROM_CARD, (Decimal)_cash_redeem_ab.TotalRedeemed, _card_data.AccountId, _card_data.TrackData, null, _nationalCurrency);
            }
          }

          if (OpCode == OperationCode.CHIPS_PURCHASE_TOTAL_EXCHANGE || OpCode == OperationCode.CHIPS_PURCHASE_WITH_CASH_IN)
          {
            // The chips purchase account movement is written only for a positive after-tax amount.
            if (_cash_redeem_ab.TotalRedeemAfterTaxes > 0)
            {
              AccountMovements.Add(OperationId, _card_data.AccountId, OpCode == OperationCode.CHIPS_PURCHASE_TOTAL_EXCHANGE ? MovementType.ChipsPurchaseTotalExchange : MovementType.ChipsPurchaseAsCompensation, _card_new_redeemable, (Decimal)_cash_redeem_ab.TotalRedeemAfterTaxes, (Decimal)_cash_redeem_ab.TotalTaxes, _card_new_redeemable, null, null);
            }
          }

          if (_lost.TotalDevolution > 0)
          {
            if (_lost.cancellation > 0)
            {
              // The cancellation is recorded first, then the devolution. For example, with a
              // running balance of 500, a cancellation of 50 and a devolution of 30, the rows show
              // 500 to 450 and then 450 to 420.
              AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.Cancellation, _card_new_redeemable, (Decimal)_lost.cancellation, 0, _card_new_redeemable - _lost.cancellation, null, null);
              _card_new_redeemable -= _lost.cancellation;
            }
            if (_lost.devolution > 0)
            {
              AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.Devolution, _card_new_redeemable, (Decimal)_lost.devolution, 0, _card_new_redeemable - _lost.devolution, null, null);
              _card_new_redeemable -= _lost.devolution;
            }
          }

          if (_lost.cancellation > 0)
          {
            CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PLAY_CASH_REBALANCE, (Decimal)_lost.cancellation, _card_data.AccountId, _card_data.TrackData);
          }

          // The company B cancellation share is recorded when there was a cancellation, or when
          // pending terminal-draw recharges exist, provided company B has a positive cancellation
          // percentage. The zero-redeem-cost promotion movement follows only when the promo
          // redeemable, minus pending draw recharges, covers that share.
          if ((_lost.cancellation > 0 && _split_data.CompanyB.CancellationPct > 0)
            || (WELVOLIA.CommonA.Misc.Common_CheckPendingTerminalDrawsRecharges(_card_data.AccountId, SqlTrx) && _split_data.CompanyB.CancellationPct > 0))
          {
            CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PLAY_CASH_REBALANCE_COMPANY_B, (Decimal)_tax_witholt.cancellation, _card_data.AccountId, _card_data.TrackData);
            Currency _cancellation_promo;
            _cancellation_promo = (Currency)_cash_redeem_ab.lost_balance.Balance.PromoRedeemable;
            if (WELVOLIA.CommonA.Misc.Common_CheckPendingTerminalDrawsRecharges(AccountId))
            {
              _cancellation_promo = (Currency)(_cash_redeem_ab.lost_balance.Balance.PromoRedeemable - WELVOLIA.CommonA.Misc.Common_GetPendingAmountTerminalDrawsRecharges(AccountId));
            }

            if (_cancellation_promo >= _tax_witholt.cancellation)
            {
              AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.PromotionZeroRedeemCost, _card_new_redeemable, (Decimal)_tax_witholt.cancellation, 0, _card_new_redeemable - _tax_witholt.cancellation, null, null);
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PLAY_CASH_REBALANCE_COMPANY_B_OLD, (Decimal)_tax_witholt.cancellation, _card_data.AccountId, _card_data.TrackData);
              _card_new_redeemable -= _tax_witholt.cancellation;
            }
          }

          // Company B Movements are not created for Chips Sales or SalesWithRecharge
          if (_lost.devolution > 0 && OpCode != OperationCode.CHIPS_SALE_WITH_RECHARGE)
          {
            // The devolution is recorded for company A. When company B has a positive devolution
            // percentage, its withheld share gets a separate cashier movement.
            CashierMovements.Add(OperationId, CASHIER_MOVEMENT.PLAY_CASH_REBALANCE_COMPANY_A, (Decimal)_lost.devolution, _card_data.AccountId, _card_data.TrackData);
            if (_split_data.CompanyB.DevolutionPct > 0)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.DEVOLUTION_COMPANY_B, (Decimal)_tax_witholt.devolution, _card_data.AccountId, _card_data.TrackData);
            }
          }

          if (_cash_redeem_ab.prize > 0)
          {
            // The prize row subtracts the prize and adds back the taxes, because the tax movements
            // written next subtract each tax in turn. For example, running 1000, prize 300 and
            // taxes 45 give 745 after this row. The tax rows then take 745 down to 700, which is
            // 1000 minus the prize.
            AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.WinningsNoTax, _card_new_redeemable, (Decimal)_cash_redeem_ab.prize, (Decimal)_cash_redeem_ab.TotalTaxes, _card_new_redeemable - _cash_redeem_ab.prize + _cash_redeem_ab.TotalTaxes, null, null);
            if (OpCode == OperationCode.CARD_REPLACEMENT)
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.CARD_REPLACEMENT, (Decimal)_cash_redeem_ab.prize, _card_data.AccountId, _card_data.TrackData, string.Empty, string.Empty, 0, 0, 0, (Decimal)_cash_redeem_ab.TotalTaxes);
            }
            else
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.DRAW, (Decimal)_cash_redeem_ab.prize, _card_data.AccountId, _card_data.TrackData);
            }          
            _card_new_redeemable = _card_new_redeemable - _cash_redeem_ab.prize + _cash_redeem_ab.TotalTaxes;

            // Tax movements are written when the payment is not by ticket or comes from an API
            // session. They are also written for a reception-promotion ticket not in gross amount,
            // and for a cash-out whose validation numbers include a gross amount. The && pairs
            // bind before the ||, so each of these cases stands on its own.
            if (!isPaymentByTicket || CashierMovements.CashierSessionInfo.IsSessionFromApi || (isPaymentByTicket && OpCode == OperationCode.PROMOTION_FOR_RECEPTION && !TicketIsInGrossAmount || (OpCode == OperationCode.CASH_OUT && ValidationNumbers != null && ValidationNumbers.FindAll(ntt => ntt.IsGrossAmount).Count > 0)))
            {
              _card_new_redeemable = CreateCashierMovementsTaxes(OpCode, IsApplyTaxes, AccountMovements, CashierMovements, OperationId, TaxType, _cash_redeem_ab, _card_data, _tax_parameters, _card_new_redeemable, _nationalCurrency);
            }
          
            if (_cash_redeem_ab.tax_return > 0)
            {
              // The tax return is recorded as both the subtracted and the added amount, and the
              // running balance is left unchanged. The same pattern is used below for custody
              // release, rounding and service charge.
              AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.TaxReturning, _card_new_redeemable, (Decimal)_cash_redeem_ab.tax_return, (Decimal)_cash_redeem_ab.tax_return, _card_new_redeemable, null, null);
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_RETURNING, (Decimal)_cash_redeem_ab.tax_return, _card_data.AccountId, _card_data.TrackData);
              _card_new_redeemable = _card_new_redeemable - _cash_redeem_ab.tax_return + _cash_redeem_ab.tax_return;
            }
          }
          else if (WELVOLIA.CommonA.Misc.IsTaxRetentionEnabled() && _cash_redeem_ab.prize == 0)
          {
            // With tax retention enabled and no prize, tax1 and tax2 are still recorded as account
            // and cashier movements, but the running balance is not reduced.
            AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.TaxOnPrize1, _card_new_redeemable, (Decimal)_cash_redeem_ab.tax1, 0, _card_new_redeemable - _cash_redeem_ab.tax1, null, null);
            CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_ON_PRIZE, (Decimal)_cash_redeem_ab.tax1, _card_data.AccountId, _card_data.TrackData);

            AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.TaxOnPrize2, _card_new_redeemable, (Decimal)_cash_redeem_ab.tax2, 0, _card_new_redeemable - _cash_redeem_ab.tax2, null, null);
            CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_ON_PRIZE_COMPANY_B, (Decimal)_cash_redeem_ab.tax2, _card_data.AccountId, _card_data.TrackData);
          }

          if (_cash_redeem_ab.DevolutionCustody > 0)
          {
            AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.HoldingsRelease, _card_new_redeemable, _cash_redeem_ab.DevolutionCustody, _cash_redeem_ab.DevolutionCustody, _card_new_redeemable, null, null);
            CashierMovements.Add(OperationId, CASHIER_MOVEMENT.HOLDINGS_ON_DEVOLUTION, (Decimal)_cash_redeem_ab.DevolutionCustody, _card_data.AccountId, _card_data.TrackData);
            _card_new_redeemable = _card_new_redeemable - _cash_redeem_ab.DevolutionCustody + _cash_redeem_ab.DevolutionCustody;
          }

          if (_cash_redeem_ab.decimal_rounding != 0)
          {
            // The check is != 0 rather than > 0, so a negative rounding amount is recorded as
            // well.
            AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.RoundingFromRedeem, _card_new_redeemable, _cash_redeem_ab.decimal_rounding, _cash_redeem_ab.decimal_rounding, _card_new_redeemable, null, null);
            CashierMovements.Add(OperationId, CASHIER_MOVEMENT.ROUNDING_DEVOLUTION, (Decimal)_cash_redeem_ab.decimal_rounding, _card_data.AccountId, _card_data.TrackData);
            _card_new_redeemable = _card_new_redeemable - _cash_redeem_ab.decimal_rounding + _cash_redeem_ab.decimal_rounding;
          }

          if (_cash_redeem_ab.service_charge > 0)
          {
            Currency _base_amount;
            Currency _tax_amount;

            // The service charge is split into base and tax parts. Only the tax part is passed to
            // the cashier movement; the account movement carries the full charge.
            Accounts.CalculateSplit2Tax(_cash_redeem_ab.service_charge, out _base_amount, out _tax_amount);

            AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.CommissionForServiceCharge, _card_new_redeemable, (Decimal)_cash_redeem_ab.service_charge, (Decimal)_cash_redeem_ab.service_charge, _card_new_redeemable, null, null);
            CASHIER_MOVEMENT _cm_type;
            if (!_is_chips_sale)
            {
              _cm_type = CASHIER_MOVEMENT.SERVICE_CHARGE;
              // Attribution to company B is the default when the setting is absent. The comparison
              // is upper-cased, so a setting of "b" also selects the company B movement.
              if (GeneralParam.GetString("Cashier.ServiceCharge", "AttributedToCompany", "B").ToUpper() == "B")
              {
                _cm_type = CASHIER_MOVEMENT.SERVICE_CHARGE_COMPANY_B;
              }
            }
            else
            {
              _cm_type = CASHIER_MOVEMENT.GT_SERVICE_CHARGE;
              if (GeneralParam.GetString("GamingTables.ServiceCharge", "AttributedToCompany", "B").ToUpper() == "B")
              {
                _cm_type = CASHIER_MOVEMENT.GT_SERVICE_CHARGE_COMPANY_B;
              }
            }
            CashierMovements.Add(OperationId, _cm_type, (Decimal)_cash_redeem_ab.service_charge, _card_data.AccountId, _card_data.TrackData, "", "", 0, 0, 0, _tax_amount);
            _card_new_redeemable = _card_new_redeemable - _cash_redeem_ab.service_charge + _cash_redeem_ab.service_charge;
          }
          // _list holds promotion-lost vouchers, if any are built, and they are appended to
          // VoucherList after the cash-out voucher.
          _list = null;
          if (_cash_redeem_ab.lost_balance.Balance.TotalBalance > 0 || _cash_redeem_ab.lost_balance.Points > 0 || _cash_redeem_ab.lost_balance.FunCredits > 0)
          {
            if (_cash_redeem_ab.lost_balance.Balance.TotalNotRedeemable > 0 && OpCode != OperationCode.LOTTERY_GAMING_VOUCHER && OpCode != OperationCode.NO_SALE_RECEIPT && OpCode != OperationCode.CHARITY_WITHDRAWAL)
            {
              // Non-redeemable credit lost on redeem reduces the running balance, except for the
              // three special codes.
              AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.LostNotRedeemable, _card_new_redeemable, _cash_redeem_ab.lost_balance.Balance.TotalNotRedeemable, 0, _card_new_redeemable - _cash_redeem_ab.lost_balance.Balance.TotalNotRedeemable, null, null);
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.LOST_RESIDUAL, _cash_redeem_ab.lost_balance.Balance.TotalNotRedeemable, _card_data.AccountId, _card_data.TrackData);
              _card_new_redeemable = _card_new_redeemable - _cash_redeem_ab.lost_balance.Balance.TotalNotRedeemable;
            }

            if (_cash_redeem_ab.lost_balance.Points > 0)
            {
              // Lost points and fun credits use their own before values, the real balance and the
              // fun credits returned by the lock step, rather than the running redeemable balance.
              AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.LostPoints, _real_balance, _cash_redeem_ab.lost_balance.Points, 0, _real_balance - _cash_redeem_ab.lost_balance.Points, null, null);
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.LOST_POINTS, _cash_redeem_ab.lost_balance.Points, _card_data.AccountId, _card_data.TrackData);
            }
            if (_cash_redeem_ab.lost_balance.FunCredits > 0)
            {
              AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.LostFunCredits, _lastValueFunCredits, _cash_redeem_ab.lost_balance.FunCredits, 0, _lastValueFunCredits - _cash_redeem_ab.lost_balance.FunCredits, null, null);
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.CASHIN_PROMOTION_NR_EXPIRED, _cash_redeem_ab.lost_balance.FunCredits, _card_data.AccountId, _card_data.TrackData);
            }

            if (_lost.lost_promotions != null && _lost.lost_promotions.Rows.Count > 0)
            {
              int _voucherOnPromotionCancelled;

              // A missing or non-numeric setting means no voucher. A value of 1 passes true to the
              // factory, and any other positive value passes false.
              if (!int.TryParse(Misc.ReadGeneralParams("Cashier.Voucher", "VoucherOnPromotionCancelled"), out _voucherOnPromotionCancelled))
              {
                _voucherOnPromotionCancelled = 0;
              }

              if (_voucherOnPromotionCancelled > 0)
              {
                var operation = new WELVOLIA.Common.VoucherBusinessLogic.Factories.VoucherBuilderPromoLostFactory().Create(OperationId,
                                                                                                                      PrintMode.Print,
                                                                                                                      _card_data.VoucherAccountInfo(),
                                                                                                                      _card_data.AccountId,
                                                                                                                      _split_data,
                                                                                                                      (_voucherOnPromotionCancelled == 1),
                                                                                                                      _lost.lost_promotions,
                                                                                                                      false,
                                                                                                                      SqlTrx);

                if (!VoucherBuilder.PromoLost(operation, SqlTrx, out _list))
                {
                  return false;
                }
              }
            }
          }

          if (_cash_redeem_ab.is_deposit && _cash_redeem_ab.card_deposit > 0)
          {
            AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.CardDeposit, _card_new_redeemable, (Decimal)_cash_redeem_ab.card_deposit, 0, _card_new_redeemable, null, null);
            // The deposit's cashier movement goes to company B when the card player is attributed
            // to company B.
            CashierMovements.Add(OperationId, WELVOLIA.CommonA.Misc.IsCardPlayerToCompanyB() ? CASHIER_MOVEMENT.CASH_DEPOSIT_COMPANY_B : CASHIER_MOVEMENT.CASH_DEPOSIT, (Decimal)_cash_redeem_ab.card_deposit, _card_data.AccountId, _card_data.TrackData);
          }

          if (_tax_witholt.not_played_recharge > 0 && !_is_chips_sale)
          {
            // This is the only cashier Add whose result is checked. A failure here stops the
            // redeem before any voucher is built.
            if (!CashierMovements.Add(OperationId, CASHIER_MOVEMENT.WITHHOLDING_NOT_PLAYED_PREPAID, (Decimal)_tax_witholt.not_played_recharge, AccountId, _card_data.TrackData))
            {
              return false;
            }
          }

          Currency _card_final_redeemable;

          // The voucher shows the initial redeemable for chips sales and the card's current
          // balance otherwise.
          _card_final_redeemable = _is_chips_sale ? (Currency)_initial_balance.Redeemable : _card_data.CurrentBalance;



          if (WELVOLIA.CommonA.Misc.IsEveriTaxesEnabled())
          {
            // Under this tax flag, the voucher's lost-amount argument receives the full redeem
            // breakdown instead, so the voucher prints the taxes set at 1010.
            _lost = _cash_redeem_ab;
          }

          VoucherCashOutEntity voucherCashOut = new VoucherCashOutEntity();

          bool isCashdeskDrawPrize;

          // It counts as a cash-desk draw prize when a REDEEM carries a positive handpay id or
          // when the operation type is CASH_DESK_DRAW.
          isCashdeskDrawPrize = OperationType == CreditRedeemSourceOperationType.REDEEM && HandPayId > 0 ? true : OperationType == CreditRedeemSourceOperationType.CASH_DESK_DRAW ? true : false;
          
          
          // Builds the cash-out voucher data from the card, the split, the lost and withheld
          // amounts, and the payment order. The factory at 1660 then chooses the voucher builder
          // from the mode this entity reports.
          VoucherCashOutEntity voucher = voucherCashOut.VoucherCashOutFromAccountRedeemCredit(
            _card_data.VoucherAccountInfo(),
            _card_data.AccountId,
            _card_data.IsVirtualCard ? -1 : (Int32)_card_data.PlayerTracking.CardLevel,
            _card_final_redeemable,
            _split_data,
            _lost,
            _tax_witholt,
            OperationId,
            PrintMode.Print,
            ValidationNumbers,
            PayOrder,
            OpCode,
            SqlTrx,
            _is_chips_sale,
            IsApplyTaxes,
            isCashdeskDrawPrize,
            TaxType,
            _card_data.GetRelatedPlayerCountry,
            HandPayId,
            isPaymentByTicket,
            validationNumberTITO,
            ticketId);

          VoucherBuilderCashOutFactory factoryBuilder = new VoucherBuilderCashOutFactory();
          var operationVoucherCashOut = factoryBuilder.Create(voucher.Mode, voucher, SqlTrx);

          // On the LPS data thread, the voucher takes the given LPS voucher id and is reprinted
          // when that id is nonzero. On another thread with LPS installed, it is always printed
          // fresh.
          if (LocalPaymentSystem.Installed && LocalPaymentSystem.IsExploitDataThread)
          {
            ((VoucherInformationBase)operationVoucherCashOut).VoucherId = voucherIdLps;
            ((VoucherInformationBase)operationVoucherCashOut).WorkMode = voucherIdLps != 0 ? (int)VoucherMode.RePrintMode : (int)VoucherMode.PrintMode;
          }
          else if (LocalPaymentSystem.Installed && !LocalPaymentSystem.IsExploitDataThread)
          {
            ((VoucherInformationBase)operationVoucherCashOut).WorkMode = (int)VoucherMode.PrintMode;
          }

          if (LocalPaymentSystem.Installed &&
            LocalPaymentSystem.IsExploitDataThread &&
            HandPayId > 0)
          {
            // For LPS handpays, the voucher id may be replaced with one found in the LPS live
            // operations. The lookup stops the redeem if the handpay cannot be read.
            var responseHandPay = ((Bralavia.Handpays.Application.Controllers.Interfaces.IHandpaysController)new Bralavia.Handpays.Application.Controllers.HandpaysController(Log.GetLogger())).HandpaysBusinessLogic.GetHandpayFromHandpayId(HandPayId, SqlTrx);

            if (!responseHandPay.Success)
            {
              Log.Error("AccountRedeemCredit --> DB_CardCreditRedeem(): GetHandpayFromHandpayId operation was not successful");

              return false;
            }

            HandpayDto handpay = responseHandPay.DataOut;

            List<Bralavia.LPS.Domain.Dto.LiveOperationDto> _LiveOperationDtoList;
            LiveOperation liveOperation = new LiveOperation(CommonCashierInformation.GetBasicCashierSessionInfo().TerminalId);

            if (handpay != null)
            {
              // The live-operation lookups use their own LPS connection and transaction, separate
              // from SqlTrx.
              using (var _dbTrxLPS = new DB_TRX(LocalPaymentSystem.GetConnectionIdentifierLPSForced()))
              {
                Bralavia.LPS.Domain.Dto.LiveOperationDto liveOperationDto = null;

                // For these four handpay types, the search starts from the CashFlow/Requested
                // entry for the current voucher id. A paid handpay follows that entry's sequence
                // id to its CashFlowCommitted entry; any other status follows its ReferenceId1 to
                // a CashFlow/Cancelled entry. The voucher id is replaced only when the second
                // lookup finds a match.
                if (handpay.Type == 10 ||
                    handpay.Type == 1000 ||
                    handpay.Type == 1001 ||
                    handpay.Type == 1010)
                {
                  //Get voucher_id to last pending print or re-print service_charge
                  _LiveOperationDtoList = liveOperation.GetByCondition($"lo_voucher_id = {((VoucherInformationBase)operationVoucherCashOut).VoucherId} AND RTRIM(LTRIM(lo_operation_type)) = '{Bralavia.LPS.OperationType.CashFlow.ToString()}' AND RTRIM(LTRIM(lo_operation_subtype)) = '{Bralavia.LPS.OperationSubType.Requested.ToString()}'", _dbTrxLPS.SqlTransaction);
                  // Reversing the list and taking index 0 picks the last row of the list as
                  // GetByCondition returned it. An empty list gives null and stops the chain.
                  _LiveOperationDtoList.Reverse();
                  liveOperationDto = _LiveOperationDtoList.Count > 0 ? _LiveOperationDtoList.ToArray()[0] : null;

                  if (handpay.Status.Equals((int)Bralavia.Constants.Legacy.HANDPAY_STATUS.PAID))
                  {
                    if (liveOperationDto != null)
                    {
                      _LiveOperationDtoList = liveOperation.GetByCondition($"lo_operation_id = {liveOperationDto.OperationSeqid} AND RTRIM(LTRIM(lo_operation_type)) = '{Bralavia.LPS.OperationType.CashFlowCommitted.ToString()}' AND RTRIM(LTRIM(lo_operation_subtype)) = '{Bralavia.LPS.OperationSubType.Requested.ToString()}'", _dbTrxLPS.SqlTransaction);
                      _LiveOperationDtoList.Reverse();
                      liveOperationDto = _LiveOperationDtoList.Count > 0 ? _LiveOperationDtoList.ToArray()[0] : null;

                      if (liveOperationDto != null)
                      {
                        ((VoucherInformationBase)operationVoucherCashOut).VoucherId = liveOperationDto.VoucherId;
                      }

                    }
                  }
                  else
                  {
                    if (liveOperationDto != null)
                    {
                      _LiveOperationDtoList = liveOperation.GetByCondition($"lo_reference_id1 = {liveOperationDto.ReferenceId1} AND RTRIM(LTRIM(lo_operation_type)) = '{Bralavia.LPS.OperationType.CashFlow.ToString()}' AND RTRIM(LTRIM(lo_operation_subtype)) = '{Bralavia.LPS.OperationSubType.Cancelled.ToString()}'", _dbTrxLPS.SqlTransaction);
                      _LiveOperationDtoList.Reverse();
                      liveOperationDto = _LiveOperationDtoList.Count > 0 ? _LiveOperationDtoList.ToArray()[0] : null;

                      if (liveOperationDto != null)
                      {
                        ((VoucherInformationBase)operationVoucherCashOut).VoucherId = liveOperationDto.VoucherId;
                      }
                    }
                  }
                }
                else if (handpay.Status.Equals((int)Bralavia.Constants.Legacy.HANDPAY_STATUS.PAID))
                {
                  // For other handpay types, only paid handpays are checked. The chain starts from
                  // a CashFlow/Cancelled entry for the voucher id and then looks for its
                  // CashFlowCommitted/Requested entry.
                  _LiveOperationDtoList = liveOperation.GetByCondition($"lo_voucher_id = {((VoucherInformationBase)operationVoucherCashOut).VoucherId} AND RTRIM(LTRIM(lo_operation_type)) = '{Bralavia.LPS.OperationType.CashFlow.ToString()}' AND RTRIM(LTRIM(lo_operation_subtype)) = '{Bralavia.LPS.OperationSubType.Cancelled.ToString()}'", _dbTrxLPS.SqlTransaction);
                  _LiveOperationDtoList.Reverse();
                  liveOperationDto = _LiveOperationDtoList.Count > 0 ? _LiveOperationDtoList.ToArray()[0] : null;

                  if (liveOperationDto != null)
                  {
                    _LiveOperationDtoList = liveOperation.GetByCondition($"lo_operation_id = {liveOperationDto.OperationSeqid} AND RTRIM(LTRIM(lo_operation_type)) = '{Bralavia.LPS.OperationType.CashFlowCommitted.ToString()}' AND RTRIM(LTRIM(lo_operation_subtype)) = '{Bralavia.LPS.OperationSubType.Requested.ToString()}'", _dbTrxLPS.SqlTransaction);
                    _LiveOperationDtoList.Reverse();
                    liveOperationDto = _LiveOperationDtoList.Count > 0 ? _LiveOperationDtoList.ToArray()[0] : null;

                    if (liveOperationDto != null)
                    {
                      ((VoucherInformationBase)operationVoucherCashOut).VoucherId = liveOperationDto.VoucherId;
                    }
                  }
                }
              }
            }
          }

          if (PayOrder.CheckType == CurrencyExchangeSubType.BANK_CHECK)
          {
            // Bank-check payments add a CHECK currency exchange entry to the voucher's currency
            // list.
            CurrencyExchange currencyExchange = new CurrencyExchange();
            currencyExchange.Type = CurrencyExchangeType.CHECK;
            ((VoucherInformation)operationVoucherCashOut).Currencies.Add(currencyExchange);
          }

          // This replaces the empty list created at the start. The cash-out vouchers therefore
          // come first, followed by any promotion-lost vouchers.
          VoucherList = VoucherBuilder.CashOut(operationVoucherCashOut, SqlTrx);

          if (_list != null)
          {
            foreach (Voucher _tmp in _list)
            {
              VoucherList.Add(_tmp);
            }
          }

          //MajorPrize
          if (WitholdingNeeded)
          {
            // The major-prize record with withholding data is written only when withholding was
            // found necessary. It uses the breakdown, which may have been changed by the tax flag
            // at 1010.
            if (!DB_SaveMajorPrize(OperationId, Withhold, _cash_redeem_ab, SqlTrx))
            {
              Log.Error("DB_CardCreditRedeem.DB_SaveMajorPrize OpId=" + OperationId + "CardId=" + _card_data.AccountId);

              return false;
            }
          }

          // The jackpot tax types always store a major-prize record. Without withholding data, one
          // is built from the card data, and no document id is passed.
          if (TaxType.Equals(ENUM_TAX_TYPE.GAMING_DIFFERENCE_JACKPOT) || TaxType.Equals(ENUM_TAX_TYPE.GAMING_INCOME_JACKPOT))
          {
            if (Withhold == null)
            {
              Withhold = new WithholdData(_card_data);
            }

            if (!DB_SaveMajorPrizeJackpot(OperationId, Withhold, _cash_redeem_ab, 0, SqlTrx))
            {
              Log.Error("DB_CardCreditRedeem.DB_SaveMajorPrizeJackpot OpId=" + OperationId + "CardId=" + _card_data.AccountId);

              return false;
            }
          }
        }

        // In bucket mode, a total redeem disables every account_movements_by_time row for the
        // account. This includes the row inserted at 1255 in this same call. It runs on the Mexico
        // route path as well.
        if (CashMode == CASH_MODE.TOTAL_REDEEM && _prize_mode == PrizeComputationMode.WithBucketLogic)
        {
          PrizeComputationMode4_DisableAllMovementsByAccount(AccountId, SqlTrx);
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception is logged and returns false. Writes already made stay in SqlTrx, and the
        // movement tables keep the rows added so far.
        Log.Exception(_ex);
      }

      return false;
    } // DB_CardCreditRedeem
    /// <summary>
    /// Adds the account and cashier movements for tax1, tax2 and tax3 in that order. x is the
    /// running redeemable balance: each account row shows x before and after its tax, and x is
    /// reduced by each tax. For example, x 745 with taxes 30, 15 and 0 returns 700. On an
    /// exception, x is returned as far as it had been reduced.
    /// </summary>
    private static Currency CreateCashierMovementsTaxes(OperationCode OpCode, bool IsApplyTaxes,
                                                        AccountMovementsTable AccountMovements, CashierMovementsTable CashierMovements,
                                                        Int64 OperationId, ENUM_TAX_TYPE TaxType,
                                                        TYPE_CASH_REDEEM _cash_redeem_ab, CardData _card_data, 
                                                        TaxParameters _tax_parameters, Currency x, string currency_iso_code)
    {
      MovementType _account_movement;
      CASHIER_MOVEMENT _cashier_mobement;
      Bralavia.Taxes.Application.Controllers.Interfaces.ITaxController _taxController = new Bralavia.Taxes.Application.Controllers.TaxController(Log.GetLogger());

      try
      {
        ////////////////
        // TAX 1

        if ((int)OpCode == (int)OperationCode.CHARITY_WITHDRAWAL ||
            (int)OpCode == (int)OperationCode.LOTTERY_GAMING_VOUCHER ||
            (int)OpCode == (int)OperationCode.NO_SALE_RECEIPT)
        {
          // For the three special codes the charity account movement is added even when tax1 is
          // zero. For other codes the movement type comes from the tax type and is added only when
          // tax1 is positive.
          AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.CharityTaxOnPrize1, x, (Decimal)_cash_redeem_ab.tax1, 0, x - _cash_redeem_ab.tax1, null, null);
        }
        else if ((decimal)_cash_redeem_ab.tax1 > 0)
        {
          _account_movement = Tax.GetAccountMovement(TaxType, Tax.NumberType.Tax1);
          AccountMovements.Add(OperationId, _card_data.AccountId, _account_movement, x, (Decimal)_cash_redeem_ab.tax1, 0, x - _cash_redeem_ab.tax1, null, null);
        }

        // With the TITO tax waiver on and taxes not applied, all three percentages are set to zero
        // on the parameters object passed in, before any amount is computed from them.
        if (!IsApplyTaxes && _taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true))
        {
          _tax_parameters[0].TaxPct = 0;
          _tax_parameters[1].TaxPct = 0;
          _tax_parameters[2].TaxPct = 0;
        }
        // When the waiver is enabled, the inner test reduces to IsApplyTaxes. Applied taxes in
        // cashier-percentage mode are recomputed as percentage times the rounded prize; for
        // example, 0.10 of 250.00 gives 25.00. Otherwise tax1 from the breakdown goes out as
        // TAX_ON_PRIZE in the session currency.
        if (_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true))
        {
          if (IsApplyTaxes || !_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true))
          {
            if (!DevolutionPrizeParts.CashierTaxOnPrizeMode())
            {
              Decimal _tax_amount = _tax_parameters[0].TaxPct * AccountingUtilities.RoundCurrency(_cash_redeem_ab.prize);
              _tax_amount = AccountingUtilities.RoundCurrency(_tax_amount);

              // The test is >= 0, so a zero tax still produces a cashier row.
              if (_tax_amount >= 0)
              {
                _cashier_mobement = Tax.GetCashierMovement(TaxType, Tax.NumberType.Tax1);
                CashierMovements.Add(OperationId, _cashier_mobement, _tax_amount, _card_data.AccountId, _card_data.TrackData);
              }
            }
            else
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_ON_PRIZE, (Decimal)_cash_redeem_ab.tax1, _card_data.AccountId, _card_data.TrackData, null, currency_iso_code);
            }
          }
          else
          {
            CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_ON_PRIZE, (Decimal)_cash_redeem_ab.tax1, _card_data.AccountId, _card_data.TrackData, null, currency_iso_code);
          }

        }
        else if ((int)OpCode == (int)OperationCode.CHARITY_WITHDRAWAL ||
                  (int)OpCode == (int)OperationCode.LOTTERY_GAMING_VOUCHER ||
                 (int)OpCode == (int)OperationCode.NO_SALE_RECEIPT)
        {
          CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_ON_PRIZE_CHARITY, (Decimal)_cash_redeem_ab.tax1, _card_data.AccountId, _card_data.TrackData);
        }
        else
        {
          _cashier_mobement = Tax.GetCashierMovement(TaxType, Tax.NumberType.Tax1);
          CashierMovements.Add(OperationId, _cashier_mobement, (Decimal)_cash_redeem_ab.tax1, _card_data.AccountId, _card_data.TrackData);
        }

        // Reduced after the tax1 account row, so tax2's row starts from the balance after tax1.
        x -= _cash_redeem_ab.tax1;

        ////////////////
        // TAX 2

        if ((int)OpCode == (int)OperationCode.CHARITY_WITHDRAWAL ||
            (int)OpCode == (int)OperationCode.LOTTERY_GAMING_VOUCHER ||
            (int)OpCode == (int)OperationCode.NO_SALE_RECEIPT)
        {
          AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.CharityTaxOnPrize2, x, (Decimal)_cash_redeem_ab.tax2, 0, x - _cash_redeem_ab.tax2, null, null);
        }
        else if ((decimal)_cash_redeem_ab.tax2 > 0)
        {
          _account_movement = Tax.GetAccountMovement(TaxType, Tax.NumberType.Tax2);
          AccountMovements.Add(OperationId, _card_data.AccountId, _account_movement, x, (Decimal)_cash_redeem_ab.tax2, 0, x - _cash_redeem_ab.tax2, null, null);
        }

        if (_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true))
        {
          if (IsApplyTaxes || !_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true))
          {
            if (!DevolutionPrizeParts.CashierTaxOnPrizeMode())
            {
              // Here the percentage is multiplied by the prize as Currency, and the product is
              // rounded afterwards.
              Decimal _tax_amount = (Decimal)((Currency)_tax_parameters[1].TaxPct * _cash_redeem_ab.prize);
              _tax_amount = AccountingUtilities.RoundCurrency(_tax_amount);

              if (_tax_amount >= 0)
              {
                _cashier_mobement = Tax.GetCashierMovement(TaxType, Tax.NumberType.Tax2);
                CashierMovements.Add(OperationId, _cashier_mobement, _tax_amount, _card_data.AccountId, _card_data.TrackData);
              }
            }
            else
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_ON_PRIZE_COMPANY_B, (Decimal)_cash_redeem_ab.tax2, _card_data.AccountId, _card_data.TrackData, null, currency_iso_code);
            }
          }
          else
          {
            CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_ON_PRIZE_COMPANY_B, (Decimal)_cash_redeem_ab.tax2, _card_data.AccountId, _card_data.TrackData, null, currency_iso_code);
          }

        }
        else if ((int)OpCode == (int)OperationCode.CHARITY_WITHDRAWAL ||
                  (int)OpCode == (int)OperationCode.LOTTERY_GAMING_VOUCHER ||
                 (int)OpCode == (int)OperationCode.NO_SALE_RECEIPT)
        {
          CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_ON_PRIZE_CHARITY_COMPANY_B, (Decimal)_cash_redeem_ab.tax2, _card_data.AccountId, _card_data.TrackData);
        }
        else
        {
          _cashier_mobement = Tax.GetCashierMovement(TaxType, Tax.NumberType.Tax2);
          CashierMovements.Add(OperationId, _cashier_mobement, (Decimal)_cash_redeem_ab.tax2, _card_data.AccountId, _card_data.TrackData);
        }

        x -= _cash_redeem_ab.tax2;

        ////////////////
        // TAX 3

        if ((int)OpCode == (int)OperationCode.CHARITY_WITHDRAWAL ||
            (int)OpCode == (int)OperationCode.LOTTERY_GAMING_VOUCHER ||
            (int)OpCode == (int)OperationCode.NO_SALE_RECEIPT)
        {
          // The special codes record tax3 as the WithholdingTax5 account movement, even when it is
          // zero.
          AccountMovements.Add(OperationId, _card_data.AccountId, MovementType.WithholdingTax5, x, (Decimal)_cash_redeem_ab.tax3, 0, x - _cash_redeem_ab.tax3, null, null);
        }
        else if ((decimal)_cash_redeem_ab.tax3 > 0)
        {
          _account_movement = Tax.GetAccountMovement(TaxType, Tax.NumberType.Tax3);
          AccountMovements.Add(OperationId, _card_data.AccountId, _account_movement, x, (Decimal)_cash_redeem_ab.tax3, 0, x - _cash_redeem_ab.tax3, null, null);
        }

        if (_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true))
        {
          if (IsApplyTaxes || !_taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true))
          {
            if (!DevolutionPrizeParts.CashierTaxOnPrizeMode())
            {
              Decimal _tax_amount = (Decimal)((Currency)_tax_parameters[2].TaxPct * _cash_redeem_ab.prize);
              _tax_amount = AccountingUtilities.RoundCurrency(_tax_amount);

              if (_tax_amount >= 0)
              {
                _cashier_mobement = Tax.GetCashierMovement(TaxType, Tax.NumberType.Tax3);
                CashierMovements.Add(OperationId, _cashier_mobement, _tax_amount, _card_data.AccountId, _card_data.TrackData);
              }
            }
            else
            {
              CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_ON_PRIZE_VALIDATION, (Decimal)_cash_redeem_ab.tax3, _card_data.AccountId, _card_data.TrackData, null, currency_iso_code);
            }
          }
          else
          {
            CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_ON_PRIZE_VALIDATION, (Decimal)_cash_redeem_ab.tax3, _card_data.AccountId, _card_data.TrackData, null, currency_iso_code);
          }
        }
        else if ((int)OpCode == (int)OperationCode.CHARITY_WITHDRAWAL ||
                  (int)OpCode == (int)OperationCode.LOTTERY_GAMING_VOUCHER ||
                 (int)OpCode == (int)OperationCode.NO_SALE_RECEIPT)
        {
          CashierMovements.Add(OperationId, CASHIER_MOVEMENT.TAX_ON_PRIZE_CHARITY_THIRD, (Decimal)_cash_redeem_ab.tax3, _card_data.AccountId, _card_data.TrackData);
        }
        else if ((decimal)_cash_redeem_ab.tax3 > 0)
        {
          // In the non-waiver, non-special case, tax3 gets a cashier row only when it is positive.
          // The tax1 and tax2 rows in the same case are added even at zero.
          _cashier_mobement = Tax.GetCashierMovement(TaxType, Tax.NumberType.Tax3);
          CashierMovements.Add(OperationId, _cashier_mobement, (Decimal)_cash_redeem_ab.tax3, _card_data.AccountId, _card_data.TrackData);
        }

        x -= _cash_redeem_ab.tax3;

      }

      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return x;
    } // CreateCashierMovementsTaxes


    
  /// <summary>
  /// Update the taxes in account and cashier drivers to avoid missing taxes in movements
  /// </summary>
  /// <param name="AccountMovements"></param>
  /// <param name="CashierMovements"></param>
  private static void UpdateTaxesValues(ref AccountMovementsTable AccountMovements, ref CashierMovementsTable CashierMovements)
  {
    // Corrects account movements of type 4 and 13 whose sub and add amounts sum to zero. It copies
    // the amounts from cashier movements of type 6 and 14. When there are several cashier rows of
    // a type, the loop leaves the values of the last one. When there are none, zeros are written.
    decimal tax1_cashierSubamount = 0;
    decimal tax1_cashierAddamount = 0;
    decimal tax2_cashierSubamount = 0;
    decimal tax2_cashierAddamount = 0;

    DataRow[] cashierRow1 = null;
    DataRow[] cashierRow2 = null;
    DataTable table_am = null;

    try
    {
       // The correction runs only if at least one type 4 or type 13 row has a zero sum. Once it
       // runs, every row of those types is overwritten, not only the zero ones.
       if (AccountMovements.getTable().Select("(AM_TYPE = '4' AND (AM_SUB_AMOUNT + AM_ADD_AMOUNT) = 0) OR (AM_TYPE = '13' AND (AM_SUB_AMOUNT + AM_ADD_AMOUNT) = 0) ").Length >= 1)
      {
        Log.Message("Wrong taxes values were found in AccountMovements datatable");

        // From CashierMovementsTable
        cashierRow1 = CashierMovements.getTable().Select("CM_TYPE = '6'");

        // From CashierMovementsTable
        if (cashierRow1.Length > 0)
        {
          //retrieving taxes values from cashier drivers
          foreach (DataRow _c_row in cashierRow1)
          {
            tax1_cashierSubamount = (Decimal)_c_row["CM_SUB_AMOUNT"];
            tax1_cashierAddamount = (Decimal)_c_row["CM_ADD_AMOUNT"];
          }
        }

        // From CashierMovementsTable
        cashierRow2 = CashierMovements.getTable().Select("CM_TYPE = '14'");

        if (cashierRow2.Length > 0)
        {
          //retrieving taxes values from cashier drivers
          foreach (DataRow _c_row2 in cashierRow2)
          {
            tax2_cashierSubamount = (Decimal)_c_row2["CM_SUB_AMOUNT"];
            tax2_cashierAddamount = (Decimal)_c_row2["CM_ADD_AMOUNT"];
          }
        }

        table_am = AccountMovements.getTable();

         //Changing apliaction of money in account drivers
        foreach (DataRow _row in table_am.Rows)
        {
          // The cashier row's add amount goes into AM_SUB_AMOUNT, and its sub amount goes into
          // AM_ADD_AMOUNT.
          if ((int)_row["AM_TYPE"] == 4)
          {
            _row["AM_SUB_AMOUNT"] = tax1_cashierAddamount;
            _row["AM_ADD_AMOUNT"] = tax1_cashierSubamount;
          }

          if ((int)_row["AM_TYPE"] == 13)
          {
            _row["AM_SUB_AMOUNT"] = tax2_cashierAddamount;
            _row["AM_ADD_AMOUNT"] = tax2_cashierSubamount;
          }
        }

        // The edited table is handed back to the movement table object, so the later Save writes
        // the corrected rows.
        AccountMovements.setTable(table_am);

        Log.Message("Taxes values were updated");
      }
    }
    catch (Exception ex)
    {
      // Errors are logged as plain messages and not rethrown. The caller goes on to save the
      // movements unchanged.
      Log.Message("Error in updating Taxes Values - " + ex.ToString());
    }
    finally
    {
      table_am = null;
      cashierRow1 = null;
      cashierRow2 = null;

      tax1_cashierAddamount = 0;
      tax1_cashierSubamount = 0;
      tax2_cashierSubamount = 0;
      tax2_cashierAddamount = 0;
    }

    return;
  } // UpdateTaxesValues

    /// <summary>
    /// Marks the major-prize record of a handpay as unauthorized once that handpay has a
    /// cancellation cashier movement. Zero updated rows count as success, with a warning: either
    /// there is no match or the record is already marked. More than one updated row returns false,
    /// but those updates are already applied in SqlTx.
    /// </summary>
    public static Boolean DB_UpdateAccountMajorPrizeUnauthorized(Int64 HandpayId, SqlTransaction SqlTx)
    {
      Int32 _updated_accounts;

      try
      {
        using (SqlCommand _cmd = new SqlCommand(UpdateAccountMajorPrizeUnauthorizedSql(), SqlTx.Connection, SqlTx))
        {
          _cmd.Parameters.Add("@pHandpayId", SqlDbType.BigInt).Value = HandpayId;

          _updated_accounts = _cmd.ExecuteNonQuery();
          if (_updated_accounts == 0)
          {
            Log.Warning("DB_UpdateAccountMajorPrizeUnauthorized not found. Op= " + HandpayId.ToString());

            return true;
          }

          if (_updated_accounts != 1)
          {
            Log.Error("DB_UpdateAccountMajorPrizeUnauthorized. Op= " + HandpayId.ToString());

            return false;
          }

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_UpdateAccountMajorPrizeUnauthorized

    private static string UpdateAccountMajorPrizeUnauthorizedSql()
    {
      string _sql;
      
      // GetHashCode on an int-based enum returns its numeric value, so the cancellation movement
      // type is placed in the SQL as a number. ISNULL treats a NULL flag as 0, so rows that are
      // already marked are not updated again.
      _sql = " UPDATE    AMP" +
             "    SET   AMP_UNAUTHORIZED = 1" +
             "   FROM  HANDPAYS HP" +
             "          INNER JOIN ACCOUNT_MAJOR_PRIZES AMP" +
             "          ON HP.HP_OPERATION_ID = AMP.AMP_OPERATION_ID" +
             "          INNER JOIN CASHIER_MOVEMENTS CMAU" +
             "          ON HP.HP_ID           = CMAU.CM_RELATED_ID" +
             "  WHERE CM_TYPE IN (" + CASHIER_MOVEMENT.HANDPAY_CANCELLATION.GetHashCode().ToString() + ")" +
             "    AND  ISNULL(AMP.AMP_UNAUTHORIZED,0) = 0" +
             "    AND  HP.HP_ID = @pHandpayId";

      return _sql;

    } // UpdateAccountMajorPrizeUnauthorizedSql

    #region PrizeComputationMode

    /// <summary>
    /// Disables every bucket row of the account within the transaction. The affected row count is
    /// not checked, so an account with no rows succeeds silently.
    /// </summary>
    private static void PrizeComputationMode4_DisableAllMovementsByAccount(long accountId, SqlTransaction sqlTrx)
    {
      StringBuilder _sb = new StringBuilder();
      _sb.AppendLine("  UPDATE account_movements_by_time              ");
      _sb.AppendLine("    SET ambt_enabled =  0                       ");
      _sb.AppendLine("  WHERE ambt_account_id =  @pAccountId          ");
      
		  using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), sqlTrx.Connection, sqlTrx))
		  {
			  _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value    = accountId;

			  using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
			  {
				  _cmd.ExecuteNonQuery();
		
        }                   
		  }


    }

    /// <summary>
    /// Adds one enabled bucket row for the redeemed amount with the cashier session id, the
    /// operation code name and the operation id. The timestamp comes from the application's local
    /// clock, not from the database server. A failed insert is only logged.
    /// </summary>
    private static void PrizeComputationMode4_InsertRedeemMovement(long accountId, SqlTransaction sqlTrx, decimal amountToSubstract, CashierMovementsTable cashierMovements, OperationCode opCode, long operationId)
    {
      StringBuilder _str_bld;
      _str_bld = new StringBuilder();

      _str_bld.AppendLine("INSERT INTO account_movements_by_time   ");
      _str_bld.AppendLine("  (ambt_account_id,                     ");
      _str_bld.AppendLine("  ambt_cashier_id,                      ");
      _str_bld.AppendLine("  ambt_datetime,                        ");
      _str_bld.AppendLine("  ambt_amount,                          ");
      _str_bld.AppendLine("  ambt_operation_code,                  ");
      _str_bld.AppendLine("  ambt_operation_id,                    ");
      _str_bld.AppendLine("  ambt_enabled                          ");
      _str_bld.AppendLine("   )                                    ");
      _str_bld.AppendLine("  VALUES                                ");
      _str_bld.AppendLine("  (@pAccountId,                         ");
      _str_bld.AppendLine("  @pCashierId,                          ");
      _str_bld.AppendLine("  @pDatetimeInit,                       ");
      _str_bld.AppendLine("  @pAmount,                             ");
      _str_bld.AppendLine("  @pOperationCode,                      ");
      _str_bld.AppendLine("  @pOperationID,                        ");
      _str_bld.AppendLine("  @pEnabled                             ");
      _str_bld.AppendLine("  )                                     ");


      using (SqlCommand _command = new SqlCommand(_str_bld.ToString(), sqlTrx.Connection, sqlTrx))
      {
        _command.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
        _command.Parameters.Add("@pCashierId", SqlDbType.BigInt).Value = cashierMovements.CashierSessionInfo.CashierSessionId;
        _command.Parameters.Add("@pDatetimeInit", SqlDbType.DateTime).Value = DateTime.Now;
        _command.Parameters.Add("@pOperationCode", SqlDbType.VarChar, 30).Value = opCode.ToString();
        _command.Parameters.Add("@pOperationID", SqlDbType.Int).Value = operationId;
        _command.Parameters.Add("@pAmount", SqlDbType.Money).Value = amountToSubstract;
        _command.Parameters.Add("@pEnabled", SqlDbType.Bit).Value = true;

        if (_command.ExecuteNonQuery() != 1)
        {
          Log.Error("DB_Recharge. Insert SUB movement to account_movements_by_time. AccountId: " + accountId);
        }
      }

    }
    #endregion
  }
}
