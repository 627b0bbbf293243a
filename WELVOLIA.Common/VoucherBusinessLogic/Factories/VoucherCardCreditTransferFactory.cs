/*
 * Fills a credit transfer voucher in one pass: the base Create runs first with the operation id,
 * print mode and caller's transaction, then the account ids, amounts, split error flag and mapped
 * type splits are set on VoucherInformation, which is returned.
 */
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Accounts;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using System.Data.SqlClient;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos; 

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  /// <summary>
  /// Builds a credit transfer voucher between two accounts; the split-currency error flag is kept
  /// so the voucher can report it.
  /// </summary>
  public sealed class VoucherCardCreditTransferFactory : VoucherInformationFactory<VoucherCardCreditTransferDto>
  {  
    /// <summary>
    /// Created once in the constructor and reused by every Create call on this instance.
    /// </summary>
    private readonly TypeSplitsMapper _typeSplitsMapper;
    public VoucherCardCreditTransferFactory()
    {
      _typeSplitsMapper = new TypeSplitsMapper();
    }  

    public VoucherCardCreditTransferDto Create(long operationId, PrintMode printMode, long sourceAccountId, long targetAccountId, Accounts.TransferCreditAmounts amounts, bool ErrorInSplitCurrencies, TypeSplitsDto typeSplits, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, printMode, sqlTransaction);

      VoucherInformation.SourceAccountId = sourceAccountId;
      VoucherInformation.TargetAccountId = targetAccountId;
      VoucherInformation.Amounts = amounts;
      VoucherInformation.ErrorInSplitCurrencies = ErrorInSplitCurrencies;
      // Only typeSplits goes through a mapper; every other argument is stored as given.
      VoucherInformation.TypeSplits = _typeSplitsMapper.Map(typeSplits);

      return VoucherInformation;
    }
  }
}
