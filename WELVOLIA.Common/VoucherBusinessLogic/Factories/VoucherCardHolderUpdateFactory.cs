/*
 * Builds a card holder update voucher. The card data is converted into account data for the
 * voucher. The factory also records whether the CURP and RFC identification types are enabled and
 * which document-type string each one uses. These lookups go through an identification types
 * controller, created per factory instance, inside a database transaction this factory opens for
 * itself.
 */
using Bralavia.Accounts.Application.Controllers;
using Bralavia.Accounts.Application.Controllers.Interfaces;
using Bralavia.Common.Factories;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCardHolderUpdateFactory: VoucherInformationFactory<VoucherCardHolderUpdateDto>
  {
    private readonly CardDataFactory _cardDataFactory;
    /// <summary>
    /// Created with a logger once for each factory instance and reused by every Create call on it.
    /// </summary>
    private IIdentificationTypesController identificationTypes = new IdentificationTypesController(Log.GetLogger());

    public VoucherCardHolderUpdateFactory()
    {
      _cardDataFactory = new CardDataFactory();
    }

    public VoucherCardHolderUpdateDto Create(long operationId, PrintMode printMode, OperationCode operationCode, CardData cardData, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, printMode, operationCode, sqlTransaction);

      VoucherInformation.Account = _cardDataFactory.Create(cardData);
      // The lookups run on this newly opened transaction, not on the sqlTransaction parameter,
      // which is only handed to the base step; the using block disposes it once both items are
      // built.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        // Four lookups in all: enabled state and document type string for CURP, then the same pair
        // for RFC.
        VoucherInformation.IdentificationTypes = new Bralavia.Vouchers.Application.IdentificationTypes
        {
          CURP = new IdentificationTypeItem()
          {
            Enabled = identificationTypes.IdentificationTypesBusinessLogic.IsIdentificationEnabled(_db_trx.SqlTransaction, ACCOUNT_HOLDER_ID_TYPE.CURP),
            DocIdTypeString = identificationTypes.IdentificationTypesBusinessLogic.DocIdTypeString(_db_trx.SqlTransaction, ACCOUNT_HOLDER_ID_TYPE.CURP),
          },
          RFC = new IdentificationTypeItem()
          {
            Enabled = identificationTypes.IdentificationTypesBusinessLogic.IsIdentificationEnabled(_db_trx.SqlTransaction, ACCOUNT_HOLDER_ID_TYPE.RFC),
            DocIdTypeString = identificationTypes.IdentificationTypesBusinessLogic.DocIdTypeString(_db_trx.SqlTransaction, ACCOUNT_HOLDER_ID_TYPE.RFC),
          }
        };
      }

      return VoucherInformation;
    }
  }
}
