using System;

namespace WELVOLIA.Common.EGMMeterAdjustment
{
  // EGMSasMetersHistoryAdjustment: the adjustments a meters history record carries, one bit each. The bits of
  // the older copy (nested in the older EGMMeterAdjustmentCommon) are kept, NEW_METERS_TIME being its NEW_METERS;
  // the kinds it lacks take the next bits in order.
  [Flags]
  public enum EGMSasMetersHistoryAdjustment
  {
    NONE = 0,
    NORMAL = 0x1,
    METER_RESET = 0x2,
    ROLLOVER = 0x4,
    FIRST_TIME = 0x8,
    DISCARDED = 0x10,
    DENOM_CHANGE = 0x20,
    SERVICE_RAM_CLEAR = 0x40,
    MACHINE_RAM_CLEAR = 0x80,
    MISSING_COUNTERS = 0x100,
    MISSING_METERS = 0x200,
    NEW_METERS_TIME = 0x400,
    MANUAL_INPUT = 0x800,
    ELECTRONIC_ROLLOVER = 0x1000,
    FALSE_ROLLOVER = 0x2000,
    MACHINE_CONNECTED = 0x4000,
    MACHINE_DISCONNECTED = 0x8000,
    MACHINE_SAS_HOST_CHANGE = 0x10000,
  } // EGMSasMetersHistoryAdjustment
}
