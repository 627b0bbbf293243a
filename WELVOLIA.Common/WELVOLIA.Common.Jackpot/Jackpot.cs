using System;

namespace WELVOLIA.Common.Jackpot
{
  // Jackpot: the jackpot whose prize JackpotNotificationEGM registers and pays (Id, Name and how it pays out)
  public class Jackpot : JackpotBase
  {
    public String Name { get; set; }
    public PayoutModeType PayoutMode { get; set; }

    public Jackpot()
    {
      this.Id = DEFAULT_ID_VALUE;
      this.Name = String.Empty;
      this.PayoutMode = PayoutModeType.Manual;
    } // Jackpot
  } // Jackpot
}
