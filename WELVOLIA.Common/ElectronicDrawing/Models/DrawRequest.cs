using System.Collections.Generic;

namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  /// <summary>
  /// Hold all values needed to execute an electronic draw.
  /// </summary>
  public class DrawRequest
  {
    /// <summary>
    /// Electronic Draw ID
    /// </summary>
    public long DrawID { get; set; }

    /// <summary>
    /// Number of winners, if all 0
    /// </summary>
    public int NumberWinners { get; set; }

    /// <summary>
    /// Indicate if can repeat one winner
    /// </summary>
    public bool IncludePreviousWinners { get; set; }

    /// <summary>
    /// User ID who executes a draw.
    /// </summary>
    public int UserID { get; set; }

    /// <summary>
    /// the comment or reason for the execution
    /// </summary>
    public string Comment { get; set; }

    /// <summary>
    /// A list of account ids
    /// </summary>
    public IList<long> ExcludeWinners { get; set; }

    /// <summary>
    /// A list of paticipant ids
    /// </summary>
    public IList<long> IncludeDiscarded { get; set; }
  }
}
