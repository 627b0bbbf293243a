/*
 * Defines report column identifiers as bit masks, and a flags enum of report types.
 */
using System;

namespace WELVOLIA.Common
{
  #region Globals

  //--------------------------------------------------------------------
  public enum ReportColumn
  {
    Provider                = 0x00000001,
    Terminal                = 0x00000002,
    Floor                   = 0x00000004,
    Location                = 0x00000008,
    Area                    = 0x00000010,
    Bank                    = 0x00000020,
    Position                = 0x00000040,
    AccountDenomination     = 0x00000080,
    Vendor                  = 0x00000100,
    VenueId                 = 0x00000200,
    /// <summary>
    /// From here on, each value ORs a new high bit with an earlier low bit. VenueAcronym is 0x404
    /// and so contains Floor's 0x4, which means a mask test for Floor also matches VenueAcronym.
    /// </summary>
    VenueAcronym            = 0x00000400 | 0x00000004,
    Model                   = 0x00000800 | 0x00000008,
    Venue                   = 0x00001000 | 0x00000010,
    GameType                = 0x00002000 | 0x00000020,
    ClassType               = 0x00004000 | 0x00000040,
    GameDescription         = 0x00008000 | 0x00000080,
    CabinetType             = 0x00010000 | 0x00000100,
    MaxBet                  = 0x00020000 | 0x00000200,
    TheoreticalPayout       = 0x00040000 | 0x00000400,
    JackpotContribution     = 0x00080000 | 0x00000800,
    NumberOfLines           = 0x00100000 | 0x00001000,
    NumberOfReels           = 0x00200000 | 0x00002000,
    ProgressiveType         = 0x00400000 | 0x00004000,
    Wap                     = 0x00800000 | 0x00008000,
    Operator                = 0x01000000 | 0x00010000,
    /// <summary>
    /// Example: 0x02000000 | 0x00020000 gives 0x02020000, which contains MaxBet's low bit 0x20000
    /// and VenueId's 0x200.
    /// </summary>
    MachineIdName           = 0x02000000 | 0x00020000,
  }

  //------------------------------------------------------------------
  [Flags]
  public enum ReportType
  {
    /// <summary>
    /// Because None is zero, HasFlag(None) is true for any value.
    /// </summary>
    None                    = 0,
    Provider                = 0x00000001,
    Information             = 0x00000002,
    Location                = 0x00000004,
    Configuration           = 0x00000008,
    /// <summary>
    /// Full works out to 0x2 | 0x4 | 0x8 = 0xE, so Provider (0x1) is not part of it.
    /// </summary>
    Full                    = Information | Location | Configuration,
  }
  #endregion
}
