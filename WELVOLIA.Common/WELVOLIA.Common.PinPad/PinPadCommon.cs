// Shared constants of the PIN pad transactions (imported by PinPadTransactions with using static).
namespace WELVOLIA.Common.PinPad
{
  public static class PinPadCommon
  {
  } // PinPadCommon
}
