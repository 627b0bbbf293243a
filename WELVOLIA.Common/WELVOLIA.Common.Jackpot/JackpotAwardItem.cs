using System;

namespace WELVOLIA.Common.Jackpot
{
  // JackpotAwardItem: a jackpot that can be awarded from a jackpot viewer (Id is the jackpot's).
  public class JackpotAwardItem : JackpotBase
  {
    public JackpotAwardItem()
    {
      this.Reset();
    } // JackpotAwardItem

    internal JackpotAwardItem Clone()
    {
      return new JackpotAwardItem()
      {
        Id = this.Id,
        LastUpdate = this.LastUpdate,
        LastModification = this.LastModification
      };
    } // Clone
  } // JackpotAwardItem
}
