/*
 * Builds the terminal draw voucher DTO. base.Create fills the common fields from the operation id,
 * print mode, voucher type and transaction, then the draw details are copied onto the same
 * VoucherInformation instance. Only the draw result is transformed, through a mapper created once
 * per factory; every other argument, including the untyped voucher list, is stored as passed.
 */
using Bralavia.Common.Shared;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.BusinessLogics;
using Bralavia.Vouchers.Application.BusinessLogics.Command;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using System.Collections;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTerminalDrawFactory : VoucherInformationFactory<VoucherTerminalDrawDto>
  {
    private readonly ResultMapper _resultMapper;

    public VoucherTerminalDrawFactory()
    {
      _resultMapper = new ResultMapper();
    }

    /// <summary>
    /// Takes eighteen positional arguments, several of them adjacent strings and two of them
    /// adjacent bools, so a swapped argument at the call site still compiles.
    /// </summary>
    public VoucherTerminalDrawDto Create(long operationId, PrintMode mode, CashierVoucherType cashierVoucherType, ArrayList voucherList, string[] accountInfo, string cashierName, string terminal,
      string client, string numbersPlayed, string numbersDrawn, Currency amountBet, Currency amountWon, 
      Result result, string clientCard, long accountId, bool isWinner, bool loserVoucher, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, cashierVoucherType, sqlTransaction);
      VoucherInformation.VoucherList = voucherList;
      VoucherInformation.AccountInfo = accountInfo;
      VoucherInformation.CashierName = cashierName;
      VoucherInformation.Terminal = terminal;
      VoucherInformation.Client = client;
      VoucherInformation.NumbersPlayed = numbersPlayed;
      VoucherInformation.NumbersDrawn = numbersDrawn;
      VoucherInformation.AmountBet = amountBet;
      VoucherInformation.AmountWon = amountWon;
      // The draw result is the one field converted rather than copied; it goes into
      // CashDeskDrawResult.
      VoucherInformation.CashDeskDrawResult = _resultMapper.Map(result);
      VoucherInformation.ClientCard = clientCard;
      VoucherInformation.AccountId = accountId;
      // isWinner and loserVoucher are two independent flags, and nothing here keeps them
      // consistent with each other or with amountWon.
      VoucherInformation.IsWinner = isWinner;
      VoucherInformation.LoserVoucher = loserVoucher;
      return VoucherInformation;
    }
  }
}
