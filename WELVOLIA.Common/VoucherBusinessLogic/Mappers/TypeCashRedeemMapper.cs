/*
 * Converts TYPE_CASH_REDEEM to the application's TypeCashRedeem. The snake_case totals, service
 * charges, rounding, tax names, percentages and amounts are copied to PascalCase members. The list
 * of cancellable operations is converted by a CancellableOperationListMapper created once per
 * mapper instance.
 */
namespace WELVOLIA.Common.VoucherBusinessLogic.Mappers
{
  using _Application = Bralavia.Vouchers.Application.Structs.CommonDefinitions;
  public class TypeCashRedeemMapper
  {
    private readonly CancellableOperationListMapper _cancellableOperationListMapper;

    public TypeCashRedeemMapper()
    {
      _cancellableOperationListMapper = new CancellableOperationListMapper();
    }

    /// <summary>
    /// Each field goes to one target member with no arithmetic, so tax amounts and percentages
    /// arrive exactly as the source holds them. The enabled flags for rounding and tax return are
    /// copied beside their values, not applied to them.
    /// </summary>
    public _Application.TypeCashRedeem Map(TYPE_CASH_REDEEM typeCashRedeem)
    {
      return new _Application.TypeCashRedeem
      {
        TotalCashIn = typeCashRedeem.total_cash_in,
        DevolutionCustody = typeCashRedeem.DevolutionCustody,
        LostBalance = typeCashRedeem.lost_balance,
        CardDeposit = typeCashRedeem.card_deposit,
        IsDeposit = typeCashRedeem.is_deposit,
        ServiceChargeOnPrize = typeCashRedeem.service_charge_on_prize,
        ServiceChargeOnRefund = typeCashRedeem.service_charge_on_refund,
        DecimalRounding = typeCashRedeem.decimal_rounding,
        DecimalRoundingEnabled = typeCashRedeem.decimal_rounding_enabled,
        TaxReturn = typeCashRedeem.tax_return,
        TaxReturnEnabled = typeCashRedeem.tax_return_enabled,
        Tax3Pct = typeCashRedeem.tax3_pct,
        ServiceCharge = typeCashRedeem.service_charge,
        Tax1Pct = typeCashRedeem.tax1_pct,
        Tax2Pct = typeCashRedeem.tax2_pct,
        Devolution = typeCashRedeem.devolution,
        Prize = typeCashRedeem.prize,
        Tax1Name = typeCashRedeem.tax1_name,
        Tax2Name = typeCashRedeem.tax2_name,
        Cancellation = typeCashRedeem.cancellation,
        Tax1 = typeCashRedeem.tax1,
        Tax2 = typeCashRedeem.tax2,
        Tax3 = typeCashRedeem.tax3,
        Tax3Name = typeCashRedeem.tax3_name,
        CancellableOperations = _cancellableOperationListMapper.Map(typeCashRedeem.cancellable_operations)
      };
    }
  }
}
