/*
 * Exposes the currency description builder under a separate name with no added behaviour.
 */
using Bralavia.CommonExtended;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCashDeskCloseUnbalancedFactory : VoucherCashDeskInformationFactory
  {    
  }
}
