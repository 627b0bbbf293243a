namespace WELVOLIA.Common.Authorizations.Constants
{
  /// <summary>Authorization types</summary>
  public enum AuthorizationType
  {
        /// <summary>Constants handpay</summary>
        HANDPAY = 1,
        /// <summary>The name the handpay authorization code gives HANDPAY</summary>
        Handpay = HANDPAY,
  }
}
