namespace WELVOLIA.Common.Alarms
{
  // AlarmCodeType: the family part of an alarm code; a user-defined code is ORed into it
  // (the user alarms of AlarmCode are 0x4xxxx).
  public enum AlarmCodeType
  {
    User = 0x40000
  } // AlarmCodeType
}
