// Accounts (block reasons): reads an AC_BLOCK_REASON value as a mask of AccountBlockReason bits.
// Bits 0-7 of the column hold the old reason as a number (1 = FROM_CASHIER, 2 = MAX_BALANCE, ...,
// the order of the enum from bit 8 up); the reasons from bit 8 up are bits of their own.
using System;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    private const Int32 OLD_BLOCK_REASON_MASK = 0xFF;
    private const Int32 FIRST_BLOCK_REASON_BIT = 8;

    /// <summary>
    /// Turns the old reason number of the low byte into its bit and keeps the reason bits above it.
    /// </summary>
    public static Int32 ConvertOldBlockReason(Int32 BlockReason)
    {
      Int32 _old_reason;
      Int32 _mask;

      _old_reason = BlockReason & OLD_BLOCK_REASON_MASK;
      _mask = BlockReason & ~OLD_BLOCK_REASON_MASK;

      if (_old_reason > 0 && _old_reason < 32 - FIRST_BLOCK_REASON_BIT)
      {
        _mask |= 1 << (FIRST_BLOCK_REASON_BIT + _old_reason - 1);
      }

      return _mask;
    } // ConvertOldBlockReason

    /// <summary>
    /// True when the reason's bits stand in the mask; NONE stands only in an empty mask.
    /// </summary>
    public static Boolean ExistsBlockReasonInMask(AccountBlockReason BlockReason, Int32 Mask)
    {
      if (BlockReason == AccountBlockReason.NONE)
      {
        return Mask == 0;
      }

      return (Mask & (Int32)BlockReason) == (Int32)BlockReason;
    } // ExistsBlockReasonInMask
  } // Accounts
}
