/*
 * Numeric command codes written to and read from the CMD Code attribute.
 */
namespace WELVOLIA.Common.SmibRemoteControl
{
   public enum WCP_RemoteControlType
   {
      RCT_CODE_NONE = 0,
      RCT_CODE_INSERT_CARD = 1,
      RCT_CODE_TRANSFER_MONEY = 2,
      RCT_CODE_REMOVE_CARD = 3,
   }
}
