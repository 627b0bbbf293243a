using System;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Special track data values
  /// </summary>
  public class CardDataConsts
  {
    /// <summary>
    /// Recycled track data
    /// </summary>
    public const String RECYCLED_TRACK_DATA = "----------";

    /// <summary>
    /// Flag contained in a recycled track data
    /// </summary>
    public const String RECYCLED_FLAG_TRACK_DATA = "-RECYCLED-";

    /// <summary>
    /// Flag contained in a recycled virtual track data
    /// </summary>
    public const String VIRTUAL_FLAG_TRACK_DATA = "-RECYCLED-VIRTUAL-";
  }
}
