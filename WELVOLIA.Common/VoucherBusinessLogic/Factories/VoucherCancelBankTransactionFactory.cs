/*
 * Builds the voucher for a cancelled bank transaction. The caller passes in the split data and the
 * currency amounts that are already worked out, and each one is copied onto the voucher unchanged.
 * The overload without an operation id forwards with 0.
 */
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;
using static Bralavia.Vouchers.Application.Structs.CommonDefinitions;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCancelBankTransactionFactory : VoucherInformationFactory<VoucherCancelBankTransactionDto>
  {
    public VoucherCancelBankTransactionDto Create(PrintMode mode, bool Show, string[] VoucherAccountInfo, long AccountId, TypeSplits Splits, Currency NetAmount, Currency Comission, Currency CardPrice, Currency InAmount, SqlTransaction sqlTransaction)
    {
      // An operation id of 0 is passed when the cancellation is not tied to a stored operation.
      return Create(0, mode, Show, VoucherAccountInfo, AccountId, Splits, NetAmount, Comission, CardPrice, InAmount, sqlTransaction);
    }

    public VoucherCancelBankTransactionDto Create(long operationId, PrintMode mode, bool Show, string[] VoucherAccountInfo, long AccountId, TypeSplits Splits, Currency NetAmount, Currency Comission, Currency CardPrice, Currency InAmount, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, sqlTransaction);

      // Nothing is computed here; amounts and flags land on the DTO exactly as passed.
      VoucherInformation.Show = Show;
      VoucherInformation.VoucherAccountInfo = VoucherAccountInfo;
      VoucherInformation.AccountId = AccountId;
      VoucherInformation.Splits = Splits;
      VoucherInformation.NetAmount = NetAmount;
      VoucherInformation.Comission = Comission;
      VoucherInformation.CardPrice = CardPrice;
      VoucherInformation.InAmount = InAmount;

      return VoucherInformation;
    }

  }
}
