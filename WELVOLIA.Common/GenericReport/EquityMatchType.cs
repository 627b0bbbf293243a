namespace WELVOLIA.Common.GenericReport
{
  /// <summary>
  /// Starts at 1; zero matches neither type.
  /// </summary>
  public enum EquityMatchType
  {
    /// <summary>
    /// Contains/Like
    /// </summary>
    Contains = 1,
    /// <summary>
    /// Equality/Equals/=
    /// </summary>
    Equality = 2
  }
}
