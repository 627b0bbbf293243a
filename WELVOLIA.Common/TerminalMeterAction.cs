using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  #region Enums

  /// <summary>
  /// Enumerates defines the mode that the meter is processed.
  /// </summary>
  public enum TerminalMeterAction : byte
  {
    /// <summary>
    /// Sets the meters value.
    /// </summary>
    ENUM_PCD_UPDATE_METERS_ACTION_SET = 0,

    /// <summary>
    /// Applies the delta to meter values if the request's meter delta is greater than zero. Resets the meter values to zero otherwise.
    /// </summary>
    ENUM_PCD_UPDATE_METERS_ACTION_FIX = 1,

    /// <summary>
    /// Resets (sets to zero) the meter values.
    /// </summary>
    ENUM_PCD_UPDATE_METERS_ACTION_RESET = 2
  }

  #endregion
}
