namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  /// <summary>
  /// Approved is 0 and not approved is 1, so a zero or default value of this type reads as
  /// approved.
  /// </summary>
  public enum TipoAutorizacion
  {
    //Codigo identificador para transaccion Aprobada
    TrxAutorizada         = 0,

    //Codigo identificador para transaccion No Aprobada
    TrxNoAutorizada       = 1
  }

  /// <summary>
  /// Cash is 0, so an unset payment method defaults to cash.
  /// </summary>
  public enum TipoInstrumento
  {
    //Codigo identificador para pago en efectivo
    EFECTIVO            = 0,

    //Codigo identificador para cheque personal
    CHEQUE              = 1,

    //Codigo identificador para transferencia bancaria
    TRANSFERENCIA       = 2,

    //Codigo identificador para tarjeta de debito
    DEBITO              = 3,

    //Codigo identificador para tarjeta de credito
    CREDITO             = 4
  }

  public enum TipoLineaNegocio
  {
    //Codigo identificador para tipo de terminales
    Terminales        = 0,

    //Codigo identificador para tipo de mesas
    Mesas             = 1

  }

  /// <summary>
  /// None (0) is the default when no operation type is set.
  /// </summary>
  public enum TipoOperacion
  {
    //Codigo identificador sin tipo de operacion
    None             = 0,

    //Codigo identificador para tipo venta
    Venta            = 1,

    //Codigo identificador para tipo pago
    Pago             = 2
  }
}
