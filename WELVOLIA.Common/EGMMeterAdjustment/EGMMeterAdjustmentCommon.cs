/*
 * Turns the meter-history adjustment flags and record types of an EGM into one adjustment kind, a
 * display color and a localized description. Flag words are tested bit by bit with
 * GetMaskFlagBitEgm. GetEGMAdjustmentFromMeterType maps a stored record type to an adjustment
 * kind. GetColorByEGMHistoryAdjustment then combines GetEGMAdjustmentColor and
 * GetEGMAdjustmentDescription, and both the Tsmh and the Warning methods go through it. The class
 * keeps no state: every member is static, and the color fields are read-only. The last three
 * methods build comma-separated lists of record-type codes, taken from the same enum that the
 * mappings use.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using WELVOLIA.Common;
using Bralavia.Constants;

namespace WELVOLIA.Common.EGMMeterAdjustment
{
  using Bralavia.Constants.Legacy;

  // PURPOSE: Common functions used for tsmh adjustment control.
  public class EGMMeterAdjustmentCommon
  {
    /// <summary>
    /// Fallback color, returned for any adjustment that has no color of its own and used as the
    /// start value of GetColorByPriorityWarning.
    /// </summary>
    private static readonly Color ADJUSTMENT_COLOR_DEFAULT = Color.White;
    private static readonly Color ADJUSTMENT_COLOR_RED = Color.FromArgb(255, 0, 0);
    /// <summary>
    /// Despite the name, this is a light cyan (R 192, G 255, B 255). It is shared by the rollover,
    /// reset and RAM clear kinds and by the big-increments warning.
    /// </summary>
    private static readonly Color ADJUSTMENT_COLOR_BLUE = Color.FromArgb(192, 255, 255);
    private static readonly Color ADJUSTMENT_COLOR_ORANGE = Color.FromArgb(255, 165, 0);
    private static readonly Color ADJUSTMENT_COLOR_YELLOW = Color.Yellow;
    private static readonly Color ADJUSTMENT_COLOR_GRAY = Color.Gray;
    /// <summary>
    /// A light gray, used for the kinds that only record last known meters. It is separate from
    /// ADJUSTMENT_COLOR_GRAY, which marks missing period records.
    /// </summary>
    private static readonly Color ADJUSTMENT_COLOR_GRAY_02 = Color.FromArgb(200, 200, 200);
    private static readonly Color ADJUSTMENT_COLOR_GREEN_01 = Color.LightGreen;

    /// <summary>
    /// Returns the single highest-priority adjustment whose bit is set in Flags. Bits are tested
    /// from DENOM_CHANGE down to FIRST_TIME, and the first match wins. For example, Flags holding
    /// both the ROLLOVER and MANUAL_INPUT bits gives ROLLOVER, because ROLLOVER is tested earlier.
    /// Bits not tested here, such as ELECTRONIC_ROLLOVER, have no effect on the result. Zero, or a
    /// value with only untested bits, gives NONE.
    /// </summary>
    public static EGMMeterAdjustment.EGMSasMetersHistoryAdjustment GetEGMAdjustmentFromFlagsByPriority(Int32 Flags)
    {
      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.DENOM_CHANGE))
      {
        return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.DENOM_CHANGE;
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MISSING_COUNTERS))
      {
        return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MISSING_COUNTERS;
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MISSING_METERS))
      {
        return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MISSING_METERS;
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.DISCARDED))
      {
        return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.DISCARDED;
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.ROLLOVER))
      {
        return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.ROLLOVER;
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_RAM_CLEAR))
      {
        return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_RAM_CLEAR;
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.SERVICE_RAM_CLEAR))
      {
        return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.SERVICE_RAM_CLEAR;
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.METER_RESET))
      {
        return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.METER_RESET;
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.NEW_METERS_TIME))
      {
        return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.NEW_METERS_TIME;
      }
      
      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MANUAL_INPUT))
      {
        return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MANUAL_INPUT;
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.FIRST_TIME))
      {
        return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.FIRST_TIME;
      }

      // No tested bit is set.
      return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.NONE;
    }

    /// <summary>
    /// Maps a stored meter-history record type to its adjustment kind. The plain and grouped
    /// variants, and ROLLOVER_WITH_TURNS, collapse to one kind each, so their descriptions share
    /// one text.
    /// </summary>
    public static EGMMeterAdjustment.EGMSasMetersHistoryAdjustment GetEGMAdjustmentFromMeterType(ENUM_SAS_METER_HISTORY RecordType)
    {
      switch (RecordType)
      {
        case ENUM_SAS_METER_HISTORY.METER_RESET:
          return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.METER_RESET;

        case ENUM_SAS_METER_HISTORY.ROLLOVER:
        case ENUM_SAS_METER_HISTORY.ROLLOVER_WITH_TURNS:
          return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.ROLLOVER;

        case ENUM_SAS_METER_HISTORY.FIRST_TIME:
          return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.FIRST_TIME;

        case ENUM_SAS_METER_HISTORY.DISCARDED:
          return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.DISCARDED;

        case ENUM_SAS_METER_HISTORY.DENOM_CHANGE:
        case ENUM_SAS_METER_HISTORY.DENOM_CHANGE_GROUPED:
          return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.DENOM_CHANGE;
              
        case ENUM_SAS_METER_HISTORY.MANUAL_INPUT:
          return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MANUAL_INPUT;

        case ENUM_SAS_METER_HISTORY.MACHINE_RAM_CLEAR:
        case ENUM_SAS_METER_HISTORY.MACHINE_RAM_CLEAR_GROUPED:
          return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_RAM_CLEAR;

        case ENUM_SAS_METER_HISTORY.SERVICE_RAM_CLEAR:
        case ENUM_SAS_METER_HISTORY.SERVICE_RAM_CLEAR_GROUPED:
          return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.SERVICE_RAM_CLEAR;

        case ENUM_SAS_METER_HISTORY.MACHINE_DISCONNECTED:
          return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_DISCONNECTED;

        case ENUM_SAS_METER_HISTORY.MACHINE_CONNECTED:
          return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_CONNECTED;

        case ENUM_SAS_METER_HISTORY.MACHINE_SAS_HOST_CHANGE:
          return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_SAS_HOST_CHANGE;

        // The ATI false-jackpot rollover record is shown as FALSE_ROLLOVER, which has the gray and
        // last-known-meters presentation.
        case Bralavia.Constants.Legacy.ENUM_SAS_METER_HISTORY.ATI_FALSE_JACKPOT_ROLLOVER:
          return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.FALSE_ROLLOVER;

        default:
          // Electronic rollovers have no single enum member: each record type from
          // ELECTRONIC_ROLLOVER_TURNS to ELECTRONIC_ROLLOVER_TURNS_MAX, both ends included, maps
          // to ELECTRONIC_ROLLOVER. GetEGMAdjustmentDescription later reads the turn count back
          // from the offset into this range.
          if (RecordType >= ENUM_SAS_METER_HISTORY.ELECTRONIC_ROLLOVER_TURNS && RecordType <= ENUM_SAS_METER_HISTORY.ELECTRONIC_ROLLOVER_TURNS_MAX)
          {
            return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.ELECTRONIC_ROLLOVER;
          }
          break;
      }

      // Any record type not matched above, including values outside the electronic range, gives
      // NONE. GetEGMAdjustmentColor then shows NONE in white, and GetEGMAdjustmentDescription
      // gives it an empty text.
      return EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.NONE;
    }

    /// <summary>
    /// Get adjustment color by adjustment and warning
    /// </summary>
    /// <param name="Flags"></param>
    /// <param name="AreThereMissingPeriodRecords"></param>
    /// <param name="AreThereBigIncrements"></param>
    /// <param name="Color"></param>
    /// <param name="ValueEnumStr"></param>
    public static void GetColorByPriorityWarning(Int32 Flags,
                                                 Boolean AreThereMissingPeriodRecords,
                                                 Boolean AreThereBigIncrements,
                                                 ref Color Color,
                                                 ref String ValueEnumStr)
    {
      // Both outputs are overwritten whatever the caller passed in, so with no warnings and no
      // flags the result is white and an empty string.
      Color = ADJUSTMENT_COLOR_DEFAULT;
      ValueEnumStr = String.Empty;
      String _resource;
      List<String> _adjustment_str_list;
      ENUM_SAS_METER_HISTORY _record_type;

      _resource = String.Empty;
      _adjustment_str_list = new List<String>();
      // The record type stays zero. It is passed to every GetColorByEGMHistoryAdjustment call
      // below, so the descriptions here are not tied to any particular history record.
      _record_type = 0;

      if (AreThereMissingPeriodRecords)
      {
        Color = ADJUSTMENT_COLOR_GRAY;
        _resource = Resource.String("EGMSasMetersHistoryThereAreMissingPeriodRecords");
        _adjustment_str_list.Add(_resource);
      }
      // This is tested after the missing-records warning, so when both warnings hold, blue
      // replaces gray. Each flag match below replaces the color again.
      if (AreThereBigIncrements)
      {
        Color = ADJUSTMENT_COLOR_BLUE;
        _resource = Resource.String("EGMSasMetersHistoryThereAreBigIncrements");
        _adjustment_str_list.Add(_resource);
      }

      // The checks run from lowest to highest priority, and each match overwrites Color, so the
      // last matching flag decides the final color. MANUAL_INPUT only sets the color here: its
      // text is written into _resource but never added to the list.
      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MANUAL_INPUT))
      {
        GetColorByEGMHistoryAdjustment(_record_type, EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MANUAL_INPUT, ref Color, ref _resource);
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.FIRST_TIME))
      {
        GetColorByEGMHistoryAdjustment(_record_type, EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.FIRST_TIME, ref Color, ref _resource);
        _adjustment_str_list.Add(_resource);
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.SERVICE_RAM_CLEAR))
      {
        GetColorByEGMHistoryAdjustment(_record_type, EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.SERVICE_RAM_CLEAR, ref Color, ref _resource);
        _adjustment_str_list.Add(_resource);
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.DISCARDED))
      {
        GetColorByEGMHistoryAdjustment(_record_type, EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.DISCARDED, ref Color, ref _resource);
        _adjustment_str_list.Add(_resource);
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.ROLLOVER))
      {
        GetColorByEGMHistoryAdjustment(_record_type, EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.ROLLOVER, ref Color, ref _resource);
        _adjustment_str_list.Add(_resource);
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.ELECTRONIC_ROLLOVER))
      {
        GetColorByEGMHistoryAdjustment(_record_type, EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.ELECTRONIC_ROLLOVER, ref Color, ref _resource);
        _adjustment_str_list.Add(_resource);
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_RAM_CLEAR))
      {
        GetColorByEGMHistoryAdjustment(_record_type, EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_RAM_CLEAR, ref Color, ref _resource);
        _adjustment_str_list.Add(_resource);
      }

      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.METER_RESET))
      {
        GetColorByEGMHistoryAdjustment(_record_type, EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.METER_RESET, ref Color, ref _resource);
        _adjustment_str_list.Add(_resource);
      }

      // DENOM_CHANGE and MISSING_COUNTERS are handled as one case, and both add the DENOM_CHANGE
      // text and red. Because this check runs last, red wins over every other flag and warning.
      if (EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.DENOM_CHANGE) ||
          EGMMeterAdjustmentCommon.GetMaskFlagBitEgm(Flags, (Int32)EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MISSING_COUNTERS))
      {
        GetColorByEGMHistoryAdjustment(_record_type, EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.DENOM_CHANGE, ref Color, ref _resource);
        _adjustment_str_list.Add(_resource);
      }

      // Sorting to show the adjustments correctly
      _adjustment_str_list.Reverse();

      // The entries are joined with a comma and no space, and an empty list gives an empty string.
      ValueEnumStr = String.Join(",", _adjustment_str_list.ToArray());
    }

    /// <summary>
    /// Returns the fixed display color for one adjustment kind. Any kind not listed, such as NONE,
    /// NORMAL, NEW_METERS_TIME or MISSING_METERS, gets the white default.
    /// </summary>
    public static Color GetEGMAdjustmentColor(EGMMeterAdjustment.EGMSasMetersHistoryAdjustment EGMAdjustment)
    {
      switch (EGMAdjustment)
      {
        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.DENOM_CHANGE:
        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MISSING_COUNTERS:
          return ADJUSTMENT_COLOR_RED;

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.METER_RESET:
        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.ROLLOVER:
        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.DISCARDED:
        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.SERVICE_RAM_CLEAR:
        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_RAM_CLEAR:
        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.ELECTRONIC_ROLLOVER:
          return ADJUSTMENT_COLOR_BLUE;

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.FIRST_TIME:
          return ADJUSTMENT_COLOR_ORANGE;

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MANUAL_INPUT:
          return ADJUSTMENT_COLOR_YELLOW;

        // The connection, host-change and false-rollover kinds only carry last known meters, so
        // they share the light gray.
        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_SAS_HOST_CHANGE:
        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_DISCONNECTED:
        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_CONNECTED:
        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.FALSE_ROLLOVER:
          return ADJUSTMENT_COLOR_GRAY_02;

        default:
          break;
      }
      return ADJUSTMENT_COLOR_DEFAULT;
    }

    /// <summary>
    /// Returns the localized text for an adjustment kind. RecordType is read only for
    /// ELECTRONIC_ROLLOVER, to get the turn count, and any kind not listed gives an empty string.
    /// </summary>
    public static String GetEGMAdjustmentDescription(ENUM_SAS_METER_HISTORY RecordType, EGMMeterAdjustment.EGMSasMetersHistoryAdjustment EGMAdjustment)
    {
      switch (EGMAdjustment)
      {
        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.NORMAL:
          return Resource.String("EGMSasMetersHistoryAdjustmentNORMAL");

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.METER_RESET:
          return Resource.String("EGMSasMetersHistoryAdjustmentMETER_RESET");

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.ROLLOVER:
          return Resource.String("EGMSasMetersHistoryAdjustmentROLLOVER");

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.FIRST_TIME:
          return Resource.String("EGMSasMetersHistoryAdjustmentFIRST_TIME");

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.DISCARDED:
          return Resource.String("EGMSasMetersHistoryAdjustmentDISCARDED");

        // NEW_METERS_TIME uses the NEW_METERS resource key, which differs from the enum member
        // name.
        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.NEW_METERS_TIME:
          return Resource.String("EGMSasMetersHistoryAdjustmentNEW_METERS");

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.DENOM_CHANGE:
          return Resource.String("EGMSasMetersHistoryAdjustmentDENOM_CHANGE");
        
        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MANUAL_INPUT:
          return Resource.String("EGMSasMetersHistoryAdjustmentMANUAL_INPUT");

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.ELECTRONIC_ROLLOVER:
          // The turn count is the offset of RecordType from ELECTRONIC_ROLLOVER_TURNS. For
          // example, ELECTRONIC_ROLLOVER_TURNS + 3 gives 3, which is passed along with the
          // with-turns text. An offset of zero or less falls back to the plain rollover text.
          if (RecordType - ENUM_SAS_METER_HISTORY.ELECTRONIC_ROLLOVER_TURNS > 0)
          {
            return Resource.String("EGMSasMetersHistoryAdjustmentROLLOVER_WITH_TURNS", RecordType - ENUM_SAS_METER_HISTORY.ELECTRONIC_ROLLOVER_TURNS);
          }

          return Resource.String("EGMSasMetersHistoryAdjustmentROLLOVER");

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_RAM_CLEAR:
          return Resource.String("EGMSasMetersHistoryAdjustmentMACHINE_RAM_CLEAR");

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.SERVICE_RAM_CLEAR:
          return Resource.String("EGMSasMetersHistoryAdjustmentSERVICE_RAM_CLEAR");

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MISSING_COUNTERS:
          return Resource.String("EGMSasMetersHistoryAdjustmentMISSING_COUNTERS");

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MISSING_METERS:
          return Resource.String("EGMSasMetersHistoryAdjustmentMISSING_METERS");

        // The host-change and connection kinds, and FALSE_ROLLOVER, all use variants of the
        // last-known-meters text rather than text named after their own kind.
        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_SAS_HOST_CHANGE:
          return Resource.String("EGMSasMetersHistoryAdjustmentLAST_KNOWN_METERS");

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_DISCONNECTED:
          return Resource.String("EGMSasMetersHistoryAdjustmentLAST_KNOWN_METERS_BEFORE_DISCONNECTION");

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.MACHINE_CONNECTED:
          return Resource.String("EGMSasMetersHistoryAdjustmentLAST_KNOWN_METERS_AFTER_CONNECTION");

        case EGMMeterAdjustment.EGMSasMetersHistoryAdjustment.FALSE_ROLLOVER:
          return Resource.String("EGMSasMetersHistoryAdjustmentLAST_KNOWN_METERS_BEFORE_ROLLOVER");

        default:
          break;
      }
      return String.Empty;
    }

    /// <summary>
    /// Gives the color and description for one stored history record. The record type goes first to
    /// GetEGMAdjustmentFromMeterType and is then passed on, so the electronic rollover text can
    /// show its turn count. The incoming values of Color and ValueEnumStr are ignored.
    /// </summary>
    public static void GetColorByPriorityTsmh(ENUM_SAS_METER_HISTORY RecordType,
                                              ref Color Color,
                                              ref String ValueEnumStr)
    {
      EGMMeterAdjustment.EGMSasMetersHistoryAdjustment _adjustment_type = GetEGMAdjustmentFromMeterType(RecordType);

      GetColorByEGMHistoryAdjustment(RecordType, _adjustment_type, ref Color, ref ValueEnumStr);
    }

    /// <summary>
    /// Overwrites both outputs together, so color and text always come from the same adjustment
    /// kind.
    /// </summary>
    public static void GetColorByEGMHistoryAdjustment(ENUM_SAS_METER_HISTORY RecordType,
                                                      EGMMeterAdjustment.EGMSasMetersHistoryAdjustment EGMAdjustment, 
                                                      ref Color Color,
                                                      ref String ValueEnumStr)
    {
      Color = EGMMeterAdjustmentCommon.GetEGMAdjustmentColor(EGMAdjustment);
      ValueEnumStr = EGMMeterAdjustmentCommon.GetEGMAdjustmentDescription(RecordType, EGMAdjustment);
    }

    /// <summary>
    /// True when Flags and Flag share at least one set bit. A Flag of zero therefore always gives
    /// false, and a multi-bit Flag matches if any one of its bits is set.
    /// </summary>
    public static Boolean GetMaskFlagBitEgm(Int32 Flags, Int32 Flag)
    {
      return ((Flags & Flag) != 0);
    }

    /// <summary>
    /// Sets or clears the bits of Flag inside Flags and leaves all other bits as they were. For
    /// example, Flags 0b0110 with Flag 0b0010 gives 0b0110 when set and 0b0100 when cleared.
    /// </summary>
    public static void SetMaskFlagBit(ref Int32 Flags, Int32 Flag, Boolean SetValue)
    {
      if (SetValue)
      {
        Flags = Flags | Flag;
      }
      else
      {
        Flags = Flags & ~Flag;
      }
    }

    /// <summary>
    /// Builds a comma-separated list of record-type codes with no spaces. Each enum member is
    /// written as its GetHashCode value and used as its numeric code. The list holds eleven fixed
    /// types and then every code in the electronic rollover range.
    /// </summary>
    public static String GetAnomaliesForTreatment()
    {
      String _anomalies;

      _anomalies = String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}"
                                 , ENUM_SAS_METER_HISTORY.NORMAL.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.MANUAL_INPUT.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.ROLLOVER_WITH_TURNS.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.DENOM_CHANGE_GROUPED.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.SERVICE_RAM_CLEAR_GROUPED.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.MACHINE_RAM_CLEAR_GROUPED.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.FIRST_TIME.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.MACHINE_SAS_HOST_CHANGE.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.MACHINE_DISCONNECTED.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.MACHINE_CONNECTED.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.ATI_FALSE_JACKPOT_ROLLOVER.GetHashCode());

      // The range loop includes both ends, so every electronic rollover turn count is listed
      // separately. A range of three codes, for example, adds three entries.
      for (Int32 _i = ENUM_SAS_METER_HISTORY.ELECTRONIC_ROLLOVER_TURNS.GetHashCode(); _i <= ENUM_SAS_METER_HISTORY.ELECTRONIC_ROLLOVER_TURNS_MAX.GetHashCode(); _i++)
      {
        _anomalies += "," + _i.ToString();
      }

      return _anomalies;
    }

    /// <summary>
    /// The same list as GetAnomaliesForTreatment without MACHINE_SAS_HOST_CHANGE: ten fixed types
    /// and then the electronic rollover range.
    /// </summary>
    public static String GetAnomaliesAndHourlyForCalculateWin()
    {
      String _anomalies;

      _anomalies = String.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9}"
                                 , ENUM_SAS_METER_HISTORY.NORMAL.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.MANUAL_INPUT.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.ROLLOVER_WITH_TURNS.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.DENOM_CHANGE_GROUPED.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.SERVICE_RAM_CLEAR_GROUPED.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.MACHINE_RAM_CLEAR_GROUPED.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.FIRST_TIME.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.MACHINE_DISCONNECTED.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.MACHINE_CONNECTED.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.ATI_FALSE_JACKPOT_ROLLOVER.GetHashCode());

      for (Int32 _i = ENUM_SAS_METER_HISTORY.ELECTRONIC_ROLLOVER_TURNS.GetHashCode(); _i <= ENUM_SAS_METER_HISTORY.ELECTRONIC_ROLLOVER_TURNS_MAX.GetHashCode(); _i++)
      {
        _anomalies += "," + _i.ToString();
      }

      return _anomalies;
    }

    /// <summary>
    /// Lists only NORMAL and the four types that carry last known meters. It has no electronic
    /// rollover range and no other anomaly types.
    /// </summary>
    public static String GetLastReadMetersAndHourly()
    {
      String _anomalies;

      _anomalies = String.Format("{0},{1},{2},{3},{4}"
                                 , ENUM_SAS_METER_HISTORY.NORMAL.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.MACHINE_SAS_HOST_CHANGE.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.MACHINE_DISCONNECTED.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.MACHINE_CONNECTED.GetHashCode()
                                 , ENUM_SAS_METER_HISTORY.ATI_FALSE_JACKPOT_ROLLOVER.GetHashCode());

      return _anomalies;
    }
  }
}
