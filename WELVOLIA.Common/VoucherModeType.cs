/*
 * Voucher modes with explicit numeric values that do not run in sequence.
 */
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  public enum VoucherModeType
  {
    Jalvofen = 3,
    Valvovia = 7,
    TV = 8,
    MelnolorNewSeries = 16
  }
}
