namespace WELVOLIA.Common.IFS
{
  // IFSManager: the codes of the user alarms the IFS export raises (ORed into AlarmCodeType.User).
  public static class IFSManager
  {
    public enum AlarmIFSUserDefined
    {
      IFS_ExportationError = 0x0200
    } // AlarmIFSUserDefined
  } // IFSManager
}
