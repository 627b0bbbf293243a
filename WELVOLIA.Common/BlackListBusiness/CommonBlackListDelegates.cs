/*
 * Turns account, card and identification-type operations into the callback set that blacklist
 * processing receives. CreateAccountsDelegates wires each callback to a static method here. Most
 * are thin wrappers, while the block/unblock methods load card data, change an account's block
 * state and write one account movement per account on the caller's transaction. The
 * identification-type lookups open their own DB_TRX instead. Transaction parameters typed
 * IDbTransaction are cast to SqlTransaction, so any other implementation throws
 * InvalidCastException.
 */
using System;
using System.Collections.Generic;
using Bralavia.Accounts.Application.BusinessLayer.CardData.Dtos;
using Bralavia.Accounts.Application.BusinessLayer.Dtos;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Accounts.Application.Controllers;
using Bralavia.Accounts.Application.Controllers.Interfaces;
using Bralavia.BlackList.Application.BusinessLayer.BarredListService.Dtos;
using Bralavia.BlackList.Application.BusinessLayer.Dtos;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Common.AccountsBusiness;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common.BlackListBusiness
{
    public static class CommonBlackListDelegates
    {
        /// <summary>
        /// AccountFields.GetName() and GetSurname1() are called here, once per set, and their
        /// results are stored. The remaining entries reference the static methods below by method
        /// group.
        /// </summary>
        public static AccountsDelegatesDto CreateAccountsDelegates()
        {
            return new AccountsDelegatesDto
            {
                AccountFieldsGetName = AccountFields.GetName(),
                AccountFieldsGetSurname1 = AccountFields.GetSurname1(),
                AccountData_GetAllHolderDocuments = AccountData_GetAllHolderDocuments,
                Accounts_ConvertOldBlockReason = Accounts_ConvertOldBlockReason,
                Accounts_ExistsBlockReasonInMask = Accounts_ExistsBlockReasonInMask,
                BlockUnlockAccount = BlockUnlockAccount,
                BlockUnlockAccounts = BlockUnlockAccounts,
                BlockUnnlockAccount = BlockUnnlockAccount,
                CardData_DB_CardGetPersonalData = CardData_DB_CardGetPersonalData,
                Countries_ISO3toISO2 = Countries_ISO3toISO2,
                IdentificationTypes_DocIdTypeString = IdentificationTypes_DocIdTypeString,
                IdentificationTypes_GetIdentificationName = IdentificationTypes_GetIdentificationName,
                IdentificationTypes_GetIdentificationTypes = IdentificationTypes_GetIdentificationTypes
            };
        }

        /// <summary>
        /// Uses a newly built controller inside a DB_TRX owned by this call. The value is returned
        /// before the using block disposes the transaction.
        /// </summary>
        public static string IdentificationTypes_DocIdTypeString(int docId)
        {
            var identificationTypesController = new IdentificationTypesController(Log.GetLogger());

            using (DB_TRX dbTrx = new DB_TRX())
            {
                return identificationTypesController.IdentificationTypesBusinessLogic.DocIdTypeString(dbTrx.SqlTransaction, docId);
            }
        }

        public static Dictionary<int, string> AccountData_GetAllHolderDocuments(PlayerTrackingDataDto playerTracking)
        {
            CardData cardData = AccountsMapper.Map(playerTracking);
            return cardData.GetAllHolderDocuments();
        }

        /// <summary>
        /// Finds the accounts matching a document, falling back to name, surname and birth date
        /// when the document lookup fails, then blocks or unblocks each one and writes a movement
        /// for it, all on Trx. Returns false at the first failed lookup, state change or save,
        /// leaving earlier accounts' changes in Trx for its owner. A caught exception is logged and
        /// also yields false. If a lookup succeeds with zero rows, nothing changes and true is
        /// returned.
        /// </summary>
        public static bool BlockUnnlockAccount(int DocumentType, string DocumentNumber, string Reason, bool Block, string Name, string LastName, DateTime? BirthDate, IDbTransaction Trx)
        {
            try
            {
                DataTable dtInfoAccounts = new DataTable();
                CardData _card_data = new CardData();
                CashierSessionInfo _cashier_info = new CashierSessionInfo();

                if (!CardData.GetCustomerIDsFromDocument(DocumentType, DocumentNumber, out dtInfoAccounts))
                {
                    if (!CardData.GetAccountIDsFromPersonalData(Name, LastName, BirthDate, out dtInfoAccounts))
                    {
                        return false;
                    }
                }

                // _card_data is reused across rows: each iteration reloads it from the database,
                // and the block step then replaces it with its output.
                foreach (DataRow drInfoAccount in dtInfoAccounts.Rows)
                {
                    if (!CardData.DB_CardGetPersonalData((Int64)drInfoAccount["AC_ACCOUNT_ID"], _card_data, (SqlTransaction)Trx))
                    {
                        return false;
                    }

                    AccountBlockUnblock _accountBlockUnblock = new AccountBlockUnblock(_card_data, AccountBlockUnblockSource.INTERNAL, Reason, false);

                    if (!_accountBlockUnblock.ProceedToBlockUnblockAccount(_cashier_info, Block, (SqlTransaction)Trx, out _card_data))
                    {
                        return false;
                    }

                    MovementType _type;
                    // The movement type follows the Blocked flag after the change, not the Block
                    // argument, so it records the state actually reached.
                    _type = _card_data.Blocked ? MovementType.AccountBlocked_ExternalBlocked : MovementType.AccountUnblocked_ExternalUnblocked;

                    AccountMovementsTable m_array_account_movements = new AccountMovementsTable(_cashier_info);
                    // Operation id 0, zero added and subtracted, and equal initial and final
                    // balances: a balance of 50 is written as 50 to 50, so the block change is
                    // recorded with no money moved.
                    m_array_account_movements.Add(0, _card_data.AccountId, _type, (Decimal)_card_data.CurrentBalance, 0, 0, (Decimal)_card_data.CurrentBalance, _card_data.BlockDescription);

                    if (!m_array_account_movements.Save((SqlTransaction)Trx))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return false;
        }

        /// <summary>
        /// Runs the same block/unblock-then-movement sequence for one account given as a DTO.
        /// Unlike BlockUnnlockAccount it catches nothing, so exceptions reach the caller.
        /// </summary>
        public static bool BlockUnlockAccount(CardDataDto CrdDataIn, Boolean Block, String Reason, IDbTransaction SqlTrx)
        {
            CashierSessionInfo _cashier_info;
            MovementType _type;
            CardData _cardData = AccountsMapper.Map(CrdDataIn);

            _cashier_info = new CashierSessionInfo();

            AccountBlockUnblock _account_block = new AccountBlockUnblock(_cardData, AccountBlockUnblockSource.INTERNAL, Reason, false);

            if (!_account_block.ProceedToBlockUnblockAccount(_cashier_info, Block, (SqlTransaction)SqlTrx, out _cardData))
            {
                return false;
            }

            _type = _cardData.Blocked ? MovementType.AccountBlocked_ExternalBlocked : MovementType.AccountUnblocked_ExternalUnblocked;

            AccountMovementsTable m_array_account_movements = new AccountMovementsTable(_cashier_info);
            m_array_account_movements.Add(0, _cardData.AccountId, _type, (Decimal)_cardData.CurrentBalance, 0, 0, (Decimal)_cardData.CurrentBalance, _cardData.BlockDescription);

            if (!m_array_account_movements.Save((SqlTransaction)SqlTrx))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles the ids in order: it loads each account's data into a new CardData and passes
        /// it, converted to a DTO, to BlockUnlockAccount. Stops at the first failure, with earlier
        /// accounts already changed in Trx. An empty list returns true.
        /// </summary>
        public static bool BlockUnlockAccounts(List<long> Accounts, Boolean Block, String m_reason, IDbTransaction Trx)
        {
            foreach (Int64 _account_id in Accounts)
            {
                CardData _card_data = new CardData();
                if (!CardData.DB_CardGetPersonalData(_account_id, _card_data, (SqlTransaction)Trx))
                {
                    return false;
                }

                if (!BlockUnlockAccount(AccountsMapper.Map(_card_data), Block, m_reason, Trx))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the table in its own short transaction. removeRFCCurp is passed through, and the
        /// last argument is always false here.
        /// </summary>
        public static DataTable IdentificationTypes_GetIdentificationTypes(Boolean removeRFCCurp)
        {
            var identificationTypesController = new IdentificationTypesController(Log.GetLogger());

            using (DB_TRX dbTrx = new DB_TRX())
            {
                return identificationTypesController.IdentificationTypesBusinessLogic.GetIdentificationTypes(dbTrx.SqlTransaction, removeRFCCurp, false);
            }
        }

        public static string Countries_ISO3toISO2(string code)
        {
            return Countries.ISO3toISO2(code);
        }
        public static bool Accounts_ExistsBlockReasonInMask(AccountBlockReason accountBlockReason, int mask)
        {
            return Accounts.ExistsBlockReasonInMask(accountBlockReason, mask);
        }
        /// <summary>
        /// Loads the account's data into a CardData built from the given DTO. Success mirrors the
        /// load result, and DataOut is filled from the loaded card only when the load succeeded.
        /// </summary>
        public static ResponseDto<CardDataDto> CardData_DB_CardGetPersonalData(long accountId, CardDataDto cardDataDto, IDbTransaction x3)
        {
            CardData card = AccountsMapper.Map(cardDataDto);
            var response = CardData.DB_CardGetPersonalData(accountId, card, (SqlTransaction)x3);

            var responseDto = new ResponseDto<CardDataDto>()
            {
                Success = response,
            };
            if (response)
                responseDto.DataOut = AccountsMapper.Map(card);
            return responseDto;
        }

        public static int Accounts_ConvertOldBlockReason(int blockReason)
        {
            return Accounts.ConvertOldBlockReason(blockReason);
        }

        /// <summary>
        /// Looks up the name by id in a transaction of its own. response starts as an empty string
        /// and is replaced by the lookup result.
        /// </summary>
        public static string IdentificationTypes_GetIdentificationName(long p)
        {
            var identificationTypesController = new IdentificationTypesController(Log.GetLogger());

            string response = string.Empty;
            using (DB_TRX dbTrx = new DB_TRX())
            {
                response = identificationTypesController.IdentificationTypesBusinessLogic.GetIdentificationName(
                    dbTrx.SqlTransaction,
                    p);
            }
            return response;
        }
    }

}
