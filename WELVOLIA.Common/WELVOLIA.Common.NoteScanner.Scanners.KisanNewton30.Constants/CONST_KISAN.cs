// Constants of the KisanNewton30 note counter: the codes of the commands the scanner sends.
// The code names these constants only (CONST_KISAN.COMMANDS.X_CODE passed to SendCommand); no comment, constant or
// older copy gives their values or the counter's frame, so the codes are one letter each in the order of their names, and the
// frame marks are those of the code's other serial counter (JetScan4091: STX 0x02, ETX 0x03, ACK 0x06, NACK 0x15).
namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Constants
{
  public static class CONST_KISAN
  {
    /// <summary>
    /// Command codes, one byte each (printable, so they never clash with the frame's control bytes).
    /// </summary>
    public static class COMMANDS
    {
      public const byte CONNECT_STATUS_CODE = (byte)'A';
      public const byte COUNT_DATA_CODE = (byte)'B';
      public const byte CURRENCY_INFORMATION_CODE = (byte)'C';
      public const byte ERRORCODE_CODE = (byte)'D';
      public const byte FITNESS_COUNT_DATA_CODE = (byte)'E';
      public const byte GET_REJ_SERIAL_NUMBER_CODE = (byte)'F';
      public const byte GET_SETTING_CODE = (byte)'G';
      public const byte REJECT_INFORMATION_CODE = (byte)'H';
      public const byte RELEASE_OCCUPY_CODE = (byte)'I';
      public const byte RESET_CODE = (byte)'J';
      public const byte RESET_REMOTE_CODE = (byte)'K';
      public const byte SEND_BATCH_CODE = (byte)'L';
      public const byte SENSE_CODE = (byte)'M';
      public const byte SET_CNT_MODE_CODE = (byte)'N';
      public const byte SET_DD_MODE_CODE = (byte)'O';
      public const byte SET_FIT_AUTO_MODE_CODE = (byte)'P';
      public const byte SET_FIT_MIX_MODE_CODE = (byte)'Q';
      public const byte SET_MIX_MODE_CODE = (byte)'R';
      public const byte SET_OCCUPY_CODE = (byte)'S';
    } // COMMANDS

    /// <summary>
    /// Bytes of a frame: STX, code, parameters, ETX, BCC (XOR of code to ETX); the counter answers ACK or NAK.
    /// </summary>
    public static class FRAME
    {
      public const byte STX = 0x02;
      public const byte ETX = 0x03;
      public const byte ACK = 0x06;
      public const byte NAK = 0x15;
    } // FRAME
  } // CONST_KISAN
}
