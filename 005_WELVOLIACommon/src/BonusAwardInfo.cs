/*
 * Describes where a bonus award comes from and where it goes. SourceType and TargetType pick a
 * kind, with values given by the BONUS_ constants, and the generic Int64/Int32 slots hold that
 * kind's identifiers as the field comments list.
 */
using System;

namespace WELVOLIA.Common
{
  public class BonusAwardInfo
  {
    #region Source

    public const Int32 BONUS_SOURCE_SITE_JACKPOT = 1;

    public Int32 SourceType;

    // Site Jackpot:
    //    SourceBigInt1: NODE_ID
    //    SourceBigInt2: ACCOUNT_ID
    //    SourceInt1: INDEX
    public Int64 SourceBigInt1;
    public Int64 SourceBigInt2;
    public Int32 SourceInt1;
    public Int32 SourceInt2;

    #endregion

    #region Target

    public const Int32 BONUS_TARGET_TERMINAL = 1;

    public Int32 TargetType;

    // Terminal:
    //    TargetTerminalId: TERMINAL_ID
    //    TargetAccountId: ACCOUNT_ID
    public Int32 TargetTerminalId;
    public Int64 TargetAccountId;

    #endregion
  }
}
