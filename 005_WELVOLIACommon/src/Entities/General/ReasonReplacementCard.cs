using System;

namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// Reason replacement card
  /// </summary>
  public class ReasonReplacementCard : ISelectableOption
  {
    /// <summary>
    /// Id
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Descripton of reason
    /// </summary>
    public String Name { get; set; }
  }
}
