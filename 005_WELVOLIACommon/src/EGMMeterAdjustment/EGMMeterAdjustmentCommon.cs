/*
 * Classifies SAS meter-history adjustments, which are held as bit flags in an Int32, and turns
 * them into a grid colour and a localised description. A meter record type maps to one adjustment
 * value. A flag word maps either to a single adjustment chosen by fixed priority, or to a colour
 * plus comma-joined text covering every recognised flag. GetColorByEGMHistoryAdjustment is the
 * shared step that pairs GetEGMAdjustmentColor with GetEGMAdjustmentDescription, and both of those
 * match exactly one enum value. GetMaskFlagBitEgm and SetMaskFlagBit test and update bits in the
 * flag word.
 */
using System.Data.SqlClient;
using System;
using System.Drawing;
using System.Collections.Generic;

namespace WELVOLIA.Common.EGMMeterAdjustment
{
  public class EGMMeterAdjustmentCommon
  {
    /// <summary>
    /// Fallback colour, returned for NONE, NORMAL, MISSING_METERS, NEW_METERS and any combined flag
    /// value, since none of these has a case of its own.
    /// </summary>
    private static readonly Color ADJUSTMENT_COLOR_DEFAULT = Color.White;
    private static readonly Color ADJUSTMENT_COLOR_RED = Color.FromArgb(255, 0, 0); // rojo
    private static readonly Color ADJUSTMENT_COLOR_BLUE = Color.FromArgb(192, 255, 255); // azul
    private static readonly Color ADJUSTMENT_COLOR_ORANGE = Color.FromArgb(255, 165, 0); // naranja
    private static readonly Color ADJUSTMENT_COLOR_YELLOW = Color.Yellow; // yellow
    /// <summary>
    /// Only applied in GetColorByPriorityWarning, when missing period records are reported.
    /// </summary>
    private static readonly Color ADJUSTMENT_COLOR_GRAY = Color.Gray;

    /// <summary>
    /// Each member other than NONE is a distinct bit, so several adjustments can be OR-ed into one
    /// Int32. For example, ROLLOVER | DENOM_CHANGE is 0x24. NONE (0) means no bit is set.
    /// </summary>
    [Flags]
    public enum EGMSasMetersHistoryAdjustment
    {
      NONE                    = 0,
      NORMAL                  = 0x1,
      METER_RESET             = 0x2,
      ROLLOVER                = 0x4,
      FIRST_TIME              = 0x8,
      DISCARDED               = 0x10,
      DENOM_CHANGE            = 0x20,
      SERVICE_RAM_CLEAR       = 0x40,
      MACHINE_RAM_CLEAR       = 0x80,
      MISSING_COUNTERS        = 0x100,
      MISSING_METERS          = 0x200,
      NEW_METERS              = 0x400,
      MANUAL_INPUT            = 0x800,
    }

    /// <summary>
    /// The validated and reopened bits can be combined; SYSTEM (0) is the value with neither bit
    /// set.
    /// </summary>
    [Flags]
    public enum EGMStatus
    {
      SYSTEM                = 0,
      VALIDATED             = 0x1,
      REOPENED              = 0x2
    }

    /// <summary>
    /// Gets the priority EGM adjustment from flags.
    /// </summary>
    /// <param name="Flags">The flags.</param>
    /// <returns></returns>
    public static EGMSasMetersHistoryAdjustment GetEGMAdjustmentFromFlagsByPriority(Int32 Flags)
    {
      // Stays NONE when no checked bit is set. Flags of 0 or 0x1 therefore give NONE, because
      // NORMAL is never tested.
      var _return_value = EGMSasMetersHistoryAdjustment.NONE;

      // The checks run in a fixed priority order and the first set bit wins. For example, Flags =
      // 0x44 (ROLLOVER | SERVICE_RAM_CLEAR) returns ROLLOVER, because ROLLOVER is checked before
      // SERVICE_RAM_CLEAR. Reordering these blocks changes which adjustment is reported.
      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.DENOM_CHANGE))
      {
        _return_value = EGMSasMetersHistoryAdjustment.DENOM_CHANGE;
        return _return_value;
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.MISSING_COUNTERS))
      {
        _return_value = EGMSasMetersHistoryAdjustment.MISSING_COUNTERS;
        return _return_value;
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.MISSING_METERS))
      {
        _return_value = EGMSasMetersHistoryAdjustment.MISSING_METERS;
        return _return_value;
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.DISCARDED))
      {
        _return_value = EGMSasMetersHistoryAdjustment.DISCARDED;
        return _return_value;
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.ROLLOVER))
      {
        _return_value = EGMSasMetersHistoryAdjustment.ROLLOVER;
        return _return_value;
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.MACHINE_RAM_CLEAR))
      {
        _return_value = EGMSasMetersHistoryAdjustment.MACHINE_RAM_CLEAR;
        return _return_value;
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.SERVICE_RAM_CLEAR))
      {
        _return_value = EGMSasMetersHistoryAdjustment.SERVICE_RAM_CLEAR;
        return _return_value;
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.METER_RESET))
      {
        _return_value = EGMSasMetersHistoryAdjustment.METER_RESET;
        return _return_value;
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.NEW_METERS))
      {
        _return_value = EGMSasMetersHistoryAdjustment.NEW_METERS;
        return _return_value;
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.MANUAL_INPUT))
      {
        _return_value = EGMSasMetersHistoryAdjustment.MANUAL_INPUT;
        return _return_value;
      }

      // FIRST_TIME has the lowest priority, so it is returned only when no other checked bit is
      // present.
      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.FIRST_TIME))
      {
        _return_value = EGMSasMetersHistoryAdjustment.FIRST_TIME;
        return _return_value;
      }

      return _return_value;
    } // GetEGMAdjustmentFromFlagsByPriority

    /// <summary>
    /// Gets the EGM adjustment from type of returned SAS meter value
    /// </summary>
    /// <param name="RecordType">The record type.</param>
    /// <returns></returns>
    public static EGMSasMetersHistoryAdjustment GetEGMAdjustmentFromMeterType(ENUM_SAS_METER_HISTORY RecordType)
    {
      // Group and single-meter variants of the same event map to the same adjustment. Record types
      // not listed fall to NONE, so this method never yields NORMAL, MISSING_COUNTERS,
      // MISSING_METERS or NEW_METERS.
      switch (RecordType)
      {
        case ENUM_SAS_METER_HISTORY.TSMH_METER_RESET:
          return EGMSasMetersHistoryAdjustment.METER_RESET;

        case ENUM_SAS_METER_HISTORY.TSMH_METER_ROLLOVER:
        case ENUM_SAS_METER_HISTORY.TSMH_METER_GROUP_ROLLOVER:
          return EGMSasMetersHistoryAdjustment.ROLLOVER;

        case ENUM_SAS_METER_HISTORY.TSMH_METER_FIRST_TIME:
          return EGMSasMetersHistoryAdjustment.FIRST_TIME;

        case ENUM_SAS_METER_HISTORY.TSMH_METER_DISCARDED:
          return EGMSasMetersHistoryAdjustment.DISCARDED;

        case ENUM_SAS_METER_HISTORY.TSMH_METER_SAS_ACCOUNT_DENOM_CHANGE:
        case ENUM_SAS_METER_HISTORY.TSMH_METER_GROUP_SAS_ACCOUNT_DENOM_CHANGE:
          return EGMSasMetersHistoryAdjustment.DENOM_CHANGE;

        case ENUM_SAS_METER_HISTORY.TSMH_METER_SERVICE_RAM_CLEAR:
        case ENUM_SAS_METER_HISTORY.TSMH_METER_GROUP_SERVICE_RAM_CLEAR:
          return EGMSasMetersHistoryAdjustment.SERVICE_RAM_CLEAR;

        case ENUM_SAS_METER_HISTORY.TSMH_METER_MACHINE_RAM_CLEAR:
        case ENUM_SAS_METER_HISTORY.TSMH_METER_GROUP_MACHINE_RAM_CLEAR:
          return EGMSasMetersHistoryAdjustment.MACHINE_RAM_CLEAR;

        case ENUM_SAS_METER_HISTORY.TSMH_MANUAL_INPUT:
          return EGMSasMetersHistoryAdjustment.MANUAL_INPUT;

        default:
          return EGMSasMetersHistoryAdjustment.NONE;
      }
    } // GetEGMAdjustmentFromMeterType

    /// <summary>
    /// Gets the color by priority in warning grid in frm_egm_meters_adjustment
    /// </summary>
    /// <param name="Flags">The flags.</param>
    /// <param name="AreThereMissingPeriodRecords">if set to <c>true</c> [are there period records].</param>
    /// <param name="AreThereBigIncrements">if set to <c>true</c> [are there big increments].</param>
    /// <returns></returns>
    public static void GetColorByPriorityWarning(Int32 Flags, Boolean AreThereMissingPeriodRecords, Boolean AreThereBigIncrements, out Color Color, out String ValueEnumStr)
    {
      // Both outputs start at white and empty, so they stay that way when no condition below
      // applies.
      Color = ADJUSTMENT_COLOR_DEFAULT;
      ValueEnumStr = String.Empty;

      String _enumStrAux = String.Empty;
      // Collects one description per matched condition in check order. The list is reversed at the
      // end.
      List<String> _listFlagsActivated = new List<String>();

      if (AreThereBigIncrements)
      {
        // Each later match overwrites Color, so the last matching check decides the final colour.
        // Here big increments give blue, which is replaced by gray if there are also missing
        // period records, and so on down to red.
        Color = ADJUSTMENT_COLOR_BLUE;
        _enumStrAux = WELVOLIA.Common.Resource.String("EGMSasMetersHistoryThereAreBigIncrements");
        _listFlagsActivated.Add(_enumStrAux);
      }

      if (AreThereMissingPeriodRecords)
      {
        Color = ADJUSTMENT_COLOR_GRAY;
        _enumStrAux = WELVOLIA.Common.Resource.String("EGMSasMetersHistoryThereAreMissingPeriodRecords");
        _listFlagsActivated.Add(_enumStrAux);
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.MANUAL_INPUT))
      {
        // MANUAL_INPUT only changes the colour to yellow; its description is not added to the
        // list.
        GetColorByEGMHistoryAdjustment(EGMSasMetersHistoryAdjustment.MANUAL_INPUT, out Color, out _enumStrAux);
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.FIRST_TIME))
      {
        GetColorByEGMHistoryAdjustment(EGMSasMetersHistoryAdjustment.FIRST_TIME, out Color, out _enumStrAux);
        _listFlagsActivated.Add(_enumStrAux);
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.SERVICE_RAM_CLEAR))
      {
        GetColorByEGMHistoryAdjustment(EGMSasMetersHistoryAdjustment.SERVICE_RAM_CLEAR, out Color, out _enumStrAux);
        _listFlagsActivated.Add(_enumStrAux);
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.DISCARDED))
      {
        GetColorByEGMHistoryAdjustment(EGMSasMetersHistoryAdjustment.DISCARDED, out Color, out _enumStrAux);
        _listFlagsActivated.Add(_enumStrAux);
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.ROLLOVER))
      {
        GetColorByEGMHistoryAdjustment(EGMSasMetersHistoryAdjustment.ROLLOVER, out Color, out _enumStrAux);
        _listFlagsActivated.Add(_enumStrAux);
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.MACHINE_RAM_CLEAR))
      {
        GetColorByEGMHistoryAdjustment(EGMSasMetersHistoryAdjustment.MACHINE_RAM_CLEAR, out Color, out _enumStrAux);
        _listFlagsActivated.Add(_enumStrAux);
      }

      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.METER_RESET))
      {
        GetColorByEGMHistoryAdjustment(EGMSasMetersHistoryAdjustment.METER_RESET, out Color, out _enumStrAux);
        _listFlagsActivated.Add(_enumStrAux);
      }

      // MISSING_COUNTERS is reported with the DENOM_CHANGE colour (red) and the DENOM_CHANGE
      // description. If both bits are set, only one entry is added. MISSING_METERS, NEW_METERS and
      // NORMAL are not checked here.
      if (GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.DENOM_CHANGE) ||
          GetMaskFlagBitEgm(Flags, (Int32)EGMSasMetersHistoryAdjustment.MISSING_COUNTERS))
      {
        GetColorByEGMHistoryAdjustment(EGMSasMetersHistoryAdjustment.DENOM_CHANGE, out Color, out _enumStrAux);
        _listFlagsActivated.Add(_enumStrAux);
      }

      // Reversing puts the last-checked, and so colour-deciding, condition first in the text.
      // Example: Flags = 0x24 with no extra warnings adds the ROLLOVER text and then the
      // DENOM_CHANGE text. The output is red, with "DENOM_CHANGE text,ROLLOVER text".
      _listFlagsActivated.Reverse();

      ValueEnumStr = String.Join(",", _listFlagsActivated.ToArray());
    }

    /// <summary>
    /// Gets the color of the EGM adjustment.
    /// </summary>
    /// <param name="EGMAdjustment">The EGM adjustment.</param>
    /// <returns></returns>
    public static Color GetEGMAdjustmentColor(EGMSasMetersHistoryAdjustment EGMAdjustment)
    {
      // Matches a single enum value only. A combined value such as 0x24 matches no case and
      // returns white.
      switch (EGMAdjustment)
      {
        case EGMSasMetersHistoryAdjustment.DENOM_CHANGE:
        case EGMSasMetersHistoryAdjustment.MISSING_COUNTERS:
          return ADJUSTMENT_COLOR_RED;
        case EGMSasMetersHistoryAdjustment.METER_RESET:
        case EGMSasMetersHistoryAdjustment.ROLLOVER:
        case EGMSasMetersHistoryAdjustment.DISCARDED:
        case EGMSasMetersHistoryAdjustment.SERVICE_RAM_CLEAR:
        case EGMSasMetersHistoryAdjustment.MACHINE_RAM_CLEAR:
          return ADJUSTMENT_COLOR_BLUE;
        case EGMSasMetersHistoryAdjustment.FIRST_TIME:
          return ADJUSTMENT_COLOR_ORANGE;
        case EGMSasMetersHistoryAdjustment.MANUAL_INPUT:
          return ADJUSTMENT_COLOR_YELLOW;
        default:
          return ADJUSTMENT_COLOR_DEFAULT;
      }
    }

    /// <summary>
    /// Gets the EGM adjustment description.
    /// </summary>
    /// <param name="EGMAdjustment">The EGM adjustment.</param>
    /// <returns></returns>
    public static String GetEGMAdjustmentDescription(EGMSasMetersHistoryAdjustment EGMAdjustment)
    {
      // Each case reads a localised string by resource key. NONE and combined values match no case
      // and give an empty string.
      switch (EGMAdjustment)
      {
        case EGMSasMetersHistoryAdjustment.NORMAL:
          return WELVOLIA.Common.Resource.String("EGMSasMetersHistoryAdjustmentNORMAL");
        case EGMSasMetersHistoryAdjustment.METER_RESET:
          return WELVOLIA.Common.Resource.String("EGMSasMetersHistoryAdjustmentMETER_RESET");
        case EGMSasMetersHistoryAdjustment.ROLLOVER:
          return WELVOLIA.Common.Resource.String("EGMSasMetersHistoryAdjustmentROLLOVER");
        case EGMSasMetersHistoryAdjustment.FIRST_TIME:
          return WELVOLIA.Common.Resource.String("EGMSasMetersHistoryAdjustmentFIRST_TIME");
        case EGMSasMetersHistoryAdjustment.DISCARDED:
          return WELVOLIA.Common.Resource.String("EGMSasMetersHistoryAdjustmentDISCARDED");
        case EGMSasMetersHistoryAdjustment.DENOM_CHANGE:
          return WELVOLIA.Common.Resource.String("EGMSasMetersHistoryAdjustmentDENOM_CHANGE");
        case EGMSasMetersHistoryAdjustment.SERVICE_RAM_CLEAR:
          return WELVOLIA.Common.Resource.String("EGMSasMetersHistoryAdjustmentSERVICE_RAM_CLEAR");
        case EGMSasMetersHistoryAdjustment.MACHINE_RAM_CLEAR:
          return WELVOLIA.Common.Resource.String("EGMSasMetersHistoryAdjustmentMACHINE_RAM_CLEAR");
        case EGMSasMetersHistoryAdjustment.MISSING_COUNTERS:
          return WELVOLIA.Common.Resource.String("EGMSasMetersHistoryAdjustmentMISSING_COUNTERS");
        case EGMSasMetersHistoryAdjustment.MISSING_METERS:
          return WELVOLIA.Common.Resource.String("EGMSasMetersHistoryAdjustmentMISSING_METERS");
        case EGMSasMetersHistoryAdjustment.NEW_METERS:
          return WELVOLIA.Common.Resource.String("EGMSasMetersHistoryAdjustmentNEW_METERS");
        case EGMSasMetersHistoryAdjustment.MANUAL_INPUT:
          return WELVOLIA.Common.Resource.String("EGMSasMetersHistoryAdjustmentMANUAL_INPUT");
      }

      return String.Empty;
    }

    /// <summary>
    /// Gets the color by priority TSMH meters of WCP
    /// </summary>
    /// <param name="RecordType">The record type.</param>
    /// <param name="Color">The color.</param>
    /// <param name="ValueEnumStr">The value enum string.</param>
    public static void GetColorByPriorityTsmh(ENUM_SAS_METER_HISTORY RecordType, out Color Color, out String ValueEnumStr)
    {
      // A record type that maps to NONE produces white and an empty string.
      GetColorByEGMHistoryAdjustment(GetEGMAdjustmentFromMeterType(RecordType), out Color, out ValueEnumStr);
    }

    /// <summary>
    /// Gets color by enum flags based on the level of priority
    /// </summary>
    /// <param name="EGMAdjustment">The EGM adjustment.</param>
    /// <param name="Color">The color.</param>
    /// <param name="ValueEnumStr">The value enum string.</param>
    public static void GetColorByEGMHistoryAdjustment(EGMSasMetersHistoryAdjustment EGMAdjustment, out Color Color, out String ValueEnumStr)
    {
      Color = GetEGMAdjustmentColor(EGMAdjustment);
      ValueEnumStr = GetEGMAdjustmentDescription(EGMAdjustment);
    }

    /// <summary>
    /// Gets the mask flag bit EGM.
    /// </summary>
    /// <param name="Flags">The flags.</param>
    /// <param name="Flag">The flag.</param>
    /// <returns></returns>
    public static Boolean GetMaskFlagBitEgm(Int32 Flags, Int32 Flag)
    {
      // Returns true if any bit of Flag is set in Flags, so a multi-bit Flag acts as "any of". A
      // Flag of 0 always returns false.
      return (Flags & Flag) != 0;
    } // GetMaskFlagBitEgm

    /// <summary>
    /// Sets the mask flag bit.
    /// </summary>
    /// <param name="Flags">The flags.</param>
    /// <param name="Flag">The flag.</param>
    /// <param name="SetValue">if set to <c>true</c> [set value].</param>
    public static void SetMaskFlagBit(ref Int32 Flags, Int32 Flag, Boolean SetValue)
    {
      // Only the bits in Flag change. Example: Flags = 0x24, Flag = 0x4, SetValue false gives
      // 0x20, while SetValue true on 0x20 gives 0x24 again.
      if (SetValue)
      {
        Flags |= Flag;
      }
      else
      {
        Flags &= ~Flag;
      }
    } // SetMaskFlagBit

  } // EGMMeterAdjustmentCommon
}
