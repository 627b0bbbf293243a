using System;

namespace WELVOLIA.Common.Jackpot
{
  // JackpotAwardItem: a jackpot that can be awarded from a jackpot viewer.
  public class JackpotAwardItem : JackpotBase
  {
    public Int32 JackpotId { get; set; }

    public JackpotAwardItem()
    {
      this.Reset();
    } // JackpotAwardItem

    public override void Reset()
    {
      base.Reset();
      this.JackpotId = DEFAULT_ID_VALUE;
    } // Reset

    internal JackpotAwardItem Clone()
    {
      return new JackpotAwardItem()
      {
        Id = this.Id,
        JackpotId = this.JackpotId,
        LastUpdate = this.LastUpdate,
        LastModification = this.LastModification
      };
    } // Clone
  } // JackpotAwardItem
}
