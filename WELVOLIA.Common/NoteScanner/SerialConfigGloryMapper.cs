/*
 * Translates serial settings from SerialConfigParams into the string fields of CommPointContext,
 * filling either the main device's fields or the Sub-prefixed ones. ContextManager later treats a
 * non-empty SubComPort as the sign that a sub device must also be opened and closed. Each Map
 * helper starts from a default and switches over the enum members it knows, so any value without a
 * case keeps the default instead of throwing.
 */
using System.IO.Ports;

namespace WELVOLIA.Common.NoteScanner
{
    public class SerialConfigGloryMapper
    {
        public void Map(CommPointContext context, SerialConfigParams serialConfigParams, bool IsSubDevice = false)
        {
            // IsSubDevice picks which set of fields is written, and a call never touches the other
            // set, so a sub device needs a second call with the flag set.
            if (!IsSubDevice)
            {
                context.ComPort = serialConfigParams.ComPort;
                context.DataBit = this.MapDataBit(serialConfigParams.DataBits);
                context.Baud = this.MapBaudRate(serialConfigParams.BaudRate);
                context.Parity = this.MapParity(serialConfigParams.ParityCom);
                context.StopBit = this.MapStopBits(serialConfigParams.StopBits);
            }
            else
            {
                context.SubComPort = serialConfigParams.ComPort;
                context.SubDataBit = this.MapDataBit(serialConfigParams.DataBits);
                context.SubBaud = this.MapBaudRate(serialConfigParams.BaudRate);
                context.SubParity = this.MapParity(serialConfigParams.ParityCom);
                context.SubStopBit = this.MapStopBits(serialConfigParams.StopBits);
            }
        }

        private string MapDataBit(NoteCounterDatabits DataBits)
        {
            // Any value without a case here returns "8".
            string result = "8";

            switch (DataBits)
            {
                case NoteCounterDatabits.DATABITS_5:
                    result = "5";
                    break;
                case NoteCounterDatabits.DATABITS_6:
                    result = "6";
                    break;
                case NoteCounterDatabits.DATABITS_7:
                    result = "7";
                    break;
                case NoteCounterDatabits.DATABITS_8:
                    result = "8";
                    break;
            }

            return result;
        }
        private string MapBaudRate(NoteCounterBaudrate BaudRate)
        {
            // Any member without a case here falls back to "9600".
            string result = "9600";

            switch (BaudRate)
            {
                case NoteCounterBaudrate.BAUDRATE_2400:
                    result = "2400";
                    break;
                case NoteCounterBaudrate.BAUDRATE_4800:
                    result = "4800";
                    break;
                case NoteCounterBaudrate.BAUDRATE_9600:
                    result = "9600";
                    break;
                case NoteCounterBaudrate.BAUDRATE_14400:
                    result = "14400";
                    break;
                case NoteCounterBaudrate.BAUDRATE_19200:
                    result = "19200";
                    break;
                case NoteCounterBaudrate.BAUDRATE_38400:
                    result = "38400";
                    break;
            }

            return result;
        }
        private string MapParity(Parity parity)
        {
            // Parity.Mark and Parity.Space have no case and map to "even"; names are written in
            // lower case.
            string result = "even";

            switch (parity)
            {
                case Parity.None:
                    result = "none";
                    break;
                case Parity.Even:
                    result = "even";
                    break;
                case Parity.Odd:
                    result = "odd";
                    break;
            }

            return result;
        }
        private string MapStopBits(StopBits StopBit)
        {
            // StopBits.None has no case and maps to "1"; OnePointFive becomes the text "1.5".
            string result = "1";

            switch (StopBit)
            {
                case StopBits.One:
                    result = "1";
                    break;
                case StopBits.OnePointFive:
                    result = "1.5";
                    break;
                case StopBits.Two:
                    result = "2";
                    break;
            }

            return result;
        }
    }
}
