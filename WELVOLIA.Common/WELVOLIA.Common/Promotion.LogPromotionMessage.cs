// Promotion.LogPromotionMessage: the trace of how a promotion is checked and applied (Promotion
// writes every step of CheckPromotionApplicable with it), sent to the log as a message.
using System;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Promotion
  {
    private static void LogPromotionMessage(String Message)
    {
      Log.Message("Promotion: " + Message);
    } // LogPromotionMessage
  } // Promotion
}
