using System.Collections.Generic;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Manages a list of PendingDraw objects, which represent
  /// the information on a draw record needed to redeem a ticket.
  /// </summary>
  public class PendingDrawList : List<PendingDraw>
  {
    /// <summary>
    /// Initiializes an instance
    /// </summary>
    public PendingDrawList()
    {
    }
  }
}
