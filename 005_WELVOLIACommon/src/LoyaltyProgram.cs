/*
 * Maps a loyalty level id to its display name from general parameters.
 */
using System;

namespace WELVOLIA.Common
{
  public static class LoyaltyProgram
  {
    private const Int32 MAX_LEVELS = 5;

    #region Public methods

    public static String LevelName(Int32 LevelId)
    {
      // Ids outside 0–4 come back as a marker such as "* 7 *"; ids 1–4 read keys such as
      // Level03.Name.
      if (LevelId < 0 || LevelId >= MAX_LEVELS)
      {
        return "* " + LevelId.ToString() + " *";
      }

      if (LevelId == 0)
      {
        return "---";
      }

      return Misc.ReadGeneralParams("PlayerTracking", "Level" + LevelId.ToString("00") + ".Name");
    } // LevelName

    #endregion

  } // LoyaltyProgram

} // WELVOLIA.Common
