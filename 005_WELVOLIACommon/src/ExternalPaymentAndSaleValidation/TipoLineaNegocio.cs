namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  /// <summary>
  ///  Tipo Línea de Negocio
  /// </summary>
  public enum TipoLineaNegocio
  {
    /// <summary>
    ///  Terminales
    /// </summary>
    Terminales = 0,

    /// <summary>
    ///  Mesas
    /// </summary>
    Mesas = 1
  }
}
