namespace Bralavia.Constants.Legacy
{
  // AlarmSeverity: severity of an alarm (ALARMS.AL_SEVERITY). Moved from 005_WELVOLIACommon/src/AlarmSeverity.cs
  // with its numbers; Critical is the one the newer code adds.
  public enum AlarmSeverity
  {
    Info = 1,
    Warning = 2,
    Error = 3,
    Critical = 4
  } // AlarmSeverity
}
