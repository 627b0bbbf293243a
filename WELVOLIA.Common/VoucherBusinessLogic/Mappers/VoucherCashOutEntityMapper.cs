/*
 * Maps a cash-out entity onto any application cash-out type T that has a parameterless
 * constructor. OnMap creates a new T and hands it to the public Map. Map copies the account,
 * balance, payment, tax, ticket and operation fields, converts the split information through
 * TypeSplitsMapper and the two company redeem parts through TypeCashRedeemMapper, then fills the
 * payment order. Map can also be called on an existing target to overwrite its members in place.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  using _Application = Bralavia.Vouchers.Application;
  public class VoucherCashOutEntityMapper<T> : MapperBase<VoucherCashOutEntity, T> 
                                      where T : _Application.VoucherCashOutEntity, new()
  {
    /// <summary>
    /// Both helper mappers are created once in the constructor and shared by every Map call on this
    /// instance.
    /// </summary>
    private readonly TypeSplitsMapper _typeSplitsMapper;
    private readonly TypeCashRedeemMapper _typeCashRedeemMapper;

    public VoucherCashOutEntityMapper()
    {
      _typeSplitsMapper = new TypeSplitsMapper();
      _typeCashRedeemMapper = new TypeCashRedeemMapper();
    }

    /// <summary>
    /// The result is always a non-null T. When the source is null, Map returns at once and the T
    /// keeps the defaults set by its constructor.
    /// </summary>
    protected override T OnMap(VoucherCashOutEntity voucherCashOutEntity)
    {
      var result = new T();

      Map(voucherCashOutEntity, result);

      return result;
    }


    public void Map(VoucherCashOutEntity voucherCashOutEntity, T toVoucherCashOutEntity)
    {
      if (voucherCashOutEntity == null)
      {
        toVoucherCashOutEntity = null;
        return;
      }

      if (toVoucherCashOutEntity == null)
      {
        toVoucherCashOutEntity = new T();

      }

      toVoucherCashOutEntity.VoucherAccountInfo = voucherCashOutEntity.VoucherAccountInfo;
      toVoucherCashOutEntity.AccountId = voucherCashOutEntity.AccountId;
      toVoucherCashOutEntity.BalanceBeforeCashOut = voucherCashOutEntity.BalanceBeforeCashOut;
      // TypeSplitsMapper dereferences its input, so SplitInformation on the source must be set or
      // this line throws.
      toVoucherCashOutEntity.SplitInformation = _typeSplitsMapper.Map(voucherCashOutEntity.SplitInformation);
      toVoucherCashOutEntity.CompanyA = _typeCashRedeemMapper.Map(voucherCashOutEntity.CompanyA);
      toVoucherCashOutEntity.CompanyB = _typeCashRedeemMapper.Map(voucherCashOutEntity.CompanyB);
      toVoucherCashOutEntity.MovementType = voucherCashOutEntity.MovementType;
      toVoucherCashOutEntity.Mode = voucherCashOutEntity.Mode;
      toVoucherCashOutEntity.ValidationNumbers = voucherCashOutEntity.ValidationNumbers;
      toVoucherCashOutEntity.BarCodeExternal = voucherCashOutEntity.BarCodeExternal;
      toVoucherCashOutEntity.CashPayment = voucherCashOutEntity.CashPayment;
      toVoucherCashOutEntity.CheckPayment = voucherCashOutEntity.CheckPayment;
      toVoucherCashOutEntity.CheckCode = voucherCashOutEntity.CheckCode;
      toVoucherCashOutEntity.OperationCode = voucherCashOutEntity.OperationCode;
      toVoucherCashOutEntity.IsChipsPurchaseWithCashOut = voucherCashOutEntity.IsChipsPurchaseWithCashOut;
      toVoucherCashOutEntity.IsApplyTaxes = voucherCashOutEntity.IsApplyTaxes;
      toVoucherCashOutEntity.IsTicketPayment = voucherCashOutEntity.IsTicketPayment;
      toVoucherCashOutEntity.Country = voucherCashOutEntity.Country;
      toVoucherCashOutEntity.TaxType = voucherCashOutEntity.TaxType;
      toVoucherCashOutEntity.HandpayId = voucherCashOutEntity.HandpayId;
      toVoucherCashOutEntity.IsPaymentByTicket = voucherCashOutEntity.isPaymentByTicket;
      toVoucherCashOutEntity.ValidationNumberTITO = voucherCashOutEntity.ValidationNumberTITO;
      toVoucherCashOutEntity.TicketId = voucherCashOutEntity.TicketId;
      toVoucherCashOutEntity.OperationId = voucherCashOutEntity.OperationId;
      toVoucherCashOutEntity.IsGrossAmount = voucherCashOutEntity.IsGrossAmount;

      // An existing PayOrder on the target is kept and only its three fields are overwritten; a
      // new PaymentOrder is created only when the target has none.
      if (toVoucherCashOutEntity.PayOrder == null)
      {
        toVoucherCashOutEntity.PayOrder = new _Application.PaymentOrder();
      }

      // The source PayOrder is read without a null check, so the source must carry one.
      toVoucherCashOutEntity.PayOrder.CashPayment = voucherCashOutEntity.PayOrder.CashPayment;
      toVoucherCashOutEntity.PayOrder.CheckCode = voucherCashOutEntity.PayOrder.CheckCode;
      toVoucherCashOutEntity.PayOrder.CheckPayment = voucherCashOutEntity.PayOrder.CheckPayment;
    }
  }
}
