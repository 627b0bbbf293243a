/*
 * Fills a voucher-transfer DTO with its source and target cashier sessions. Every Create overload
 * first runs the inherited Create with the print mode, an operation code and the transaction. It
 * then sets SourceCashierSession and TargetCashierSession on VoucherInformation and returns it.
 * Each side arrives either as an id, looked up as an opened session through CashierTransfer within
 * the caller's transaction, or as a CashierSessionInfo already at hand; both routes end in the
 * same CashierInformationMapper. The first three overloads pass OperationCode.NOT_SET, and the
 * last three take a kiosk operation code from the caller.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public abstract class VoucherTransferFactory<T> : VoucherInformationFactory<T> where T : VoucherTransferDto , new()
  {
    /// <summary>
    /// One mapper per factory instance, shared by every source and target mapping this instance
    /// performs.
    /// </summary>
    private readonly CashierInformationMapper _cashierInformationMapper;

    public VoucherTransferFactory(T voucherInformation) : base(voucherInformation)
    {
      _cashierInformationMapper = new CashierInformationMapper();
    }

    /// <summary>
    /// Example: Create(mode, 12, 34, tx) ends with SourceCashierSession mapped from opened session
    /// 12 and TargetCashierSession from opened session 34, both read through tx.
    /// </summary>
    protected virtual T Create(PrintMode printMode, long sourceCashierSessionId, long targetCashierSessionId, SqlTransaction sqlTransaction)
    {
      // No three-argument Create is declared in this class, so this call binds to the inherited
      // one, the same method the base.Create calls in the other overloads reach.
      Create(printMode, OperationCode.NOT_SET, sqlTransaction);
      CreateSourceCashierSession(sourceCashierSessionId, sqlTransaction);
      CreateTargetCashierSession(targetCashierSessionId, sqlTransaction);
      return VoucherInformation;
    }

    /// <summary>
    /// The source needs no lookup here. sqlTransaction still reaches the base step and the target
    /// lookup.
    /// </summary>
    protected virtual T Create(PrintMode printMode, CashierSessionInfo sourceCashierSessionInfo, long targetCashierSessionId, 
                               SqlTransaction sqlTransaction)
    {
      base.Create(printMode, OperationCode.NOT_SET, sqlTransaction);
      CreateSourceCashierSession(sourceCashierSessionInfo);
      CreateTargetCashierSession(targetCashierSessionId, sqlTransaction);
      return VoucherInformation;
    }

    protected virtual T Create(PrintMode printMode, long sourceCashierSessionId, CashierSessionInfo targetCashierSessionInfo,
                               SqlTransaction sqlTransaction)
    {
      base.Create(printMode, OperationCode.NOT_SET, sqlTransaction);
      CreateSourceCashierSession(sourceCashierSessionId, sqlTransaction);
      CreateTargetCashierSession(targetCashierSessionInfo);
      return VoucherInformation;
    }

    /// <summary>
    /// Same flow as the first three overloads, except the caller's kioskOperationCode goes to the
    /// base step instead of NOT_SET.
    /// </summary>
    protected virtual T Create(PrintMode printMode, OperationCode kioskOperationCode, long sourceCashierSessionId,
                               long targetCashierSessionId, SqlTransaction sqlTransaction)
    {
      base.Create(printMode, kioskOperationCode, sqlTransaction);
      CreateSourceCashierSession(sourceCashierSessionId, sqlTransaction);
      CreateTargetCashierSession(targetCashierSessionId, sqlTransaction);
      return VoucherInformation;
    }

    protected virtual T Create(PrintMode printMode, OperationCode kioskOperationCode, CashierSessionInfo sourceCashierSessionInfo,
                               long targetCashierSessionId, SqlTransaction sqlTransaction)
    {
      base.Create(printMode, kioskOperationCode, sqlTransaction);
      CreateSourceCashierSession(sourceCashierSessionInfo);
      CreateTargetCashierSession(targetCashierSessionId, sqlTransaction);
      return VoucherInformation;
    }

    protected virtual T Create(PrintMode printMode, OperationCode kioskOperationCode, long sourceCashierSessionId,
                               CashierSessionInfo targetCashierSessionInfo, SqlTransaction sqlTransaction)
    {
      base.Create(printMode, kioskOperationCode, sqlTransaction);
      CreateSourceCashierSession(sourceCashierSessionId, sqlTransaction);
      CreateTargetCashierSession(targetCashierSessionInfo);
      return VoucherInformation;
    }

    private void CreateSourceCashierSession(long sourceCashierSessionId, SqlTransaction sqlTransaction)
    {
      VoucherInformation.SourceCashierSession = MapOpenedCashierSessionById(sourceCashierSessionId, sqlTransaction);
    }

    private void CreateSourceCashierSession(CashierSessionInfo  sourceCashierSession)
    {
      VoucherInformation.SourceCashierSession = MapCashierSession(sourceCashierSession);
    }

    private void CreateTargetCashierSession(long targetCashierSessionId, SqlTransaction sqlTransaction)
    {
      VoucherInformation.TargetCashierSession = MapOpenedCashierSessionById(targetCashierSessionId, sqlTransaction);
    }
    
    private void CreateTargetCashierSession(CashierSessionInfo targetCashierSession)
    {
      VoucherInformation.TargetCashierSession = MapCashierSession(targetCashierSession);
    }

    /// <summary>
    /// Both the id-based and info-based paths end here, so any change to the mapping affects source
    /// and target alike.
    /// </summary>
    private CashierInformation MapCashierSession(CashierSessionInfo cashierSession)
    {
      return _cashierInformationMapper.Map(cashierSession);
    }

    /// <summary>
    /// A new CashierTransfer is built on each call, so the source and target lookups use separate
    /// instances but share the caller's transaction. Whatever GetOpenedCashierSessionById returns
    /// is passed straight to the mapper.
    /// </summary>
    private CashierInformation MapOpenedCashierSessionById(long cashierSessionId, SqlTransaction sqlTransaction)
    {
      return MapCashierSession(new CashierTransfer(true).GetOpenedCashierSessionById(cashierSessionId, sqlTransaction));
    }
  }
}
