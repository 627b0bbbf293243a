namespace WELVOLIA.Common
{
  /// <summary>
  /// Implemented by input controls whose Text must pass a custom format check.
  /// </summary>
  public interface ICustomFormatValidable
  {
    /// <summary>
    /// Control Text
    /// </summary>
    string Text { get; set; }

    /// <summary>
    /// Validated control formet
    /// </summary>
    bool ValidateFormat();
  }
}
