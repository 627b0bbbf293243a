/*
 * Builds the voucher DTO for a C2go account-info update. The base factory prepares the voucher,
 * and then the update info and the card data are attached. The card data is passed through
 * CardDataFactory. CURP and RFC identification settings are read and stored, and a document-type
 * delegate is kept for later use.
 */
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.BusinessLogics;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Database;
using Bralavia.Accounts.Application.Controllers.Interfaces;
using Bralavia.Accounts.Application.Controllers;
using Bralavia.Logger;
using System;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class VoucherC2goUpdateInfoChangeFactory : VoucherInformationFactory<VoucherC2goUpdateInfoChangeDto>
    {
        /// <summary>
        /// This field converts the caller's CardData into the account object kept on the voucher.
        /// It is built once per factory in the constructor.
        /// </summary>
        private readonly CardDataFactory _cardDataFactory;
        /// <summary>
        /// Created per factory instance with its own logger, and used only for the identification
        /// type lookups.
        /// </summary>
        IIdentificationTypesController identificationTypes = new IdentificationTypesController(Log.GetLogger());

        public VoucherC2goUpdateInfoChangeFactory()
        {
            _cardDataFactory = new CardDataFactory();
        }
        
        /// <summary>
        /// Mode and sqlTransaction reach only the base call. The identification lookups below do
        /// not use sqlTransaction, and getDocumentTypeString is stored rather than called here.
        /// </summary>
        public VoucherC2goUpdateInfoChangeDto Create(PrintMode mode, VoucherC2goUpdateInfo updateInfoVoucher, CardData account, Bralavia.Vouchers.Application.Func<ACCOUNT_HOLDER_ID_TYPE, string> getDocumentTypeString, SqlTransaction sqlTransaction)
        {
            // This two-argument base overload takes no operation id. It must run first, because
            // every later line writes into VoucherInformation.
            base.Create(
                mode,
                sqlTransaction
            );

            VoucherInformation.UpdateInfoVoucher = updateInfoVoucher;
            VoucherInformation.Account = _cardDataFactory.Create(account);
            // The CURP and RFC settings are read in their own DB_TRX, not in the sqlTransaction
            // passed in.
            using (DB_TRX _db_trx = new DB_TRX())
            {
                    // Each of the two identification types makes two lookups, one for its enabled
                    // flag and one for its document type string. All four calls share the one
                    // _db_trx.
                    VoucherInformation.IdentificationType = new Bralavia.Vouchers.Application.IdentificationTypes()
                {
                    CURP = new IdentificationTypeItem() { 
                        Enabled = identificationTypes.IdentificationTypesBusinessLogic
                        .IsIdentificationEnabled(_db_trx.SqlTransaction,ACCOUNT_HOLDER_ID_TYPE.MEXICO_CURP),
                        DocIdTypeString = identificationTypes.IdentificationTypesBusinessLogic
                        .DocIdTypeString(_db_trx.SqlTransaction,ACCOUNT_HOLDER_ID_TYPE.MEXICO_CURP)
                     },
                    RFC = new IdentificationTypeItem() { 
                        Enabled = identificationTypes.IdentificationTypesBusinessLogic
                        .IsIdentificationEnabled(_db_trx.SqlTransaction, ACCOUNT_HOLDER_ID_TYPE.MEXICO_RFC),
                        DocIdTypeString = identificationTypes.IdentificationTypesBusinessLogic
                        .DocIdTypeString(_db_trx.SqlTransaction,ACCOUNT_HOLDER_ID_TYPE.MEXICO_RFC) }
                    };
                }
            // The delegate is stored so that document type names can be resolved when printing.
            VoucherInformation.GetDocumentTypeString = getDocumentTypeString;

            return VoucherInformation;
        }
    }
}
