/*
 * Copies serial-port settings from SerialConfigParams onto a CommPointContext, turning each enum
 * into the string form the context fields hold. Map is the only public entry point and calls one
 * private helper per field. Each helper starts from a default string and overwrites it only for
 * the enum values its switch lists, so an unlisted value falls back to that default instead of
 * failing.
 */
namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Services
{
    public class SerialConfigKisanMapper
    {
        /// <summary>
        /// Sets five fields: ComPort is copied as is, and data bits, baud, parity and stop bits are
        /// converted to strings. The IsSubDevice argument plays no part in any assignment here.
        /// </summary>
        public void Map(CommPointContext context, SerialConfigParams serialConfigParams, bool IsSubDevice = false)
        {
            context.ComPort = serialConfigParams.ComPort;
            context.DataBit = MapDataBit(serialConfigParams.DataBits);
            context.Baud = MapBaudRate(serialConfigParams.BaudRate);
            context.Parity = MapParity(serialConfigParams.ParityCom);
            context.StopBit = MapStopBits(serialConfigParams.StopBits);
        }
        private string MapDataBit(NoteCounterDatabits DataBits)
        {
            // Covers 5 to 8 data bits; any other NoteCounterDatabits value yields "8".
            var _databit = "8";
            switch (DataBits)
            {
                case NoteCounterDatabits.DATABITS_5:
                    _databit = "5";
                    break;

                case NoteCounterDatabits.DATABITS_6:
                    _databit = "6";
                    break;

                case NoteCounterDatabits.DATABITS_7:
                    _databit = "7";
                    break;

                case NoteCounterDatabits.DATABITS_8:
                    _databit = "8";
                    break;
            }

            return _databit;
        }
        private string MapBaudRate(NoteCounterBaudrate BaudRate)
        {
            // Any NoteCounterBaudrate value not listed below yields "115200", the same string as
            // the explicit BAUDRATE_115200 case.
            var _baud = "115200";
            switch (BaudRate)
            {
                case NoteCounterBaudrate.BAUDRATE_75:
                    _baud = "75";
                    break;
                case NoteCounterBaudrate.BAUDRATE_110:
                    _baud = "110";
                    break;
                case NoteCounterBaudrate.BAUDRATE_134:
                    _baud = "134";
                    break;
                case NoteCounterBaudrate.BAUDRATE_150:
                    _baud = "150";
                    break;
                case NoteCounterBaudrate.BAUDRATE_300:
                    _baud = "300";
                    break;
                case NoteCounterBaudrate.BAUDRATE_600:
                    _baud = "600";
                    break;
                case NoteCounterBaudrate.BAUDRATE_1200:
                    _baud = "1200";
                    break;
                case NoteCounterBaudrate.BAUDRATE_1800:
                    _baud = "1800";
                    break;
                case NoteCounterBaudrate.BAUDRATE_2400:
                    _baud = "2400";
                    break;
                case NoteCounterBaudrate.BAUDRATE_4800:
                    // Each case writes the plain decimal rate, so BAUDRATE_4800 gives "4800".
                    _baud = "4800";
                    break;
                case NoteCounterBaudrate.BAUDRATE_7200:
                    _baud = "7200";
                    break;
                case NoteCounterBaudrate.BAUDRATE_9600:
                    _baud = "9600";
                    break;
                case NoteCounterBaudrate.BAUDRATE_14400:
                    _baud = "14400";
                    break;
                case NoteCounterBaudrate.BAUDRATE_19200:
                    _baud = "19200";
                    break;
                case NoteCounterBaudrate.BAUDRATE_38400:
                    _baud = "38400";
                    break;
                case NoteCounterBaudrate.BAUDRATE_57600:
                    _baud = "57600";
                    break;
                case NoteCounterBaudrate.BAUDRATE_115200:
                    _baud = "115200";
                    break;
                // 128000 is the highest rate mapped.
                case NoteCounterBaudrate.BAUDRATE_128000:
                    _baud = "128000";
                    break;
            }

            return _baud;
        }
        private string MapParity(System.IO.Ports.Parity parity)
        {
            // Only None, Even and Odd have cases, so Parity.Mark and Parity.Space both come out as
            // "Even".
            var _parity = "Even";
            switch (parity)
            {
                case System.IO.Ports.Parity.None:
                    _parity = "None";
                    break;
                case System.IO.Ports.Parity.Even:
                    _parity = "Even";
                    break;
                case System.IO.Ports.Parity.Odd:
                    _parity = "Odd";
                    break;
            }

            return _parity;
        }
        private string MapStopBits(System.IO.Ports.StopBits StopBit)
        {
            // StopBits.None has no case and yields "1".
            var _stop_bits = "1";
            switch (StopBit)
            {
                case System.IO.Ports.StopBits.One:
                    _stop_bits = "1";
                    break;
                case System.IO.Ports.StopBits.OnePointFive:
                    // The one-and-a-half setting is written as "1.5", with a decimal point and not
                    // a fraction.
                    _stop_bits = "1.5";
                    break;
                case System.IO.Ports.StopBits.Two:
                    _stop_bits = "2";
                    break;
            }

            return _stop_bits;
        }
    }
}
