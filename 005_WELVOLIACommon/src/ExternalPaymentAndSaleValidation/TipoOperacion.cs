/*
 * Operation type codes; None is zero, so an unset value matches no operation.
 */
namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  public enum TipoOperacion
  {
    None      = 0,
    Venta     = 1,
    Pago      = 2
  }
}
